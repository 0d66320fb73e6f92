/*
 * Bindable view of a HolidayRequest with its own Start and End, which are not read from the
 * request. TotalDays counts working days and writes the count back into Request.TotalDays on every
 * read, so reading it updates the model.
 */
using System;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Holidays;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Holidays
{
    public class HolidayRequestWrapper : MvxNotifyPropertyChanged
    {
        HolidayRequest _request;
        public HolidayRequest Request
        {
            get { return _request; }
            set
            {
                _request = value;
                RaiseAllPropertiesChanged();
            }
        }

        DateTime _start;
        public DateTime Start
        {
            get { return _start; }
            set
            {
                _start = value;
                RaisePropertyChanged(() => Start);
                RaisePropertyChanged(() => MinDate);
                RaisePropertyChanged(() => TotalDays);
            }
        }

        DateTime _end;
        public DateTime End
        {
            get { return _end; }
            set
            {
                _end = value;
                RaisePropertyChanged(() => End);
                RaisePropertyChanged(() => MaxDate);
                RaisePropertyChanged(() => TotalDays);
            }
        }

        public DateTime MinDate => Start;
        /// <summary>
        /// An unset End (DateTime.MinValue) leaves the range open by reporting DateTime.MaxValue.
        /// </summary>
        public DateTime MaxDate => End != DateTime.MinValue ? End : DateTime.MaxValue;

        public int TotalDays
        {

            get
            {
                // DateTime.MinValue and DateTime.MaxValue mark an unset date; in that case the
                // request's count is also reset to 0.
                if (Start == DateTime.MinValue || Start == DateTime.MaxValue || End == DateTime.MinValue || End == DateTime.MaxValue)
                {
                    if(Request!=null)
                        Request.TotalDays = 0;
                    return 0;
                }

                var date = Start.Date;
                var totaldays = 0;

                // Counts whole calendar dates inclusively and skips days for which
                // IsWeekendOrHolidays is true. Example: Monday to Friday with no holidays gives 5,
                // and an End before Start gives 0.
                while (date.CompareTo(End.Date) <= 0)
                {
                    if (!date.IsWeekendOrHolidays())
                        totaldays++;
                    date = date.AddDays(1);
                }
                if(Request!=null)
                    Request.TotalDays = totaldays;
                return totaldays;
            }
        }

        /// <summary>
        /// Empty when there is no request; otherwise the creation time as day.month.year
        /// hours:minutes with a 24-hour clock.
        /// </summary>
        public string CreationDate => Request?.CreationDate.ToString("dd.MM.yyyy HH:mm") ?? string.Empty;

        public HolidayRequestWrapper(HolidayRequest request)
        {
            Request = request;
        }
    }
}
