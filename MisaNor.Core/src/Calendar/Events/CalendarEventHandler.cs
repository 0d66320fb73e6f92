/*
 * Delegate for calendar events that receives only the event arguments, with no sender.
 */
using MisaNor.Core.Calendar.Events;

namespace MisaNor.Core.Calendar.Events
{
    public delegate void CalendarEventHandler(CalendarEventArgs args);
}
