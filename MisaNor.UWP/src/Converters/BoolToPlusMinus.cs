/*
 * Shows "-" for an open (true) item and "+" for a closed one, as expand and collapse marker text.
 * The Native class wraps the converter for XAML bindings.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeBoolToPlusMinusConverter : MvxNativeValueConverter<BoolToPlusMinusConverter>
    {
    }

    public class BoolToPlusMinusConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool open, Type targetType, object parameter, CultureInfo culture)
        {
            return open ? "-" : "+";
        }
    }
}
