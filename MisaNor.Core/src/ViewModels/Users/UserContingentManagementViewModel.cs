/*
 * Presents the user contingent wrappers that the user service returns for the current user as a
 * sortable list, and opens a user when a row is tapped. Init loads the wrappers, passes them
 * through a FilterFunctions instance created on first use, then sorts by district. Sorting is
 * driven by a string that names one of the six Is...Selected flags: the matching flag is raised,
 * the others are cleared, and AllUsers is replaced by a newly ordered collection. IsAscending
 * keeps the current direction between clicks, so repeated clicks on the same column alternate the
 * order.
 */
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Users;
using MisaNor.Core.Services.Users;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace MisaNor.Core.ViewModels.Users
{
    public class UserContingentManagementViewModel : BaseNavigationViewModel
    {
        #region Members

        /// <summary>
        /// Holds the full unfiltered list and the search function set up in Init; it is created
        /// only once, so later Init calls reuse it and only reload its items.
        /// </summary>
        private FilterFunctions<UserContingentManagementWrapper> _filter;
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Records the key of the most recent sort request.
        /// </summary>
        private string _sortString;

        private ObservableCollection<UserContingentManagementWrapper> _allUsers;
        /// <summary>
        /// The setter swaps in a whole new collection and raises a change, so every sort or filter
        /// pass rebinds the view to a fresh instance instead of moving items in place.
        /// </summary>
        public ObservableCollection<UserContingentManagementWrapper> AllUsers
        {
            get => _allUsers;
            set
            {
                _allUsers = value;

                RaisePropertyChanged(() => AllUsers);
            }
        }

        private bool _isAscending;
        /// <summary>
        /// Direction applied by the last sort; it starts false, so the first inverting sort flips
        /// it to ascending.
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
        
        private bool _isContingentPlusSelected;
        public bool IsContingentPlusSelected
        {
            get => _isContingentPlusSelected;
            set
            {
                _isContingentPlusSelected = value;

                RaisePropertyChanged(() => IsContingentPlusSelected);
            }
        }         
        
        private bool _isContingentIsSelected;
        public bool IsContingentIsSelected
        {
            get => _isContingentIsSelected;
            set
            {
                _isContingentIsSelected = value;

                RaisePropertyChanged(() => IsContingentIsSelected);
            }
        } 
        
        private bool _isContingentLeftSelected;
        public bool IsContingentLeftSelected
        {
            get => _isContingentLeftSelected;
            set
            {
                _isContingentLeftSelected = value;

                RaisePropertyChanged(() => IsContingentLeftSelected);
            }
        }

        private bool _isMailSelected;
        public bool IsMailSelected
        {
            get => _isMailSelected;
            set
            {
                _isMailSelected = value;

                RaisePropertyChanged(() => IsMailSelected);
            }
        }

        #endregion

        #region Commands

        private MvxCommand<string> _clickButtonSortCommand;
        public IMvxCommand ClickButtonSortCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always see the same
                // command instance.
                _clickButtonSortCommand = _clickButtonSortCommand ?? new MvxCommand<string>(DoClickButtonSortCommand);
                return _clickButtonSortCommand;
            }
        }

        /// <summary>
        /// The parameter is expected to be the name of one of the Is...Selected properties, as
        /// matched in SortUserContingents.
        /// </summary>
        public void DoClickButtonSortCommand(string selected)
        {
            SortUserContingents(selected);
        }

        /// <summary>
        /// With invert true the direction flips before sorting; with invert false the current
        /// IsAscending is kept. Example: IsAscending is false and "IsNameSelected" arrives with
        /// invert true, so IsAscending becomes true and users are ordered by name A to Z; the same
        /// call again sets it false and orders Z to A.
        /// </summary>
        private void SortUserContingents(string selected, bool invert = true)
        {
            _sortString = selected;

            // Clearing first leaves exactly one flag set after a recognised key, which the view
            // can use to mark the active column.
            SetAllSelectedFalse();

            // Keys are returned as object so one selector variable can hold ids, names, numbers
            // and mail addresses; ordering then uses the default comparer on the boxed value.
            System.Func<UserContingentManagementWrapper,object> func = null;
            switch (selected)
            {
                case nameof(IsDistrictSelected):
                    IsDistrictSelected = true;
                    func = c => c.User.DistrictId;
                    break;
                case nameof(IsNameSelected):
                    IsNameSelected = true;
                    func = c => c.User.Name;
                    break;
                case nameof(IsContingentPlusSelected):
                    IsContingentPlusSelected = true;
                    func = c => c.User.PersonalCustomer.ContingentPlusValue;
                    break;
                case nameof(IsContingentIsSelected):
                    IsContingentIsSelected = true;
                    func = c => c.User.PersonalCustomer.ContingentIsValue;
                    break;
                case nameof(IsContingentLeftSelected):
                    IsContingentLeftSelected = true;
                    // Sorts on the wrapper's own remaining contingent rather than on a field of
                    // the user.
                    func = c => c.ContingentLeft;
                    break;
                case nameof(IsMailSelected):
                    IsMailSelected = true;
                    func = c => c.User.Address.EMail;
                    break;
                default:
                    SetAllSelectedFalse();
                    break;
            }

            // LINQ ordering is stable, so users with equal keys keep the order they had after the
            // previous sort.
            if (invert == true)
            {
                if (IsAscending == true)
                {
                    IsAscending = false;
                    // ToList takes a snapshot, so the ordering works on a copy and AllUsers is
                    // replaced only once the new list is complete.
                    var sortedUsers = AllUsers.ToList().OrderByDescending(func).ToList();
                    AllUsers = sortedUsers.ToObservableCollection();
                }
                else
                {
                    IsAscending = true;
                    var sortedUsers = AllUsers.ToList().OrderBy(func).ToList();
                    AllUsers = sortedUsers.ToObservableCollection();
                }
            }
            else
            {
                if (IsAscending == true)
                {
                    var sortedUsers = AllUsers.ToList().OrderBy(func).ToList();
                    AllUsers = sortedUsers.ToObservableCollection();
                }
                else
                {
                    var sortedUsers = AllUsers.ToList().OrderByDescending(func).ToList();
                    AllUsers = sortedUsers.ToObservableCollection();
                }
            }
        }

        private void SetAllSelectedFalse()
        {
            // Auto set all false
            IsDistrictSelected = false;
            IsNameSelected = false;
            IsContingentPlusSelected = false;
            IsContingentIsSelected = false;
            IsContingentLeftSelected = false;
            IsMailSelected = false;
        }

        /// <summary>
        /// Sorts the filter's complete source list rather than the visible one, stores it back in
        /// the filter and publishes the filtered result, so the chosen order also covers items
        /// currently hidden by the search.
        /// </summary>
        private void OrderDescending(System.Func<UserContingentManagementWrapper, object> func)
        {
            var sortedWrappers = _filter.GetUnfilteredItems().OrderByDescending(func).ToObservableCollection();
            _filter.SetUnfilteredItems(sortedWrappers);

            AllUsers = _filter.Filter();
        }

        /// <summary>
        /// Same steps as OrderDescending, in ascending order.
        /// </summary>
        private void OrderAscending(System.Func<UserContingentManagementWrapper, object> func)
        {
            var sortedWrappers = _filter.GetUnfilteredItems().OrderBy(func).ToObservableCollection();
            _filter.SetUnfilteredItems(sortedWrappers);

            AllUsers = _filter.Filter();
        }


        #endregion

        public UserContingentManagementViewModel(
            IPopupCreator popupCreator,
            IUserService userService,
            IMvxNavigationService navigationService) : base(popupCreator, userService,
            navigationService)
        {
            Title = "Verkäuferkontingente";
        }

        /// <summary>
        /// Declared async void, so callers cannot await completion; IsLoading covers the span from
        /// the service call until the list is filtered and sorted.
        /// </summary>
        public async void Init()
        {
            IsLoading = true;

            // A fresh token source is created on every call.
            _cancellationTokenSource = new CancellationTokenSource();

            AllUsers = await UserService.GetAllUserContingentWrappers(UserService.CurrentUser);

            // The search function is attached only when the filter is first created.
            if (_filter == null)
            {
                _filter = new FilterFunctions<UserContingentManagementWrapper>();
                _filter.SearchFilterFunction = _filter.FilterByUserContingentWrapper;
            }

            _filter.SetUnfilteredItems(AllUsers);
            AllUsers = _filter.Filter();

            // Uses the default invert, so the resulting direction depends on the earlier
            // IsAscending; on a first load it is false and districts end up ascending.
            SortUserContingents(nameof(IsDistrictSelected));

            IsLoading = false;
        }

        /// <summary>
        /// Rows without a wrapper or without a user are logged and ignored; otherwise the user is
        /// passed on to SelectMinorUser.
        /// </summary>
        public void ListViewItemClicked(UserContingentManagementWrapper wrapper)
        {
            if (wrapper?.User == null)
            {
                Logger.Log("wrapper == null", Severity.error);
                return;
            }

            SelectMinorUser(wrapper.User);
        }
    }
}
