/*
 * Carries a picked time to event handlers as a DateTime, a TimeSpan or both. Each constructor sets
 * only the values it is given and leaves the other at its default.
 */
using System;

namespace MisaNor.Core.TimePicker.Events
{
    public class TimePickerEventArgs : EventArgs
    {
        public DateTime Time { get; set; }
        public TimeSpan TimeSpan { get; set; }

        public TimePickerEventArgs(DateTime time)
        {
            Time = time;
        }

        public TimePickerEventArgs(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimePickerEventArgs(DateTime time, TimeSpan timeSpan)
        {
            Time = time;
            TimeSpan = timeSpan;
        }
    }
}
