/*
 * Maps the legend keys "green", "yellow" and "blue" to brushes. Matching is exact and
 * case-sensitive, and any other string, including null, throws.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class OrderManagementLegendColorConverter : MvxValueConverter<string, Brush>
    {
        protected override Brush Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case "green":
                    // Same green as Ok in OrderStateToColorBrushConverter, so the legend
                    // matches the order list.
                    return new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                case "yellow":
                    // The same yellow that OrderStateToColorBrushConverter uses for both delete
                    // states.
                    return new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                case "blue":
                    // The same blue that OrderStateToColorBrushConverter uses for Inserted and
                    // Updated.
                    return new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
                default:
                    throw new ArgumentOutOfRangeException("EXCEPTION", value, null);
            }
        }
    }
}
