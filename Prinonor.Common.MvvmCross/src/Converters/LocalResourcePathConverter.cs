/*
 * Removes the extension from strings that contain "res:" and returns every other string unchanged.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Prinonor.Common.MvvmCross.Converters
{
    public class LocalResourcePathConverter : MvxValueConverter<string, string>
    {
        protected override string Convert(string uri, Type targetType, object parameter, CultureInfo culture)
        {
            if (uri.Contains("res:"))
            {
                // IndexOf finds the first dot, so "res:icons/home.png" becomes "res:icons/home"
                // and "res:a.b.png" becomes "res:a".
                var extensionIndex = uri.IndexOf('.');
                if (!extensionIndex.Equals(-1))
                {
                    uri = uri.Substring(0, extensionIndex);
                }
            }

            return uri;
        }
    }
}
