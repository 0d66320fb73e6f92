/*
 * Formats a TimeSpan as two-digit hours and minutes.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class TimeSpanToStringConverter : MvxValueConverter<TimeSpan, string>
    {
        protected override string Convert(TimeSpan value, Type targetType, object parameter, CultureInfo culture)
        {
            // "hh" gives only the hour component, so 1 day, 2 hours and 5 minutes shows as
            // "02:05".
            var timeString = value.ToString("hh\\:mm");

            var parameterString = parameter as string;

            if (!string.IsNullOrWhiteSpace(parameterString) && parameterString.ToLower() == "totalhours")
            {
                // The "totalhours" parameter truncates TotalHours instead, so the same span shows
                // as "26:05".
                timeString = ((int)value.TotalHours).ToString("00") + ":" + value.Minutes.ToString("00");
            }

            return timeString;
        }
    }
}
