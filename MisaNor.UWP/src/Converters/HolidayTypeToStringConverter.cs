/*
 * Hands both directions of the holiday type text conversion to HolidayTypeHelper, so the display
 * text and its parsing are defined in one place. The Native class wraps the converter for XAML.
 */
using MisaNor.Core.Models.Holidays;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeHolidayTypeToStringConverter : MvxNativeValueConverter<HolidayTypeToStringConverter>
    {
    }

    public class HolidayTypeToStringConverter : MvxValueConverter<HolidayTypes, string>
    {
        protected override string Convert(HolidayTypes value, Type targetType, object parameter, CultureInfo culture)
        {
            return HolidayTypeHelper.TypeToString(value, false, false);
        }

        protected override HolidayTypes ConvertBack(string value, Type targetType, object parameter, CultureInfo culture)
        {
            return HolidayTypeHelper.StringToHolidayType(value);
        }
    }
}
