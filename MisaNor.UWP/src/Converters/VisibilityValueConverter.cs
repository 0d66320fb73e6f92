/*
 * Maps a bool to Visibility, optionally inverted.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class VisibilityValueConverter : MvxValueConverter<bool, Visibility>
    {
        protected override Visibility Convert(bool visible, Type targetType, object parameter, CultureInfo culture)
        {
            //  if parameter is present and is 'invert', invert the value
            if (parameter is string && (parameter as string).Trim().ToLower().Equals("invert"))
            {
                visible = !visible;
            }

            return (visible) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
