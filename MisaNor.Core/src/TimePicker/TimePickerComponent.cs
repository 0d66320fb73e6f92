/*
 * Base for a platform time picker that keeps the current Time and TimeSpan together with display
 * settings. ShowTimePicker builds a TimePickerDateTime from TimeSpan and remembers the current
 * values. CloseTimePicker then either restores those values on cancel or reads new ones from the
 * columns, drops the column model and notifies the handler. ShowTimePicker must run before
 * CloseTimePicker.
 */
using System;
using System.Globalization;
using Prinonor.Common.Debugging;
using MisaNor.Core.TimePicker.Events;
using MisaNor.Core.TimePicker.Models;
using MisaNor.Core.TimePicker.Models.Time;
using MvvmCross.ViewModels;

namespace MisaNor.Core.TimePicker
{
    public abstract class TimePickerComponent : MvxNotifyPropertyChanged, ITimePicker
    {
        public CultureInfo Culture { get; set; }
        public DateTime Time { get; set; }
        public TimeSpan TimeSpan { get; set; }

        public TimePickerColors Colors { get; set; }
        public TimePickerStrings Strings { get; set; }

        public bool ShowSeconds { get; set; }
        public bool ShowMinutes { get; set; }
        public bool ShowHours { get; set; }

        public TimePickerDateTime TimePickerDateTime { get; set; }
        public TimePickerEventHandler ValueChanged { get; set; }
        public DockedOptions DockedOptions { get; set; }

        public bool Include24Hours { get; set; }

        public string HeaderText { get; set; }

        private DateTime _oldTimeValue; //needed for undoing not accepted values
        private TimeSpan _oldTimeSpanValue; //needed for undoing not accepted values

        protected TimePickerComponent()
        {
            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            Time = DateTime.Now.Date;
            Colors = new TimePickerColors();
            Strings = new TimePickerStrings();
            ShowSeconds = true;
            ShowMinutes = true;
            ShowHours = true;
            Culture = CultureInfo.CurrentCulture;
            DockedOptions = DockedOptions.DockedBottom;
            Include24Hours = false;
            // Time is midnight at this point, so the starting span is zero.
            TimeSpan = Time.TimeOfDay;
            HeaderText = string.Empty;
        }

        /// <summary>
        /// On cancel, both values go back to what ShowTimePicker saved. Otherwise they are read
        /// from the columns, and ValueChanged, if set, receives them. The column model is discarded
        /// in both cases, and the result is logged in Culture's long-time format "T".
        /// </summary>
        public virtual void CloseTimePicker(bool cancel = false)
        {
            Time = cancel ? _oldTimeValue : TimePickerDateTime.GetTime();
            TimeSpan = cancel ? _oldTimeSpanValue : TimePickerDateTime.GetTimeSpan();
            TimePickerDateTime = null;

            Logger.Log(Time.ToString("T", Culture));

            if (!cancel && ValueChanged != null)
            {
                ValueChanged(new TimePickerEventArgs(Time, TimeSpan));
            }
        }

        /// <summary>
        /// The columns start from TimeSpan, not Time. The handler passed here replaces any earlier
        /// one, and passing none clears it.
        /// </summary>
        public virtual void ShowTimePicker(TimePickerEventHandler valueChanged = null)
        {
            TimePickerDateTime = new TimePickerDateTime(ShowHours, ShowMinutes, ShowSeconds, Colors, TimeSpan,
                Include24Hours);
            _oldTimeValue = Time;
            _oldTimeSpanValue = TimeSpan;
            ValueChanged = valueChanged;
        }
    }
}
