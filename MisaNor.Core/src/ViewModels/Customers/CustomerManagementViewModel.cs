/*
 * Backs a customer list screen: it loads every customer that has a district, wraps each one with
 * tour, year and sync data, and exposes the result as Customers for binding. Init does the loading
 * and gives _filterFunctions the loaded list. The search command, ApplyFilter and bundle reloads
 * then rerun FilterAndSearch, which searches, applies the filter list, intersects the hits of each
 * filter type and re-sorts by the remembered _sortString. SortCustomers and the view share
 * IsAscending and the Is...Selected flags, so the column marked as sorted and the order applied
 * come from the same state. The other commands open detail, edit, create, map, condition and order
 * screens, and GetExcelExport turns the list currently shown into tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.CustomerConditions;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.CustomerManagement;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.ViewModels.Customers
{
    /// <summary>
    /// Implements IMvxViewModel&lt;Parameter&gt;, so Prepare receives the navigation Parameter. The
    /// actual loading happens in Init, which takes the tour-allocation flag and the district as
    /// separate arguments.
    /// </summary>
    public class CustomerManagementViewModel : BaseNavigationViewModel, MvvmCross.ViewModels.IMvxViewModel<CustomerManagementViewModel.Parameter>
    {
        #region services
        private readonly ICustomerService _customerService;
        private readonly IOrderService _orderService;
        private readonly ITourService _tourService;
        private readonly ISynchronizationService _synchronizationService;
        #endregion

        #region variables
        /// <summary>
        /// Attribute names loaded in InitAttributeValues. GetHeaderForId reads them, so the four
        /// header properties return empty strings until that load has finished.
        /// </summary>
        private IList<CustomerAttributeName> _customerAttributeNames;

        /// <summary>
        /// Name of the selected sort flag property, for example nameof(IsIdSelected). SortCustomers
        /// switches on this text, and FilterAndSearch passes it back in, so a refiltered list keeps
        /// its sort column.
        /// </summary>
        private string _sortString;
        /// <summary>
        /// Search text restored by ReloadFromBundle. When the reload happened while loading was
        /// still running, Init copies it into SearchString after the customers are in place.
        /// </summary>
        private string _lcSearchString;
        /// <summary>
        /// True when the loaded customers span more than one district. Each wrapper gets a copy of
        /// this value when Init creates it.
        /// </summary>
        private bool _showDistrict;

        /// <summary>
        /// Years fetched from UserService in Init. Each wrapper receives them in its constructor,
        /// and the Excel header builds its column titles from them.
        /// </summary>
        private int _actTurnoverYear;
        private int _actBonusYear;

        /// <summary>
        /// Backing list for Customers. Init, FilterAndSearch and sorting always replace it with a
        /// new collection rather than changing its items in place.
        /// </summary>
        private ObservableCollection<CustomerManagementWrapper> _customers;
        /// <summary>
        /// Option lists for the attribute filters, one per customer attribute. InitAttributeValues
        /// rebuilds them all, and each one ends with an unchecked placeholder entry that carries
        /// the default label.
        /// </summary>
        private List<CustomerAttributeWrapper> _customerStatusValues;
        private List<CustomerAttributeWrapper> _customerFashionValues;
        private List<CustomerAttributeWrapper> _customerB2BValues;
        private List<CustomerAttributeWrapper> _customerMyServiceValues;
        private List<CustomerAttributeWrapper> _customerMyServiceWmValues;
        private List<CustomerAttributeWrapper> _customerMyServiceNoteValues;
        private List<CustomerAttributeWrapper> _customerNewsletterValues;
        private List<CustomerGroup> _customerGroupValues;
        private List<CustomerAttributeWrapper> _customerBonusGroupValues;
        /// <summary>
        /// Filled by InitTourWrapper, which Init does not await, so this can still be null while
        /// the list is already shown.
        /// </summary>
        private List<Tour> _tours;

        /// <summary>
        /// Districts found among the loaded customers, collected by AddAvaliableDistricts. The
        /// constructor creates it empty so that method can search and add without a null check.
        /// </summary>
        private List<District> _districts;

        private string _searchString;
        /// <summary>
        /// Holds the list handed over by Init and the active search string. It is null until Init
        /// creates it, so a search started before then stores no search text.
        /// </summary>
        private FilterFunctions<CustomerManagementWrapper> _filterFunctions;
        /// <summary>
        /// Active filter list. FilterAndSearch iterates it directly, so it must be non-null
        /// whenever filtering runs; Init creates an empty list when none was set.
        /// </summary>
        private List<BaseFilter<CustomerManagementWrapper>> _filters;

        /// <summary>
        /// True while a FilterAndSearch pass runs, so the view can show that filtering is in
        /// progress.
        /// </summary>
        private bool _isFiltering;

        /// <summary>
        /// One flag per sortable column. SortCustomers clears all of them and then sets only the
        /// column it sorts by, so after each sort at most one flag is true.
        /// </summary>
        private bool _isDistrictSelected;
        /// <summary>
        /// Sort direction. SortCustomers flips it when it is asked to invert the order and only
        /// reads it otherwise.
        /// </summary>
        private bool _isAscending;
        private bool _isNameSelected;
        private bool _isStreetSelected;
        private bool _isPostalCodeSelected;
        private bool _isCitySelected;
        private bool _isPhoneSelected;
        private bool _isIdSelected;
        private bool _isMatchCodeSelected;
        private bool _isGroupSelected;
        private bool _isBonusGroupSelected;
        private bool _isShippingSelected;
        private bool _isMailSelected;
        private bool _isNewsletterSelected;
        private bool _isB2BSelected;
        private bool _isCustomerStateSelected;
        private bool _isAllocationsSelected;
        private bool _isSalesSelected;
        private bool _isFashionAdviceSelected;
        private bool _isSyncStateSelected;

        /// <summary>
        /// Commands are created on the first get and cached in these fields, so every binding
        /// receives the same instance.
        /// </summary>
        private MvxCommand<string> _filterCommand;
        private MvxCommand<Customer> _onCustomerConditionsViewClickCommand;
        private MvxCommand<CustomerManagementWrapper> _onCustomerDetailViewClickCommand;
        private MvxCommand<CustomerManagementWrapper> _onUpdateCustomerViewClickCommand;
        private MvxCommand _onCreateCustomerViewClickCommand;
        private IMvxCommand _onShowMapViewCommand;
        private MvxCommand<string> _clickButtonSortCommand;
        /// <summary>
        /// Sync states offered for display. This array and _syncStateDescription are read side by
        /// side by index, so both must list the states in the same order.
        /// </summary>
        private SynchronizationStatus[] _syncStateTypes = {
            SynchronizationStatus.Inserted,
            SynchronizationStatus.Pending,
            SynchronizationStatus.Updated
        };
        /// <summary>
        /// Labels for _syncStateTypes at the same indexes, built once per instance through
        /// SynchronizationStatusHelper. A status added to one array needs a matching entry at the
        /// same position in the other.
        /// </summary>
        public string[] _syncStateDescription = {
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Inserted),
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Pending),
            SynchronizationStatusHelper.StatusToString(SynchronizationStatus.Updated)
        };

        #endregion

        #region properties 
        public bool ShowDistrict
        {
            get => _showDistrict;
            set
            {
                _showDistrict = value;
                RaisePropertyChanged(() => ShowDistrict);
            }
        }

        public int ActTurnoverYear
        {
            get => _actTurnoverYear;
            set
            {
                _actTurnoverYear = value;
                RaisePropertyChanged(() => ActTurnoverYear);
            }
        }

        public int ActBonusYear
        {
            get => _actBonusYear;
            set
            {
                _actBonusYear = value;
                RaisePropertyChanged(() => ActBonusYear);
            }
        }

        /// <summary>
        /// Each header uses the attribute name whose Id equals the id that InitAttributeValues uses
        /// for the matching option list; 6 is the newsletter list. Init raises change notifications
        /// for these headers after the names have loaded.
        /// </summary>
        public string NewsletterHeader => GetHeaderForId(6);

        public string B2bHeader => GetHeaderForId(2);

        public string CustomerStateHeader => GetHeaderForId(7);

        public string FashionAdviceHeader => GetHeaderForId(1);

        /// <summary>
        /// The setter also raises ShowEmptyCustomersNote because that property depends on
        /// Customers. FilterAndSearch sets the list to null first, so the note can show briefly
        /// during filtering when nothing is loading.
        /// </summary>
        public ObservableCollection<CustomerManagementWrapper> Customers
        {
            get => _customers;
            set
            {
                _customers = value;
                RaisePropertyChanged(() => Customers);
                RaisePropertyChanged(() => ShowEmptyCustomersNote);
            }
        }

        /// <summary>
        /// Always false while IsLoading is true, even for an empty or null list. It becomes true
        /// only after loading when the list is null or has no entries.
        /// </summary>
        public bool ShowEmptyCustomersNote => !IsLoading && (Customers == null || Customers.Count == 0);

        public List<CustomerAttributeWrapper> CustomerStatusValues
        {
            get => _customerStatusValues;
            set
            {
                _customerStatusValues = value;
                RaisePropertyChanged(() => CustomerStatusValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerFashionValues
        {
            get => _customerFashionValues;
            set
            {
                _customerFashionValues = value;
                RaisePropertyChanged(() => CustomerFashionValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerB2bValues
        {
            get => _customerB2BValues;
            set
            {
                _customerB2BValues = value;
                RaisePropertyChanged(() => CustomerB2bValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerMyServiceValues
        {
            get => _customerMyServiceValues;
            set
            {
                _customerMyServiceValues = value;
                RaisePropertyChanged(() => CustomerMyServiceValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerMyServiceWmValues
        {
            get => _customerMyServiceWmValues;
            set
            {
                _customerMyServiceWmValues = value;
                RaisePropertyChanged(() => CustomerMyServiceWmValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerMyServiceNoteValues
        {
            get => _customerMyServiceNoteValues;
            set
            {
                _customerMyServiceNoteValues = value;
                RaisePropertyChanged(() => CustomerMyServiceNoteValues);
            }
        }

        public List<CustomerAttributeWrapper> CustomerNewsletterValues
        {
            get => _customerNewsletterValues;
            set
            {
                _customerNewsletterValues = value;
                RaisePropertyChanged(() => CustomerNewsletterValues);
            }
        }

        public List<CustomerGroup> CustomerGroupValues
        {
            get => _customerGroupValues;
            set
            {
                _customerGroupValues = value;
                RaisePropertyChanged(() => CustomerGroupValues);
            }
        }
        
        public List<CustomerAttributeWrapper> CustomerBonusGroupValues
        {
            get => _customerBonusGroupValues;
            set
            {
                _customerBonusGroupValues = value;
                RaisePropertyChanged(() => CustomerBonusGroupValues);
            }
        }

        public List<Tour> Tours
        {
            get => _tours;
            set
            {
                _tours = value;
                RaisePropertyChanged(() => Tours);
            }
        }

        public List<District> Districts
        {
            get => _districts;
            set
            {
                _districts = value;
                RaisePropertyChanged(() => Districts);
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
        /// Nothing raises a change for this in the Filters setter; FilterAndSearch raises it at the
        /// end of each pass.
        /// </summary>
        public bool FiltersVisible => Filters != null && Filters.Count > 0;

        public List<BaseFilter<CustomerManagementWrapper>> Filters
        {
            get => _filters;
            set
            {
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }

        public bool IsFiltering
        {
            get => _isFiltering;
            set
            {
                _isFiltering = value;
                RaisePropertyChanged(() => IsFiltering);
            }
        }

        /// <summary>
        /// Admins always get the export. For any other user, UserService.CurrentUser is read, so a
        /// current user object must exist when the admin check is false.
        /// </summary>
        public bool ShowExcelExport => UserService.CurrentUserIsAdmin || UserService.CurrentUser.IsSalesManager;

        #region bools

        public bool IsDistrictSelected
        {
            get => _isDistrictSelected;
            set
            {
                _isDistrictSelected = value;
                RaisePropertyChanged(() => IsDistrictSelected);
            }
        }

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

        public bool IsPostalCodeSelected
        {
            get => _isPostalCodeSelected;
            set
            {
                _isPostalCodeSelected = value;
                RaisePropertyChanged(() => IsPostalCodeSelected);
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

        public bool IsIdSelected
        {
            get => _isIdSelected;
            set
            {
                _isIdSelected = value;
                RaisePropertyChanged(() => IsIdSelected);
            }
        }

        public bool IsMatchCodeSelected
        {
            get => _isMatchCodeSelected;
            set
            {
                _isMatchCodeSelected = value;
                RaisePropertyChanged(() => IsMatchCodeSelected);
            }
        }

        public bool IsGroupSelected
        {
            get => _isGroupSelected;
            set
            {
                _isGroupSelected = value;
                RaisePropertyChanged(() => IsGroupSelected);
            }
        }

        public bool IsBonusGroupSelected
        {
            get => _isBonusGroupSelected;
            set
            {
                _isBonusGroupSelected = value;
                RaisePropertyChanged(() => IsBonusGroupSelected);
            }
        }

        public bool IsShippingSelected
        {
            get => _isShippingSelected;
            set
            {
                _isShippingSelected = value;
                RaisePropertyChanged(() => IsShippingSelected);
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

        public bool IsNewsletterSelected
        {
            get => _isNewsletterSelected;
            set
            {
                _isNewsletterSelected = value;
                RaisePropertyChanged(() => IsNewsletterSelected);
            }
        }

        public bool IsB2bSelected
        {
            get => _isB2BSelected;
            set
            {
                _isB2BSelected = value;
                RaisePropertyChanged(() => IsB2bSelected);
            }
        }

        public bool IsCustomerStateSelected
        {
            get => _isCustomerStateSelected;
            set
            {
                _isCustomerStateSelected = value;
                RaisePropertyChanged(() => IsCustomerStateSelected);
            }
        }

        public bool IsAllocationsSelected
        {
            get => _isAllocationsSelected;
            set
            {
                _isAllocationsSelected = value;
                RaisePropertyChanged(() => IsAllocationsSelected);
            }
        }

        public bool IsSalesSelected
        {
            get => _isSalesSelected;
            set
            {
                _isSalesSelected = value;
                RaisePropertyChanged(() => IsSalesSelected);
            }
        }

        public bool IsFashionAdviceSelected
        {
            get => _isFashionAdviceSelected;
            set
            {
                _isFashionAdviceSelected = value;
                RaisePropertyChanged(() => IsFashionAdviceSelected);
            }
        }

        public bool IsSyncStateSelected
        {
            get => _isSyncStateSelected;
            set
            {
                _isSyncStateSelected = value;
                RaisePropertyChanged(() => IsSyncStateSelected);
            }
        }

        /// <summary>
        /// Exposes the fixed sync states and their labels to the view, read side by side by index.
        /// </summary>
        public SynchronizationStatus[] SyncStateTypes => _syncStateTypes;

        public string[] SyncStateDescription => _syncStateDescription;
        #endregion
        #endregion

        #region commands
        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        #region commands
        /// <summary>
        /// Stores the key as the active search string and then reruns the full search, filter and
        /// sort pass. Because the method is async void, callers such as ReloadFromBundle continue
        /// before filtering finishes.
        /// </summary>
        private async void DoFilterCommand(string key)
        {
            // Before Init, _filterFunctions is null. The key is then dropped, and FilterAndSearch
            // works on the current Customers instead.
            if (_filterFunctions != null)
                _filterFunctions.ActiveSearchString = key;

            await FilterAndSearch();
        }
        #endregion

        public ICommand OnCustomerConditionsViewClickCommand
        {
            get
            {
                _onCustomerConditionsViewClickCommand = _onCustomerConditionsViewClickCommand ?? new MvxCommand<Customer>(ShowCustomerConditionsViewCommand);
                return _onCustomerConditionsViewClickCommand;
            }
        }

        #region commands
        private void ShowCustomerConditionsViewCommand(Customer holdingCustomer)
        {
            // Builds a ShowCustomerConditionsViewCommand for the given customer and runs it at
            // once; this view model does not navigate itself for this screen.
            Command.Create<ShowCustomerConditionsViewCommand>().ForCustomer(holdingCustomer).Execute();
        }
        #endregion

        public ICommand OnCustomerDetailViewClickCommand
        {
            get
            {
                _onCustomerDetailViewClickCommand = _onCustomerDetailViewClickCommand ?? new MvxCommand<CustomerManagementWrapper>(ShowCustomerDetailViewCommand);
                return _onCustomerDetailViewClickCommand;
            }
        }

        #region commands
        /// <summary>
        /// A missing wrapper, customer or id is logged and the method returns without navigating.
        /// </summary>
        private void ShowCustomerDetailViewCommand(CustomerManagementWrapper wrapper)
        {
            if (wrapper?.Customer?.Id == null)
            {
                Logger.Log("wrapper?.Customer?.Id == null");
                return;
            }

            // Only the customer id is passed, not the wrapper.
            NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter { CustomerId = wrapper.Customer.Id });
        }
        #endregion

        public ICommand OnUpdateCustomerViewClickCommand
        {
            get
            {
                _onUpdateCustomerViewClickCommand = _onUpdateCustomerViewClickCommand ?? new MvxCommand<CustomerManagementWrapper>(ShowUpdateCustomerViewCommand);
                return _onUpdateCustomerViewClickCommand;
            }
        }

        #region commands
        /// <summary>
        /// Expects a wrapper that has a Customer, because both are read directly to get the id.
        /// </summary>
        public void ShowUpdateCustomerViewCommand(CustomerManagementWrapper wrapper)
        {
            NavigateTo<UpdateCustomerViewModel, UpdateCustomerViewModel.Parameter>(new UpdateCustomerViewModel.Parameter
            {
                CustomerId = wrapper.Customer.Id
            });
        }
        #endregion

        public ICommand OnCreateCustomerViewClickCommand
        {
            get
            {
                _onCreateCustomerViewClickCommand = _onCreateCustomerViewClickCommand ?? new MvxCommand(CreateCustomerViewCommand);
                return _onCreateCustomerViewClickCommand;
            }
        }

        #region commands
        public void CreateCustomerViewCommand()
        {
            // Opens the create screen without any parameters.
            ShowViewModel<CreateNewCustomerViewModel>();
        }
        #endregion

        #region custom commands
        /// <summary>
        /// Opens order entry for the given customer id, or with a null id when none is given. With
        /// clearOrder, SendClearCache runs and the order clear is awaited before navigating, so the
        /// new screen opens only after the current order has been cleared. Being async void,
        /// callers continue at once.
        /// </summary>
        public async void ShowRecordOrderViewModel(string id = null, bool clearOrder = false)
        {
            if (clearOrder)
            {
                SendClearCache();
                await _orderService.ClearCurrentOrder(true);
            }

            NavigateTo<RecordOrderViewModel, RecordOrderViewModel.Parameter>(new RecordOrderViewModel.Parameter()
            {
                CustomerId = id
            });
        }
        #endregion

        public IMvxCommand OnShowMapViewCommand
        {
            get
            {
                _onShowMapViewCommand = _onShowMapViewCommand ?? new MvxCommand(OnShowMapView);
                return _onShowMapViewCommand;
            }
        }

        #region commands
        /// <summary>
        /// Hands the currently shown customers, filtered and sorted, to the map screen through the
        /// static CustomerManagementTourViewModel.FilteredCustomers. The list is set before the
        /// view model is shown, and every instance of that type shares it.
        /// </summary>
        private void OnShowMapView()
        {
            // Customers must be non-null here. It is briefly null while FilterAndSearch runs.
            CustomerManagementTourViewModel.FilteredCustomers = Customers.Select(item => item.Customer).ToList();
            ShowViewModel<CustomerManagementTourViewModel>();
        }
        #endregion

        public IMvxCommand ClickButtonSortCommand
        {
            get
            {
                _clickButtonSortCommand = _clickButtonSortCommand ?? new MvxCommand<string>(DoClickButtonSortCommand);
                return _clickButtonSortCommand;
            }
        }

        /// <summary>
        /// Set by Prepare with the Parameter that came with the navigation.
        /// </summary>
        public Parameter NavigationParameter { get; private set; }
        #endregion

        #region constructor
        /// <summary>
        /// IsLoading starts as true, so ShowEmptyCustomersNote stays false until Init's load has
        /// finished.
        /// </summary>
        public CustomerManagementViewModel(ICustomerService customerService,
                                           IOrderService orderService,
                                           IPopupCreator popupCreator,
                                           IUserService userService,
                                           ITourService tourService,
                                           ISynchronizationService synchronizationService,
                                           IMvxNavigationService mvxNavigationService)
            : base(popupCreator, userService, mvxNavigationService)
        {
            _customerService = customerService;
            _orderService = orderService;
            _tourService = tourService;
            _synchronizationService = synchronizationService;
            IsLoading = true;

            Title = "Kundenübersicht";
            
            Districts = new List<District>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Only stores the parameter; nothing is loaded here.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public async override System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// Loads the screen in a fixed order: the optional tour filter and subtitle, the years, the
        /// customers with progress messages, the wrappers, the districts, the default sort, the
        /// filter state, the attribute lists, the tours and the groups. Because it is async void,
        /// whoever calls it continues at the first await.
        /// </summary>
        public async void Init(bool onlyCustomerWithoutTourAllocation, string district)
        {
            Prinonor.Common.Debugging.Stopwatch stopwatch = Prinonor.Common.Debugging.Stopwatch.StartNew();

            // The CustomerTourFilter replaces any existing filter list. Since Filters is then
            // non-null, ApplyFilter runs with it later in this method, once customers are loaded.
            if (onlyCustomerWithoutTourAllocation)
            {
                Filters = new List<BaseFilter<CustomerManagementWrapper>> { new CustomerTourFilter() };
            }

            // The district only sets the subtitle, for example "12: North" for id 12 with name
            // North. The customer list is not narrowed by it here.
            if (!string.IsNullOrWhiteSpace(district))
            {
                var districts = await _customerService.GetDistricts();

                var foundItem = districts.FirstOrDefault(item => item.Id == district);
                if (foundItem != null)
                    SubTitle = $"{foundItem.Id}: {foundItem.Name}";
            }

            IsLoading = true;
            // The years must be known before the wrappers are built, because each wrapper receives
            // them in its constructor.
            ActBonusYear = await UserService.GetActualYear(ActYearType.Bonus);
            ActTurnoverYear = await UserService.GetActualYear(ActYearType.Turnover);

            LoadingMessage = "Kunden werden geladen...";
            // The handler is attached only around the two loads so progress updates
            // SubLoadingMessage. It is removed again after both loads, and DoGoBackCommand also
            // removes it in case the user leaves during loading.
            _customerService.CustomerLoaded += CustomerServiceOnCustomerLoaded;
            var customers = await _customerService.GetCustomersForManagementView();
            var extendedCustomerInfos = await _customerService.GetAllExtendedCustomerInfos();
            _customerService.CustomerLoaded -= CustomerServiceOnCustomerLoaded;

            // Customers with a blank DistrictId are dropped here. They never appear in the list,
            // are not counted for ShowDistrict and are not exported.
            customers = customers.Where(c => !string.IsNullOrWhiteSpace(c.DistrictId)).ToList();

            //check, if there are different districts
            var groupByDistricts = customers.GroupBy(customer => customer.DistrictId);
            // For example, customers in districts 10, 10 and 12 form two groups, so ShowDistrict
            // becomes true; when everyone is in district 10 it is false.
            ShowDistrict = groupByDistricts.Count() > 1;

            var collection = new ObservableCollection<CustomerManagementWrapper>();
            foreach (var customer in customers)
            {
                // A null group becomes a placeholder group with id "-1" and an empty name, so
                // sorting by c.Customer.Group.Name does not hit a null group.
                if (customer.Group == null)
                {
                    customer.Group = new CustomerGroup("-1", "");
                }

                // Linear lookup of the first extended info whose CustomerNumber equals the
                // customer id, so the cost grows with customers times infos.
                var extendedCustomerInfo = extendedCustomerInfos.FirstOrDefault(item => item.CustomerNumber == customer.Id);

                // The tour identifiers are computed once here. Later changes to allocations are
                // not reflected until the next load.
                var customerManagementWrapper = new CustomerManagementWrapper(customer, ActBonusYear, ActTurnoverYear)
                {
                    CustomerTourIdentifiers = GetTourAllocationString(customer),
                    ShowDistrict = ShowDistrict
                };

                // show sync status from extended customer infos only if customer sync status is Ok and it is not the default value Ok in extended customer infos
                if (extendedCustomerInfo != null && extendedCustomerInfo.SyncStatus != SynchronizationStatus.Ok && customer.SyncStatus == SynchronizationStatus.Ok)
                {
                    // For example, a customer with status Ok and an extended info with Pending
                    // shows Pending. A customer with Updated keeps the status the wrapper was
                    // built with.
                    customerManagementWrapper.SyncStatus = extendedCustomerInfo.SyncStatus;
                }

                collection.Add(customerManagementWrapper);
            }
            // The initial order by customer id matches the default sort state of id ascending that
            // is set just below.
            var orderedCustomers = collection.OrderBy(customer => customer.Customer.Id);
            Customers = new ObservableCollection<CustomerManagementWrapper>(orderedCustomers);
            // Must run after Customers is assigned, because it walks Customers.
            AddAvaliableDistricts();

            IsAscending = true;
            IsIdSelected = true;
            // Storing the sort key lets the first FilterAndSearch keep the id column and the
            // ascending direction.
            _sortString = nameof(IsIdSelected);

            if (_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<CustomerManagementWrapper>();
            }
            // The full loaded list is handed over before any filter runs, so the search inside
            // FilterAndSearch works from every loaded customer.
            _filterFunctions.SetUnfilteredItems(Customers);

            // Filters is already non-null when it was set by the tour flag above or restored by
            // ReloadFromBundle. ApplyFilter is async void, so filtering runs while Init goes on to
            // load the attributes.
            if (Filters == null)
            {
                Filters = new List<BaseFilter<CustomerManagementWrapper>>();
            }
            else
            {
                ApplyFilter(Filters);
            }

            // Restores the search text from a bundle reload that happened before loading finished.
            // Only the bound SearchString is assigned here.
            if (!string.IsNullOrWhiteSpace(_lcSearchString))
            {
                SearchString = _lcSearchString;
            }

            // Must finish before the header notifications below, because the headers read the
            // attribute names loaded here.
            await InitAttributeValues();
            // Not awaited, so Tours may be assigned after IsLoading has already become false.
            InitTourWrapper();

            CustomerGroupValues = await _customerService.GetAllCustomerGroups();

            // These notifications are raised only now, because GetHeaderForId returned empty
            // strings before the attribute names were loaded.
            RaisePropertyChanged(() => B2bHeader);
            RaisePropertyChanged(() => NewsletterHeader);
            RaisePropertyChanged(() => CustomerStateHeader);
            RaisePropertyChanged(() => FashionAdviceHeader);

            IsLoading = false;
            stopwatch.Stop();
            stopwatch.Log();
        }

        /// <summary>
        /// Removing the progress handler again covers leaving while Init is still loading. Removing
        /// a handler that is not attached has no effect on a C# event.
        /// </summary>
        protected override void DoGoBackCommand()
        {
            _customerService.CustomerLoaded -= CustomerServiceOnCustomerLoaded;
            base.DoGoBackCommand();
        }

        /// <summary>
        /// Shows the load progress as a percentage; for example, Progress 42 gives "42 %".
        /// </summary>
        void CustomerServiceOnCustomerLoaded(object sender, MisaNor.Core.CustomEventArgs.SynchronizationEventArgs synchronizationEventArgs)
        {
            SubLoadingMessage = $"{synchronizationEventArgs.Progress} %";
        }

        /// <summary>
        /// Fetches all attribute names and all attribute values once, then splits the values by
        /// attribute name id into the option lists. Each list is assigned while still empty and
        /// filled afterwards, and List&lt;T&gt; raises no notification when items are added.
        /// </summary>
        private async System.Threading.Tasks.Task InitAttributeValues()
        {
            _customerAttributeNames = await _customerService.GetAllAttributeNames();
            var attributes = await _customerService.GetAllCustomerAttributeValues();

            CustomerFashionValues = new List<CustomerAttributeWrapper>();
            CustomerB2bValues = new List<CustomerAttributeWrapper>();
            CustomerMyServiceValues = new List<CustomerAttributeWrapper>();
            CustomerMyServiceWmValues = new List<CustomerAttributeWrapper>();
            CustomerMyServiceNoteValues = new List<CustomerAttributeWrapper>();
            CustomerNewsletterValues = new List<CustomerAttributeWrapper>();
            CustomerStatusValues = new List<CustomerAttributeWrapper>();
            CustomerBonusGroupValues = new List<CustomerAttributeWrapper>();

            // The attribute ids 1 to 8 choose the values for each list. Lists 1, 2, 6 and 7 use
            // the same ids as the fashion, B2B, newsletter and status headers.
            InitAttributeValueForAttribute(attributes, CustomerFashionValues, 1, "ohne Empfehlung");
            InitAttributeValueForAttribute(attributes, CustomerB2bValues, 2, "ohne Wert");
            InitAttributeValueForAttribute(attributes, CustomerMyServiceValues, 3, "ohne Wert");
            InitAttributeValueForAttribute(attributes, CustomerMyServiceWmValues, 4, "ohne Wert");
            InitAttributeValueForAttribute(attributes, CustomerMyServiceNoteValues, 5, "ohne Wert");
            InitAttributeValueForAttribute(attributes, CustomerNewsletterValues, 6, "ohne Wert");
            InitAttributeValueForAttribute(attributes, CustomerStatusValues, 7, "ohne Status");
            // Called twice for id 8, so CustomerBonusGroupValues gets the id-8 values from each
            // call, and each call appends its own label entry.
            InitAttributeValueForAttribute(attributes, CustomerBonusGroupValues, 8, "vorhanden");
            InitAttributeValueForAttribute(attributes, CustomerBonusGroupValues, 8, "nicht vorhanden");
        }

        /// <summary>
        /// For example, values with AttributeNameId 7 named A and B produce unchecked entries A and
        /// B, followed by an unchecked placeholder labelled with defaultName. When no value has
        /// that id, only the placeholder is added.
        /// </summary>
        private void InitAttributeValueForAttribute(List<CustomerAttributeValue> allAttributeValues, List<CustomerAttributeWrapper> filteredValues, int? nameId, string defaultName)
        {
            var list = allAttributeValues.Where(attribute => attribute.AttributeNameId == nameId).ToList();
            filteredValues.AddRange(list.Select(customerAttributeValue => new CustomerAttributeWrapper { CustomerAttributeValue = customerAttributeValue, IsChecked = false }));
            //add not set checked state to every list
            filteredValues.Add(new CustomerAttributeWrapper { CustomerAttributeValue = new CustomerAttributeValue(null, "", defaultName), IsChecked = false });
        }

        /// <summary>
        /// Adds each customer's District object the first time its DistrictId shows up; for
        /// example, customers in districts 10, 10 and 12 add 10 and then 12. Districts is never
        /// cleared, so a repeated load adds only districts that are not already listed.
        /// </summary>
        private void AddAvaliableDistricts()
        {
            foreach (var customer in Customers)
            {
                // The district != null check lets the search skip null entries already in the
                // list.
                var gef = Districts.FindIndex(district => district != null && district.Id == customer.Customer.DistrictId);
                if (gef < 0)
                {
                    // district doesn't exist yet
                    Districts.Add(customer.Customer.District);
                }
            }
        }

        /// <summary>
        /// Replaces the filter list and reruns the full pass. Because it is async void, the caller
        /// continues before filtering finishes.
        /// </summary>
        public async void ApplyFilter(List<BaseFilter<CustomerManagementWrapper>> filters)
        {
            Filters = filters;

            await FilterAndSearch();
        }
        #endregion


        /// <summary>
        /// Runs the whole pass inside Task.Run: search, filters, intersection and sort. Its
        /// property changes are raised from that worker thread.
        /// </summary>
        private async System.Threading.Tasks.Task FilterAndSearch()
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                // Takes a snapshot, then clears Customers so the view is empty during filtering.
                // The snapshot is used only when _filterFunctions is null.
                var customers = Customers;
                Customers = null;
                IsFiltering = true;
                bool noneCheckBoxFilterSet = false;

                // The result of Search replaces the snapshot and becomes the base for every filter
                // below.
                if (_filterFunctions != null)
                    customers = _filterFunctions.Search(_filterFunctions.FilterByManagementWrapper, false, false);

                // items starts as the full search result. Filters that are not checkbox types
                // narrow it one after another, so together they act as AND.
                var items = new ObservableCollection<CustomerManagementWrapper>(customers);
                var filteredByMyService = new ObservableCollection<CustomerManagementWrapper>();
                var filteredByStatus = new ObservableCollection<CustomerManagementWrapper>();
                var filteredByNewsletter = new ObservableCollection<CustomerManagementWrapper>();
                var filteredByMyServiceNote = new ObservableCollection<CustomerManagementWrapper>();
                var filteredByMyServiceWm = new ObservableCollection<CustomerManagementWrapper>();

                // Each of the five checkbox types runs on the full search result, not on items.
                // Hits from several filters of the same type are appended, so within a type they
                // act as OR; for example, two status filters hitting {A} and {C} give {A, C}.
                foreach (var customerFilter in _filters)
                {
                    // The type check is an exact match, so a subclass of one of the five filter
                    // types falls into the else branch and narrows items.
                    var filterType = customerFilter.GetType();
                    if (filterType == typeof(CustomerMyServiceFilter))
                    {
                        filteredByMyService.AddRange(customerFilter.Filter(customers.ToList()).ToObservableCollection());
                    }
                    else if (filterType == typeof(CustomerStatusFilter))
                    {
                        filteredByStatus.AddRange(customerFilter.Filter(customers.ToList()).ToObservableCollection());
                    }
                    else if (filterType == typeof(CustomerNewsletterFilter))
                    {
                        filteredByNewsletter.AddRange(customerFilter.Filter(customers.ToList()).ToObservableCollection());
                    }
                    else if (filterType == typeof(CustomerMyServiceNoteFilter))
                    {
                        filteredByMyServiceNote.AddRange(customerFilter.Filter(customers.ToList()).ToObservableCollection());
                    }
                    else if (filterType == typeof(CustomerMyServiceWmFilter))
                    {
                        filteredByMyServiceWm.AddRange(customerFilter.Filter(customers.ToList()).ToObservableCollection());
                    }
                    else
                    {
                        items = customerFilter.Filter(items.ToList()).ToObservableCollection();
                        noneCheckBoxFilterSet = true;
                    }
                }

                // Combines the per-type hit lists by intersection, so the result is AND across
                // types. A type that is set but has no hits empties the result. Example:
                // MyService hits {A,B}, Status hits {B,C}, no Newsletter filter set gives {B}.
                if (_filters.Any())
                {
                    ObservableCollection<CustomerManagementWrapper> filtered = null;

                    // Intersect also removes the duplicates that appended hits from several
                    // filters of one type can contain.
                    if (_filters.Any(f => f.GetType() == typeof(CustomerMyServiceFilter)))
                        filtered = filteredByMyService.ToObservableCollection();

                    if (_filters.Any(f => f.GetType() == typeof(CustomerStatusFilter)))
                        filtered = filtered != null ? filtered.Intersect(filteredByStatus).ToObservableCollection() : filteredByStatus.ToObservableCollection();

                    if (_filters.Any(f => f.GetType() == typeof(CustomerNewsletterFilter)))
                        filtered = filtered != null ? filtered.Intersect(filteredByNewsletter).ToObservableCollection() : filteredByNewsletter.ToObservableCollection();

                    if (_filters.Any(f => f.GetType() == typeof(CustomerMyServiceNoteFilter)))
                        filtered = filtered != null ? filtered.Intersect(filteredByMyServiceNote).ToObservableCollection() : filteredByMyServiceNote.ToObservableCollection();

                    if (_filters.Any(f => f.GetType() == typeof(CustomerMyServiceWmFilter)))
                        filtered = filtered != null ? filtered.Intersect(filteredByMyServiceWm).ToObservableCollection() : filteredByMyServiceWm.ToObservableCollection();

                    // Non-checkbox filters are intersected last. If no checkbox type is set,
                    // items is taken as it is.
                    if (noneCheckBoxFilterSet)
                        filtered = filtered != null ? filtered.Intersect(items).ToObservableCollection() : items.ToObservableCollection();

                    // When _filters has any entry, filtered is non-null here, because every filter
                    // is either one of the five checkbox types or sets noneCheckBoxFilterSet.
                    customers = filtered;
                }

                // Passing false keeps the current direction and reapplies the remembered column.
                // It also resets the column flags to that column.
                customers = await SortCustomers(customers, _sortString, false);
                Customers = customers;
                IsFiltering = false;
                // FiltersVisible depends on Filters, but only this line raises its change.
                RaisePropertyChanged(() => FiltersVisible);
            });
        }

        /// <summary>
        /// Joins the tour identifiers of the customer's allocations with ", ", skipping allocations
        /// marked deleted and those without a tour. For example, T1, a deleted T2 and T3 give "T1,
        /// T3". No allocations gives an empty string.
        /// </summary>
        private string GetTourAllocationString(Customer customer)
        {
            string allocations = string.Empty;

            if (customer.TourAllocation == null)
            {
                return allocations;
            }

            foreach (var tourAllocation in customer.TourAllocation)
            {
                if (_synchronizationService.CheckIfDeleted(tourAllocation))
                {
                    continue;
                }

                if (tourAllocation.Tour == null)
                    continue;

                if (string.IsNullOrWhiteSpace(allocations))
                {
                    allocations = tourAllocation.Tour.TourIdentifier;
                }
                else
                {
                    allocations = allocations + ", " + tourAllocation.Tour.TourIdentifier;
                }
            }
            return allocations;
        }


        /// <summary>
        /// Returns the name of the attribute with the given Id, or "" when the names are not loaded
        /// yet or no name has that Id.
        /// </summary>
        private string GetHeaderForId(int id)
        {
            if (_customerAttributeNames != null && _customerAttributeNames.Count > 0)
            {
                var customerAttributeName =
                    _customerAttributeNames.FirstOrDefault(item => item.Id == id);
                return customerAttributeName?.Name ?? "";
            }
            return "";
        }

        /// <summary>
        /// Async void and not awaited by Init, so Tours is set whenever the service answers.
        /// </summary>
        private async void InitTourWrapper()
        {
            Tours = await _tourService.GetAllTours();
        }

        /// <summary>
        /// Clears all 19 column flags. IsAscending is left unchanged, so the direction survives a
        /// change of column.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            IsDistrictSelected = false;
            IsNameSelected = false;
            IsStreetSelected = false;
            IsPostalCodeSelected = false;
            IsCitySelected = false;
            IsPhoneSelected = false;
            IsIdSelected = false;
            IsMailSelected = false;
            IsAllocationsSelected = false;
            IsNewsletterSelected = false;
            IsGroupSelected = false;
            IsBonusGroupSelected = false;
            IsMatchCodeSelected = false;
            IsSalesSelected = false;
            IsShippingSelected = false;
            IsB2bSelected = false;
            IsCustomerStateSelected = false;
            IsFashionAdviceSelected = false;
            IsSyncStateSelected = false;
        }

        #region sort methods
        /// <summary>
        /// Sorts on a task from Task.Factory. It stores the key, resets the flags, sets the chosen
        /// column's flag and picks the key selector. It returns a new collection and leaves
        /// assigning it to the caller.
        /// </summary>
        private Task<ObservableCollection<CustomerManagementWrapper>> SortCustomers(ObservableCollection<CustomerManagementWrapper> all, string selected, bool invertOrder = true)
        {
            return Task.Factory.StartNew(() =>
            {
                // The key is stored even when it matches no case, so a later FilterAndSearch
                // passes the same key again.
                _sortString = selected;
                SetAllSelectedFalse();
                Func<CustomerManagementWrapper, object> funcDelegate = null;

                switch (selected)
                {
                    case "IsNameSelected":
                        IsNameSelected = true;
                        funcDelegate = c => c.Customer.Name;
                        break;
                    case "IsStreetSelected":
                        IsStreetSelected = true;
                        funcDelegate = c => c.Customer.Address.Location.Street;
                        break;
                    case "IsPostalCodeSelected":
                        IsPostalCodeSelected = true;
                        funcDelegate = c => c.Customer.Address.Location.PostalCode;
                        break;
                    case "IsCitySelected":
                        IsCitySelected = true;
                        funcDelegate = c => c.Customer.Address.Location.City;
                        break;
                    case "IsPhoneSelected":
                        IsPhoneSelected = true;
                        funcDelegate = c => c.Customer.Address.Phone;
                        break;
                    case "IsIdSelected":
                        IsIdSelected = true;
                        funcDelegate = c => c.Customer.Id;
                        break;
                    case "IsMailSelected":
                        IsMailSelected = true;
                        funcDelegate = c => c.Customer.Address.EMail;
                        break;
                    case "IsAllocationsSelected":
                        IsAllocationsSelected = true;
                        funcDelegate = c => c.CustomerTourIdentifiers;
                        break;
                    case "IsNewsletterSelected":
                        IsNewsletterSelected = true;
                        // The text columns for newsletter, B2B, customer state and fashion advice
                        // are lowered before comparing, so their order ignores case.
                        funcDelegate = c => c.Newsletter.ToLower();
                        break;
                    case "IsGroupSelected":
                        IsGroupSelected = true;
                        funcDelegate = c => c.Customer.Group.Name;
                        break;
                    case "IsBonusGroupSelected":
                        IsBonusGroupSelected = true;
                        funcDelegate = c => c.Customer.BonusGroupValue;
                        break;
                    case "IsMatchCodeSelected":
                        IsMatchCodeSelected = true;
                        funcDelegate = c => c.Customer.MatchCode;
                        break;
                    case "IsSalesSelected":
                        IsSalesSelected = true;
                        funcDelegate = c => c.Customer.TurnoverValue;
                        break;
                    case "IsShippingSelected":
                        IsShippingSelected = true;
                        funcDelegate = c => c.Customer.ShippingConditionId;
                        break;
                    case "IsB2bSelected":
                        IsB2bSelected = true;
                        funcDelegate = c => c.B2b.ToLower();
                        break;
                    case "IsCustomerStateSelected":
                        IsCustomerStateSelected = true;
                        funcDelegate = c => c.CustomerState.ToLower();
                        break;
                    case "IsFashionAdviceSelected":
                        IsFashionAdviceSelected = true;
                        funcDelegate = c => c.FashionAdvice.ToLower();
                        break;
                    case "IsSyncStateSelected":
                        IsSyncStateSelected = true;
                        funcDelegate = c => c.SyncStatus;
                        break;
                    case "IsDistrictSelected":
                        IsDistrictSelected = true;
                        funcDelegate = c => c.Customer.DistrictId;
                        break;
                    // An unknown key selects no column, so every flag stays false and funcDelegate
                    // stays null.
                    default:
                        SetAllSelectedFalse();
                        break;
                }

                // With invertOrder, the direction flips on every call, whichever column was chosen
                // before. For example, with IsAscending true, clicking City sets IsAscending to
                // false and sorts City descending; a second click sorts ascending again.
                if (invertOrder)
                {
                    if (IsAscending)
                    {
                        IsAscending = false;
                        all = all.ToList().OrderByDescending(funcDelegate).ToList().ToObservableCollection();
                    }
                    else
                    {
                        IsAscending = true;
                        all = all.ToList().OrderBy(funcDelegate).ToList().ToObservableCollection();
                    }
                }
                else
                {
                    // Without invertOrder, the current direction is applied unchanged;
                    // FilterAndSearch uses this path.
                    if (IsAscending)
                    {
                        all = all.ToList().OrderBy(funcDelegate).ToList().ToObservableCollection();
                    }
                    else
                    {
                        all = all.ToList().OrderByDescending(funcDelegate).ToList().ToObservableCollection();
                    }
                }
                return all;
            });

        }

        #endregion


        /// <summary>
        /// After the base handling, Init() runs to load the list again.
        /// </summary>
        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();
            Init();
        }
        /// <summary>
        /// Each helper returns the bundle it wrote to, and that bundle is passed on. The search
        /// string and the filters are therefore both in it before the base class saves.
        /// </summary>
        protected override void SaveStateToBundle(MvvmCross.ViewModels.IMvxBundle bundle)
        {
            bundle = FilterFunctions<CustomerManagementWrapper>.SaveSearchStringToBundle(_filterFunctions, bundle);

            bundle = Filters.SaveFiltersToBundle(bundle);

            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// When loading is already done, the restored search runs at once. Otherwise the text waits
        /// in _lcSearchString for Init. The filters are restored last.
        /// </summary>
        protected override void ReloadFromBundle(MvvmCross.ViewModels.IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _lcSearchString = FilterFunctions<CustomerManagementWrapper>.ReloadSearchStringFromBundle(state);
            if (!IsLoading && !string.IsNullOrWhiteSpace(_lcSearchString))
            {
                DoFilterCommand(_lcSearchString);
                SearchString = _lcSearchString;
            }

            // When this runs before Init reaches its filter step, Init finds Filters non-null and
            // applies the restored filters.
            Filters = Filters.ReloadFilterByStrings(state);
        }

        #region new order handling
        /// <summary>
        /// Starts a new order for the customer. It first checks for a pending order, and a missing
        /// wrapper, customer or id is logged and ignored.
        /// </summary>
        public async void DoShowNewOrder(CustomerManagementWrapper data)
        {
            if (data?.Customer?.Id == null)
            {
                Logger.Log("data?.Customer?.Id == null");
                return;
            }

            // when order is pending, ask if this order should be deleted before new order is created
            if (await _orderService.IsOrderPending())
            {
                // The first callback clears the pending order and opens order entry for this
                // customer. The second opens order entry with no customer id and without clearing.
                ShowPendingOrderWarning(
                    () => ShowRecordOrderViewModel(data.Customer.Id, true),
                    () => ShowRecordOrderViewModel());
            }
            else
            {
                ShowRecordOrderViewModel(data.Customer.Id);
            }
        }
        #endregion

        #region excel export
        /// <summary>
        /// Builds 29 tab-separated titles in the same order as the fields in CustomerToExcel. The
        /// year columns count back from the current year, so with turnover year N they read N, N-1
        /// and N-2.
        /// </summary>
        private string GetExcelHeader()
        {
            List<string> header = new List<string>() { "Bezirk", "Kd.-Nr", "Touren", "Status", "Matchcode", $"Jahresumsatz {ActTurnoverYear}", $"Jahresumsatz {ActTurnoverYear - 1}", $"Jahresumsatz {ActTurnoverYear - 2}", $"Bonusumsatz {ActTurnoverYear}", $"Bonusumsatz {ActTurnoverYear - 1}", $"Bonusumsatz {ActTurnoverYear - 2}", $"Bonussumme {ActBonusYear}", $"Bonussumme {ActBonusYear - 1}", $"Bonussumme {ActBonusYear - 2}", $"Bonus-% {ActBonusYear}", $"Bonus-% {ActBonusYear - 1}", $"Bonus-% {ActBonusYear - 2}", "Name", "Telefon", "Kundenstatus", "E-Mail Adresse", "Straße", "PLZ", "Ort", "Kundengruppe", "Newsletter", "B2B-Registrierung", "Modeempfehlungen", "Versandbedingungen", };
            return string.Join("\t", header);
        }

        /// <summary>
        /// Builds one tab-separated row per customer. A customer without an address location yields
        /// an empty string, which becomes a blank line in the export.
        /// </summary>
        private string CustomerToExcel(CustomerManagementWrapper wrapper)
        {
            if (wrapper?.Customer?.Address?.Location == null)
                return string.Empty;

            string name = string.Empty;
            string seperator = " ";

            // The filled name parts are joined with single spaces; for example, Name1 "A", an
            // empty Name2 and Name3 "C" give "A C". When Name1 is empty and Name2 is "B", the
            // result starts with a space: " B".
            if (!string.IsNullOrWhiteSpace(wrapper.Customer.Address.Name1))
            {
                name += wrapper.Customer.Address.Name1;
            }
            if (!string.IsNullOrWhiteSpace(wrapper.Customer.Address.Name2))
            {
                name += seperator + wrapper.Customer.Address.Name2;
            }
            if (!string.IsNullOrWhiteSpace(wrapper.Customer.Address.Name3))
            {
                name += seperator + wrapper.Customer.Address.Name3;
            }
            if (!string.IsNullOrWhiteSpace(wrapper.Customer.Address.Name4))
            {
                name += seperator + wrapper.Customer.Address.Name4;
            }

            // The group becomes "GroupId Name", and the shipping condition becomes
            // "ShippingConditionId Description". Each one is empty when the related object is
            // null.
            string group = wrapper.Customer.Group != null ?
                wrapper.Customer.GroupId + " " + wrapper.Customer.Group.Name : string.Empty;
            string shippingCondition = wrapper.Customer.ShippingCondition != null ?
                wrapper.Customer.ShippingConditionId + " " + wrapper.Customer.ShippingCondition.Description : string.Empty;

            // Each of the twelve turnover, bonus and percentage values is written as "---" when it
            // is null, so the row always keeps 29 columns to match the header.
            var field = new List<string>()
            {
                wrapper.Customer.DistrictId,
                wrapper.Customer.Id,
                wrapper.CustomerTourIdentifiers,
                SynchronizationStatusHelper.StatusToString(wrapper.SyncStatus),
                wrapper.Customer.MatchCode,
                wrapper.Customer.Turnover != null ? wrapper.Customer.Turnover.ToString() : "---",
                wrapper.Customer.PreviousYearTurnover != null ? wrapper.Customer.PreviousYearTurnover.ToString() : "---",
                wrapper.Customer.BeforeLastTurnover != null ? wrapper.Customer.BeforeLastTurnover.ToString() : "---",
                wrapper.Customer.BonusTurnover != null ? wrapper.Customer.BonusTurnover.ToString() : "---",
                wrapper.Customer.PreviousYearBonusTurnover != null ? wrapper.Customer.PreviousYearBonusTurnover.ToString() : "---",
                wrapper.Customer.BeforeLastBonusTurnover != null ? wrapper.Customer.BeforeLastBonusTurnover.ToString() : "---",
                wrapper.Customer.BonusSum != null ? wrapper.Customer.BonusSum.ToString() : "---",
                wrapper.Customer.BonusSumPreviousYear != null ? wrapper.Customer.BonusSumPreviousYear.ToString() : "---",
                wrapper.Customer.BonusSumBeforeLastYearValue != null ? wrapper.Customer.BonusSumBeforeLastYearValue.ToString() : "---",
                wrapper.Customer.BonusPercentage != null ? wrapper.Customer.BonusPercentage.ToString() : "---",
                wrapper.Customer.BonusPercentagePreviousYear != null ? wrapper.Customer.BonusPercentagePreviousYear.ToString() : "---",
                wrapper.Customer.BonusPercentageBeforeLast != null ? wrapper.Customer.BonusPercentageBeforeLast.ToString() : "---",
                name,
                wrapper.Customer.Address.Phone,
                wrapper.CustomerState,
                wrapper.Customer.Address.EMail,
                wrapper.Customer.Address.Location.StreetWithNumber,
                wrapper.Customer.Address.Location.PostalCode,
                wrapper.Customer.Address.Location.City,
                group,
                wrapper.Newsletter,
                wrapper.B2b,
                wrapper.FashionAdvice,
                shippingCondition
            };

            return string.Join("\t", field);
        }

        /// <summary>
        /// Exports the list currently shown, already filtered and sorted, with the header as the
        /// first line. Lines are joined with "\n". The result is empty while loading or when no
        /// customer is shown.
        /// </summary>
        public string GetExcelExport()
        {
            if (IsLoading == true || Customers == null || !Customers.Any())
            {
                return string.Empty;
            }

            List<string> exportLines = new List<string>() { GetExcelHeader() };
            exportLines.AddRange(Customers.Select(CustomerToExcel));
            return string.Join("\n", exportLines);
        }
        #endregion

        #region command 

        /// <summary>
        /// Sorts with invertOrder at its default of true, so each click flips the direction, and
        /// the sorted collection replaces Customers.
        /// </summary>
        public async void DoClickButtonSortCommand(string selected)
        {
            Customers = await SortCustomers(Customers, selected);
        }

        #endregion

        #region cachedParameter
        /// <summary>
        /// Navigation input for this screen. The internal setters mean only code in the same
        /// assembly can set its values.
        /// </summary>
        public class Parameter
        {
            public bool OnlyCustomerWithoutTourAllocation { get; internal set; }
            public string District { get; internal set; }
        }
        #endregion
    }
}
