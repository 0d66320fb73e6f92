/*
 * Collapsed for null or empty text and Visible otherwise, so whitespace-only text still shows.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class StringToVisibilityValueConverter : MvxValueConverter<string, Visibility>
    {
        protected override Visibility Convert(string visible, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(visible) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
