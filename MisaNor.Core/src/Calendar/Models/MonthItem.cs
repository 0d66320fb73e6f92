/*
 * Builds and holds one month's grid of days for display. The constructor marks the item as
 * loading. CalculateMonth pads the month to whole Monday-start weeks, decides whether each date is
 * selectable from the summary component's settings, and builds the weekday headers. It then
 * publishes the title, the days and IsLoading = false through the component's UI-thread call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinonor.Common.Holidays;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Calendar.Models
{
	public class MonthItem : MvxNotifyPropertyChanged
	{
		private readonly MonthSummary _summary;
		private List<CalendarDateTime> _days;
        private bool _isLoading;

        public MonthItem(DateTime date, MonthSummary summary)
		{
			_summary = summary;
			IsLoading = true;

            Date = date;
		}

		public DateTime Date { get; set; }
        public string Title { get; set; }

		public List<CalendarDateTime> Days
		{
			get
			{
				return _days;
			}
			set
			{
				_days = value;
				RaisePropertyChanged(() => Days);
			}
		}

        public List<CalendarHeader> DayHeaders { get; set; }

		/// <summary>
		/// Without a summary, each read returns a fresh default palette.
		/// </summary>
		public CalendarColors Colors => _summary != null ? _summary.Component.Colors : new CalendarColors();

		public bool IsLoading 
		{
			get
			{
				return _isLoading;
			}
			set
			{
				_isLoading = value;
				RaisePropertyChanged(() => IsLoading);
			}
		}

		public void CalculateMonth()
		{
			Int32 iterateMonth = Date.Month;
			Int32 year = Date.Year;

			DateTime startMonth = new DateTime(year, iterateMonth, 1);
			// endMonth is an exclusive bound, the first day of the next month; March 2024 gives 1
			// April.
			DateTime endMonth = startMonth.AddDays(DateTime.DaysInMonth(year, iterateMonth));

			Boolean isValidDates = _summary.Component.ValidDates != null;
			Boolean isValidDays = _summary.Component.ValidWeekDays != null;

			Int32 daysBeforeMonday = 0;
			Int32 daysUntilMonday = 0;

			// Counts back to the Monday on or before the 1st. If the 1st is a Friday, the loop
			// steps through Thursday, Wednesday and Tuesday and gives 4.
			for (DateTime toBegining = startMonth; toBegining.DayOfWeek != DayOfWeek.Monday;
				toBegining = toBegining.AddDays(-1))
			{
				daysBeforeMonday++;
			}

			// Counts forward to the next Monday, so the grid ends on a Sunday; the count is 0 when
			// the next month begins on a Monday.
			for (DateTime toEnd = endMonth; toEnd.DayOfWeek != DayOfWeek.Monday; toEnd = toEnd.AddDays(1))
			{
				daysUntilMonday++;
			}

			List<DateTime> dates = isValidDates ? _summary.Component.ValidDates : null;

			// With an explicit date list, only the weekday filter applies. The range, weekend,
			// holiday and invalid-date checks below are skipped for that list.
			if (isValidDays && dates != null)
			{
				dates = dates.Where(item => _summary.Component.ValidWeekDays.Contains(item.DayOfWeek)).ToList();
			}

			DateTime iteratedDate = startMonth.AddDays(-daysBeforeMonday);

            List<CalendarDateTime> days = new List<CalendarDateTime>();

			// The grid starts on a Monday and stops before a Monday, so days holds whole weeks:
			// 28, 35 or 42 entries.
			while (iteratedDate.Date.CompareTo(endMonth.AddDays(daysUntilMonday).Date) < 0)
			{
				Boolean isInCurrentMonth = iteratedDate.Month.Equals(iterateMonth);

				Boolean isSelectable;

				if (dates != null)
				{
					isSelectable = dates.Exists(item => item.Date.Equals(iteratedDate.Date));
				}
				else
				{
					// The range check is inclusive at both ends.
					isSelectable = iteratedDate.Date.CompareTo(_summary.Component.MinDate.Date) >= 0 &&
					               iteratedDate.Date.CompareTo(_summary.Component.MaxDate) <= 0;

					if (isSelectable && isValidDays)
					{
						isSelectable = _summary.Component.ValidWeekDays.Contains(iteratedDate.DayOfWeek);
					}

					if (isSelectable && !_summary.Component.IncludeWeekends)
					{
						isSelectable = !CalendarComponent.HolidaysProvider.IsWeekend(iteratedDate);
					}

					if (isSelectable && !_summary.Component.IncludeHolidays)
					{
						isSelectable = !CalendarComponent.HolidaysProvider.IsHoliday(iteratedDate);
					}

					// This check runs last and can turn any earlier true into false.
					if (_summary.Component.InvalidDates != null)
					{
						isSelectable = isSelectable &&
						               !_summary.Component.InvalidDates.Exists(
							               item => item.Date.Equals(iteratedDate.Date));
					}
				}

				days.Add(new CalendarDateTime(iteratedDate, isSelectable, isInCurrentMonth, _summary.Component.Colors));

				iteratedDate = iteratedDate.AddDays(1);
			}

            // The grid columns start on Monday, so these labels line up only if ShortDayHeaders is
            // listed from Monday.
            DayHeaders = _summary.Component.ShortDayHeaders.Select(
                shortDayHeader => new CalendarHeader
                {
                    BackgroundColor = _summary.Component.Colors.DayHeaderBackgroundColor,
                    Text = shortDayHeader,
                    TextColor = _summary.Component.Colors.DayHeaderTextColor
                }).ToList();

			// Days and IsLoading raise their notifications inside this callback. The Title setter
			// raises none, which IsVisible covers.
			_summary.Component.RunOnUiThread(
				() =>
				{
					Title = Date.ToString("MMMM yyyy", _summary.Component.Culture);
					Days = days;
					IsLoading = false;
					return null;
				});
		}

		/// <summary>
		/// Raises the Title notification, because Title's setter does not raise one.
		/// </summary>
		public void IsVisible()
		{
			RaisePropertyChanged(() => Title);
		}
	}
}
