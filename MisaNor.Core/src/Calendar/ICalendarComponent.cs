using System;
using System.Collections.Generic;
using MisaNor.Core.Calendar.Events;
using MisaNor.Core.Calendar.Models;
using CalMonth = MisaNor.Core.Calendar.Models.MonthSummary;
using MisaNor.Core.Calendar.Resources;
using System.Threading.Tasks;
using S = System.Collections.ObjectModel;

namespace MisaNor.Core.Calendar
{
    /// <summary>
    /// Contract for a platform calendar picker. Dates are limited by MinDate and MaxDate, by
    /// InvalidDates and ValidDates, and by the weekday and holiday settings.
    /// </summary>
    public interface ICalendarComponent
    {
        /// <summary>
        /// Calendar closed delegate.
        /// </summary>
        CalendarEventHandler CalendarClosed { get; set; }

        /// <summary>
        /// Calendar opened delegate.
        /// </summary>
        CalendarEventHandler CalendarOpened { get; set; }

        System.Globalization.CultureInfo Culture { get; set; }

        List<string> ShortDayHeaders { get; }

        List<string> DayHeaders { get; }

        /// <summary>
        /// Minimum date that can be.
        /// </summary>
        DateTime MinDate { get; set; }
        /// <summary>
        /// Max date that can be
        /// </summary>
        DateTime MaxDate { get; set; }
        /// <summary>
        /// Enables "Now" button to set the current date.
        /// </summary>
        bool NowEnabled { get; }

        /// <summary>
        /// The currently selected date.
        /// </summary>
        DateTime Date { get; set; }
        /// <summary>
        /// Days that cannot be set.
        /// </summary>
        List<DateTime> InvalidDates { get; set; }

        /// <summary>
        /// Days that can be set.
        /// </summary>
        List<DateTime> ValidDates { get; set; }

        /// <summary>
        /// Include weekends in the calendar.
        /// </summary>
        bool IncludeWeekends { get; set; }
        
        /// <summary>
        /// Include holidays in the calendar .
        /// </summary>
        bool IncludeHolidays { get; set; }

        /// <summary>
        /// Close with value changes.
        /// </summary>
        bool CloseWhenValueChanges { get; set; }
        /// <summary>
        /// How it will be opened.
        /// </summary>
        DockedOptions DockedOptions { get; set; }

        /// <summary>
        /// Colors definition for the calendar.
        /// </summary>
        Models.CalendarColors Colors { get; set; }

        /// <summary>
        /// Quantity of months to include in calendar list.
        /// </summary>
        int LivingMonths { get; set; }

        /// <summary>
        /// The quantity of items that need to be in a summary "block".
        /// </summary>
        int ItemsPerSummary { get; set; }

        /// <summary>
        /// Month summaries bound to the view. They are grown or replaced when the calendar swipes
        /// or loads lazily.
        /// </summary>
        S.ObservableCollection<CalMonth> Months { get; set; }

        bool FillWithEmptyElements { get; set; }

        CalendarStrings CalendarStrings { get; set; }

        bool LazyLoading { get; set; }

        /// <summary>
        /// Workdays where the calendar will activate day.
        /// </summary>
        List<DayOfWeek> ValidWeekDays { get; set; }

        /// <summary>
        /// The date the calendar shows when it is opened.
        /// </summary>
        DateTime DateByOpening { get; set; }
        Task<int> CalculateMonthItems(DateTime date);
        void SwipeLeft();
        void SwipeRight();
        void SelectItem(CalendarDateTime item);
        Task<int> GetSummaryIndexByDate(DateTime date);
        Task SummaryIsVisible(int index);
        /// <summary>
        /// The optional callback receives the value changes made while the calendar is open.
        /// </summary>
        void ShowCalendar(CalendarEventHandler valueChanged = null);
        void CloseCalendar();
        /// <summary>
        /// Runs the function on the UI thread, so callers can touch view state from background
        /// tasks.
        /// </summary>
        Task RunOnUiThread(Func<object> func);
    }
}
