/*
 * Binds a bool to its negation in both directions, so ConvertBack(Convert(x)) returns x.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Prinonor.Common.MvvmCross.Converters
{
    public class BooleanInverterValueConverter : MvxValueConverter<bool, bool>
    {
        protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }

        protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            return !value;
        }
    }
}
