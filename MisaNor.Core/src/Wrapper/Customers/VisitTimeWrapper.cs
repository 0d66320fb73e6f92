/*
 * Bindable time range with a description and an editable flag. Each assignment to StartTime or
 * EndTime recomputes IsValid before raising its own notification. Clear resets both to zero, which
 * counts as valid.
 */
using System;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Customers
{
    public class VisitTimeWrapper : MvxNotifyPropertyChanged
    {
        #region Properties

        string _description;

        public string Description
        {
            get { return _description; }
            set { _description = value; RaisePropertyChanged(() => Description); }
        }

        bool _isEditable;

        public bool IsEditable
        {
            get { return _isEditable; }
            set { _isEditable = value; RaisePropertyChanged(() => IsEditable); }
        }

        bool _isValid;

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; RaisePropertyChanged(() => IsValid); }
        }

        TimeSpan _startTime;

        public TimeSpan StartTime
        {
            get { return _startTime; }
            set { _startTime = value; ValidateTimes(); RaisePropertyChanged(() => StartTime); }
        }

        TimeSpan _endTime;

        public TimeSpan EndTime
        {
            get { return _endTime; }
            set { _endTime = value; ValidateTimes(); RaisePropertyChanged(() => EndTime); }
        }

        #endregion

        #region Ctor

        public VisitTimeWrapper(string description, bool isEditable, TimeSpan startTime, TimeSpan endTime)
        {
            this.Description = description;
            this.IsEditable = isEditable;
            // Start is set before end, so with start 08:00 and end 10:00 IsValid is briefly false
            // while the end is still zero, and becomes true once EndTime is assigned.
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        #endregion

        #region Methods

        private DateTime SetUtcDateTime(DateTime dt)
        {
            // Converts a DateTime of kind Utc to local time and returns Local or Unspecified
            // values unchanged.
            return dt.Kind == DateTimeKind.Utc ? dt.ToLocalTime() : dt;
        }

        void ValidateTimes()
        {
            // Valid when the start is not later than the end, and equal times count as valid.
            // Example: 08:00 to 12:00 is valid, 12:00 to 08:00 is not, and 00:00 to 00:00 is.
            this.IsValid = StartTime.CompareTo(EndTime) <= 0
                           || (Math.Abs(StartTime.TotalHours) < double.Epsilon
                               && Math.Abs(StartTime.TotalMinutes) < double.Epsilon
                               && Math.Abs(EndTime.TotalHours) < double.Epsilon
                               && Math.Abs(EndTime.TotalMinutes) < double.Epsilon);
        }

        public void Clear()
        {
            StartTime = default;
            EndTime = default;
        }

        #endregion //Methods
    }
}
