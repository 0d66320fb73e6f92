/*
 * Returns whatever Path.GetFileNameWithoutExtension from Prinonor.Common.IO gives for the bound
 * string.
 */
using System;
using System.Globalization;
using Prinonor.Common.IO;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;

namespace MisaNor.UWP.Converters
{
    public class TrimFileNameConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
        {
            // Path here comes from Prinonor.Common.IO, not System.IO.
            return Path.GetFileNameWithoutExtension(value);
        }
    }
}
