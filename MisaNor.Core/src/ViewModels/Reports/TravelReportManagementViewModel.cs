/*
 * Loads the travel reports for the current scope, drops out-of-band reports that have not finished
 * syncing, and exposes the result as a replaceable collection. That collection can be
 * column-sorted, searched and filtered. Init seeds one FilterFunctions instance with the loaded
 * list; search text and filter lists then both pass through FilterAndSearch, which writes a new
 * collection. The four column commands share IsAscending and four selection flags: a first click
 * selects a column, and each later click on the same column sorts it and flips the direction.
 * Search text and filters are saved to the state bundle. Search text restored while loading is
 * held in _lcSearchString until Init can apply it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Reports
{
    public class TravelReportManagementViewModel : BaseNavigationViewModel
    {
        #region Properties

        public string ColorBlue => "blue";

        /// <summary>
        /// Has no backing field of its own, so FilterAndSearch raises its change by hand after
        /// every filter pass.
        /// </summary>
        public bool FiltersVisible => Filters != null && Filters.Count > 0;

        public List<BaseFilter<TravelReport>> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }


        /// <summary>
        /// Sorting and filtering always assign a new collection rather than changing this one in
        /// place. The setter also raises ShowEmptyTravelReportWrapperNote because that value
        /// depends on this one.
        /// </summary>
        public ObservableCollection<TravelReport> TravelReportWrappers
        {
            get => _travelReportWrappers;
            set
            {
                _travelReportWrappers = value;
                RaisePropertyChanged(() => TravelReportWrappers);
                RaisePropertyChanged(() => ShowEmptyTravelReportWrapperNote);
            }
        }

        /// <summary>
        /// Stays false while loading. Init raises it again after clearing IsLoading so the note
        /// matches the loaded list.
        /// </summary>
        public bool ShowEmptyTravelReportWrapperNote => !IsLoading && ((TravelReportWrappers == null) || TravelReportWrappers.Count == 0);

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        public SynchronizationStatus[] SyncStateTypes => _syncStateTypes;

        public string[] SyncStateDescription => _syncStateDescription;

        /// <summary>
        /// Shared by all four columns and flipped only when the already-selected column is clicked
        /// again. Selecting a new column leaves it as it is. For example, if a date sort left it
        /// true, the first sort on a newly selected state column goes descending.
        /// </summary>
        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                _isAscending = value;
                RaisePropertyChanged(() => IsAscending);
            }
        }

        public bool IsDateSelected
        {
            get => _isDateSelected;
            set
            {
                _isDateSelected = value;
                RaisePropertyChanged(() => IsDateSelected);
            }
        }

        public bool IsStateSelected
        {
            get => _isStateSelected;
            set
            {
                _isStateSelected = value;
                RaisePropertyChanged(() => IsStateSelected);
            }
        }

        public bool IsDaySelected
        {
            get => _isDaySelected;
            set
            {
                _isDaySelected = value;
                RaisePropertyChanged(() => IsDaySelected);
            }
        }

        public bool IsDistrictSelected
        {
            get => _isDistrictSelected;
            set
            {
                _isDistrictSelected = value;
                RaisePropertyChanged(() => IsDistrictSelected);
            }
        }

        /// <summary>
        /// Parallel arrays: the description at each index belongs to the status at the same index.
        /// </summary>
        private readonly SynchronizationStatus[] _syncStateTypes = { SynchronizationStatus.Inserted, SynchronizationStatus.Pending };
        private readonly string[] _syncStateDescription = { SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Inserted), SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Pending) };

        #endregion

        #region private variables 

        private readonly ITravelReportService _reportService;
        private FilterFunctions<TravelReport> _filterFunctions;
        private List<BaseFilter<TravelReport>> _filters;
        private ObservableCollection<TravelReport> _travelReportWrappers;
        private string _searchString;
        private bool _isAscending;
        private bool _isDateSelected;
        private bool _isStateSelected;
        private bool _isDaySelected;
        private bool _isDistrictSelected;
        /// <summary>
        /// Holds search text restored from the bundle so that Init can reapply it once data has
        /// loaded.
        /// </summary>
        private string _lcSearchString;

        #endregion

        #region private commands

        private MvxCommand _onNewSingleReportViewClickCommand;
        private IMvxCommand _filterCommand;
        private MvxCommand _clickDateCommand;
        private MvxCommand _clickStateCommand;
        private MvxCommand _clickDayCommand;
        private MvxCommand _clickDistrictCommand;

        #endregion

        public TravelReportManagementViewModel(ITravelReportService reportService, IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _reportService = reportService;
            Title = "Reiseberichte";
        }

        /// <summary>
        /// Being async void, callers cannot await it. IsLoading is set for the whole load and
        /// cleared at the end.
        /// </summary>
        public async void Init()
        {
            IsLoading = true;
            User activeUser = null;
            // In sales manager mode only the selected minor user's reports are requested.
            // Otherwise null is passed to the service.
            if (UserService.IsSalesManagerModeActive)
            {
                activeUser = UserService.CurrentMinorUser;
            }
            var list = await _reportService.GetAllTravelReports(activeUser);
            await _reportService.LoadCreatingUserForTravelReports(list);
            // Keeps every report that is not out of band, and out-of-band reports only when
            // SyncStatus is Ok. An out-of-band report still Pending is dropped.
            list = list.Where(item => (!item.OutOfBands) || (item.OutOfBands && item.SyncStatus == SynchronizationStatus.Ok)).ToList();
            // Newest date first; reports on the same date are ordered by ascending CreatingUserId.
            list = list.OrderByDescending(item => item.Date).ThenBy(item => item.CreatingUserId).ToList();
            if (list != null)
            {
                TravelReportWrappers = list.ToObservableCollection();
            }

            if (_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<TravelReport>();
            }
            // The same helper instance is reused on later Init calls, for example after
            // DeselectMinorUser, and re-seeded with the new list.
            _filterFunctions.SetUnfilteredItems(TravelReportWrappers);

            // The first load starts with no filters. On later loads, filters that already exist
            // (such as those restored by ReloadFromBundle) are applied to the fresh data.
            if (Filters == null)
            {
                Filters = new List<BaseFilter<TravelReport>>();
            }
            else
            {
                ApplyFilter(Filters);
            }

            // Search text that ReloadFromBundle could not apply during loading is applied here,
            // after the data exists.
            if (!string.IsNullOrWhiteSpace(_lcSearchString))
            {
                DoFilterCommand(_lcSearchString);
                SearchString = _lcSearchString;
            }

            IsLoading = false;
            RaisePropertyChanged(() => ShowEmptyTravelReportWrapperNote);
        }

        #region Commands

        /// <summary>
        /// Leaving minor-user selection reloads the list for the scope that is now active.
        /// </summary>
        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();
            Init();
        }

        public ICommand OnNewSingleReportViewClickCommand
        {
            get
            {
                // Each command is created on first access and then cached for later reads.
                _onNewSingleReportViewClickCommand = _onNewSingleReportViewClickCommand ?? new MvxCommand(ShowNewSingleReportsViewCommand);
                return _onNewSingleReportViewClickCommand;
            }
        }

        private void ShowNewSingleReportsViewCommand()
        {
            ShowViewModel<TravelReportDetailViewModel>();
        }

        public IMvxCommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        /// <summary>
        /// Before Init has created the helper, the key is not stored, and FilterAndSearch returns
        /// without changing the list.
        /// </summary>
        private void DoFilterCommand(string key)
        {
            if (_filterFunctions != null) _filterFunctions.ActiveSearchString = key;
            FilterAndSearch();
        }

        public ICommand ClickDateCommand
        {
            get
            {
                _clickDateCommand = _clickDateCommand ?? new MvxCommand(DoClickDateCommand);
                return _clickDateCommand;
            }
        }

        /// <summary>
        /// When the date column is not yet selected, a click only marks it selected and leaves the
        /// order as it is. On a later click, for example with IsAscending false, it becomes true
        /// and the list is re-sorted oldest date first.
        /// </summary>
        private void DoClickDateCommand()
        {
            if (IsDateSelected)
            {
                if (TravelReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    TravelReportWrappers = TravelReportWrappers.OrderByDescending(trw => trw.Date).ToList().ToObservableCollection();
                }
                else
                {
                    IsAscending = true;
                    TravelReportWrappers = TravelReportWrappers.OrderBy(trw => trw.Date).ToList().ToObservableCollection();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsDateSelected = true;
            }
        }

        public ICommand ClickStateCommand
        {
            get
            {
                _clickStateCommand = _clickStateCommand ?? new MvxCommand(DoClickStateCommand);
                return _clickStateCommand;
            }
        }

        private void DoClickStateCommand()
        {
            if (IsStateSelected)
            {
                if (TravelReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    // Orders by the enum's underlying value, not by its description text.
                    TravelReportWrappers = TravelReportWrappers.OrderByDescending(trw => trw.SyncStatus).ToList().ToObservableCollection();
                }
                else
                {
                    IsAscending = true;
                    TravelReportWrappers = TravelReportWrappers.OrderBy(trw => trw.SyncStatus).ToList().ToObservableCollection();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsStateSelected = true;
            }
        }

        public ICommand ClickDayCommand
        {
            get
            {
                _clickDayCommand = _clickDayCommand ?? new MvxCommand(DoClickDayCommand);
                return _clickDayCommand;
            }
        }

        private void DoClickDayCommand()
        {
            if (IsDaySelected)
            {
                if (TravelReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    // Sorts by weekday only, using DayOfWeek values Sunday (0) through Saturday
                    // (6). The date and week are ignored, so every Monday groups together.
                    TravelReportWrappers = TravelReportWrappers.OrderByDescending(trw => trw.Date.DayOfWeek).ToList().ToObservableCollection();
                }
                else
                {
                    IsAscending = true;
                    TravelReportWrappers = TravelReportWrappers.OrderBy(trw => trw.Date.DayOfWeek).ToList().ToObservableCollection();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsDaySelected = true;
            }
        }

        public ICommand ClickDistrictCommand
        {
            get
            {
                _clickDistrictCommand = _clickDistrictCommand ?? new MvxCommand(DoClickDistrictCommand);
                return _clickDistrictCommand;
            }
        }

        private void DoClickDistrictCommand()
        {
            if (IsDistrictSelected)
            {
                if (TravelReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    // Relies on CreatingUser, which Init fills through
                    // LoadCreatingUserForTravelReports before the list is shown.
                    TravelReportWrappers = TravelReportWrappers.OrderByDescending(trw => trw.CreatingUser.DistrictId).ToList().ToObservableCollection();
                }
                else
                {
                    IsAscending = true;
                    TravelReportWrappers = TravelReportWrappers.OrderBy(trw => trw.CreatingUser.DistrictId).ToList().ToObservableCollection();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsDistrictSelected = true;
            }
        }

        /// <summary>
        /// A null id becomes 0 before the lookup. Out-of-band reports open the delayed
        /// single-report view. Every other case opens the detail view with the same id, including
        /// when no report is found.
        /// </summary>
        public async void OnTravelReportSingleReportsView(int? id)
        {
            var secureId = id ?? 0;
            var report = await _reportService.GetTravelReportById(secureId);
            if (report != null && report.OutOfBands)
            {
                NavigateTo<TravelReportDelayedSingleReportsViewModel, TravelReportDelayedSingleReportsViewModel.Parameter>(new TravelReportDelayedSingleReportsViewModel.Parameter() { TravelReportId = secureId });
            }
            else
            {
                await NavigateTo<TravelReportDetailViewModel, TravelReportDetailViewModel.Parameter>(new TravelReportDetailViewModel.Parameter() { ReportId = secureId });
            }
        }


        #endregion


        #region methods

        /// <summary>
        /// Clearing all four flags before setting one keeps exactly one column selected after a new
        /// column is clicked.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            IsDateSelected = false;
            IsStateSelected = false;
            IsDaySelected = false;
            IsDistrictSelected = false;
        }

        /// <summary>
        /// Replaces the whole filter list, then re-runs the search and all filters against the
        /// helper's data.
        /// </summary>
        public void ApplyFilter(List<BaseFilter<TravelReport>> filters)
        {
            Filters = filters;
            FilterAndSearch();
        }

        private void FilterAndSearch()
        {
            if (_filterFunctions == null)
                return;
            // The search result comes first. Each filter then runs on the previous filter's output
            // in list order, so a report must pass every filter to stay. An empty filter list
            // leaves the search result unchanged.
            TravelReportWrappers = _filterFunctions.Search(_filterFunctions.FilterByTravelReport);
            var filteredList = new ObservableCollection<TravelReport>(TravelReportWrappers);
            foreach (var filter in _filters)
            {
                filteredList = filter.Filter(filteredList.ToList()).ToObservableCollection();
            }
            TravelReportWrappers = filteredList;
            RaisePropertyChanged(() => FiltersVisible);
        }

        #endregion

        #region persist state

        /// <summary>
        /// Writes the search string first and then the filters into the bundle, before the base
        /// class saves its own state.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<TravelReport>.SaveSearchStringToBundle(_filterFunctions, bundle);
            bundle = _filters.SaveFiltersToBundle(bundle);

            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// If loading is still in progress, the restored search text is only kept in
        /// _lcSearchString, and Init applies it after loading.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            _lcSearchString = FilterFunctions<TravelReport>.ReloadSearchStringFromBundle(state);
            if (!IsLoading && !string.IsNullOrWhiteSpace(_lcSearchString))
            {
                DoFilterCommand(_lcSearchString);
                SearchString = _lcSearchString;
            }

            // The restored filters are only assigned here, not applied. The next Init passes them
            // to ApplyFilter because Filters is then non-null.
            Filters = Filters.ReloadFilterByStrings(state);
        }

        #endregion
    }
}
