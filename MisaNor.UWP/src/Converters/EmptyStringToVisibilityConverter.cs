/*
 * Hides an element when its bound string is null or empty. Text made only of whitespace still
 * counts as content, so the element stays visible.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class NativeEmptyStringToVisibilityConverter : MvxNativeValueConverter<EmptyStringToVisibilityConverter>
    {
    }

    public class EmptyStringToVisibilityConverter : MvxValueConverter<string, Visibility>
    {
        protected override Visibility Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return String.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
