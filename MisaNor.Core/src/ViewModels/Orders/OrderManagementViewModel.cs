/*
 * Shows a customer's or user's orders as one flat list of templates (month headers, section
 * headers, summaries and order entries), which the view can search and narrow with filters.
 * Initialize reads the navigation parameter and loads the orders through ApplyFilter, which stores
 * them in the shared FilterFunctions instance, and then runs FilterVisibility. Later searches,
 * filter changes and customer changes go back through that instance and FilterAndSearch, and each
 * rebuilds Orders. The search text, the filters and the last selected date are saved to the
 * MvvmCross bundle and applied again on the next load.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.OrderManagement.OrderStatus;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prinonor.MvvmCross.Plugins.NetworkConnection;

namespace MisaNor.Core.ViewModels.Orders
{
    public class OrderManagementViewModel : BaseCustomerNavigationViewModel,
        IMvxViewModel<OrderManagementViewModel.Parameter>
    {
        private readonly IOrderService _orderService;
        /// <summary>
        /// Holds the unfiltered order templates set in ApplyFilter and the active search string.
        /// Every list the view shows is derived from it.
        /// </summary>
        private readonly FilterFunctions<OrderManagementTemplate> _filterFunctions;
        private string _searchString;
        /// <summary>
        /// The search string and the selected date restored from the bundle. ApplyFilter applies
        /// them once the orders have loaded.
        /// </summary>
        private string _lcSearchString;
        private string _lcSelectedDate;
        /// <summary>
        /// Bundle key under which SaveStateToBundle stores the selected date and ReloadFromBundle
        /// reads it back.
        /// </summary>
        private const string SelectedDateKey = "selectedOrderDate";

        /// <summary>
        /// True once at least one filter is set. FilterAndSearch raises the change for it because
        /// the getter depends on Filters.
        /// </summary>
        public bool FiltersVisible
        {
            get { return Filters != null && Filters.Count > 0;  }
        }

        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }

        public string ColorGreen
        {
            get { return "green"; }
        }

        public string ColorYellow
        {
            get { return "yellow"; }
        }

        public string ColorBlue
        {
            get { return "blue"; }
        }

        private List<BaseFilter<BaseOrder>> _filters;
        public List<BaseFilter<BaseOrder>> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }
                
        private ObservableCollection<OrderManagementTemplate> _orders;
        public ObservableCollection<OrderManagementTemplate> Orders
        {
            get
            {
                return _orders;
            }
            set
            {
                _orders = value;
                // ShowEmptyOrdersNote depends on Orders, so each assignment also raises the change
                // for it.
                RaisePropertyChanged(() => ShowEmptyOrdersNote);
                RaisePropertyChanged(() => Orders);
            }
        }

        public bool ShowEmptyOrdersNote
        {
            // Stays false while IsLoading is set. Otherwise it is true for a null or empty list.
            // ApplyFilter raises it again after loading ends.
            get { return IsLoading ? false : (Orders == null || Orders.Count == 0); }
        }

        private DateTime _minDateForOrders;
        public DateTime MinDateForOrders
        {
            get { return _minDateForOrders; }
            set
            {
                _minDateForOrders = value;
                RaisePropertyChanged(() => MinDateForOrders);
            }
        }

        private string _orderWithVisit = "Auftrag mit Besuch";
        private string _orderWithoutVisit = "Auftrag mit Besuch";
        private string _seminar = "Seminar";

        /// <summary>
        /// Starts as an empty Parameter, so Initialize can read it even if Prepare never ran.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public OrderManagementViewModel(IOrderService orderService, IPopupCreator popupCreator,
            IUserService userService, ICustomerService customerService, IMvxNavigationService navigationService)
            : base(customerService, popupCreator, userService, navigationService)
        {
            _orderService = orderService;
            Title = "Auftragsübersicht";
            _filterFunctions = new FilterFunctions<OrderManagementTemplate>();
        }

        public void Prepare(Parameter parameter)
        {
            // A null parameter is rejected with an exception instead of replacing the default.
            if (parameter == null)
                throw new InvalidOperationException("Beim Navigieren zu " + nameof(OrderManagementViewModel) + " wurde der " + nameof(NavigationParameter) + " nicht gesetzt!");
            
            NavigationParameter = parameter;
        }

        // Init the vm
        public override async Task Initialize()
        {
            // basis logic first...
            await base.Initialize();

            Init();

            // The open-orders switch starts the list with the open-order filter set.
            if (NavigationParameter.OnlyOpenOrders)
                Filters = new List<BaseFilter<BaseOrder>> { new OpenOrderFilter() };
            
            // MinDate becomes the earliest date passed to the orders request in ApplyFilter. The
            // customer id from the parameter is passed to that same request.
            MinDateForOrders = NavigationParameter.MinDate;
            await ApplyFilter(NavigationParameter.CustomerId);

            // Runs the filters set above over the loaded orders. When none are set, it uses
            // FilterFunctions' own Filter(false).
            FilterVisibility();
        }
        
        /// <summary>
        /// Loads the orders from the service, stores them as the unfiltered base, applies the
        /// current filters and the restored state, and then publishes Orders. A null customerId is
        /// passed to the service as it is. While a load is running, further calls return at once,
        /// so a customer change made during a load starts no second load.
        /// </summary>
        private async Task ApplyFilter(string customerId = null)
        {
            if (IsLoading) return;
            IsLoading = true;

            // Check if SalesManager is in the role of a representative
            User activeUser = null;
            // In sales manager mode the orders are fetched for CurrentMinorUser. Otherwise
            // activeUser stays null.
            if (UserService.IsSalesManagerModeActive)
            {
                activeUser = UserService.CurrentMinorUser;
            }

            var orders =
            await _orderService.GetAllOrdersAsTemplates(MinDateForOrders, activeUser, customerId) as
                List<OrderManagementTemplate>;

            // A result that is null or not a List<OrderManagementTemplate> returns early and clears
            // IsLoading, so later calls to this method can load again.
            if (orders == null)
            {
                IsLoading = false;
                return;
            }
            // Each template gets a back reference to this view model, and every section header
            // starts closed, so only the restored date below reopens one.
            foreach (var orderListTemplate in orders)
            {
                orderListTemplate.ViewModel = this;
                var sectionHeader = orderListTemplate as OrderManagementSectionHeader;
                if(sectionHeader != null)
                {
                    sectionHeader.IsOpen = false;
                }
            }

            _filterFunctions.SetUnfilteredItems(orders.ToObservableCollection());
            // With no filters yet, an empty list is set and nothing is filtered. Existing filters
            // are run through the synchronous ApplyFilter overload; these can be the open-order
            // filter from Initialize or filters reloaded from the bundle.
            if (Filters == null)
            {
                Filters = new List<BaseFilter<BaseOrder>>();
            }
            else
            {
                ApplyFilter(Filters);
            }

            IsLoading = false;

            // A restored search string is set on the bound property so the view shows it again.
            if (!string.IsNullOrWhiteSpace(_lcSearchString))
            {
                SearchString = _lcSearchString;
            }

            // SetSelectedDate stored the date with DateTime.ToString, and it is parsed back here.
            // If it parses and passes IsValid, two headers are opened: the month header with the
            // same month and year, and the section header with exactly that date. For example, an
            // order created on some day reopens its month's header and that day's section header.
            if (!string.IsNullOrWhiteSpace(_lcSelectedDate))
            {
                DateTime date = DateTime.MinValue;
                DateTime.TryParse(_lcSelectedDate, out date);

                if (date.IsValid())
                {
                    var header = orders.OfType<OrderManagementHeader>().FirstOrDefault(item => item.Date.Month == date.Month && item.Date.Year == date.Year);
                    var subHeader= orders.OfType<OrderManagementSectionHeader>().FirstOrDefault(item => item.Date.CompareTo(date.Date) == 0);
                    if (header != null) header.IsOpen = true;
                    if (subHeader != null) subHeader.IsOpen = true;

                }
            }

            await RaisePropertyChanged(() => ShowEmptyOrdersNote);

            // The list shown comes from FilterFunctions after the steps above. It replaces what
            // the synchronous overload assigned.
            Orders = _filterFunctions.FilterVisibility();
        }

        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();

            // After the base class handles the deselection, Init runs again.
            Init();
        }
        private MvxCommand<string> _filterCommand;
        public ICommand FilterCommand
        {
            get
            { 
                // Created on first access and reused afterwards, so the view binds to the same
                // command instance. The other commands below follow the same pattern.
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        /// <summary>
        /// Handles a search key from the view. It sets the template search function and the key on
        /// FilterFunctions, then runs FilterAndSearch without filterAll.
        /// </summary>
        private void DoFilterCommand(string key)
        {
            if (_filterFunctions == null) return;
            _filterFunctions.SearchFilterFunction = _filterFunctions.FilterByOrderManagementTemplate;
            _filterFunctions.ActiveSearchString = key;

            FilterAndSearch();
        }

        private MvxCommand _deselectCustomerCommand;
        public ICommand DeselectCustomerCommand
        {
            get
            {
                _deselectCustomerCommand = _deselectCustomerCommand ?? new MvxCommand(DoDeselectCustomerCommand);
                return _deselectCustomerCommand;
            }
        }
        private void DoDeselectCustomerCommand()
        {
            DeselectCustomer();
        }

        private MvxCommand _showNewOrderCommand;
        public ICommand ShowNewOrderCommand
        {
            get
            {
                _showNewOrderCommand = _showNewOrderCommand ?? new MvxCommand(DoShowNewOrderCommand);
                return _showNewOrderCommand;
            }
        }
        private async void DoShowNewOrderCommand()
        {
            // With a pending order, a warning popup gets two callbacks. One clears the pending
            // order before opening the record view; the other opens it with the order kept.
            if (await _orderService.IsOrderPending())
            {
                ShowPendingOrderWarning(() => ShowRecordOrderView(true), () => ShowRecordOrderView(false));
            }
            else
            {
                ShowRecordOrderView();
            }
        }        

        public async void ShowRecordOrderView(bool clearOrder = false)
        {
            // With clearOrder, the cache clear message is sent and the current order is cleared
            // before navigating.
            if (clearOrder)
            {
                SendClearCache();
                await _orderService.ClearCurrentOrder(true);
            }

            await ShowViewModel<RecordOrderViewModel>();
        }

        protected override async void RaiseCustomerAssortmentChanged()
        {
            base.RaiseCustomerAssortmentChanged();
            // Reloads the orders for the current CustomerId after the base class has handled the
            // assortment change.
            await ApplyFilter(CustomerId);
        }

        private async void DeselectCustomer()
        {
            // The assortment is dropped first, then the orders reload with a null customer id.
            CustomerAssortment = null;
            await ApplyFilter();
        }

        /// <summary>
        /// Sets the filters and rebuilds the list over all items with FilterAndSearch(true). That
        /// result is then passed through FilterFunctions.Filter(false, ...) as the new Orders.
        /// </summary>
        public void ApplyFilter(List<BaseFilter<BaseOrder>> filters)
        {
            Filters = filters;
            FilterAndSearch(true);
            Orders = _filterFunctions.Filter(false, Orders);
        }

        /// <summary>
        /// Runs the search, removes filtered entries, then removes headers left without content.
        /// filterAll is passed through to FilterFunctions.Search.
        /// </summary>
        private void FilterAndSearch(bool filterAll = false)
        {
            if (_filterFunctions != null)
                Orders = _filterFunctions.Search(_filterFunctions.FilterByOrderManagementTemplate, true, filterAll);

            // Removals happen on a copy, which becomes Orders at the end.
            var tempList = new ObservableCollection<OrderManagementTemplate>(Orders);

            if (Filters != null && Filters.Any())
            {
                var entriesToBeRemoved = new List<OrderManagementTemplate>();
                foreach (var item in tempList)
                {
                    var entry = item as OrderManagementEntry;
                    if (entry == null) continue;

                    // An entry is removed when at least one filter returns true for its order.
                    // Headers, summaries and other templates that are not entries are kept at this
                    // step. Removal waits until after the loop because the list cannot change
                    // while it is enumerated.
                    var isMatch = Filters.Select(filter => filter.Filter(entry.Order)).Any(result => result);
                    if (isMatch)
                    {
                        entriesToBeRemoved.Add(entry);
                    }
                }

                foreach (var item in entriesToBeRemoved)
                {
                    tempList.Remove(item);
                }

                entriesToBeRemoved.Clear();
            }

            // Remove sub section header from the templates when it is followed by a sub section summary
            var subSectionHeaderEntriesToBeRemoved = new List<OrderManagementTemplate>();
            for (int i = 0; i < tempList.Count; i++)
            {
                if (i == 0)
                    continue;
                
                var t = tempList.ElementAt(i - 1);
                // The type checks are exact. When a section header sits directly before a section
                // summary, both items are collected. For example [Header, SectionHeader,
                // SectionSummary, Entry] becomes [Header, Entry].
                if (t.GetType() == typeof(OrderManagementSectionHeader) && tempList.ElementAt(i).GetType() == typeof(OrderManagementSectionSummary))
                {
                    subSectionHeaderEntriesToBeRemoved.Add(t);
                    subSectionHeaderEntriesToBeRemoved.Add(tempList.ElementAt(i));
                }
            }

            foreach (var item in subSectionHeaderEntriesToBeRemoved)
            {
                tempList.Remove(item);
            }

            // Remove headers that are directly followed by another header, and a header at the end of the list
            var subHeaderEntriesToBeRemoved = new List<OrderManagementTemplate>();
            for (int i = 0; i < tempList.Count; i++)
            {
                if (i == 0)
                    continue;

                var t = tempList.ElementAt(i - 1);

                // A month header directly followed by another header is dropped, and so is a
                // header in the last position. Example: [Header A, Header B, Entry, Header C]
                // loses A at i=1 and C at i=3, leaving [Header B, Entry].
                if (t.GetType() == typeof(OrderManagementHeader) && tempList.ElementAt(i).GetType() == typeof(OrderManagementHeader))
                {
                    subHeaderEntriesToBeRemoved.Add(t);
                }

                if (tempList.ElementAt(i).GetType() == typeof(OrderManagementHeader) && i == tempList.Count - 1) 
                {
                    subHeaderEntriesToBeRemoved.Add(tempList.ElementAt(i));
                }
            }

            foreach (var item in subHeaderEntriesToBeRemoved)
            {
                tempList.Remove(item);
            }

            Orders = tempList;

            // FiltersVisible depends on Filters, which ApplyFilter may have replaced.
            RaisePropertyChanged(() => FiltersVisible);
        }

        /// <summary>
        /// Reapplies the current filters through ApplyFilter. When no filters are set,
        /// FilterFunctions builds the list with Filter(false).
        /// </summary>
        public void FilterVisibility()
        {
            if (_filterFunctions != null && Filters != null && Filters.Any())
            {
                ApplyFilter(Filters);
            }
            else if (_filterFunctions != null)
            {
                Orders = _filterFunctions.Filter(false);
            }
        }

        /// <summary>
        /// Remembers the order's creation date as text, and ApplyFilter reopens the matching
        /// headers on the next load. A null order leaves the stored date unchanged.
        /// </summary>
        public void SetSelectedDate(BaseOrder order)
        {
            if (order == null) return;
            _lcSelectedDate = order.CreationDate.ToString();
        }

        /// <summary>
        /// Writes the search string, the filters and the selected date, then the base state. Each
        /// helper returns the bundle it wrote to, and that bundle is used for the next step.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<OrderManagementTemplate>.SaveSearchStringToBundle(_filterFunctions, bundle);
            bundle = _filters.SaveFiltersToBundle(bundle);
            bundle.Data.Add(SelectedDateKey, _lcSelectedDate);

            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// Restores what SaveStateToBundle wrote. The search string and the date wait in their
        /// restore fields until ApplyFilter uses them, while Filters is set directly.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _lcSearchString = FilterFunctions<OrderManagementTemplate>.ReloadSearchStringFromBundle(state);
            state.Data.TryGetValue(SelectedDateKey, out _lcSelectedDate);

            Filters = Filters.ReloadFilterByStrings(state);
        }

        /// <summary>
        /// Passed to Prepare. The setters are internal, so only code in this assembly fills it.
        /// </summary>
        public class Parameter
        {
            public DateTime MinDate { get; internal set; }
            public string CustomerId { get; internal set; } = string.Empty;
            public bool OnlyOpenOrders { get; internal set; }
        }
    }
}
