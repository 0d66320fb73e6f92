/*
 * Bridges DateTime view-model values and DateTimeOffset controls in both directions. The minimum
 * value is treated as unset and replaced by the current time.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI.Popups;

namespace MisaNor.UWP.Converters
{
    public class NativeDateTimeToDateTimeOffsetValueConverter : MvxNativeValueConverter<DateTimeToDateTimeOffsetValueConverter>
    {
    }

    public class DateTimeToDateTimeOffsetValueConverter : MvxValueConverter<DateTime, DateTimeOffset>
    {
        protected override DateTimeOffset Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var tmpValue = value;
                if (tmpValue == DateTime.MinValue) tmpValue = DateTime.Now;
               
                // The offset follows the DateTime's Kind: local and unspecified values take the
                // local offset, and UTC values take zero. Any exception yields
                // DateTimeOffset.MinValue.
                return new DateTimeOffset(tmpValue);
            }
            catch (Exception)
            {
                return DateTimeOffset.MinValue;
            }
        }

        protected override DateTime ConvertBack(DateTimeOffset value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var tmpValue = value;
                if (tmpValue == DateTimeOffset.MinValue) tmpValue = DateTimeOffset.Now;

                // Reading .DateTime drops the offset and returns the stored clock time with Kind
                // unspecified.
                return tmpValue.DateTime;
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }
    }
}
