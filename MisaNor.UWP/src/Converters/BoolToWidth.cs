/*
 * Gives an element width from a bool: true yields the open width and false yields 0, which
 * collapses the element.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class NativeBoolToWidthConverter : MvxNativeValueConverter<BoolToWidthConverter>
    {
    }

    public class BoolToWidthConverter : MvxValueConverter<bool, double>
    {
        protected override double Convert(bool open, Type targetType, object parameter, CultureInfo culture)
        {
            var key = parameter as string;
            // Without a parameter the open width is 100; a parameter names an app resource, which
            // must hold a double or the cast throws.
            var width = 100d;
            if (!string.IsNullOrWhiteSpace(key))
            {
                width = (double) Windows.UI.Xaml.Application.Current.Resources[key];
            }

            return open ? width : 0;
        }
    }
}
