using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Converters
{
    /// <summary>
    /// Paints true in the app resource colour "PrineroRedBase" and false in black; a "invert"
    /// parameter, in any letter case, flips the input first.
    /// </summary>
    public class BoolToPrineroRedConverter : MvxValueConverter<bool, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var invert = parameter as string;
            if (!String.IsNullOrWhiteSpace(invert) && invert.ToLower() == "invert")
            {
                value = !value;
            }
            // The resource must exist and hold a Color, or the lookup or cast throws.
            Color color = (Color) Windows.UI.Xaml.Application.Current.Resources["PrineroRedBase"];
            return value ? new SolidColorBrush(color) : new SolidColorBrush(Colors.Black);
        }
    }
}
