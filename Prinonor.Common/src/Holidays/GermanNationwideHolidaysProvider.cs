using System;

namespace Prinonor.Common.Holidays
{
    /// <summary>
    /// Knows the public holidays that apply in all of Germany: New Year's Day, Good Friday,
    /// Easter Monday, Labour Day, Ascension Day, Whit Monday, German Unity Day and the two
    /// Christmas days. Holidays of single states (e.g. Epiphany or Corpus Christi) are not
    /// counted. Only the date is looked at, never the time of day.
    /// </summary>
    public class GermanNationwideHolidaysProvider
    {
        /// <summary>
        /// Days relative to Easter Sunday: Good Friday, Easter Monday, Ascension Day, Whit Monday.
        /// </summary>
        private static readonly int[] EasterOffsets = { -2, 1, 39, 50 };

        public bool IsWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public bool IsHoliday(DateTime date)
        {
            switch (date.Month * 100 + date.Day)
            {
                case 101:
                case 501:
                case 1003:
                case 1225:
                case 1226:
                    return true;
            }

            int daysFromEaster = (date.Date - GetEasterSunday(date.Year)).Days;
            return Array.IndexOf(EasterOffsets, daysFromEaster) >= 0;
        }

        /// <summary>
        /// True on weekends and nationwide holidays.
        /// </summary>
        public bool IsNonBusinessDay(DateTime date)
        {
            return IsWeekend(date) || IsHoliday(date);
        }

        /// <summary>
        /// Easter Sunday of the Gregorian calendar (anonymous Gregorian algorithm).
        /// </summary>
        private static DateTime GetEasterSunday(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int d = b / 4;
            int e = b % 4;
            int f = (b + 8) / 25;
            int g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4;
            int k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31;
            int day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }
    }
}
