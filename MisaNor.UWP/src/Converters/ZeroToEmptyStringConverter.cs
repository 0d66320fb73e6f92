/*
 * Shows zero as an empty string and other numbers with int.ToString.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;


namespace MisaNor.UWP.Converters
{
    public class ZeroToEmptyStringConverter : MvxValueConverter<int, string>
    {
        protected override string Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == 0) ? "" : value.ToString();
        }
    }
}
