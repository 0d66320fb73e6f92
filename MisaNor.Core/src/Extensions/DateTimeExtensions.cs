using System;
using System.Collections.Generic;
using System.Globalization;

using Prinonor.Common.Holidays;

namespace MisaNor.Core.Extensions
{
	public static class DateTimeExtensions
	{
		private static readonly GermanNationwideHolidaysProvider HolidaysProvider = new GermanNationwideHolidaysProvider();

		/// <summary>
		/// Prüft ob das DateTime-Objekt an einem Wochenende oder Feiertag ist
		/// </summary>
		public static bool IsWeekendOrHolidays(this DateTime dt)
		{
			// Only nationwide German holidays count; regional ones are not known to this provider.
			return HolidaysProvider.IsNonBusinessDay(dt);
		}

		public static bool IsFirstWeekdayKindOfMonth(this DateTime date, DayOfWeek day)
		{
			if (date.DayOfWeek != day)
				return false;

			// Counts matching weekdays from day 1 up to this date; 1 means this is the first such
			// weekday, e.g. Monday the 3rd after Monday the... no earlier one.
			return date.CountApperancesOfDayInMonth(day) == 1;
		}

		public static bool IsSecondWeekdayKindOfMonth(this DateTime date, DayOfWeek day)
		{
			if (date.DayOfWeek != day)
				return false;

			return date.CountApperancesOfDayInMonth(day) == 2;
		}

		public static int CountApperancesOfDayInMonth(this DateTime date, DayOfWeek day)
		{
			// Time of day is removed from both ends so the date itself is always counted.
			var i = new DateTime(date.Year, date.Month, 1).Date;
			date = date.Date;

			var count = 0;
			for (; i.CompareTo(date) <= 0; i = i.AddDays(1))
			{
				if (i.DayOfWeek == day)
					count++;
			}

			return count;
		}

		public static bool IsInRange(this DateTime date, DateTime start, DateTime end)
		{
			// Both ends are inclusive and the time of day is compared too.
			return date.CompareTo(start) >= 0 && date.CompareTo(end) <= 0;
		}

		public static string ToMonthAndYear(this DateTime date)
		{
			return date.ToString("MMMM yyyy", CultureInfo.CurrentCulture);
		}

		public static bool IsValid(this DateTime date)
		{
			// Treats any date in year 1 or year 9999 as unset, not only the exact min and max
			// values.
			return date.Year != DateTime.MinValue.Year && date.Year != DateTime.MaxValue.Year;
		}

		public static int CompareOnlyMonthAndYear(this DateTime date1, DateTime date)
		{
			var date1Converted = new DateTime(date1.Year, date1.Month, 1);
			var dateConverted = new DateTime(date.Year, date.Month, 1);

			return date1Converted.CompareTo(dateConverted);
		}

		/// <summary>
		/// Gibt das Quartal zu dem übergebenden Datum zurück
		/// </summary>
		public static int GetQuarter(this DateTime date)
		{
			// Anhand des Monats das passende Quartal ermitteln
			int month = date.Month;
			if (month <= 3)
				return 1;
			else if (month <= 6)
				return 2;
			else if (month <= 9)
				return 3;
			else
				return 4;
		}

		/// <summary>
		/// Gibt das Startdatum des Quartals im übergebenden Datum wieder
		/// </summary>
		public static DateTime GetStartOfQuarter(this DateTime date)
		{
			int quartal = GetQuarter(date);
			// Quarter 3 gives month 1 + 2*3 = 7, so July 1st.
			int startmonat = 1 + (quartal - 1) * 3;

			return new DateTime(date.Year, startmonat, 1);
		}

		/// <summary>
		/// Gibt das letzt Datum des Quartals im übergebenden Datum wieder
		/// </summary>
		public static DateTime GetEndOfQuarter(this DateTime date)
		{
			int quartal = GetQuarter(date);
			int startmonat = 1 + (quartal - 1) * 3;
			int endmonat = startmonat + 2;

			// Days in month are taken from the current year, not the date's year: for the first
			// quarter of a leap year in a common year this gives March 31 either way, since only
			// February differs.
			return new DateTime(date.Year, endmonat, DateTime.DaysInMonth(DateTime.Now.Year, endmonat));
		}

		/// <summary>
		/// Gibt die Zeitspanne des Quartals im übergebenden Datum wieder
		/// </summary>
		public static List<DateTime> GetRangeOfQuarter(this DateTime date)
		{
			return new List<DateTime>
			{
				date.GetStartOfQuarter(),
				date.GetEndOfQuarter()
			};
		}
	}
}
