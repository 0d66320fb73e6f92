/*
 * Visible only when the string parses to a non-zero decimal.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class ZeroToVisibilityConverter : MvxValueConverter<string, Visibility>
    {
        protected override Visibility Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal price;
            // Parsing uses the current culture; null or unparsable text leaves price at 0, so
            // "abc" is Collapsed.
            decimal.TryParse(value, out price);

            return (price != 0M) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
