/*
 * Edits one entry of a holiday request (its type, start and end) on top of a HolidayKindElement
 * and a BaseHolidayRequestViewModel that holds all such entries. Changing Type moves Start. With a
 * single entry it reassigns the current start; with several it jumps to the next working day after
 * the latest End of all entries. Date changes are reported to the view model, and the allowed
 * MinDate and MaxDate are fetched from it asynchronously to drive IsError.
 */
using System;
using System.Linq;
using MisaNor.Core.Calendar;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.ViewModels.Holidays;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Holidays
{
    public class HolidayKindWrapper : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// May be null, in which case most members skip their view model calls.
        /// SetStartToLatestUsedEndDate and GetValidStartAndEndDate dereference it directly.
        /// </summary>
        readonly BaseHolidayRequestViewModel _viewModel;

        bool _isDeletable;
        public bool IsDeletable
        {
            get { return _isDeletable; }
            set
            {
                _isDeletable = value;
                RaisePropertyChanged(() => IsDeletable);
            }
        }

        bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public HolidayTypes Type
        {
            get { return Element != null ? Element.Type : default(HolidayTypes); }
            set
            {
                // Element must be set. The type is stored before Start changes, so the Start
                // setter's ShowFromUntilTimes check already sees the new type. With no view model
                // or no entries, the dates are left untouched.
                Element.Type = value;

                if (_viewModel?.KindWrappers?.Count == 1)
                {
                    // Reassigning the current Start still runs its setter, which aligns End for
                    // single-day types and notifies the view model.
                    SetStartToMinDate(value, Start);
                }
                else if (_viewModel?.KindWrappers?.Count > 1)
                {
                    SetStartToLatestUsedEndDate(value);
                }

                _viewModel?.RaiseAddButtonChanged();

                RaisePropertyChanged(() => Type);
                RaisePropertyChanged(() => ShowFromUntilTimes);
                RaisePropertyChanged(() => ShowOnlineOnOvertime);
                RaisePropertyChanged(() => NeedsReason);
            }
        }

        public void SetStartToMinDate(HolidayTypes type, DateTime start)
        {
            Start = start;
            if (type == HolidayTypes.Overtime)
                End = start;
        }

        public void SetStartToLatestUsedEndDate(HolidayTypes type) //Datum vom letzten Urlaub suchen
        {
            // Takes the maximum over every entry, this one included. This is only reached with
            // more than one entry, so the sequence is never empty.
            var lastEndDate = _viewModel.KindWrappers.Max(kind => kind.End);
            DateTime getNextWorkingDateFromLastDate = GetNextWorkingDateFromLastDate(lastEndDate);
            Start = getNextWorkingDateFromLastDate;

            if (type == HolidayTypes.Overtime)
                End = getNextWorkingDateFromLastDate;
            //weitere Start und Enddaten ergeben nur Sinn wenn es kein Überstunden ist, sonst würde es Urlaub statt Überstunden aufaddieren
        }

        DateTime GetNextWorkingDateFromLastDate(DateTime lastEndDate)
        {
            // Starts the day after the last end and moves forward while the holidays provider
            // marks a day as non-business. Example: if weekends are non-business, a Friday end
            // gives the following Monday.
            var nextWorkingDate = lastEndDate.AddDays(1);
            while (CalendarComponent.HolidaysProvider.IsNonBusinessDay(nextWorkingDate))
                nextWorkingDate = nextWorkingDate.AddDays(1);

            return nextWorkingDate;
        }


        DateTime? _referenceDay;
        public DateTime? ReferenceDay
        {
            get => _referenceDay;
            set
            {
                // Only an actual change is written into Element.OverTimeReferenceDate and
                // announced; Element must be set at that point.
                if (!_referenceDay.Equals(value))
                {
                    _referenceDay = value;
                    Element.OverTimeReferenceDate = value;
                    RaisePropertyChanged("ReferenceDay");
                }
            }
        }

        public System.Collections.Generic.ICollection<HolidayTypes> TypeofHolidayTypes
        {
            // Enum.GetValues returns a HolidayTypes array, which Cast passes through unchanged and
            // which implements ICollection, so the cast holds.
            get => (System.Collections.Generic.ICollection<HolidayTypes>)((Enum.GetValues(typeof(HolidayTypes))).Cast<HolidayTypes>());
        }

        HolidayKindElement _element;
        public HolidayKindElement Element
        {
            get { return _element; }
            set
            {
                // The date-related properties read from Element, so they are announced again when
                // it is replaced.
                _element = value;
                RaisePropertyChanged(() => Element);
                RaisePropertyChanged(() => Start);
                RaisePropertyChanged(() => End);
                RaisePropertyChanged(() => MinDate);
                RaisePropertyChanged(() => NeedsReason);
            }
        }

        public DateTime Start
        {
            // Without an Element, Start reads as DateTime.MinValue and End as DateTime.MaxValue.
            get => Element?.Start ?? DateTime.MinValue;
            set
            {
                if (Element != null)
                    Element.Start = value;

                // Types without from/until times (Overtime and AgeLeisure) become single-day
                // entries with End equal to Start. That End assignment also reports to the view
                // model, so the callback runs twice.
                if (!ShowFromUntilTimes)
                    End = value;
                _viewModel?.HolidayKindWrapperDateChanged();
                RaisePropertyChanged(() => Start);
                RaisePropertyChanged(() => MinDate);
                RaisePropertyChanged(() => IsError);
            }
        }

        public DateTime End
        {
            get => Element?.End ?? DateTime.MaxValue;
            set
            {
                if (Element != null)
                    Element.End = value;
                _viewModel?.HolidayKindWrapperDateChanged();
                RaisePropertyChanged(() => End);
                RaisePropertyChanged(() => MaxDate);
                RaisePropertyChanged(() => IsError);
            }
        }

        DateTime _minDate;
        public DateTime MinDate
        {
            get { return _minDate; }
            set
            {
                _minDate = value;
                RaisePropertyChanged(() => MinDate);
                RaisePropertyChanged(() => IsError);
            }
        }

        DateTime _maxDate;
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set
            {
                _maxDate = value;
                RaisePropertyChanged(() => MaxDate);
                RaisePropertyChanged(() => IsError);
            }
        }

        /// <summary>
        /// Until GetValidStartAndEndDate assigns them, both bounds hold default(DateTime), so any
        /// End after DateTime.MinValue reads as an error.
        /// </summary>
        public bool IsError => End.CompareTo(MaxDate) > 0
                               || Start.CompareTo(MinDate) < 0;

        public bool ShowFromUntilTimes => Element != null
                                          && Type != HolidayTypes.Overtime
                                          && Type != HolidayTypes.AgeLeisure;


        public bool ShowOnlineOnOvertime => Element != null
                                            && Type == HolidayTypes.Overtime;

        public bool NeedsReason => Element != null && Type != default(HolidayTypes);

        /// <summary>
        /// Async void: the caller regains control at the await, and Type is announced again about
        /// 100 ms later.
        /// </summary>
        public async void UpdateTypeBinding()
        {
            await System.Threading.Tasks.Task.Delay(100);
            RaisePropertyChanged(() => Type); //nicht löschen wird vor allem beim Typ Überstunden benötigt.
        }

        public void MainStartAndEndChanged(DateTime start, DateTime end)
        {
            // IsError is raised at once against the current bounds and raised again after new
            // bounds arrive.
            RaisePropertyChanged(() => IsError);
            GetValidStartAndEndDate();
        }

        //current positions in Editoren
        public async void GetValidStartAndEndDate()
        {
            // The minimum is awaited before the maximum is requested. Callers cannot await
            // completion of this async void method.
            MinDate = await _viewModel.GiveMyValidStartDate(this);
            MaxDate = await _viewModel.GiveMyValidEndDate(this);
            RaisePropertyChanged(() => IsError);
            _viewModel.RaiseAddButtonChanged();
        }

        public HolidayKindWrapper(BaseHolidayRequestViewModel viewModel,
                                  HolidayTypes type,
                                  bool deletable = true)
        {
            _viewModel = viewModel;
            IsEnabled = true;
            // Element is created before Type is assigned, because the Type setter writes into it.
            Element = new HolidayKindElement(type);
            IsDeletable = deletable;
            Type = type; //Typ zum updaten nach Eigenschaftsänderungen muss extra gesetzt werden
        }
    }
}
