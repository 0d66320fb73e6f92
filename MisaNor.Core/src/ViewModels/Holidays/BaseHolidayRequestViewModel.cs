/*
 * Shared base for holiday request screens. It holds the request being edited (RequestWrapper) and
 * its ordered list of holiday-kind segments (KindWrappers), and works out each segment's allowed
 * dates from its neighbours. A segment may start no earlier than the day after the previous one
 * ends, or the request start for the first segment. It may end no later than the day before the
 * next one starts, or the request end for the last segment. After a date edit,
 * HolidayKindWrapperDateChanged has every wrapper refresh its dates and re-raises
 * AddButtonEnabled; other helpers switch IsEnabled on the segments.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Holidays;
using Prinonor.MvvmCross.Plugins.Popup;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Holidays
{
    public class BaseHolidayRequestViewModel : BaseNavigationViewModel
    {
        protected readonly IHolidayService HolidayService;
        private bool _isUserAdmin;

        public bool IsUserAdmin
        {
            get => _isUserAdmin;
            set
            {
                _isUserAdmin = value;
                RaisePropertyChanged(() => IsUserAdmin);
            }
        }

        private HolidayRequestWrapper _requestWrapper;

        public bool AddButtonEnabled
        {
            get
            {
                var kindWrapper = KindWrappers?.LastOrDefault();
                // True only when the last segment has valid Start and End and its End date is
                // strictly before the request's End date, so room remains for another segment;
                // e.g. request ends on the 10th and the last segment ends on the 8th gives true,
                // ending on the 10th gives false; a null or empty list gives false.
                return kindWrapper != null && kindWrapper.Start.IsValid() && kindWrapper.End.IsValid() && kindWrapper.End.Date.CompareTo(RequestWrapper.End.Date) < 0;
            }
        }

        public User CurrentUser => UserService?.CurrentUser;

        public HolidayRequestWrapper RequestWrapper
        {
            get => _requestWrapper;
            set
            {
                _requestWrapper = value;
                RaisePropertyChanged(() => RequestWrapper);
            }
        }

        private ObservableCollection<HolidayKindWrapper> _kindWrappers;

        public ObservableCollection<HolidayKindWrapper> KindWrappers
        {
            get => _kindWrappers;
            set
            {
                _kindWrappers = value;
                RaisePropertyChanged(() => KindWrappers);
            }
        }

        public BaseHolidayRequestViewModel(IPopupCreator popupCreator, IUserService userService, IHolidayService holidayService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            HolidayService = holidayService;
        }


        /// <summary>
        /// Runs on a task and returns the latest end date allowed for the given segment, with
        /// DateTime.MaxValue meaning no limit.
        /// </summary>
        public Task<DateTime> GiveMyValidEndDate(HolidayKindWrapper holidayKindWrapper)
        {
            return Task.Factory.StartNew(() =>
            {
                if (KindWrappers == null || !KindWrappers.Any())
                {
                    return DateTime.MaxValue;
                }

                var i = KindWrappers.IndexOf(holidayKindWrapper);
                // A wrapper not in the list gets no limit rather than an error.
                if (i < 0)
                {
                    return DateTime.MaxValue;
                }

                // The last segment is bounded by the request's own end date.
                if (i == KindWrappers.Count - 1)
                    return RequestWrapper.End;

                var nextWrapper = KindWrappers[i + 1];
                // A following segment whose Start is still DateTime.MinValue has no date yet, so
                // it sets no limit; e.g. next starts on the 15th, so this one may end on the 14th
                // at the latest.
                return nextWrapper != null && nextWrapper.Start != DateTime.MinValue ? nextWrapper.Start.AddDays(-1).Date : DateTime.MaxValue;
            });
        }

        /// <summary>
        /// Runs on a task and returns the earliest start date allowed for the given segment, with
        /// DateTime.MinValue meaning no limit.
        /// </summary>
        public Task<DateTime> GiveMyValidStartDate(HolidayKindWrapper holidayKindWrapper)
        {
            return Task.Factory.StartNew(() =>
            {
                if (KindWrappers == null || !KindWrappers.Any())
                {
                    return DateTime.MinValue;
                }

                var i = KindWrappers.IndexOf(holidayKindWrapper);
                if (i < 0)
                {
                    return DateTime.MinValue;
                }

                if (i == 0)
                    return RequestWrapper.Start;

                var previousWrapper = KindWrappers[i - 1];
                // A previous End still at DateTime.MaxValue means that segment has no end yet;
                // e.g. previous ends on the 5th, so this one may start on the 6th at the earliest.
                return previousWrapper != null && previousWrapper.End != DateTime.MaxValue ? previousWrapper.End.AddDays(1).Date : DateTime.MinValue;
            });
        }

        /// <summary>
        /// Call after any segment date changes, because one edit moves its neighbours' limits and
        /// whether another segment can be added.
        /// </summary>
        public void HolidayKindWrapperDateChanged()
        {
            if (KindWrappers == null || !KindWrappers.Any())
                return;

            foreach (var wrapper in KindWrappers)
            {
                wrapper.GetValidStartAndEndDate();
            }
            RaisePropertyChanged(() => AddButtonEnabled);
        }

        public void ShowPdfError(string fileName)
        {
            PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", $"Das PDF mit dem Namen {fileName} konnte nicht gefunden werden."));
        }

        public void RaiseAddButtonChanged()
        {
            RaisePropertyChanged(() => AddButtonEnabled);
        }

        /// <summary>
        /// Locks every segment; KindWrappers must not be null here.
        /// </summary>
        public void DisableWrapperEditing()
        {
            foreach (var holidayKindWrapper in KindWrappers)
            {
                holidayKindWrapper.IsEnabled = false;
            }
        }

        /// <summary>
        /// Locks all segments except the last, which stays as it was; an empty list leaves the loop
        /// with nothing to do.
        /// </summary>
        public void DisableWrapperEditingButNotForLastItem()
        {
            for (var i = 0; i < KindWrappers.Count - 1; i++)
            {
                var holidayKindWrapper = KindWrappers[i];
                holidayKindWrapper.IsEnabled = false;
            }
        }

        public void MakeWrapperEditableIfOnlyOneInList()
        {
            // Acts only when exactly one segment exists; a null list also returns here.
            if (KindWrappers?.Count != 1)
                return;

            foreach (var holidayKindWrapper in KindWrappers)
            {
                holidayKindWrapper.IsEnabled = true;
            }
        }
    }
}
