/*
 * Loads the user wrappers for the current user, starts a turnover calculation on every item still
 * loading, and shows them as a filtered, sortable list with a progress text. Init fetches the
 * list, starts those calculations, calls ItemLoaded once and then hands the list to a
 * FilterFunctions instance that produces AllUsers. ItemLoaded is serialized by a one-slot
 * semaphore; on the first call that finds nothing loading, it sums every header's turnovers into
 * the summary item and enables export. Column clicks re-sort users inside their header groups and
 * give the result back to the filter. DataAsExcelString turns the loaded list into tab-separated
 * rows, three per item, one per year.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MisaNor.Core.Filter;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Users;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Users
{
    public class UserManagementViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// One slot, so only one ItemLoaded run at a time reads the counts and does the summing.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private FilterFunctions<UserManagementWrapper> _filter;

        /// <summary>
        /// Guards the summing block so it runs once per Init; Init resets it to false.
        /// </summary>
        private bool _summaryAdded;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Passed to each still-loading item's StartCalculation in Init.
        /// </summary>
        protected readonly ISalesStatisticsService SalesStatisticsService;

        /// <summary>
        /// The list from the latest Init, in load order. Progress, summing and export read this
        /// field; sorting gives the filter a new collection and leaves this one unchanged, so
        /// export keeps the load order.
        /// </summary>
        private ObservableCollection<UserManagementWrapper> _unfilteredUsers;

        private ObservableCollection<UserManagementWrapper> _allUsers;

        public ObservableCollection<UserManagementWrapper> AllUsers
        {
            get => _allUsers;
            set
            {
                _allUsers = value;
                RaisePropertyChanged(() => AllUsers);
            }
        }

        private string _articleLoaded;

        public string ArticleLoaded
        {
            get => _articleLoaded;
            set
            {
                _articleLoaded = value;
                RaisePropertyChanged(() => ArticleLoaded);
            }
        }

        private bool _asyncLoading;

        public bool AsyncLoading
        {
            get => _asyncLoading;
            set
            {
                _asyncLoading = value;
                RaisePropertyChanged(() => AsyncLoading);
            }
        }

        private bool _excelExportEnabled;

        public bool ExcelExportEnabled
        {
            get => _excelExportEnabled;
            set
            {
                _excelExportEnabled = value;
                RaisePropertyChanged(() => ExcelExportEnabled);
            }
        }

        public UserManagementViewModel(IPopupCreator popupCreator, IUserService userService, ISalesStatisticsService salesStatisticsService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            Title = "Verkäufergruppen";
            SalesStatisticsService = salesStatisticsService;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. IsLoading
        /// covers only the fetch; AsyncLoading stays true and export stays off until ItemLoaded
        /// sees every item finished.
        /// </summary>
        public async void Init()
        {
            AsyncLoading = true;
            ExcelExportEnabled = false;
            IsLoading = true;
            _cancellationTokenSource = new CancellationTokenSource();

            // The fetch uses PageCancellationTokenSource's token, which is also what ItemLoaded
            // gets below.
            var allUsersTemp = await UserService.GetAllUserWrappers(UserService.CurrentUser, PageCancellationTokenSource.Token);

            // Reset before the new list is stored so the coming ItemLoaded calls may sum into this
            // list's summary.
            _summaryAdded = false;
            _unfilteredUsers = allUsersTemp;

            foreach (var item in allUsersTemp)
            {
                // Items already finished are skipped; ItemLoaded counts them as loaded.
                if (item.IsLoading)
                {
                    // The item receives this view model together with the statistics service.
                    item.StartCalculation(this, SalesStatisticsService);
                }
            }

            // Not awaited. Calling it here shows the first progress text and, when nothing is
            // loading, finishes the load at once.
            ItemLoaded(PageCancellationTokenSource.Token);

            // The filter is built once and reused by later Init calls, which only replace its
            // items.
            if (_filter == null)
            {
                _filter = new FilterFunctions<UserManagementWrapper>();
                _filter.SearchFilterFunction = _filter.FilterByUserWrapper;
            }

            _filter.SetUnfilteredItems(allUsersTemp);

            AllUsers = _filter.Filter();

            IsLoading = false;
        }

        /// <summary>
        /// Works out progress from the items that are no longer loading and, on the first call that
        /// sees all of them done, accumulates the totals. Cancellation while waiting returns
        /// without touching the semaphore, since no slot was taken.
        /// </summary>
        public async void ItemLoaded(CancellationToken cancellationToken)
        {
            try
            {
                // wait until other calls to this method have finished their work
                await _semaphoreSlim.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException) { return; }

            decimal loading = _unfilteredUsers.Count(item => item.IsLoading);
            double loaded = _unfilteredUsers.Count(item => !item.IsLoading);
            double all = _unfilteredUsers.Count;

            Logger.Log($"loading={loading}; loaded={loaded}; all={all}");

            // With 4 items of which 3 are done, progress is 3 / 4 * 100 = 75, shown as "… zu 75 %
            // geladen". An empty list gives 0 instead of dividing by zero.
            var progress = Math.Abs(all) > double.Epsilon ? Math.Round(loaded / all * 100, 0) : 0;
            ArticleLoaded = $"Umsatzstatistiken zu {progress} % geladen";

            // Completion runs the summing block, once per load.
            if (!_summaryAdded && (loading == 0 || progress >= 100))
            {
                _summaryAdded = true;
                AsyncLoading = false;
                ExcelExportEnabled = true;
                var headers = _unfilteredUsers.OfType<UserManagementHeader>();
                var summary = _unfilteredUsers.OfType<UserManagementSummary>().FirstOrDefault();
                if (summary != null)
                {
                    // Each header's value for every month, quarter and the yearly sum is passed
                    // through AddToWrapper into the matching summary wrapper, so the summary
                    // reflects all headers together.
                    foreach (var header in headers)
                    {
                        summary.AddToWrapper(summary.TurnoverSum, header.TurnoverSum);
                        summary.AddToWrapper(summary.TurnoverJanuary, header.TurnoverJanuary);
                        summary.AddToWrapper(summary.TurnoverFebruary, header.TurnoverFebruary);
                        summary.AddToWrapper(summary.TurnoverMarch, header.TurnoverMarch);
                        summary.AddToWrapper(summary.TurnoverApril, header.TurnoverApril);
                        summary.AddToWrapper(summary.TurnoverMay, header.TurnoverMay);
                        summary.AddToWrapper(summary.TurnoverJune, header.TurnoverJune);
                        summary.AddToWrapper(summary.TurnoverJuly, header.TurnoverJuly);
                        summary.AddToWrapper(summary.TurnoverAugust, header.TurnoverAugust);
                        summary.AddToWrapper(summary.TurnoverSeptember, header.TurnoverSeptember);
                        summary.AddToWrapper(summary.TurnoverOctober, header.TurnoverOctober);
                        summary.AddToWrapper(summary.TurnoverNovember, header.TurnoverNovember);
                        summary.AddToWrapper(summary.TurnoverDecember, header.TurnoverDecember);
                        summary.AddToWrapper(summary.TurnoverQ1, header.TurnoverQ1);
                        summary.AddToWrapper(summary.TurnoverQ2, header.TurnoverQ2);
                        summary.AddToWrapper(summary.TurnoverQ3, header.TurnoverQ3);
                        summary.AddToWrapper(summary.TurnoverQ4, header.TurnoverQ4);
                    }
                }
                else
                {
                    Logger.Log("Summary == null", Severity.Warning);
                }
            }

            // and handle exceptions
            try
            {
                _semaphoreSlim.Release();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }
        }

        private bool _isIdSelected;

        public bool IsIdSelected
        {
            get => _isIdSelected;
            set
            {
                _isIdSelected = value;
                RaisePropertyChanged(() => IsIdSelected);
            }
        }

        private bool _isNameSelected;

        public bool IsNameSelected
        {
            get => _isNameSelected;
            set
            {
                _isNameSelected = value;
                RaisePropertyChanged(() => IsNameSelected);
            }
        }

        private bool _isDistrictSelected;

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
        /// One direction flag shared by all three columns; SetAllSelectedFalse leaves it as it is,
        /// so a newly selected column continues from the last direction.
        /// </summary>
        private bool _isAscending;

        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                _isAscending = value;
                RaisePropertyChanged(() => IsAscending);
            }
        }

        private MvxCommand<string> _filterCommand;

        public ICommand FilterCommand =>
            _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);

        /// <summary>
        /// Does nothing until Init has created the filter after the fetch completes.
        /// </summary>
        private void DoFilterCommand(string key)
        {
            if (_filter != null)
                AllUsers = _filter.Search(key, _filter.FilterByUserWrapper, false);
        }

        private MvxCommand _clickIdCommand;

        public ICommand ClickIdCommand => _clickIdCommand = _clickIdCommand ?? new MvxCommand(DoClickIdCommand);

        /// <summary>
        /// The first click only marks this column as selected and sorts nothing; each later click
        /// sorts in the current direction and then flips it, so the next click sorts the other way.
        /// </summary>
        private void DoClickIdCommand()
        {
            if (IsIdSelected)
            {
                if (IsAscending)
                {
                    OrderAscending(item => item.User.DistrictId);
                }
                else
                {
                    OrderDescending(item => item.User.DistrictId);
                }
                IsAscending = !IsAscending;
            }
            else
            {
                SetAllSelectedFalse();
                IsIdSelected = true;
            }
        }

        private MvxCommand _clickDistrictCommand;

        public ICommand ClickDistrictCommand => _clickDistrictCommand = _clickDistrictCommand ?? new MvxCommand(DoClickDistrictCommand);

        /// <summary>
        /// Same click pattern as the ID column: select first, then sort and flip the direction on
        /// each later click.
        /// </summary>
        private void DoClickDistrictCommand()
        {
            if (IsDistrictSelected)
            {
                if (IsAscending)
                {
                    OrderAscending(item => item.User.DistrictId);
                }
                else
                {
                    OrderDescending(item => item.User.DistrictId);
                }
                IsAscending = !IsAscending;
            }
            else
            {
                SetAllSelectedFalse();
                IsDistrictSelected = true;
            }
        }

        private MvxCommand _clickNameCommand;

        public ICommand ClickNameCommand => _clickNameCommand = _clickNameCommand ?? new MvxCommand(DoClickNameCommand);

        private void DoClickNameCommand()
        {
            if (IsNameSelected)
            {
                if (IsAscending)
                {
                    // Users without a user or personal customer sort as an empty name, so the
                    // ordering does not hit a null name.
                    OrderAscending(item => item.User != null && item.User.PersonalCustomer != null ? item.User.PersonalCustomer.Name : string.Empty);
                }
                else
                {
                    OrderDescending(item => item.User != null && item.User.PersonalCustomer != null ? item.User.PersonalCustomer.Name : string.Empty);
                }
                IsAscending = !IsAscending;
            }
            else
            {
                SetAllSelectedFalse();
                IsNameSelected = true;
            }
        }

        private void SetAllSelectedFalse()
        {
            IsDistrictSelected = false;
            IsNameSelected = false;
            IsIdSelected = false;
        }

        /// <summary>
        /// A user item opens that user through SelectMinorUser; a header item toggles IsOpen and
        /// re-runs the filter so AllUsers is rebuilt after the toggle. Other wrapper types are
        /// ignored.
        /// </summary>
        public void ListViewItemClicked(UserManagementWrapper wrapper)
        {
            var userItem = wrapper as UserManagementUser;
            var headerItem = wrapper as UserManagementHeader;
            if (userItem != null)
            {
                SelectMinorUser(userItem.User);
            }
            else if (headerItem != null)
            {
                headerItem.IsOpen = !headerItem.IsOpen;
                AllUsers = _filter.Filter();
            }
        }

        public void ShowPersonalCustomer(string customerId)
        {
            NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter
            {
                CustomerId = customerId
            });
        }

        public void ShowUserDetailView(string userId)
        {
            NavigateTo<UserProfileViewModel, UserProfileViewModel.Parameter>(new UserProfileViewModel.Parameter
            {
                UserId = userId
            });
        }

        /// <summary>
        /// Only UserManagementUser items are sorted. Order then places each user under its
        /// Header, keeping the summary and every header in the filter's list.
        /// </summary>
        private void OrderDescending(Func<UserManagementUser, object> func)
        {
            var orderBy = _filter.GetUnfilteredItems().OfType<UserManagementUser>().OrderByDescending(func);
            ObservableCollection<UserManagementWrapper> userManagementUsers = Order(orderBy);

            _filter.SetUnfilteredItems(userManagementUsers);
            AllUsers = _filter.Filter();
        }


        /// <summary>
        /// Mirror of OrderDescending. The order is written into the filter's unfiltered items and
        /// AllUsers is then rebuilt from them, so any later Filter call keeps it.
        /// </summary>
        private void OrderAscending(Func<UserManagementUser, object> func)
        {
            var orderBy = _filter.GetUnfilteredItems().OfType<UserManagementUser>().OrderBy(func);
            ObservableCollection<UserManagementWrapper> userManagementUsers = Order(orderBy);

            _filter.SetUnfilteredItems(userManagementUsers);
            AllUsers = _filter.Filter();
        }

        private ObservableCollection<UserManagementWrapper> Order(IOrderedEnumerable<UserManagementUser> orderBy)
        {
            var result = new ObservableCollection<UserManagementWrapper>();

            // Headers and the summary keep their current order. Where preserves the sorted order
            // inside each group, so only users move.
            var users = orderBy.ToList();
            // Walks the filter's current list so the summary and headers keep their positions;
            // each header is followed directly by its users in sorted order.
            foreach (var wrapper in _filter.GetUnfilteredItems())
            {
                if (wrapper is UserManagementUser) continue;

                result.Add(wrapper);
                var key = wrapper as UserManagementHeader;
                if (key == null) continue;
                // The static Equals compares item.Header with the header and tolerates a null on
                // either side.
                foreach (var value in users.Where(item => Equals(item.Header, key))) result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// Twenty column names. Every data row has the same count: two leading cells plus a
        /// TurnoverRow of 18.
        /// </summary>
        private string ExcelHeader()
        {
            var items = new List<string>
            {
                "Bezirk",
                "Name",
                "Jahr",
                "Jahresumsatz",
                "Januar",
                "Februar",
                "März",
                "April",
                "Mai",
                "Juni",
                "Juli",
                "August",
                "September",
                "Oktober",
                "November",
                "Dezember",
                "Q1",
                "Q2",
                "Q3",
                "Q4"
            };

            return string.Join("\t", items);
        }

        /// <summary>
        /// Picks the year from yearDifference: 0 gives Turnover, 1 gives PreviousYearTurnover, 2
        /// gives BeforeLastTurnover. Any other value leaves the list empty, so the result is an
        /// empty string.
        /// </summary>
        private string TurnoverColumn(int yearDifference, UserManagementTurnoverWrapper turnover)
        {
            var items = new List<string>();

            switch (yearDifference)
            {
                case 0:
                    items.Add(turnover.Turnover.ToString());
                    break;
                case 1:
                    items.Add(turnover.PreviousYearTurnover.ToString());
                    break;
                case 2:
                    items.Add(turnover.BeforeLastTurnover.ToString());
                    break;
            }

            return string.Join("\t", items);
        }

        /// <summary>
        /// Builds one cell for ActYear minus yearDifference and then 17 turnover cells (yearly sum,
        /// twelve months, four quarters), 18 tab-separated values in all.
        /// </summary>
        private string TurnoverRow(int yearDifference, UserManagementWrapper user)
        {
            var items = new List<string>
            {
                (user.ActYear-yearDifference).ToString(),
                TurnoverColumn(yearDifference, user.TurnoverSum),
                TurnoverColumn(yearDifference, user.TurnoverJanuary),
                TurnoverColumn(yearDifference, user.TurnoverFebruary),
                TurnoverColumn(yearDifference, user.TurnoverMarch),
                TurnoverColumn(yearDifference, user.TurnoverApril),
                TurnoverColumn(yearDifference, user.TurnoverMay),
                TurnoverColumn(yearDifference, user.TurnoverJune),
                TurnoverColumn(yearDifference, user.TurnoverJuly),
                TurnoverColumn(yearDifference, user.TurnoverAugust),
                TurnoverColumn(yearDifference, user.TurnoverSeptember),
                TurnoverColumn(yearDifference, user.TurnoverOctober),
                TurnoverColumn(yearDifference, user.TurnoverNovember),
                TurnoverColumn(yearDifference, user.TurnoverDecember),
                TurnoverColumn(yearDifference, user.TurnoverQ1),
                TurnoverColumn(yearDifference, user.TurnoverQ2),
                TurnoverColumn(yearDifference, user.TurnoverQ3),
                TurnoverColumn(yearDifference, user.TurnoverQ4)
            };

            return string.Join("\t", items);
        }

        /// <summary>
        /// Returns null for anything that is neither a header nor a summary, which lets
        /// ExcelForUserManagementWrapper try both builders on every item. The title appears only on
        /// the first row; the second column stays empty because these rows have no name.
        /// </summary>
        private List<string> GetExcelForHeaderOrSummary(UserManagementWrapper wrapper)
        {
            var asHeader = wrapper as UserManagementHeader;
            var asSummary = wrapper as UserManagementSummary;
            if (asHeader == null && asSummary == null) return null;

            var title = asHeader?.Title ?? asSummary?.Title;

            var result = new List<string>();

            var row1 = new List<string>
            {
                title,
                string.Empty,
                TurnoverRow(0, wrapper)
            };

            var row2 = new List<string>
            {
                string.Empty,
                string.Empty,
                TurnoverRow(1, wrapper)
            };

            var row3 = new List<string>
            {
                string.Empty,
                string.Empty,
                TurnoverRow(2, wrapper)
            };

            result.Add(string.Join("\t", row1));
            result.Add(string.Join("\t", row2));
            result.Add(string.Join("\t", row3));

            return result;
        }

        /// <summary>
        /// Null input, which is what the "as" cast in the caller gives for a non-user, returns
        /// null. The first row carries district and name; the next two leave those cells blank
        /// under it.
        /// </summary>
        private List<string> GetExcelForUser(UserManagementUser user)
        {
            if (user == null) return null;

            var result = new List<string>();

            var row1 = new List<string>
            {
                user.User.DistrictId,
                user.User.Name,
                TurnoverRow(0, user)
            };

            var row2 = new List<string>
            {
                string.Empty,
                string.Empty,
                TurnoverRow(1, user)
            };

            var row3 = new List<string>
            {
                string.Empty,
                string.Empty,
                TurnoverRow(2, user)
            };

            result.Add(string.Join("\t", row1));
            result.Add(string.Join("\t", row2));
            result.Add(string.Join("\t", row3));

            return result;
        }

        /// <summary>
        /// An item is a user or a header/summary, so at most one of the two builders returns rows.
        /// A blank line follows every item, so a wrapper of any other type adds only that blank
        /// line.
        /// </summary>
        private List<string> ExcelForUserManagementWrapper(UserManagementWrapper wrapper)
        {
            var result = new List<string>();

            var forUser = GetExcelForUser(wrapper as UserManagementUser);
            var forHeaderOrSummary = GetExcelForHeaderOrSummary(wrapper);

            if (forUser != null)
            {
                result.AddRange(forUser);
            }

            if (forHeaderOrSummary != null)
            {
                result.AddRange(forHeaderOrSummary);
            }

            result.Add(string.Empty);

            return result;
        }

        /// <summary>
        /// Joins the column header line and each item's rows with "\n"; the cells inside each line
        /// are already tab-separated. It reads _unfilteredUsers, so it needs Init to have run.
        /// </summary>
        public string DataAsExcelString()
        {
            var result = new List<string>();

            var header = ExcelHeader();
            result.Add(header);

            foreach (var wrapper in _unfilteredUsers)
            {
                result.AddRange(ExcelForUserManagementWrapper(wrapper));
            }

            return string.Join("\n", result);
        }
    }
}
