using System;

namespace MisaNor.Core.Calendar.Events
{
    /// <summary>
    /// The date that was chosen, opened or closed in the calendar.
    /// </summary>
    public class CalendarEventArgs : EventArgs
    {
        public CalendarEventArgs(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }
    }
}
