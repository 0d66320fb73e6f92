/*
 * Negates a bool for bindings, for example to enable a control while a flag is false. Only the
 * forward direction is overridden.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeInvertBooleanConverter : MvxNativeValueConverter<InvertBooleanConverter>
    {
    }

    public class InvertBooleanConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
