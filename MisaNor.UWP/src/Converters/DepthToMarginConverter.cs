/*
 * Indents an item by its depth: each level adds 10 units of left margin, so depth 3 gives
 * Thickness(30, 0, 0, 0). A negative depth gives a negative margin.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Xaml;

namespace MisaNor.UWP.Converters
{
    public class NativeDepthToMarginConverter : MvxNativeValueConverter<DepthToMarginConverter>
    {
    }

    public class DepthToMarginConverter : MvxValueConverter<int, Thickness>
    {
        protected override Thickness Convert(int value, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(value * 10, 0, 0, 0);
        }
    }
}
