/*
 * Colours a decimal amount: negative values are red, and zero and positive values are black. A
 * parameter of "green", in any letter case and with surrounding spaces, turns the non-negative
 * colour green.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeDecimalToColorConverter : MvxNativeValueConverter<DecimalToColorConverter>
    {
    }

    public class DecimalToColorConverter : MvxValueConverter<decimal, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            Color red = Color.FromArgb(255, 200, 0, 0); 
            Color black = Color.FromArgb(255, 0, 0, 0);

            var str = parameter as string;
            if (str != null && str.Trim().ToLower().Equals("green"))
            {
                black = Color.FromArgb(255, 0, 200, 0);
            }

            // Zero counts as non-negative, so 0 shows black or green, while -0.01 shows red.
            return value >= 0 ?  new SolidColorBrush(black) : new SolidColorBrush(red);
        }
    }
}
