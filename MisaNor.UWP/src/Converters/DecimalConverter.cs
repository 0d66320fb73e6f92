/*
 * Two-way binding between a decimal and its text.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeDecimalConverter : MvxNativeValueConverter<DecimalConverter>
    {
    }

    public class DecimalConverter : MvxValueConverter<decimal, string>
    {
        protected override string Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            // Formats with the current culture rather than the culture argument.
            return value.ToString();
        }

        protected override decimal ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Also parses with the current culture; text that is not a number makes Decimal.Parse
            // throw.
            return Decimal.Parse(value);
        }
    }
}
