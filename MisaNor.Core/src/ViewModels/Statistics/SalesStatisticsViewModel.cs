/*
 * Drives a sales statistics screen with three sections: region, product and combined. Each section
 * decides which customer or product selection feeds the statistics query. Initialization builds
 * the sections, loads an optional preselected customer, and then loads the product and customer
 * trees into filter helpers that produce the visible lists. Setting SelectedCustomer or
 * SelectedProduct reloads statistics only while _reloadStats is true, and the visibility refreshes
 * and section switches clear that flag so reassigned selections don't fire extra queries.
 * Statistics load on a worker task and report progress through SalesArticleLoaded, which a
 * one-slot semaphore guards.
 */
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Materials;
using MisaNor.Core.Wrapper.Statistics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MisaNor.Core.ViewModels.Statistics
{
    /// <summary>
    /// Implementing IMvxViewModel&lt;Parameter&gt; lets MvvmCross pass the navigation Parameter to
    /// Prepare before Initialize runs.
    /// </summary>
    public class SalesStatisticsViewModel : BaseCustomerNavigationViewModel, IMvxViewModel<SalesStatisticsViewModel.Parameter>
    {
        /// <summary>
        /// ReloadStatistics and AdjustSectionSettings both return early until sections, customers
        /// and products have each finished loading. This stops selection changes made during the
        /// load sequence from querying against half-built trees.
        /// </summary>
        private bool AllLoaded => _materialSectionsLoaded && _customersLoaded && _productsLoaded;

        #region MemberVariables

        /// <summary>
        /// SaveStateToBundle stores the selected product and customer ids under these keys, writing
        /// an empty string when nothing is selected.
        /// </summary>
        private const string SelectedProductIdKey = "selectedproductid";
        private const string SelectedCustomerIdKey = "selectedcustomerid";
        private string _selectedProductId;
        private string _selectedCustomerId;
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly IProductService _productService;
        /// <summary>
        /// Holds the full product tree and produces the visible subset. ChangeProductVisibility
        /// reads Filter(), and ReApplyProduct searches GetUnfilteredItems().
        /// </summary>
        private readonly FilterFunctions<StatisticWrapper<IProductTreeMember>> _productFilterFunctions = new FilterFunctions<StatisticWrapper<IProductTreeMember>>();
        /// <summary>
        /// Section ids used by CreateMaterialSections. SearchFilter, SelectionChanged and
        /// AdjustSectionSettings branch by comparing SelectedSection.Id against them.
        /// </summary>
        private const string RegionId = "GBU";
        private const string ProductId = "PU";
        private const string CombinedId = "CU";
        private ObservableCollection<StatisticEntryWrapper> _unfilteredStatistics;
        private bool _materialSectionsLoaded;
        private bool _customersLoaded;
        private bool _productsLoaded;
        /// <summary>
        /// While true, setting SelectedCustomer or SelectedProduct calls ReloadStatistics. It is
        /// cleared while selections are reassigned from code and set back to true afterwards.
        /// </summary>
        private bool _reloadStats;
        /// <summary>
        /// Counts SalesArticleLoaded callbacks for the current load. ReloadStatistics and the
        /// worker task in LoadStatistics both reset it to zero.
        /// </summary>
        private int _loadedSteps;
        private string _searchString;
        private string _articleLoaded;
        private bool _asyncLoading;
        /// <summary>
        /// A single slot, so concurrent SalesArticleLoaded calls increment _loadedSteps and publish
        /// progress one at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private ObservableCollection<StatisticEntryWrapper> _statisticEntryWrappers;
        private List<MaterialSectionWrapper> _materialSectionWrappers;
        private MaterialSectionWrapper _selectedSection;
        private bool _showProductTree;
        private bool _showCombinedView;
        private bool _hideChooseCustomer;
        protected readonly FilterFunctions<StatisticWrapper<ICustomerTreeMember>> CustomerFilterFunctions = new FilterFunctions<StatisticWrapper<ICustomerTreeMember>>();

        protected string SelectedCustomerId;
        /// <summary>
        /// LoadStatistics hands each loaded statistics set to this filter.
        /// </summary>
        private readonly FilterFunctions<StatisticEntryWrapper> _statisticsFilterFunctions = new FilterFunctions<StatisticEntryWrapper>();
        private ObservableCollection<StatisticWrapper<ICustomerTreeMember>> _customerGroups;
        private StatisticWrapper<ICustomerTreeMember> _selectedCustomer;
        private ObservableCollection<StatisticWrapper<IProductTreeMember>> _products;
        private StatisticWrapper<IProductTreeMember> _selectedProduct;
        private bool _conditionsAddable;

        #endregion MemberVariables

        #region Props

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

        public string ArticleLoaded
        {
            get
            {
                return _articleLoaded;
            }
            set
            {
                _articleLoaded = value;
                RaisePropertyChanged(() => ArticleLoaded);
            }
        }

        public bool AsyncLoading
        {
            get
            {
                return _asyncLoading;
            }
            set
            {
                _asyncLoading = value;
                RaisePropertyChanged(() => AsyncLoading);
            }
        }

        public ObservableCollection<StatisticEntryWrapper> StatisticEntryWrappers
        {
            get
            {
                return _statisticEntryWrappers;
            }
            set
            {
                _statisticEntryWrappers = value;
                RaisePropertyChanged(() => StatisticEntryWrappers);
            }
        }

        public List<MaterialSectionWrapper> MaterialSectionWrappers
        {
            get
            {
                return _materialSectionWrappers;
            }
            set
            {
                _materialSectionWrappers = value;
                RaisePropertyChanged(() => MaterialSectionWrappers);
            }
        }

        public MaterialSectionWrapper SelectedSection
        {
            get
            {
                return _selectedSection;
            }
            set
            {
                // A null value is ignored and the previous section is kept, because SearchFilter,
                // SelectionChanged and AdjustSectionSettings all dereference SelectedSection.Id.
                if (value == null)
                    return;
                _selectedSection = value;
                // SelectionChanged runs before the change notification, so the deselection or the
                // section settings are already applied when views see the new section.
                SelectionChanged();
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        public bool ShowProductTree
        {
            get
            {
                return _showProductTree;
            }
            set
            {
                _showProductTree = value;
                RaisePropertyChanged(() => ShowProductTree);
            }
        }

        public bool ShowCombinedView
        {
            get
            {
                return _showCombinedView;
            }
            set
            {
                _showCombinedView = value;
                RaisePropertyChanged(() => ShowCombinedView);
            }
        }

        public bool HideChooseCustomer
        {
            get
            {
                return _hideChooseCustomer;
            }
            set
            {
                _hideChooseCustomer = value;
                RaisePropertyChanged(() => HideChooseCustomer);
            }
        }

        public ObservableCollection<StatisticWrapper<ICustomerTreeMember>> CustomerGroups
        {
            get
            {
                return _customerGroups;
            }
            set
            {
                _customerGroups = value;
                RaisePropertyChanged(() => CustomerGroups);
            }
        }

        public StatisticWrapper<ICustomerTreeMember> SelectedCustomer
        {
            get
            {
                return _selectedCustomer;
            }
            set
            {
                _selectedCustomer = value;
                // Reloads only when _reloadStats is set. ChangeCustomerVisibility and
                // AdjustSectionSettings clear it while they reassign this property.
                if (_reloadStats)
                    ReloadStatistics();
                RaisePropertyChanged(() => SelectedCustomer);
                RaisePropertyChanged(() => EffectiveConditionsEnabled);
            }
        }

        public ObservableCollection<StatisticWrapper<IProductTreeMember>> Products
        {
            get
            {
                return _products;
            }
            set
            {
                _products = value;
                RaisePropertyChanged(() => Products);
            }
        }

        public StatisticWrapper<IProductTreeMember> SelectedProduct
        {
            get
            {
                return _selectedProduct;
            }
            set
            {
                _selectedProduct = value;
                // Same rule as SelectedCustomer: only an assignment made while _reloadStats is
                // true queries statistics.
                if (_reloadStats)
                    ReloadStatistics();
                RaisePropertyChanged(() => SelectedProduct);
                RaisePropertyChanged(() => EffectiveConditionsEnabled);
            }
        }

        public bool ConditionsAddable
        {
            get { return _conditionsAddable; }
            set
            {
                _conditionsAddable = value;
                RaisePropertyChanged(() => ConditionsAddable);
            }
        }

        /// <summary>
        /// True only while a product is selected. Both selection setters raise its change
        /// notification.
        /// </summary>
        public bool EffectiveConditionsEnabled => SelectedProduct != null;
        #endregion Props

        #region Commands

        private MvxCommand<string> _searchFilterCommand;
        public ICommand SearchFilterCommand
        {
            get
            {
                _searchFilterCommand = _searchFilterCommand ?? new MvxCommand<string>(SearchFilter);
                return _searchFilterCommand;
            }
        }

        /// <summary>
        /// Routes the search text to the current section's filter. The region section filters
        /// customers and the product section filters products. The combined section filters
        /// customers, clears the product search and refreshes both lists. The other tree's search
        /// string is set to null so a term typed in one section does not linger in the other.
        /// </summary>
        private void SearchFilter(string filter)
        {
            if (CustomerFilterFunctions == null || _productFilterFunctions == null)
                return;

            SearchString = filter;
            // SelectedSection has to be set before this command runs. DoAsyncInit sets it during
            // initialization.
            if (SelectedSection.Id == RegionId)
            {
                CustomerFilterFunctions.ActiveSearchString = SearchString;
                _productFilterFunctions.ActiveSearchString = null;
                ChangeCustomerVisibility();
            }
            else if (SelectedSection.Id == ProductId)
            {
                CustomerFilterFunctions.ActiveSearchString = null;
                _productFilterFunctions.ActiveSearchString = SearchString;
                ChangeProductVisibility();
            }
            else if (SelectedSection.Id == CombinedId)
            {
                CustomerFilterFunctions.ActiveSearchString = SearchString;
                _productFilterFunctions.ActiveSearchString = null;
                ChangeCustomerVisibility();
                ChangeProductVisibility();
            }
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

        #endregion Commands
        /// <summary>
        /// Starts as a Parameter with an empty CustomerId, so Initialize can read it even before
        /// Prepare supplies one.
        /// </summary>
        public SalesStatisticsViewModel.Parameter NavigationParameter { get; private set; } = new SalesStatisticsViewModel.Parameter();
        public class Parameter
        {
            /// <summary>
            /// Empty by default, which DoAsyncInit treats as no preselected customer through
            /// IsNullOrWhiteSpace.
            /// </summary>
            public string CustomerId { get; internal set; } = string.Empty;
        }

        public SalesStatisticsViewModel(IPopupCreator popupCreator, IUserService userService,
            ICustomerService customerService, ISynchronizationService synchronizationService,
            IProductService productService, ISalesStatisticsService salesStatisticsService,
            IMvxNavigationService mvxNavigationService) : base(
            customerService, popupCreator, userService, mvxNavigationService)
        {
            _synchronizationService = synchronizationService;
            _productService = productService;
            _salesStatisticsService = salesStatisticsService;
            Title = "Umsatzstatistiken";
            LoadingMessage = "Umsatzstatistiken werden geladen";
        }

        /// <summary>
        /// Progress callback for the statistics load. Each call advances _loadedSteps and publishes
        /// a percentage against a fixed total of 39 steps. If cancellation happens while waiting
        /// for the semaphore, the call logs and returns without counting a step.
        /// </summary>
        public async Task SalesArticleLoaded(CancellationToken cancellationToken)
        {
            try
            {
                await _semaphoreSlim.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                Logger.Info("cancelled");
                return;
            }
            _loadedSteps++;
            // Example: the 13th call gives 13 / 39.0 * 100 = 33.33, rounded to 33. The 39th call
            // gives exactly 100.
            var progress = _loadedSteps != 0 ? Math.Round((_loadedSteps / 39.0 * 100), 0) : 0;
            Logger.Info($"_loadedSteps={_loadedSteps} -- Progress={progress}%");
            ArticleLoaded = $"Umsatzstatistiken zu {progress} % geladen";
            // AsyncLoading turns off once 39 steps are counted. A 40th call would compute 102.56,
            // round it to 103, and still keep AsyncLoading false.
            if (_loadedSteps >= 39 || progress >= 100)
            {
                AsyncLoading = false;
            }

            try
            {
                // The release sits outside the wait's try, so it is reached only after a
                // successful wait. A failure here still clears AsyncLoading and logs the message
                // and stack trace.
                _semaphoreSlim.Release();
            }
            catch (Exception e)
            {
                AsyncLoading = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }
        }

        /// <summary>
        /// Stores the parameter for Initialize, which copies its CustomerId into
        /// _selectedCustomerId.
        /// </summary>
        public void Prepare(SalesStatisticsViewModel.Parameter parameter)
        {
            this.NavigationParameter = parameter;
        }
        public override async Task Initialize()
        {
            await base.Initialize();
            // Both tree filters get their search function before any data loads, so every Filter()
            // call made during loading already searches by statistics wrapper.
            CustomerFilterFunctions.SearchFilterFunction =
                CustomerFilterFunctions.FilterByStatisticsWrapper;
            _productFilterFunctions.SearchFilterFunction =
                _productFilterFunctions.FilterByStatisticsWrapper;

            IsMandatoryLoading = true;
            HideChooseCustomer = true;
            SubTitle = "Gebietsumsätze";
            _selectedCustomerId = NavigationParameter.CustomerId;
            // Runs after the flags and subtitle are set, so the mandatory loader and region title
            // are in place while the data loads.
            await DoAsyncInit();
        }

        /// <summary>
        /// Sections are created and flagged as loaded first, then a section is chosen, then
        /// products and customers load. Each loader ends with AdjustSectionSettings, which does
        /// nothing until AllLoaded holds, so the loader that finishes second is the one that
        /// applies the section defaults.
        /// </summary>
        public async Task DoAsyncInit()
        {
            _materialSectionsLoaded = false;
            MaterialSectionWrappers = CreateMaterialSections();
            _materialSectionsLoaded = true;

            if (!string.IsNullOrWhiteSpace(_selectedCustomerId))
            {
                await LoadCustomer(_selectedCustomerId);
                // With a preselected customer, index 1 (ProductId) is chosen after LoadCustomer.
                // The setter's SelectionChanged then calls AdjustSectionSettings, which is still a
                // no-op here because the trees are not loaded.
                SelectedSection = MaterialSectionWrappers.ElementAt(1);
            }
            else
            {
                // Otherwise the region section is chosen, and its SelectionChanged calls
                // DeselectCustomer, which clears CustomerAssortment.
                SelectedSection = MaterialSectionWrappers.FirstOrDefault();
            }

            await LoadProducts();
            await LoadCustomers();
        }

        private List<MaterialSectionWrapper> CreateMaterialSections()
        {
            // The list order decides which section DoAsyncInit picks by index: 0 is region, 1 is
            // product, 2 is combined.
            var materialSections = new List<MaterialSectionWrapper>
            {
                new MaterialSectionWrapper(RegionId, "/Assets/cat_bereichsstatistik.png", "Gebiets-\numsätze"),
                new MaterialSectionWrapper(ProductId, "/Assets/cat_artikelstatistik.png", "Produkt-\numsätze"),
                new MaterialSectionWrapper(CombinedId, "/Assets/cat_kombiniertestatistik.png", "Kombinierte\nUmsätze")
            };
            return materialSections;
        }

        public void ProductItemClicked(StatisticWrapper<IProductTreeMember> item)
        {
            // Null clicks are ignored. ChangeProduct toggles the selection.
            if (item == null)
                return;

            ChangeProduct(item);
        }

        public void CustomerItemClicked(StatisticWrapper<ICustomerTreeMember> item)
        {
            if (item == null)
                return;

            ChangeCustomer(item);
        }

        /// <summary>
        /// Clears IsSelected on every item and then flips the clicked one. If the item belongs to
        /// items, it always ends up selected, because the loop cleared its flag first. Callers
        /// handle deselection through SelectedProduct or SelectedCustomer.
        /// </summary>
        protected void SelectItem<T>(StatisticWrapper<T> item, ObservableCollection<StatisticWrapper<T>> items) where T : class
        {
            foreach (var bereichUmsatzListItem in items)
            {
                bereichUmsatzListItem.IsSelected = false;
            }

            item.IsSelected = !item.IsSelected;
        }

        /// <summary>
        /// Rebuilds the visible product list from the filter and keeps the old selection only if
        /// the new list still contains it, otherwise setting it to null. _reloadStats is cleared
        /// around the reassignment so the refresh queries nothing, and it ends as true whatever it
        /// was before.
        /// </summary>
        public void ChangeProductVisibility()
        {
            var oldItem = SelectedProduct;
            _reloadStats = false;
            Products = _productFilterFunctions.Filter();
            SelectedProduct = Products.Contains(oldItem) ? oldItem : null;
            _reloadStats = true;
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            // Reads the saved product id, then reapplies the product and customer selections
            // against the trees already held by the filters.
            base.ReloadFromBundle(state);
            _selectedProductId = state.Data[SelectedProductIdKey];
            ReApplyProduct();
            ReApplyCustomer();
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // Empty ids are stored when nothing is selected. ReApplyProduct treats empty or
            // whitespace as nothing to restore.
            bundle.Data[SelectedProductIdKey] = SelectedProduct != null ? SelectedProduct.Id : string.Empty;
            bundle.Data[SelectedCustomerIdKey] = SelectedCustomer != null ? SelectedCustomer.Id : string.Empty;
            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// Looks up the pending _selectedProductId in the full, unfiltered tree, so a product
        /// hidden by a collapsed header or a search can still be restored. The id is cleared only
        /// after a match, so it stays pending if the tree is not loaded yet.
        /// </summary>
        private void ReApplyProduct()
        {
            if (string.IsNullOrWhiteSpace(_selectedProductId) || _productFilterFunctions == null)
                return;;
            var products = _productFilterFunctions.GetUnfilteredItems();
            var product =
                products.FirstOrDefault(item => item.Id == _selectedProductId);
            if (product == null)
                return;
            // ChangeProduct toggles, so if this product is already SelectedProduct, the call
            // deselects it.
            ChangeProduct(product);
            _selectedProductId = null;
        }

        protected async Task LoadProducts()
        {
            _productsLoaded = false;

            // In sales-manager mode the service is not given a user here. Only LoadCustomers
            // scopes its query.
            ObservableCollection<StatisticWrapper<IProductTreeMember>> unfilteredProducts =
                await _productService.GetProductWrappersForStatistics();
            var headers = unfilteredProducts.OfType<StatisticHeader<IProductTreeMember>>();
            // Only StatisticHeader items receive this view model as their ViewModel. Plain entries
            // are left unchanged.
            foreach (var conditionHeader in headers)
                conditionHeader.ViewModel = this;

            // Products briefly holds the whole tree so ReApplyProduct's ChangeProduct can select
            // within it. ChangeProductVisibility then replaces it with the filtered list and keeps
            // the selection only if it is still visible.
            Products = new ObservableCollection<StatisticWrapper<IProductTreeMember>>(unfilteredProducts);
            _productFilterFunctions.SetUnfilteredItems(unfilteredProducts);

            ReApplyProduct();
            ChangeProductVisibility();
            // The flag is set before AdjustSectionSettings, so if customers have loaded too, the
            // section defaults are applied now.
            _productsLoaded = true;
            AdjustSectionSettings();
        }

        /// <summary>
        /// Toggles the selection. Clicking the selected product clears SelectedProduct, and any
        /// other item becomes SelectedProduct. The setter reloads statistics when _reloadStats is
        /// true.
        /// </summary>
        public virtual void ChangeProduct(StatisticWrapper<IProductTreeMember> item)
        {
            DataHasChanged = false;
            SelectItem(item, Products);
            SelectedProduct = SelectedProduct != item ? item : null;
        }

        /// <summary>
        /// Flips a header's open state and re-filters so its children appear or disappear. A null
        /// header is logged as a warning and ignored.
        /// </summary>
        public virtual void ToggleOpenCloseProduct(StatisticHeader<IProductTreeMember> product)
        {
            if (product == null)
            {
                Logger.Log("product == null", Severity.Warning);
                return;
            }

            product.IsOpen = !product.IsOpen;
            ChangeProductVisibility();
        }


        /// <summary>
        /// Same lookup as ReApplyProduct, run against the unfiltered customer tree. The id comes
        /// from the navigation parameter and is cleared once it is matched.
        /// </summary>
        private void ReApplyCustomer()
        {
            if (string.IsNullOrWhiteSpace(_selectedCustomerId) || CustomerFilterFunctions == null)
                return;
            var unfilteredCustomers = CustomerFilterFunctions.GetUnfilteredItems();
            var customer =
                unfilteredCustomers.FirstOrDefault(item => item.Id == _selectedCustomerId);
            if (customer == null)
                return;
            ChangeCustomer(customer);
            _selectedCustomerId = null;
        }

        protected virtual async Task LoadCustomers(bool filterVisibility = true)
        {
            _customersLoaded = false;
            User user = null;
            // In sales-manager mode the customer tree is requested for the current minor user.
            // Otherwise user stays null.
            if (UserService.IsSalesManagerModeActive)
            {
                user = UserService.CurrentMinorUser;
            }
            ObservableCollection<StatisticWrapper<ICustomerTreeMember>> unfilteredGroups =
                await CustomerService.GetCustomerOrderedByGroupForStatistics(user);
            var headers = unfilteredGroups.OfType<StatisticHeader<ICustomerTreeMember>>();
            foreach (var conditionHeader in headers)
                conditionHeader.ViewModel = this;

            CustomerFilterFunctions.SetUnfilteredItems(unfilteredGroups);
            // With filterVisibility false, the unfiltered tree is shown as it is, and the current
            // selection is not checked against it.
            if (filterVisibility)
                ChangeCustomerVisibility();
            else
                CustomerGroups = unfilteredGroups;
            _customersLoaded = true;
            AdjustSectionSettings();
        }

        /// <summary>
        /// Same pattern as ChangeProductVisibility for the customer tree. The selection survives
        /// only if it is still visible, and the reassignment fires no reload.
        /// </summary>
        public void ChangeCustomerVisibility()
        {
            _reloadStats = false;
            var oldItem = SelectedCustomer;
            CustomerGroups = CustomerFilterFunctions.Filter();
            SelectedCustomer = CustomerGroups.Contains(oldItem) ? oldItem : null;
            _reloadStats = true;
        }

        /// <summary>
        /// Flips a customer header's open state and re-filters the customer list. A null header is
        /// logged as a warning and ignored.
        /// </summary>
        public virtual void ToggleOpenCloseCustomer(StatisticHeader<ICustomerTreeMember> customer)
        {
            if (customer == null)
            {
                Logger.Log("product == null", Severity.Warning);
                return;
            }

            customer.IsOpen = !customer.IsOpen;
            ChangeCustomerVisibility();
        }

        /// <summary>
        /// Toggles like ChangeProduct. Selecting the current customer again sets SelectedCustomer
        /// to null.
        /// </summary>
        public virtual void ChangeCustomer(StatisticWrapper<ICustomerTreeMember> item)
        {
            DataHasChanged = false;
            SelectItem(item, CustomerGroups);
            SelectedCustomer = SelectedCustomer != item
                ? item
                : null;
        }

        protected override void DeselectMinorUser()
        {
            // After the base class drops the minor user, statistics are reloaded for the current
            // selection.
            base.DeselectMinorUser();
            ReloadStatistics();
        }

        /// <summary>
        /// Declared async void, so the property setters that call it cannot await it. It cancels
        /// running operations and resets progress first, even when loading is not complete and it
        /// then returns early.
        /// </summary>
        private async void ReloadStatistics()
        {
            CancelOperations();
            _loadedSteps = 0;
            if (!AllLoaded)
                return;
            DataHasChanged = false;
            // A query runs when a product or customer is selected, or in the combined view even
            // with neither. Without a selection in the region or product section, only the loading
            // flag is cleared.
            if (SelectedProduct != null || SelectedCustomer != null)
            {
                await LoadStatistics(CustomerId);
            }
            else if (ShowCombinedView)
            {
                await LoadStatistics(CustomerId);
            }

            // Cleared once the worker task completes. AsyncLoading is left to SalesArticleLoaded.
            IsMandatoryLoading = false;
        }

        /// <summary>
        /// Sets the loading state on the calling thread, then runs the service query on the thread
        /// pool with the page cancellation token. SelectedProduct and SelectedCustomer are read
        /// inside the task, so the query uses their values at the moment the task runs.
        /// </summary>
        private Task LoadStatistics(string customerId = null)
        {
            IsMandatoryLoading = true;
            AsyncLoading = true;
            ArticleLoaded = "Umsatzstatistiken zu 0 % geladen";
            return Task.Run(async () =>
            {
                _loadedSteps = 0;
                ObservableCollection<StatisticEntryWrapper> unfilteredStatistics =
                    await _salesStatisticsService.GetSalesStatisticsForTreeMember(null, SelectedProduct,
                        SelectedCustomer, customerId, PageCancellationTokenSource.Token);
                _unfilteredStatistics = unfilteredStatistics;
                _statisticsFilterFunctions.SetUnfilteredItems(_unfilteredStatistics);
                // A null result is still handed to the filter before returning, and the shown list
                // is then left as it was.
                if (_unfilteredStatistics == null)
                    return;

                StatisticEntryWrappers = _unfilteredStatistics;

                foreach (StatisticEntryWrapper statisticEntryWrapper in _unfilteredStatistics)
                {
                    // Each entry computes its amounts with this view model passed in, inside the
                    // same worker task.
                    statisticEntryWrapper.CalculateMoney(this);
                }
            });
        }

        protected override void RaiseCustomerAssortmentChanged()
        {
            base.RaiseCustomerAssortmentChanged();
            // Passing customerChanged as true makes AdjustSectionSettings reload statistics itself
            // when it did not already select a default item.
            AdjustSectionSettings(true);
        }

        protected override Task LoadCustomer(string id)
        {
            // Cancels running statistics work and shows the mandatory loader before the base class
            // loads the customer.
            CancelOperations();
            IsMandatoryLoading = true;
            return base.LoadCustomer(id);
        }

        protected void SelectionChanged()
        {
            // Any section other than the product section clears the customer assortment through
            // DeselectCustomer. Only the product section calls AdjustSectionSettings directly
            // here.
            if (!SelectedSection.Id.Equals(ProductId))
            {
                DeselectCustomer();
            }
            else
            {
                AdjustSectionSettings();
            }
        }

        /// <summary>
        /// Clears IsSelected across both trees. Both lists have to be set, and
        /// AdjustSectionSettings calls this only after AllLoaded holds.
        /// </summary>
        private void ResetSelections()
        {
            foreach (var bereichUmsatzListItem in CustomerGroups)
            {
                bereichUmsatzListItem.IsSelected = false;
            }

            foreach (var produkteUmsatzListItem in Products)
            {
                produkteUmsatzListItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Applies the current section: it clears both searches, collapses every header, sets the
        /// subtitle and view flags, and picks a default selection where one is missing. Example: in
        /// the product section with no selected product, it clears the selections, enables
        /// reloading and selects the first product. That assignment triggers one ReloadStatistics,
        /// loaded becomes true, and the final reload is skipped.
        /// </summary>
        private void AdjustSectionSettings(bool customerChanged = false)
        {
            if (!AllLoaded)
                return;
            _reloadStats = false;
            bool loaded = false;
            CustomerFilterFunctions.ActiveSearchString = null;
            _productFilterFunctions.ActiveSearchString = null;

            if (CustomerGroups != null)
            {
                var openCustom = CustomerGroups.OfType<StatisticHeader<ICustomerTreeMember>>();
                foreach (StatisticHeader<ICustomerTreeMember> customer in openCustom)
                    customer.IsOpen = false;
            }
            if (Products != null)
            {
                var openProds = Products.OfType<StatisticHeader<IProductTreeMember>>();
                foreach (var prod in openProds)
                    prod.IsOpen = false;
            }
            
            if (SelectedSection.Id == RegionId)
            {
                SubTitle = "Gebietsumsätze";
                ShowCombinedView = false;
                ShowProductTree = false;
                // Set while _reloadStats is false, so clearing the product does not query.
                SelectedProduct = null;
                HideChooseCustomer = true;
                if (SelectedCustomer == null && CustomerGroups != null)
                {
                    loaded = true;
                    _reloadStats = true;
                    ResetSelections();
                    // Only this assignment, made with _reloadStats true, triggers the region
                    // query. An existing customer selection is kept without reloading here.
                    SelectedCustomer = CustomerGroups.FirstOrDefault();
                }
            }
            else if (SelectedSection.Id == ProductId)
            {
                SubTitle = "Produktumsätze";
                ShowCombinedView = false;
                ShowProductTree = true;
                SelectedCustomer = null;
                HideChooseCustomer = false;
                if (SelectedProduct == null && Products != null)
                {
                    ResetSelections();
                    loaded = true;
                    _reloadStats = true;
                    SelectedProduct = Products.FirstOrDefault();
                }
            }
            else if (SelectedSection.Id == CombinedId)
            {
                SubTitle = "Kombinierte Umsätze";
                ShowCombinedView = true;
                ShowProductTree = false;
                HideChooseCustomer = true;
                if (Products != null && CustomerGroups != null)
                {
                    ResetSelections();
                    loaded = true;
                    // The customer is set silently, and only the product assignment below reloads,
                    // so a single query covers both selections.
                    _reloadStats = false;
                    SelectedCustomer = CustomerGroups.FirstOrDefault();
                    _reloadStats = true;
                    SelectedProduct = Products.FirstOrDefault();
                }
            }

            _reloadStats = true;
            // Both operands are bools, so & gives the same result as &&. The reload runs only when
            // the assortment changed and no default selection already triggered a query.
            if (!loaded & customerChanged)
            {
                ReloadStatistics();
            }
        }


        private void DeselectCustomer()
        {
            // Sets CustomerAssortment to null. The deselect command and changes to a non-product
            // section both use this.
            CustomerAssortment = null;
        }

        public void ShowStatisticDetails(int identifier)
        {
            // When a MainCustomer is set, a StatisticEntry wrapping it replaces the tree selection
            // for the detail view. Otherwise SelectedCustomer is used, and it may be null.
            StatisticWrapper<ICustomerTreeMember> effectiveChosenCustomer =
                MainCustomer == null
                    ? SelectedCustomer
                    : new StatisticEntry<ICustomerTreeMember>(MainCustomer.Name, MainCustomer.Id, MainCustomer, null);
            // The chosen product and customer are saved on the service before navigating, and only
            // the identifier is passed in the navigation parameter.
            _salesStatisticsService.SaveSelectedValuesAsPending(SelectedProduct, effectiveChosenCustomer);
            NavigateTo<StatisticsDetailViewModel, StatisticsDetailViewModel.Parameter>(new StatisticsDetailViewModel.Parameter
            {
                Identifier = identifier
            });
        }
    }
}
