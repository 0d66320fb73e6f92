/*
 * Colours a NodaMoney amount the same way the decimal colour converter does: red when negative,
 * otherwise black, or green with a "green" parameter.
 */
using NodaMoney;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeMoneyToColorConverter : MvxNativeValueConverter<MoneyToColorConverter>
    {
    }

    public class MoneyToColorConverter : MvxValueConverter<Money, SolidColorBrush>
    {
        protected override SolidColorBrush Convert(Money money, Type targetType, object parameter, CultureInfo culture)
        {
            Color red = Color.FromArgb(255, 200, 0, 0);
            Color black = Color.FromArgb(255, 0, 0, 0);

            var str = parameter as string;
            if (str != null && str.Trim().ToLower().Equals("green"))
            {
                black = Color.FromArgb(255, 0, 200, 0);
            }

            // Only Amount is checked, so the currency plays no part; zero counts as non-negative.
            return money.Amount >= 0 ? new SolidColorBrush(black) : new SolidColorBrush(red);
        }
    }
}
