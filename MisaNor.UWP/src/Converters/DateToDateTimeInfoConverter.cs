/*
 * Formats a date as a two-letter weekday followed by dd.MM.yyyy. For an unset date it returns the
 * parameter text instead.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeDateToDateTimeInfoConverter : MvxNativeValueConverter<DateToDateTimeInfoConverter>
    {
    }

    public class DateToDateTimeInfoConverter : MvxValueConverter<DateTime, String>
    {
        protected override String Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            string label = "";
            string dayName = "";

            // The year-1 check covers MinValue and any time on that day. Such dates, and MaxValue,
            // show the parameter, or an empty string when there is none.
            if (value == DateTime.MinValue || value.Year == 1 || value == DateTime.MaxValue)
            {
                var valueAsString = parameter as string;
                return string.IsNullOrWhiteSpace(valueAsString) ? string.Empty : valueAsString;
            }

            label = value.ToString("dd.MM.yyyy");
            // The weekday name comes from the binding culture, so a German culture gives "Mo" for
            // Montag.
            dayName = culture.DateTimeFormat.GetDayName(value.DayOfWeek);
            dayName = dayName.Substring(0, 2);
            label = dayName + ", " + label;

            return label;
        }
    }
}
