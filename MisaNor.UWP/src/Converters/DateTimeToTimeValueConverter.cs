/*
 * Formats a DateTime as text. The parameter picks the layout and decides whether dates in year 1
 * or year 9999 show "n.a.".
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;

namespace MisaNor.UWP.Converters
{
    public class NativeDateTimeToTimeValueConverter : MvxNativeValueConverter<DateTimeToTimeValueConverter>
    {
    }

    public class DateTimeToTimeValueConverter : MvxValueConverter<DateTime, string>
    {
        protected override string Convert(DateTime value, Type targetType, object parameter, CultureInfo culture)
        {
            var messageStr = parameter as string;
            // This stays true, which turns year-1 and year-9999 dates into "n.a.". Only the
            // parameter "ignoreminmax", in any letter case, sets it false and lets such dates be
            // formatted normally.
            var ignoreMinMax = true;
            if (!string.IsNullOrWhiteSpace(messageStr))
            {
                ignoreMinMax = messageStr.ToLower() != "ignoreminmax";
            }

            if (ignoreMinMax &&
                (value.Year == DateTime.MinValue.Year || value.Year == DateTime.MaxValue.Year))
                return "n.a.";

            if (string.IsNullOrWhiteSpace(messageStr))
                return value.ToString("dd.MM.yyyy");

            // An "ignoreminmax" parameter, or any unknown one, falls through to the dd.MM.yyyy
            // format below.
            switch (messageStr.ToLower())
            {
                case "time":
                    // "HH" is a 24-hour clock, so 14:30 renders as "14:30".
                    return value.ToString("HH\\:mm");
                case "date":
                    // MMM takes the abbreviated month name from the current thread culture,
                    // because the culture argument is not passed to ToString.
                    return value.ToString("dd.MMM.yyyy");
                case "datetime":
                    return value.ToString("dd.MMM.yyyy HH:mm");

            }

            return value.ToString("dd.MM.yyyy");
        }
    }
}
