/*
 * Shows the interested persons for the current user's district id as a sortable, searchable list,
 * and keeps list state across navigation. Init creates the filter and calls LoadInterestedPersons.
 * That method fetches and wraps the persons, hands them to the filter, sorts them through
 * SortPersons and then raises ScrollToOffset. SortPersons and Filter both replace
 * InterestedPersons with a new collection instead of editing it in place, so the view rebinds each
 * time. The scroll offset taken when a detail page opens and the last sort key are written to the
 * bundle, and ReloadFromBundle reloads the list when a saved offset parses.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;

namespace MisaNor.Core.ViewModels.Customers
{
    public class InterestedPersonsManagementViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// SaveStateToBundle stores the scroll offset and the sort key under these bundle keys, and
        /// ReloadFromBundle reads them back with the same keys.
        /// </summary>
        public const string ScrollOffsetKey = "scroll_offset";
        public const string SortKey = "sort_string";
        private string _lcSearch;
        private FilterFunctions<InterestedPersonWrapper> _filter;
        private string _sortString;
        private double _scrollOffset;
        /// <summary>
        /// Raised at the end of LoadInterestedPersons with the saved offset boxed as the sender
        /// argument, so a handler reads the offset from sender; the event args are always
        /// EventArgs.Empty.
        /// </summary>
        public EventHandler ScrollToOffset;

        private ObservableCollection<InterestedPersonWrapper> _interestedPersons;
        private string _searchString;
        private bool _isDistrictVisible;
        private bool _isAscending;
        private bool _isNameSelected;
        private bool _isStreetSelected;
        private bool _isCitySelected;
        private bool _isPhoneSelected;
        private bool _isMailSelected;
        private bool _isLastContactSelected;
        private bool _isDistrictSelected;
        private bool _isPostalSelected;
        private bool _isReportCountSelected;

        private readonly IInterestedPersonService _interestedPersonService;

        public ObservableCollection<InterestedPersonWrapper> InterestedPersons
        {
            get => _interestedPersons;
            set
            {
                _interestedPersons = value;
                RaisePropertyChanged(() => InterestedPersons);
                RaisePropertyChanged(() => ShowEmptyInterestedPersonNote);
            }
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        /// <summary>
        /// Depends on IsLoading as well as on the list, so LoadInterestedPersons raises it again
        /// after clearing IsLoading. The InterestedPersons setter raises it on every replacement.
        /// </summary>
        public bool ShowEmptyInterestedPersonNote => !IsLoading && (InterestedPersons == null || InterestedPersons.Count == 0);

        /// <summary>
        /// True when the loaded persons come from more than one creating user with a non-blank id;
        /// see LoadInterestedPersons.
        /// </summary>
        public bool IsDistrictVisible
        {
            get => _isDistrictVisible;
            set
            {
                _isDistrictVisible = value;
                RaisePropertyChanged(() => IsDistrictVisible);
            }
        }

        /// <summary>
        /// SortPersons flips this before sorting when it is asked to invert, so it always describes
        /// the direction of the list it just produced.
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

        public bool IsNameSelected
        {
            get => _isNameSelected;
            set
            {
                _isNameSelected = value;
                RaisePropertyChanged(() => IsNameSelected);
            }
        }

        public bool IsStreetSelected
        {
            get => _isStreetSelected;
            set
            {
                _isStreetSelected = value;
                RaisePropertyChanged(() => IsStreetSelected);
            }
        }

        public bool IsCitySelected
        {
            get => _isCitySelected;
            set
            {
                _isCitySelected = value;
                RaisePropertyChanged(() => IsCitySelected);
            }
        }

        public bool IsPhoneSelected
        {
            get => _isPhoneSelected;
            set
            {
                _isPhoneSelected = value;
                RaisePropertyChanged(() => IsPhoneSelected);
            }
        }

        public bool IsMailSelected
        {
            get => _isMailSelected;
            set
            {
                _isMailSelected = value;
                RaisePropertyChanged(() => IsMailSelected);
            }
        }

        public bool IsLastContactSelected
        {
            get => _isLastContactSelected;
            set
            {
                _isLastContactSelected = value;
                RaisePropertyChanged(() => IsLastContactSelected);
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

        public bool IsPostalSelected
        {
            get => _isPostalSelected;
            set
            {
                _isPostalSelected = value;
                RaisePropertyChanged(() => IsPostalSelected);
            }
        }

        public bool IsReportCountSelected
        {
            get => _isReportCountSelected;
            set
            {
                _isReportCountSelected = value;
                RaisePropertyChanged(() => IsReportCountSelected);
            }
        }

        public InterestedPersonsManagementViewModel(IPopupCreator popupCreator, IUserService userService, IInterestedPersonService interestedPersonService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _interestedPersonService = interestedPersonService;
            Title = "Interessenten";
        }

        /// <summary>
        /// Called on first show and again by DeselectMinorUser. An existing filter is kept across
        /// calls. Because the method is async void, callers cannot await the load.
        /// </summary>
        public async void Init()
        {
            IsLoading = true;
            
            if (_filter == null)
            {
                _filter = new FilterFunctions<InterestedPersonWrapper>();
            }

            await LoadInterestedPersons();
        }

        public async Task LoadInterestedPersons()
        {
            var persons = await _interestedPersonService.GetInterestedPersonsForUser(UserService.CurrentUser.DistrictId, true);
            // The grouping decides whether the district column is visible. For example, creators
            // "A", "B" and a blank id give two non-blank groups, so the column shows; creators "A"
            // and a blank id give only one, so it stays hidden. The flag is also passed to the
            // wrapper builder.
            var group = persons.GroupBy(item => item.CreatingUserId).ToList();
            IsDistrictVisible = group.Count(item => !string.IsNullOrWhiteSpace(item.Key)) > 1;

            var wrappers = await _interestedPersonService.GetInterestedPersonWrappers(persons, IsDistrictVisible);
            InterestedPersons = wrappers.ToObservableCollection();

            // The filter is given the freshly loaded wrappers before any search runs.
            _filter.SetUnfilteredItems(InterestedPersons);

            IsEditable = UserService.UserCanWriteData();

            // ShowEmptyInterestedPersonNote reads IsLoading, so it is raised again once loading
            // ends.
            IsLoading = false;
            RaisePropertyChanged(() => ShowEmptyInterestedPersonNote);

            // Setting IsAscending to true before an inverting sort makes SortPersons flip it to
            // false. Every load therefore ends sorted by LastContact in descending order, with
            // IsAscending false.
            IsAscending = true;
            InterestedPersons = await SortPersons(InterestedPersons, "IsLastContactSelected");
            // Runs after the sort, so the view scrolls within the final order. _scrollOffset stays
            // 0 until ShowInterestedPerson or ReloadFromBundle sets it.
            ScrollToOffset?.Invoke(_scrollOffset, EventArgs.Empty);
        }

        #region Button Sort
        private MvxCommand<string> _clickButtonSortCommand;

        /// <summary>
        /// The command parameter is one of the flag names handled in SortPersons, such as
        /// "IsNameSelected". Each click inverts the direction, even when a different column is
        /// chosen.
        /// </summary>
        public IMvxCommand ClickButtonSortCommand => _clickButtonSortCommand ?? (_clickButtonSortCommand = new MvxCommand<string>(DoClickButtonSortCommand));
        public async void DoClickButtonSortCommand(string selected)
        {
            InterestedPersons = await SortPersons(InterestedPersons, selected);
        }
        #endregion

        #region Button CreateNewInterestedPerson
        private MvxCommand _clickNewInterestedPersonCommand;

        /// <summary>
        /// Both this command and CreateInterestReportCommand open NewInterestReportViewModel
        /// without a parameter.
        /// </summary>
        public ICommand ClickNewInterestedPersonCommand => _clickNewInterestedPersonCommand ?? (_clickNewInterestedPersonCommand = new MvxCommand(DoNewInterestedPersonCommand));

        public void DoNewInterestedPersonCommand()
        {
            ShowViewModel<NewInterestReportViewModel>();
        }

        #endregion

        MvxCommand _createInterestReportCommand;
        public ICommand CreateInterestReportCommand => _createInterestReportCommand ?? (_createInterestReportCommand = new MvxCommand(CreateInterestReport));
        private void CreateInterestReport()
        {
            ShowViewModel<NewInterestReportViewModel>();
        }

        /// <summary>
        /// Clears every column flag so that SortPersons can mark only the chosen one.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            IsNameSelected = false;
            IsStreetSelected = false;
            IsCitySelected = false;
            IsPhoneSelected = false;
            IsMailSelected = false;
            IsLastContactSelected = false;
            IsDistrictSelected = false;
            IsPostalSelected = false;
            IsReportCountSelected = false;
        }

        #region Filter
        private IMvxCommand _filterCommand;

        /// <summary>
        /// The command parameter is the search text, and nothing happens before Init has created
        /// the filter. The result replaces InterestedPersons, so a later sort works on the filtered
        /// list.
        /// </summary>
        public IMvxCommand FilterCommand => _filterCommand ?? (_filterCommand = new MvxCommand<string>(Filter));

        private void Filter(string searchString)
        {
            if (_filter == null) return;

            InterestedPersons = _filter.Search(searchString, _filter.FilterByInterestPersonWrapper);
        }
        #endregion

        /// <summary>
        /// Sorts a copy of the given list by the column named in selected and returns a new
        /// collection; the input collection itself is not reordered. With invertOrder true the
        /// direction flips: if IsAscending is true the result is descending and IsAscending becomes
        /// false, and the reverse. With invertOrder false the current IsAscending is kept.
        /// </summary>
        Task<ObservableCollection<InterestedPersonWrapper>> SortPersons(ObservableCollection<InterestedPersonWrapper> all, string selected, Boolean invertOrder = true)
        {
            // The work is started through Task.Factory.StartNew, so the flag setters and their
            // change notifications run inside that task and not directly in the caller.
            return Task.Factory.StartNew(() =>
            {
                // Stored so SaveStateToBundle can persist the last chosen column.
                _sortString = selected;
                SetAllSelectedFalse();
                Func<InterestedPersonWrapper, Object> field = null;

                // Each case sets its own flag and a key selector. Key values are boxed to object
                // and compared with the default comparer, so each column sorts by the comparison
                // of its own value type.
                switch (selected)
                {
                    case "IsNameSelected":
                        IsNameSelected = true;
                        field = c => c.Person.Name;
                        break;

                    case "IsStreetSelected":
                        IsStreetSelected = true;
                        field = c => c.Person.Address.Location.Street;
                        break;

                    case "IsCitySelected":
                        IsCitySelected = true;
                        field = c => c.Person.Address.Location.City;
                        break;

                    case "IsPhoneSelected":
                        IsPhoneSelected = true;
                        field = c => c.Person.Address.Phone;
                        break;

                    case "IsMailSelected":
                        IsMailSelected = true;
                        field = c => c.Person.Address.EMail;
                        break;

                    case "IsLastContactSelected":
                        IsLastContactSelected = true;
                        field = c => c.LastContact;
                        break;

                    case "IsDistrictSelected":
                        IsDistrictSelected = true;
                        field = c => c.Person.CreatingUserId;
                        break;

                    case "IsReportCountSelected":
                        IsReportCountSelected = true;
                        field = c => c.ReportCount;
                        break;

                    case "IsPostalSelected":
                        IsPostalSelected = true;
                        field = c => c.Person.Address.Location.PostalCode;
                        break;

                    // An unknown name leaves all flags false and no key selector.
                    default:
                        SetAllSelectedFalse();
                        break;
                }

                if (invertOrder)
                {
                    if (IsAscending)
                    {
                        IsAscending = false;
                        var list = all.ToList().OrderByDescending(field).ToList();
                        all = list.ToObservableCollection();
                    }
                    else
                    {
                        IsAscending = true;
                        var list = all.ToList().OrderBy(field).ToList();
                        all = list.ToObservableCollection();
                    }
                }
                else
                {
                    if (IsAscending)
                    {
                        var list = all.ToList().OrderBy(field).ToList();
                        all = list.ToObservableCollection();
                    }
                    else
                    {
                        var list = all.ToList().OrderByDescending(field).ToList();
                        all = list.ToObservableCollection();
                    }
                }

                return all;
            });
        }

        /// <summary>
        /// Keeps the list's scroll offset so that, after returning and reloading, ScrollToOffset
        /// can restore it. The detail page receives only the person id.
        /// </summary>
        public void ShowInterestedPerson(string interestedPersonId, double scrollOffset)
        {
            _scrollOffset = scrollOffset;

            NavigateTo<InterestedPersonDetailViewModel, InterestedPersonDetailViewModel.Parameter>(new InterestedPersonDetailViewModel.Parameter { InterestedPersonId = interestedPersonId });
        }

        /// <summary>
        /// The bundle returned by the filter helper is used for the remaining writes and for the
        /// base call. The offset is stored as text and is parsed back with double.TryParse in
        /// ReloadFromBundle.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<InterestedPersonWrapper>.SaveSearchStringToBundle(_filter, bundle);
            bundle.Data[ScrollOffsetKey] = _scrollOffset.ToString();
            bundle.Data[SortKey] = _sortString;
            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// Async void, so the caller resumes at the first await. The list is reloaded only when a
        /// scroll offset was saved and parses as a double. A failed parse leaves _scrollOffset at 0
        /// and skips the load.
        /// </summary>
        protected override async void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            _lcSearch = FilterFunctions<InterestedPersonWrapper>.ReloadSearchStringFromBundle(state);
            if (state.Data.TryGetValue(ScrollOffsetKey, out var offset) && double.TryParse(offset, out _scrollOffset))
            {
                await LoadInterestedPersons();
            }

            // Runs after any reload, so it replaces the "IsLastContactSelected" key stored by the
            // load's sort. When the key is missing, _sortString becomes null.
            state.Data.TryGetValue(SortKey, out _sortString);
        }

        /// <summary>
        /// Deselecting a minor user reruns Init, which reloads the list for the current user.
        /// </summary>
        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();
            Init();
        }

        /// <summary>
        /// SendClearCache is called before the base go-back navigation.
        /// </summary>
        protected override void DoGoBackCommand()
        {
            SendClearCache();
            base.DoGoBackCommand();
        }
    }
}
