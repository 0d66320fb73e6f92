/*
 * Hides an element when the text is exactly "gelöschter". The comparison is ordinal and
 * case-sensitive, and a null value throws.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class SyncStateTypeToVisibilityConverter : MvxValueConverter<string, Visibility>
    {
        protected override Visibility Convert(string value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return value.Equals("gelöschter") ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
