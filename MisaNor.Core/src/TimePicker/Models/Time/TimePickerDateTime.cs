/*
 * Holds the three picker columns and turns their selections into a result. Each constructor builds
 * Hours, Minutes and Seconds from a start value, subscribes to hour selection changes and then
 * fills every column's values. When the selected hour reaches 24, the minute and second columns
 * are reduced to a single 0 so the span stops at exactly 24 hours; moving away from 24 restores
 * their full ranges. GetTime and GetTimeSpan add up only the columns whose Show flag is set.
 */
using System;
using MvvmCross.ViewModels;
using System.ComponentModel;

namespace MisaNor.Core.TimePicker.Models.Time
{
    public class TimePickerDateTime : MvxNotifyPropertyChanged
    {
        public bool ShowSeconds { get; set; }
        public bool ShowMinutes { get; set; }
        public bool ShowHours { get; set; }

        /// <summary>
        /// Base date for GetTime. Both constructors set it to midnight of the current day.
        /// </summary>
        private DateTime _time;

        private BaseTime _hours;
        private BaseTime _minutes;
        private BaseTime _seconds;

        public BaseTime Hours
        {
            get => _hours;
            set
            {
                _hours = value;
                RaisePropertyChanged(() => Hours);
            }
        }

        public BaseTime Minutes
        {
            get => _minutes;
            set
            {
                _minutes = value;
                RaisePropertyChanged(() => Minutes);
            }
        }

        public BaseTime Seconds
        {
            get => _seconds;
            set
            {
                _seconds = value;
                RaisePropertyChanged(() => Seconds);
            }
        }


        /// <summary>
        /// Hour that was selected at the previous change, with -1 meaning no change has been seen
        /// yet. It tells when the hour leaves 24, so the minute and second columns can be refilled.
        /// </summary>
        private int _oldHourValue = -1;

        public TimePickerDateTime(bool showHours, bool showMinutes, bool showSeconds,
            TimePickerColors colors, DateTime startTime)
        {
            ShowHours = showHours;
            ShowMinutes = showMinutes;
            ShowSeconds = showSeconds;

            // A DateTime hour is 0 to 23, so the column is built without the 24 entry.
            Hours = new Hours(colors, startTime.Hour, false);
            Hours.PropertyChanged += HoursOnPropertyChanged;

            Minutes = new Minutes(colors, startTime.Minute);
            Seconds = new Seconds(colors, startTime.Second);

            Hours.InitValues();
            Minutes.InitValues();
            Seconds.InitValues();

            _time = DateTime.Now.Date;
        }

        public TimePickerDateTime(bool showHours, bool showMinutes, bool showSeconds,
            TimePickerColors colors, TimeSpan startTimeSpan, bool include24Hours = false)
        {
            ShowHours = showHours;
            ShowMinutes = showMinutes;
            ShowSeconds = showSeconds;

            // TotalHours is truncated, e.g. a span of 1 h 30 min selects hour 1, and the 30 comes
            // from the Minutes component.
            Hours = new Hours(colors, (int) startTimeSpan.TotalHours, include24Hours);
            Hours.PropertyChanged += HoursOnPropertyChanged;

            Minutes = new Minutes(colors, startTimeSpan.Minutes);
            Seconds = new Seconds(colors, startTimeSpan.Seconds);

            Hours.InitValues();
            Minutes.InitValues();
            Seconds.InitValues();

            _time = DateTime.Now.Date;
        }

        private void HoursOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only reacts to a property named SelectedValue or SelectedItem, ignoring case. BaseTime raises
            // "SelectedItem" when the selection changes.
            if (!e.PropertyName.ToLower().Equals("selectedvalue") && !e.PropertyName.ToLower().Equals("selecteditem"))
                return;

            // At hour 24, minutes and seconds are limited to 0. Coming back from 24 (e.g. 24 to
            // 23) refills them to 0 to 59, and any other change leaves them untouched.
            if (Hours.SelectedValue >= 24)
            {
                Minutes.Set24HoursValue();
                Seconds.Set24HoursValue();
            }
            else if (_oldHourValue >= 24)
            {
                Minutes.InitValues();
                Seconds.InitValues();
            }

            _oldHourValue = Hours.SelectedValue;
        }

        /// <summary>
        /// The selected values are added to a copy of _time, so repeated calls give the same result.
        /// </summary>
        public DateTime GetTime()
        {
            var time = _time;

            if (ShowSeconds)
            {
                time = time.AddSeconds(Seconds.SelectedValue);
            }

            if (ShowMinutes)
            {
                time = time.AddMinutes(Minutes.SelectedValue);
            }

            if (ShowHours)
            {
                // Example: hours 14, minutes 5 and seconds 30 on today's date give 14:05:30 today.
                // A hidden column contributes nothing.
                time = time.AddHours(Hours.SelectedValue);
            }

            return time;
        }

        /// <summary>
        /// Sums the shown columns into a span that starts from zero. Hour 24 with 0 minutes and 0
        /// seconds gives a span of exactly one day.
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            var time = TimeSpan.FromHours(0);

            if (ShowSeconds)
            {
                time += TimeSpan.FromSeconds(Seconds.SelectedValue);
            }

            if (ShowMinutes)
            {
                time += TimeSpan.FromMinutes(Minutes.SelectedValue);
            }

            if (ShowHours)
            {
                time += TimeSpan.FromHours(Hours.SelectedValue);
            }

            return time;
        }
    }
}
