/*
 * Turns a System.Drawing.Color from shared code into a UWP SolidColorBrush for XAML bindings.
 */
using MvvmCross.Converters;
using System;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Calendar.Converters
{
    public class MvxColorConverter : MvxValueConverter<System.Drawing.Color, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(System.Drawing.Color color, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Each channel, alpha included, is copied across, so transparency carries over.
            var uwpcolor = Color.FromArgb(color.A, color.R, color.G, color.B);

            return new SolidColorBrush(uwpcolor);
        }
    }
}
