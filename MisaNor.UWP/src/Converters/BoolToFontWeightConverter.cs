/*
 * Turns a bool into a font weight for XAML: true gives bold and false normal, and a string
 * parameter "invert" in any letter case flips the input first. The Native class wraps the
 * converter for UWP XAML bindings.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Text;

namespace MisaNor.UWP.Converters
{
    public class NativeBoolToFontSizeConverter : MvxNativeValueConverter<BoolToFontWeightConverter>
    {
    }

    public class BoolToFontWeightConverter : MvxValueConverter<bool, FontWeight>
    {
        protected override FontWeight Convert(bool selected, Type targetType, object parameter, CultureInfo culture)
        {
            var invert = parameter as string;
            if (!String.IsNullOrWhiteSpace(invert) && invert.ToLower() == "invert")
            {
                selected = !selected;
            }

            return selected ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
