/*
 * Upper-cases the text using the current culture; a null value throws.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class StringToUppercaseConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToUpper();
        }
    }
}
