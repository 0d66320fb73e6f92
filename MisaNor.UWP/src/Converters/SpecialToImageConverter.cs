/*
 * Builds an asset path from the special code, so "x" gives "/Assets/articles/special_x.png"; a
 * blank code returns null.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class SpecialToImageConverter : MvxValueConverter<string,string>
    {
        protected override string Convert(string special, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(special) ? null : $"/Assets/articles/special_{special}.png";
        }
    }
}
