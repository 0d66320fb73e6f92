/*
 * Maps true to the path of the special favourite image asset and false to an empty string, so a
 * bound image shows the icon only when the flag is set. The Native class wraps the converter for
 * XAML.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeBoolToImageConverter : MvxNativeValueConverter<BoolToImageConverter>
    {
    }

    public class BoolToImageConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool open, Type targetType, object parameter, CultureInfo culture)
        {
            return open ? "/Assets/articles/special_favorite.png" : "";
        }
    }
}
