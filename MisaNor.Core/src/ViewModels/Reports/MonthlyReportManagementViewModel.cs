/*
 * Loads all monthly reports from the report service, exposes them as a bindable collection, and
 * lets the user sort, search and filter them. Init fetches the list, hands it to a FilterFunctions
 * instance as the unfiltered source, and reapplies any filters or search string kept from earlier.
 * FilterAndSearch then rebuilds the shown list from the search result, followed by each filter in
 * Filters. Nine column commands share one IsAscending flag: a first click on a column only marks
 * it selected, and later clicks re-sort the current list by that column and flip the direction. A
 * search string that arrives before loading finishes is parked in _lcSearch and applied at the end
 * of Init, and the search string and filters are saved to and restored from the MvvmCross bundle.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Filter;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace MisaNor.Core.ViewModels.Reports
{
    public class MonthlyReportManagementViewModel : BaseNavigationViewModel
    {
        private readonly IMonthlyReportService _reportService;

        /// <summary>
        /// Null until Init runs for the first time; after that it is reused on later Init calls, so
        /// the active search string it holds survives a reload. DoFilterCommand and FilterAndSearch
        /// check it for null, because either can run before the data has been fetched.
        /// </summary>
        private FilterFunctions<MonthlyReportWrapper> _filterFunctions;
        /// <summary>
        /// Holds a search string that could not be handed to _filterFunctions yet, either because
        /// it was typed before Init created that object or because it was restored from a bundle.
        /// Init reads it once loading is done and runs the search with it.
        /// </summary>
        private string _lcSearch;

        private List<BaseFilter<MonthlyReportWrapper>> _filters;
        /// <summary>
        /// The setter only stores the list and notifies Filters. The list is not applied here;
        /// ApplyFilter or Init must call FilterAndSearch for it to take effect.
        /// </summary>
        public List<BaseFilter<MonthlyReportWrapper>> Filters
        {
            get
            {
                return _filters;
            }
            set
            {
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }
        /// <summary>
        /// True only when a filter list exists and holds at least one filter. Its change
        /// notification is raised only at the end of FilterAndSearch, so assigning Filters directly
        /// does not update a bound view until a search or filter pass has run.
        /// </summary>
        public bool FiltersVisible { get => Filters != null && Filters.Any(); }

        private ObservableCollection<MonthlyReportWrapper> _monthlyReportWrappers;
        /// <summary>
        /// Each sort, search and filter pass replaces this whole collection instead of editing it
        /// in place, so one setter call triggers the view refresh.
        /// </summary>
        public ObservableCollection<MonthlyReportWrapper> MonthlyReportWrappers
        {
            get
            {
                return _monthlyReportWrappers;
            }
            set
            {
                _monthlyReportWrappers = value;
                RaisePropertyChanged(() => MonthlyReportWrappers);
                // ShowEmptyMonthlyReportWrappersNote is derived from this collection, so it has to
                // be re-raised whenever the collection is swapped.
                RaisePropertyChanged(() => ShowEmptyMonthlyReportWrappersNote);
            }
        }

        /// <summary>
        /// Whether the note for an empty list of monthly reports is shown.
        /// </summary>
        public bool ShowEmptyMonthlyReportWrappersNote
        {
            get
            {
                // While loading, the list is still null or empty because the fetch has not
                // returned. Hiding the note here keeps the view from briefly claiming there are no
                // reports.
                if (IsLoading)
                    return false;

                return MonthlyReportWrappers == null || MonthlyReportWrappers.Count == 0;
            }
        }

        private string _searchString;
        /// <summary>
        /// The setter only notifies the view and does not filter anything. Searching runs through
        /// FilterCommand, and Init and ReloadFromBundle write this back so the text box shows a
        /// restored search.
        /// </summary>
        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        private bool _isAscending;
        /// <summary>
        /// One direction flag shared by all nine sort columns, so a column's first sort continues
        /// from whatever direction the previous column left. It flips on every sorting click before
        /// the list is reordered.
        /// </summary>
        public bool IsAscending
        {
            set
            {
                _isAscending = value;
                RaisePropertyChanged(() => IsAscending);
            }
            get
            {
                return _isAscending;
            }
        }

        /// <summary>
        /// This flag and the eight similar ones below mark the column the list is sorted by. The
        /// click commands clear all nine through SetAllSelectedFalse before setting one, so at most
        /// one is true after any click.
        /// </summary>
        private bool _isMonthSelected;
        public bool IsMonthSelected
        {
            set
            {
                _isMonthSelected = value;
                RaisePropertyChanged(() => IsMonthSelected);
            }
            get
            {
                return _isMonthSelected;
            }
        }

        private bool _isReceiptSelected;
        public bool IsReceiptSelected
        {
            set
            {
                _isReceiptSelected = value;
                RaisePropertyChanged(() => IsReceiptSelected);
            }
            get
            {
                return _isReceiptSelected;
            }
        }

        private bool _isExpenditureSelected;
        public bool IsExpenditureSelected
        {
            set
            {
                _isExpenditureSelected = value;
                RaisePropertyChanged(() => IsExpenditureSelected);
            }
            get
            {
                return _isExpenditureSelected;
            }
        }

        private bool _isCarExpenditureSelected;
        public bool IsCarExpenditureSelected
        {
            set
            {
                _isCarExpenditureSelected = value;
                RaisePropertyChanged(() => IsCarExpenditureSelected);
            }
            get
            {
                return _isCarExpenditureSelected;
            }
        }

        private bool _isOverNightExpenditureSelected;
        public bool IsOverNightExpenditureSelected
        {
            set
            {
                _isOverNightExpenditureSelected = value;
                RaisePropertyChanged(() => IsOverNightExpenditureSelected);
            }
            get
            {
                return _isOverNightExpenditureSelected;
            }
        }

        private bool _isAdditionalExpenditureSelected;
        public bool IsAdditionalExpenditureSelected
        {
            set
            {
                _isAdditionalExpenditureSelected = value;
                RaisePropertyChanged(() => IsAdditionalExpenditureSelected);
            }
            get
            {
                return _isAdditionalExpenditureSelected;
            }
        }

        private bool _isCateringExpenditureSelected;
        public bool IsCateringExpenditureSelected
        {
            set
            {
                _isCateringExpenditureSelected = value;
                RaisePropertyChanged(() => IsCateringExpenditureSelected);
            }
            get
            {
                return _isCateringExpenditureSelected;
            }
        }

        private bool _isKilometresSelected;
        public bool IsKilometresSelected
        {
            set
            {
                _isKilometresSelected = value;
                RaisePropertyChanged(() => IsKilometresSelected);
            }
            get
            {
                return _isKilometresSelected;
            }
        }

        private bool _isUserSelected;
        public bool IsUserSelected
        {
            set
            {
                _isUserSelected = value;
                RaisePropertyChanged(() => IsUserSelected);
            }
            get
            {
                return _isUserSelected;
            }
        }

        public MonthlyReportManagementViewModel(IMonthlyReportService reportService, IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            _reportService = reportService;
            // Starting in the loading state keeps ShowEmptyMonthlyReportWrappersNote false until
            // Init has fetched the data.
            IsLoading = true;
            Title = "Monatsberichte";
        }

        /// <summary>
        /// Init awaits the fetch, then wires the result into the filter and search pipeline.
        /// Filters and a search string restored earlier are reapplied only after the fetch returns.
        /// Because the method is async void, callers cannot await it, and the view sees the data
        /// through property change notifications.
        /// </summary>
        public async void Init()
        {
            IsLoading = true;

            var pList = await _reportService.GetAllMonthlyReportsWrapper(PageCancellationTokenSource.Token);
            // At this point IsLoading is still true, so the empty note raised by this setter stays
            // hidden.
            MonthlyReportWrappers = pList.ToObservableCollection<MonthlyReportWrapper>();
            if (_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<MonthlyReportWrapper>();
            }
            // FilterFunctions keeps this full list as the source for later searches. Every
            // FilterAndSearch pass therefore starts from all fetched reports rather than from the
            // list an earlier filter pass left behind.
            _filterFunctions.SetUnfilteredItems(MonthlyReportWrappers);

            // On the first load the filter list is created empty. When Filters already exists, for
            // example after a restore from the bundle, those filters are run again against the
            // freshly fetched data.
            if (Filters == null)
            {
                Filters = new List<BaseFilter<MonthlyReportWrapper>>();
            }
            else
            {
                ApplyFilter(Filters);
            }

            // Loading must end before the pending search runs. ReloadFromBundle checks IsLoading
            // to decide whether it may search itself, or must leave the search to this method.
            IsLoading = false;

            // This applies a search string that was typed or restored before _filterFunctions
            // existed. SearchString is written afterwards so the text box matches the search that
            // was applied.
            if (!string.IsNullOrWhiteSpace(_lcSearch))
            {
                DoFilterCommand(_lcSearch);
                SearchString = _lcSearch;
            }

            // The last setter notification for the list fired while IsLoading was still true.
            // Re-raising it here lets the note appear if the loaded list turned out to be empty.
            RaisePropertyChanged(() => ShowEmptyMonthlyReportWrappersNote);
        }

        #region Commands

        private MvxCommand _clickMonthCommand;
        /// <summary>
        /// The command is created on first access and cached, so every binding gets the same
        /// instance. The other command properties below follow the same pattern.
        /// </summary>
        public ICommand ClickMonthCommand
        {
            get
            {
                _clickMonthCommand = _clickMonthCommand ?? new MvxCommand(DoClickMonthCommand);
                return _clickMonthCommand;
            }
        }
        /// <summary>
        /// Clicking a column that is not selected only selects it and leaves the order unchanged.
        /// Only a click on the already selected column sorts. For example, with IsAscending false:
        /// the first click selects Month; the second click sets IsAscending to true and sorts by
        /// OrderNumber ascending; the third click sorts descending.
        /// </summary>
        void DoClickMonthCommand()
        {
            if (IsMonthSelected)
            {
                // No list has been loaded yet, so there is nothing to sort, and the direction flag
                // is left untouched.
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    // The query is run over the list as it is currently shown, so any search and
                    // filters already applied stay in effect. LINQ orderby is stable, so reports
                    // with equal OrderNumber keep their relative order.
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.OrderNumber descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.OrderNumber
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                // All other flags are cleared first, so only the clicked column is marked.
                // IsAscending is kept, and it decides the direction of this column's first sort.
                SetAllSelectedFalse();
                IsMonthSelected = true;
            }
        }

        private MvxCommand _clickReceiptsCommand;
        public ICommand ClickReceiptsCommand
        {
            get
            {
                _clickReceiptsCommand = _clickReceiptsCommand ?? new MvxCommand(DoClickReceiptsCommand);
                return _clickReceiptsCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour as the month column, keyed on AmountReceipts. If Month
        /// left IsAscending true, the first sorting click here sorts receipts descending.
        /// </summary>
        void DoClickReceiptsCommand()
        {
            if (IsReceiptSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.AmountReceipts descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.AmountReceipts
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsReceiptSelected = true;
            }
        }

        private MvxCommand _clickExpenditureCommand;
        public ICommand ClickExpenditureCommand
        {
            get
            {
                _clickExpenditureCommand = _clickExpenditureCommand ?? new MvxCommand(DoClickExpenditureCommand);
                return _clickExpenditureCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on ExpenditureValue.
        /// </summary>
        void DoClickExpenditureCommand()
        {
            if (IsExpenditureSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.ExpenditureValue descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.ExpenditureValue
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsExpenditureSelected = true;
            }
        }

        private MvxCommand _clickOverNightExpenditureCommand;
        public ICommand ClickOverNightExpenditureCommand
        {
            get
            {
                _clickOverNightExpenditureCommand = _clickOverNightExpenditureCommand ?? new MvxCommand(DoClickOverNightExpenditureCommand);
                return _clickOverNightExpenditureCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on OverNightExpenditureValue.
        /// </summary>
        void DoClickOverNightExpenditureCommand()
        {
            if (IsOverNightExpenditureSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.OverNightExpenditureValue descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.OverNightExpenditureValue
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsOverNightExpenditureSelected = true;
            }
        }

        private MvxCommand _clickCarExpenditureCommand;
        public ICommand ClickCarExpenditureCommand
        {
            get
            {
                _clickCarExpenditureCommand = _clickCarExpenditureCommand ?? new MvxCommand(DoClickCarExpenditureCommand);
                return _clickCarExpenditureCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on CarExpenditureValue.
        /// </summary>
        void DoClickCarExpenditureCommand()
        {
            if (IsCarExpenditureSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.CarExpenditureValue descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.CarExpenditureValue
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsCarExpenditureSelected = true;
            }
        }

        private MvxCommand _clickAdditionalExpenditureCommand;
        public ICommand ClickAdditionalExpenditureCommand
        {
            get
            {
                _clickAdditionalExpenditureCommand = _clickAdditionalExpenditureCommand ?? new MvxCommand(DoClickAdditionalExpenditureCommand);
                return _clickAdditionalExpenditureCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on AdditionalExpenditureValue.
        /// </summary>
        void DoClickAdditionalExpenditureCommand()
        {
            if (IsAdditionalExpenditureSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.AdditionalExpenditureValue descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.AdditionalExpenditureValue
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsAdditionalExpenditureSelected = true;
            }
        }

        private MvxCommand _clickCateringExpenditureCommand;
        public ICommand ClickCateringExpenditureCommand
        {
            get
            {
                _clickCateringExpenditureCommand = _clickCateringExpenditureCommand ?? new MvxCommand(DoClickCateringExpenditureCommand);
                return _clickCateringExpenditureCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on CateringExpenditureValue.
        /// </summary>
        void DoClickCateringExpenditureCommand()
        {
            if (IsCateringExpenditureSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.CateringExpenditureValue descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.CateringExpenditureValue
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsCateringExpenditureSelected = true;
            }
        }

        private MvxCommand _clickKilometresCommand;
        public ICommand ClickKilometresCommand
        {
            get
            {
                _clickKilometresCommand = _clickKilometresCommand ?? new MvxCommand(DoClickKilometresCommand);
                return _clickKilometresCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, keyed on TotalKilometres.
        /// </summary>
        void DoClickKilometresCommand()
        {
            if (IsKilometresSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.TotalKilometres descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.TotalKilometres
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsKilometresSelected = true;
            }
        }

        private MvxCommand _clickUserCommand;
        public ICommand ClickUserCommand
        {
            get
            {
                _clickUserCommand = _clickUserCommand ?? new MvxCommand(DoClickUserCommand);
                return _clickUserCommand;
            }
        }
        /// <summary>
        /// Same select-then-toggle behaviour, but the sort key is the DistrictId of each report's
        /// User, so every report must have a User set.
        /// </summary>
        void DoClickUserCommand()
        {
            if (IsUserSelected)
            {
                if (MonthlyReportWrappers == null) return;
                if (IsAscending)
                {
                    IsAscending = false;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.User.DistrictId descending
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();

                }
                else
                {
                    IsAscending = true;
                    MonthlyReportWrappers = (from mrw in MonthlyReportWrappers
                                             orderby mrw.User.DistrictId
                                             select mrw).ToList().ToObservableCollection<MonthlyReportWrapper>();
                }
            }
            else
            {
                SetAllSelectedFalse();
                IsUserSelected = true;
            }
        }

        private MvxCommand<string> _filterCommand;
        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }
        /// <summary>
        /// Before Init has created _filterFunctions, the key is only remembered in _lcSearch, and
        /// Init applies it after the fetch. FilterAndSearch still runs either way: without
        /// _filterFunctions it skips the search step and only reruns the filters on the current
        /// list, or returns early if that list is null.
        /// </summary>
        void DoFilterCommand(string key)
        {
            if (_filterFunctions != null) _filterFunctions.ActiveSearchString = key;
            else _lcSearch = key;
            FilterAndSearch();
        }

        #endregion

        /// <summary>
        /// The search string and the filter list are written into the bundle before the base class
        /// saves its own state. A filter list that was never created is passed straight to
        /// SaveFiltersToBundle.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<MonthlyReportWrapper>.SaveSearchStringToBundle(_filterFunctions, bundle);
            bundle = Filters.SaveFiltersToBundle(bundle);
            base.SaveStateToBundle(bundle);
        }
        /// <summary>
        /// Base state is restored first. The saved search string is then run immediately only when
        /// loading has already finished. Otherwise it stays in _lcSearch until Init reaches the end
        /// of its fetch.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _lcSearch = FilterFunctions<MonthlyReportWrapper>.ReloadSearchStringFromBundle(state);
            if (!IsLoading && !string.IsNullOrWhiteSpace(_lcSearch))
            {
                DoFilterCommand(_lcSearch);
                SearchString = _lcSearch;
            }
            // Filters are rebuilt from the bundle but not applied here. The next Init call, or an
            // explicit ApplyFilter, runs them.
            Filters = Filters.ReloadFilterByStrings(state);
        }

        /// <summary>
        /// This replaces the whole filter list and reruns the search plus every filter from the
        /// unfiltered source. Passing the same list again simply reapplies it.
        /// </summary>
        public void ApplyFilter(List<BaseFilter<MonthlyReportWrapper>> filters)
        {
            Filters = filters;
            FilterAndSearch();
        }

        /// <summary>
        /// The shown list is rebuilt in two stages. First comes the search over FilterFunctions'
        /// unfiltered items, then each filter in turn. The column sort is not reapplied, so the
        /// resulting order is whatever the search and filters produce.
        /// </summary>
        void FilterAndSearch()
        {
            // Without _filterFunctions there is no unfiltered source, so the current list is
            // filtered as it stands.
            if (_filterFunctions != null) MonthlyReportWrappers = _filterFunctions.Search(_filterFunctions.FilterByMonthlyReport);
            // Nothing has been loaded, so there is nothing to filter, and FiltersVisible is not
            // raised either.
            if (MonthlyReportWrappers == null) return;

            // The filters work on a local copy, so MonthlyReportWrappers is assigned once at the
            // end instead of once per filter.
            ObservableCollection<MonthlyReportWrapper> holder = new ObservableCollection<MonthlyReportWrapper>(MonthlyReportWrappers);
            // Each filter gets the previous filter's output as its input. With three filters, for
            // example, the third only sees what the first two returned.
            foreach (var filter in _filters)
            {
                holder = filter.Filter(holder.ToList()).ToObservableCollection();
            }
            MonthlyReportWrappers = holder;

            // FiltersVisible depends on the filter list, which ApplyFilter may just have replaced,
            // so its notification is raised after every pass.
            RaisePropertyChanged(() => FiltersVisible);
        }

        /// <summary>
        /// Does nothing when the row has no id. Otherwise it navigates to the detail view model and
        /// passes the id in its Parameter.
        /// </summary>
        public void ShowMonthlyDetailViewModel(int? monthlyReportId)
        {
            if (monthlyReportId.HasValue)
                NavigateTo<MonthlyReportDetailViewModel, MonthlyReportDetailViewModel.Parameter>(new MonthlyReportDetailViewModel.Parameter() { MonthlyReportId = monthlyReportId.Value });
        }

        /// <summary>
        /// This clears all nine column selection flags but not IsAscending, so the direction
        /// carries over to the next selected column.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            IsMonthSelected = false;
            IsReceiptSelected = false;
            IsExpenditureSelected = false;
            IsKilometresSelected = false;
            IsUserSelected = false;
            IsCarExpenditureSelected = false;
            IsOverNightExpenditureSelected = false;
            IsCateringExpenditureSelected = false;
            IsAdditionalExpenditureSelected = false;
        }

        /// <summary>
        /// SendClearCache is called first, so it runs before the base back command leaves this view
        /// model.
        /// </summary>
        protected override void DoGoBackCommand()
        {
            SendClearCache();
            base.DoGoBackCommand();
        }
    }
}
