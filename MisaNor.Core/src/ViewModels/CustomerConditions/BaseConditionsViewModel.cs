using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Prinonor.MvvmCross.Plugins.Popup;
using MisaNor.Core.Commands.CustomerConditions;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Models.CustomerConditions;
using Prinonor.Common.Debugging;
using MisaNor.Core.Commands;
using MisaNor.Core.Models.Products;
using Prinonor.Common;

namespace MisaNor.Core.ViewModels.CustomerConditions
{
    public abstract class BaseConditionsViewModel : BaseNavigationViewModel
    {
        public class Configuration
        {
            public string CustomerId { get; set; }
            public string ProductId { get; set; }
        }

        protected readonly ICustomerConditionService CustomerConditionService;
        protected readonly ICustomerService CustomerService;
        protected readonly ISynchronizationService SynchronizationService;
        protected readonly IProductService ProductService;

        /// <summary>
        /// Event, which is fired, when the ProductList shall be scrolled to a product with the given id
        /// </summary>
        public event EventHandler ScrollToProduct;

        protected Configuration Config;

        private readonly FilterFunctions<ConditionWrapper<IProductTreeMember>> _productFilterFunctions =
            new FilterFunctions<ConditionWrapper<IProductTreeMember>>();

        protected readonly FilterFunctions<ConditionWrapper<ICustomerTreeMember>> CustomerFilterFunctions =
            new FilterFunctions<ConditionWrapper<ICustomerTreeMember>>();


        private readonly FilterFunctions<DiscountWrapper> _discountFilterFunctions =
            new FilterFunctions<DiscountWrapper>();

        private readonly FilterFunctions<DiscountWrapper> _netDiscountFilterFunctions =
            new FilterFunctions<DiscountWrapper>();


        private const string SelectedProductIdKey = "selectedproductid";
        private const string SelectedCustomerIdKey = "selectedcustomerid";
        private const string ShowPercentalDiscountsKey = "showpercentaldiscounts";

        private string _selectedProductId;

        private bool _showCustomerNumber;

        private string _searchString;

        private MvxCommand<string> _filterCommand;

        private string _selectedCustomerId;

        protected string SelectedCustomerId;

        private ObservableCollection<DiscountWrapper> _unfilteredDisounts;

        private readonly object _conditionsLoadLock = new object();

        private int _conditionsLoadVersion;

        /// <summary>
        /// Definies whether there the customer number is displayed within the conditions view
        /// </summary>
        public bool ShowCustomerNumber
        {
            get => _showCustomerNumber;
            set
            {
                _showCustomerNumber = value;
                RaisePropertyChanged(() => ShowCustomerNumber);
            }
        }

        public bool IsLoading
        {
            // The value is derived from the three loading flags, so assignments are ignored. Those
            // flags raise the change notification for this property.
            set {}
            get => CustomerGroupsLoading || ProductsLoading || ConditionsLoading;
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
        /// Command for filter action:
        /// Sets SearchString in FilterFunctions, applies search and sort on lists
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        /// <summary>
        /// Searches an sorts the discounts
        /// </summary>
        /// <param name="key">Filtervalue</param>
        private void DoFilterCommand(string key)
        {
            // The search text goes into both filters, so the percental and net price lists are
            // always searched with the same key.
            if (_discountFilterFunctions != null)
                _discountFilterFunctions.ActiveSearchString = key;
            if (_netDiscountFilterFunctions != null)
                _netDiscountFilterFunctions.ActiveSearchString = key;
            
            SearchAndSort();
        }

        /// <summary>
        /// Applies search and sort on discounts
        /// </summary>
        private void SearchAndSort()
        {
            // The search runs on the unfiltered items stored by LoadConditions and replaces the
            // displayed lists. SearchAndSort then re-sorts them below.
            if (_discountFilterFunctions != null)
                PercentalDiscounts =
                    _discountFilterFunctions.Search(_discountFilterFunctions.SearchDiscountWrapper, false, false);
            if (_netDiscountFilterFunctions != null)
                NetPriceDiscounts = _netDiscountFilterFunctions.Search(_netDiscountFilterFunctions.SearchNetDiscountWrapper, false, false);

            // Both sort keys are set in Init, so this return only matters if a search runs before
            // Init. In that case the freshly searched lists keep the order the filter returns.
            if (string.IsNullOrWhiteSpace(_selected) || string.IsNullOrWhiteSpace(_netSelected)) return;
            
            // Clearing the last keys makes the SortDiscounts and SortNetDiscounts calls below
            // re-apply the current column without flipping the direction. InvertOrder is true only
            // when the last key equals the current key.
            _lastSelected = null;
            _lastNetSelected = null;
            SortDiscounts(_selected);
            SortNetDiscounts(_netSelected);
            
            RaisePropertyChanged(()=> ShowEmptyDiscountsNote);
            RaisePropertyChanged(()=> ShowEmptyNetDiscountsNote);
        }

        private ObservableCollection<ConditionWrapper<ICustomerTreeMember>> _customerGroups;

        /// <summary>
        /// ScrollToCustomer will be fired, when a customer in the list shall be scrolled to
        /// </summary>
        public event EventHandler ScrollToCustomer;

        /// <summary>
        /// List of CustomerGroups including Customers, which are used for the filter functions
        /// </summary>
        public ObservableCollection<ConditionWrapper<ICustomerTreeMember>> CustomerGroups
        {
            get => _customerGroups;
            set
            {
                _customerGroups = value;
                RaisePropertyChanged(() => CustomerGroups);
            }
        }

        private bool _customerGroupsLoading;

        /// <summary>
        /// True, if the customer groups are loading, otherwise false
        /// </summary>
        public bool CustomerGroupsLoading
        {
            get => _customerGroupsLoading;
            set
            {
                _customerGroupsLoading = value;
                RaisePropertyChanged(()=> IsLoading);
                RaisePropertyChanged(() => CustomerGroupsLoading);
            }
        }

        private ConditionWrapper<ICustomerTreeMember> _selectedCustomer;

        /// <summary>
        /// Holds the selected customer.
        /// Changing the selected customer will reload the conditions
        /// </summary>
        public ConditionWrapper<ICustomerTreeMember> SelectedCustomer
        {
            get => _selectedCustomer;
            set
            {
                // Setting the same instance again does nothing, so repeated assignments neither
                // notify the view nor reload.
                if (_selectedCustomer == value) return;
                _selectedCustomer = value;
                RaisePropertyChanged(nameof(SelectedCustomer));

                // A reload only starts while _reloadConditions is true. ChangeProduct sets this
                // flag around its assignment, and the visibility methods clear it, so only
                // deliberate selections load conditions. The reload runs on a background task and
                // is not awaited.
                if (_reloadConditions)
                {
                    Task.Run(async () =>
                    {
                        await ReloadConditions();
                    });
                }

                RaisePropertyChanged(nameof(EffectiveConditionsEnabled));
            }
        }

        protected bool _reloadConditions;

        private bool _productsLoading;

        /// <summary>
        /// True when the products are beeing loaded
        /// </summary>
        public bool ProductsLoading
        {
            get => _productsLoading;
            set
            {
                _productsLoading = value;
                RaisePropertyChanged(()=> IsLoading);
                RaisePropertyChanged(() => ProductsLoading);
            }
        }

        private ObservableCollection<ConditionWrapper<IProductTreeMember>> _products;

        /// <summary>
        /// List of all product wrappers
        /// </summary>
        public ObservableCollection<ConditionWrapper<IProductTreeMember>> Products
        {
            get => _products;
            set
            {
                _products = value;
                RaisePropertyChanged(nameof(Products));
            }
        }

        private ConditionWrapper<IProductTreeMember> _selectedProduct;

        /// <summary>
        /// Holds the selected Product.
        /// Changing the <see cref="SelectedProduct"/> will reload the conditions
        /// </summary>
        public ConditionWrapper<IProductTreeMember> SelectedProduct
        {
            get => _selectedProduct;
            set
            {
                if (_selectedProduct == value) return;
                _selectedProduct = value;
                RaisePropertyChanged(nameof(SelectedProduct));

                // Same flag rule as for the customer. The returned task is not awaited, so this
                // setter returns before the conditions are loaded.
                if (_reloadConditions)
                    ReloadConditions();
                
                RaisePropertyChanged(nameof(EffectiveConditionsEnabled));
            }
        }

        private bool _conditionsLoading;

        /// <summary>
        /// True when the conditions are beeing loaded
        /// </summary>
        public bool ConditionsLoading
        {
            get => _conditionsLoading;
            set
            {
                _conditionsLoading = value;
                RaisePropertyChanged(()=> IsLoading);
                RaisePropertyChanged(() => ConditionsLoading);
                RaisePropertyChanged(() => ShowEmptyDiscountsNote);
                RaisePropertyChanged(() => ShowEmptyNetDiscountsNote);
            }
        }

        private bool _conditionsAddable;

        /// <summary>
        /// True when the BasePricingButton can be displayed
        /// </summary>
        public bool ConditionsAddable
        {
            get => _conditionsAddable;
            set
            {
                _conditionsAddable = value;
                RaisePropertyChanged(nameof(ConditionsAddable));
            }
        }

        private ObservableCollection<DiscountWrapper> _discounts;

        /// <summary>
        /// Contains all Condition discounts
        /// </summary>
        public ObservableCollection<DiscountWrapper> Discounts
        {
            get => _discounts;
            set
            {
                _discounts = value;
                RaisePropertyChanged(nameof(Discounts));
                RaisePropertyChanged(() => ShowEmptyDiscountsNote);
                RaisePropertyChanged(() => ShowEmptyNetDiscountsNote);
            }
        }

        private ObservableCollection<DiscountWrapper> _percentalDiscounts;

        /// <summary>
        /// Contains all percental discounts
        /// </summary>
        public ObservableCollection<DiscountWrapper> PercentalDiscounts
        {
            get => _percentalDiscounts;
            set
            {
                _percentalDiscounts = value;
                RaisePropertyChanged(nameof(PercentalDiscounts));
            }
        }

        private ObservableCollection<DiscountWrapper> _netPriceDiscounts;

        /// <summary>
        /// Contains all net price discounts
        /// </summary>
        public ObservableCollection<DiscountWrapper> NetPriceDiscounts
        {
            get => _netPriceDiscounts;
            set
            {
                _netPriceDiscounts = value;
                RaisePropertyChanged(nameof(NetPriceDiscounts));
            }
        }

        private bool _showPercentalDiscounts;

        /// <summary>
        /// True when percental discounts shall be displayed, otherwise NetPriceDiscounts
        /// </summary>
        public bool ShowPercentalDiscounts
        {
            get => _showPercentalDiscounts;
            set
            {
                _showPercentalDiscounts = value;
                RaisePropertyChanged(() => ShowPercentalDiscounts);
            }
        }

        /// <summary>
        /// True when all conditions are selected, which are nessessary for the EffectivePricings to be loaded
        /// </summary>
        public bool EffectiveConditionsEnabled => SelectedCustomer != null && SelectedProduct != null;


        /// <summary>
        /// Displays a note which is shown instead of discount items when no discount exists
        /// Whitenote only, if no Conditions are loading and no discounts are existent
        /// as long as Discounts have not been initialized the screen is cleared.
        /// </summary>
        public bool ShowEmptyDiscountsNote
        {
            get
            {
                // While loading, this is always false, so the note never flashes during a reload.
                // A null list also gives false, so the screen stays blank until the first load;
                // only a loaded, empty list shows the note.
                if (ConditionsLoading)
                    return !ConditionsLoading;
                else
                    return PercentalDiscounts != null && !PercentalDiscounts.Any();
            }
        }
        public bool ShowEmptyNetDiscountsNote
        {
            get
            {
                // Same rule as ShowEmptyDiscountsNote, applied to the net price list.
                if (ConditionsLoading)
                    return !ConditionsLoading;
                else
                    return NetPriceDiscounts != null && !NetPriceDiscounts.Any();
            }
        }

        private bool _isTypeSelected;

        /// <summary>
        /// True when IsTypeSelected is selected for sorting by Type.
        /// </summary>
        public bool IsTypeSelected
        {
            get => _isTypeSelected;
            set
            {
                _isTypeSelected = value;
                RaisePropertyChanged(()=> IsTypeSelected);
            }
        }

        private bool _isFromSelected;

        /// <summary>
        /// True when IsFromSelected is selected for sorting by From.
        /// </summary>
        public bool IsFromSelected
        {
            get => _isFromSelected;
            set
            {
                _isFromSelected = value;
                RaisePropertyChanged(()=> IsFromSelected);
            }
        }

        private bool _isUntilSelected;

        /// <summary>
        /// True when IsUntilSelected is selected for sorting by Until.
        /// </summary>
        public bool IsUntilSelected
        {
            get => _isUntilSelected;
            set
            {
                _isUntilSelected = value;
                RaisePropertyChanged(()=> IsUntilSelected);
            }
        }

        private bool _isIndividualsIdSelected;

        /// <summary>
        /// True when IsIndividualsIdSelected is selected for sorting by IndividualsId.
        /// </summary>
        public bool IsIndividualsIdSelected
        {
            get => _isIndividualsIdSelected;
            set
            {
                _isIndividualsIdSelected = value;
                RaisePropertyChanged(()=> IsIndividualsIdSelected);
            }
        }


        private bool _isIndividualsNameSelected;

        /// <summary>
        /// True when IsIndividualsNameSelected is selected for sorting by IndividualsName.
        /// </summary>
        public bool IsIndividualsNameSelected
        {
            get => _isIndividualsNameSelected;
            set
            {
                _isIndividualsNameSelected = value;
                RaisePropertyChanged(()=> IsIndividualsNameSelected);
            }
        }

        private bool _isProductIdSelected;

        /// <summary>
        /// True when IsProductIdSelected is selected for sorting by ProductId.
        /// </summary>
        public bool IsProductIdSelected
        {
            get => _isProductIdSelected;
            set
            {
                _isProductIdSelected = value;
                RaisePropertyChanged(()=> IsProductIdSelected);
            }
        }

        private bool _isProductNameSelected;

        /// <summary>
        /// True when IsProductNameSelected is selected for sorting by ProductName.
        /// </summary>
        public bool IsProductNameSelected
        {
            get => _isProductNameSelected;
            set
            {
                _isProductNameSelected = value;
                RaisePropertyChanged(()=> IsProductNameSelected);
            }
        }

        private bool _isKeySelected;

        /// <summary>
        /// True when Is_KeySelected is selected for sorting by Key.
        /// </summary>
        public bool IsKeySelected
        {
            get => _isKeySelected;
            set
            {
                _isKeySelected = value;
                RaisePropertyChanged(()=> IsKeySelected);
            }
        }

        private bool _isValueSelected;

        /// <summary>
        /// True when IsValueSelected is selected for sorting by Value.
        /// </summary>
        public bool IsValueSelected
        {
            get => _isValueSelected;
            set
            {
                _isValueSelected = value;
                RaisePropertyChanged(()=> IsValueSelected);
            }
        }

        private bool _isAscending;

        /// <summary>
        /// True when IsAscending is selected for sorting ascending.
        /// </summary>
        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                _isAscending = value;
                RaisePropertyChanged(()=> IsAscending);
            }
        }

        private bool _isNetFromSelected;

        /// <summary>
        /// True when NetFromSelected is selected for sorting by From.
        /// </summary>
        public bool IsNetFromSelected
        {
            get => _isNetFromSelected;
            set
            {
                _isNetFromSelected = value;
                RaisePropertyChanged(()=> IsNetFromSelected);
            }
        }

        private bool _isNetUntilSelected;

        /// <summary>
        /// True when IsNetUntilSelected is selected for sorting by Until.
        /// </summary>
        public bool IsNetUntilSelected
        {
            get => _isNetUntilSelected;
            set
            {
                _isNetUntilSelected = value;
                RaisePropertyChanged(()=> IsNetUntilSelected);
            }
        }

        private bool _isNetArticleIdSelected;

        /// <summary>
        /// True when IsNetArticleIdSelected is selected for sorting by articleId.
        /// </summary>
        public bool IsNetArticleIdSelected
        {
            get => _isNetArticleIdSelected;
            set
            {
                _isNetArticleIdSelected = value;
                RaisePropertyChanged(()=> IsNetArticleIdSelected);
            }
        }

        private bool _isNetArticleDescSelected;

        /// <summary>
        /// True when IsNetArticleIdSelected is selected for sorting by Article Desc.
        /// </summary>
        public bool IsNetArticleDescSelected
        {
            get => _isNetArticleDescSelected;
            set
            {
                _isNetArticleDescSelected = value;
                RaisePropertyChanged(()=> IsNetArticleDescSelected);
            }
        }

        private bool _isNetUnitSelected;

        /// <summary>
        /// True when IsNetUnitSelected is selected for sorting by Unit.
        /// </summary>
        public bool IsNetUnitSelected
        {
            get => _isNetUnitSelected;
            set
            {
                _isNetUnitSelected = value;
                RaisePropertyChanged(()=> IsNetUnitSelected);
            }
        }

        private bool _isNetValueSelected;

        /// <summary>
        /// True when IsNetValueSelected is selected for sorting by Value.
        /// </summary>
        public bool IsNetValueSelected
        {
            get => _isNetValueSelected;
            set
            {
                _isNetValueSelected = value;
                RaisePropertyChanged(()=> IsNetValueSelected);
            }
        }

        private bool _isNetIndividualsIdSelected;

        /// <summary>
        /// True when IsNetIndividualsIdSelected is selected for sorting by IndividualsId.
        /// </summary>
        public bool IsNetIndividualsIdSelected
        {
            get => _isNetIndividualsIdSelected;
            set
            {
                _isNetIndividualsIdSelected = value;
                RaisePropertyChanged(()=> IsNetIndividualsIdSelected);
            }
        }

        private bool _isNetIndividualsNameSelected;

        /// <summary>
        /// True when IsNetIndividualsNameSelected is selected for sorting by IndividualsName.
        /// </summary>
        public bool IsNetIndividualsNameSelected
        {
            get => _isNetIndividualsNameSelected;
            set
            {
                _isNetIndividualsNameSelected = value;
                RaisePropertyChanged(()=> IsNetIndividualsNameSelected);
            }
        }

        private bool _isNetAscending;

        /// <summary>
        /// True when IsNetAscending is selected for sorting ascending.
        /// </summary>
        public bool IsNetAscending
        {
            get => _isNetAscending;
            set
            {
                _isNetAscending = value;
                RaisePropertyChanged(()=> IsNetAscending);
            }
        }

        private string _selected;

        /// <summary>
        /// Only for comparison if it is changed
        /// </summary>
        private string _lastSelected;

        /// <summary>
        /// Determines, whether the order shall be reversed (ascending/ descending)
        /// </summary>
        protected bool InvertOrder => _lastSelected != null && _lastSelected == _selected;

        private string _netSelected;

        /// <summary>
        /// Only for comparison if it is changed
        /// </summary>
        private string _lastNetSelected;

        /// <summary>
        /// Determines, whether the order shall be reversed (ascending/ descending)
        /// </summary>
        protected bool InvertNetOrder => _lastNetSelected != null && _lastNetSelected == _netSelected;
        
        private IMvxCommand _onEffectiveConditionsViewClickCommand;

        /// <summary>
        /// Command for a click on the effective conditions view button
        /// Opens a view which shows the calculated effective conditions
        /// </summary>
        public IMvxCommand OnEffectiveConditionsViewClickCommand => 
            _onEffectiveConditionsViewClickCommand = _onEffectiveConditionsViewClickCommand ?? new MvxCommand(OnEffectiveConditionsViewClick);


        private void OnEffectiveConditionsViewClick()
        {
            // Customer and product are each optional. The command gets only the members that are
            // currently selected.
            var showEffectiveConditionsCommand = Command.Create<ShowEffectiveConditionsViewCommand>();

            if (SelectedCustomer != null) showEffectiveConditionsCommand = showEffectiveConditionsCommand.ForCustomerTreeMember(SelectedCustomer.Item);
            if (SelectedProduct != null) showEffectiveConditionsCommand = showEffectiveConditionsCommand.ForProductTreeMember(SelectedProduct.Item);

            showEffectiveConditionsCommand.Execute();
        }

        private MvxCommand<string> _clickButtonSortCommand;

        /// <summary>
        /// Command for Sorting by a selected part of the header
        /// </summary>
        public IMvxCommand ClickButtonSortCommand
        {
            get
            {
                _clickButtonSortCommand = _clickButtonSortCommand ??
                                          new MvxCommand<string>(DoClickButtonSortCommand);
                return _clickButtonSortCommand;
            }
        }

        /// <summary>
        /// Sorts the list of discount by the selected part of the header
        /// </summary>
        /// <param name="selected">part of the listheader which is selected.</param>
        public void DoClickButtonSortCommand(string selected)
        {
            SortDiscounts(selected);
        }

        private MvxCommand<string> _clickButtonSortNetCommand;

        /// <summary>
        /// Command for Sorting by a selected part of the header
        /// </summary>
        public ICommand ClickButtonSortNetCommand
        {
            get
            {
                _clickButtonSortNetCommand = _clickButtonSortNetCommand ??
                                          new MvxCommand<string>(ClickButtonSortNet);
                return _clickButtonSortNetCommand;
            }
        }

        /// <summary>
        /// Sorts the list of discount by the selected part of the header
        /// </summary>
        /// <param name="selected">part of the listheader which is selected.</param>
        private void ClickButtonSortNet(string selected)
        {
            SortNetDiscounts(selected);
        }


        private MvxCommand<string> _changeConditionCommand;

        /// <summary>
        /// Command to change between Percental and NetPrice discounts depending
        /// on the buttons clicked.
        /// </summary>
        public ICommand ChangeConditionCommand
        {
            get
            {
                _changeConditionCommand = _changeConditionCommand ?? new MvxCommand<string>(ChangeCondition);
                return _changeConditionCommand;
            }
        }

        /// <summary>
        /// Changes List of condition pricings, which shall be displayed
        /// </summary>
        /// <param name="param"></param>
        private void ChangeCondition(string param)
        {
            // Only the two exact keys "barrabatt" and "nettopreis" switch the list. Any other key
            // is logged, and the current view stays as it is.
            switch (param)
            {
                case "barrabatt":
                    ShowPercentalDiscounts = true;
                    break;
                case "nettopreis":
                    ShowPercentalDiscounts = false;
                    break;
                default:
                    Logger.Log($"Param = {param} ist nicht bekannt");
                    break;
            }
        }

        /// <summary>
        /// Initializes the instance of Base Conditions view model
        /// </summary>
        /// <param name="popupCreator"></param>
        /// <param name="userService"></param>
        /// <param name="customerConditionService"></param>
        /// <param name="customerService"></param>
        /// <param name="synchronizationService"></param>
        /// <param name="productService"></param>
        protected BaseConditionsViewModel(
                IPopupCreator popupCreator,
                IUserService userService,
                ICustomerConditionService customerConditionService, 
                ICustomerService customerService, 
                ISynchronizationService synchronizationService,
                IProductService productService,
                IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            CustomerConditionService = customerConditionService;
            CustomerService = customerService;
            SynchronizationService = synchronizationService;
            ProductService = productService;

            // This assignment has no effect. ProductsLoading keeps IsLoading true until
            // LoadProducts finishes.
            IsLoading = true;
            ProductsLoading = true;

            Title = "Kundenkonditionen";
        }

        


        /// <summary>
        /// Configures the ConditionsViewModel by the Configuration object
        /// </summary>
        /// <param name="config">Configuration object, whwich configures which customer and product shall be preselected</param>
        /// <returns></returns>
        public virtual async Task Init(Configuration config)
        {
            //init settings section
            _selected = nameof(IsProductIdSelected);
            _netSelected = nameof(IsNetArticleIdSelected);
            ShowPercentalDiscounts = true;

            Config = config;

            IsProductIdSelected = true;
            IsNetArticleIdSelected = true;
            IsAscending = true;
            IsNetAscending = true;

            // The customer number column is shown only in the customer-group screen.
            ShowCustomerNumber = this is CustomerGroupConditionsViewModel;

            await LoadProducts();
        }


        /// <summary>
        /// Changes the selecteed product on clicking
        /// </summary>
        /// <param name="item"></param>
        public void ProductItemClicked(ConditionWrapper<IProductTreeMember> item)
        {
            if (item == null) return;
            // With unsaved changes, the product is switched only after the user confirms in the
            // popup. Otherwise it switches at once.
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Achtung",
                    "Es liegen ungespeicherte Änderungen vor. Durch den Wechsel werden die Änderungen verworfen. Fortfahren?",
                    "Ja, Änderungen verwerfen",
                    "Nein, Änderungen nicht verwerfen",
                    () => ChangeProduct(item)));
            }
            else
            {
                ChangeProduct(item);
            }
        }

        /// <summary>
        /// Generic method to Select an item of the ConditionWrapper type
        /// </summary>
        /// <typeparam name="T">Type of the Item inside the wrapper</typeparam>
        /// <param name="item">wrapper of the type T which is to be set as IsSelected</param>
        /// <param name="prevClickedItem">last clicked item</param>
        protected void SelectItem<T>(
            ConditionWrapper<T> item, 
            ConditionWrapper<T> prevClickedItem) where T : class
        {
            // Deselects the previously clicked wrapper so that at most one stays marked. The
            // clicked item is toggled, so a second click on it unmarks it.
            if (prevClickedItem != null && prevClickedItem != item)
            {
                prevClickedItem.IsSelected = false;
            }
            item.IsSelected = !item.IsSelected;
        }


        /// <summary>
        /// Called when the visibility of products shall be changed
        /// </summary>
        public void ChangeProductVisibility()
        {
            var preSelected = SelectedProduct;

            // Refiltering should not trigger a reload. The previous selection is kept only if it
            // is still visible after filtering.
            _reloadConditions = false;

            Products = _productFilterFunctions.Filter();
            
            SelectedProduct = Products.Contains(preSelected) ? preSelected : null;

            // This is raised again, so the view re-highlights the kept selection in the new list
            // instance.
            if (SelectedProduct != null) RaisePropertyChanged(nameof(SelectedProduct));
        }


        private async void ReApplyProduct()
        {
            // The pending id comes from Config or from the restored bundle. An empty string, as
            // saved when nothing was selected, means there is nothing to reapply.
            if (string.IsNullOrWhiteSpace(_selectedProductId) || _productFilterFunctions == null) return;
            var unfilteredProducts = _productFilterFunctions.GetUnfilteredItems();
            var product = unfilteredProducts.FirstOrDefault(item => item.Id == _selectedProductId);
            if (product == null) return;
            // Waits briefly before selecting, so the product list is already shown when the
            // selection and scroll happen.
            await Task.Delay(150);
            ChangeProduct(product, true);
            // The pending id is cleared once it has been applied, so a later call does not select
            // the product again.
            _selectedProductId = null;
            ScrollToProduct?.Invoke(SelectedProduct, EventArgs.Empty);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            _selectedProductId = state.Data[SelectedProductIdKey];
            _selectedCustomerId = state.Data[SelectedCustomerIdKey];

            var showPercentalDiscountsStr = state.Data[ShowPercentalDiscountsKey];
            // The flag is only parsed when it was stored. Otherwise the value set in Init stays in
            // effect.
            if (showPercentalDiscountsStr != null)
            {
                ShowPercentalDiscounts = bool.Parse(showPercentalDiscountsStr);
            }

            ReApplyProduct();
            ReApplyCustomer();
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // An empty string stands for "no selection" and is skipped on restore by the
            // IsNullOrWhiteSpace checks.
            bundle.Data[SelectedProductIdKey] = SelectedProduct != null ? SelectedProduct.Id : string.Empty;
            bundle.Data[SelectedCustomerIdKey] = SelectedCustomer != null ? SelectedCustomer.Id : string.Empty;
            bundle.Data[ShowPercentalDiscountsKey] = ShowPercentalDiscounts.ToString();
            base.SaveStateToBundle(bundle);
        }


        /// <summary>
        /// Loads List of Products via the ProductService
        /// </summary>
        /// <returns></returns>
        protected async Task LoadProducts()
        {
            ProductsLoading = true;
            var unfilteredProducts = await ProductService.GetProductWrappers();

            foreach (var wrapper in unfilteredProducts)
            {
                // Each wrapper gets a back reference to this view model, presumably so row actions
                // can call into it.
                wrapper.ViewModel = this;
            }
            Products = new ObservableCollection<ConditionWrapper<IProductTreeMember>>(unfilteredProducts);

            // The filter keeps the full list. Filter() later derives the visible tree from it, for
            // example for opened and closed headers.
            _productFilterFunctions.SetUnfilteredItems(unfilteredProducts);
            ProductsLoading = false;

            // A preselected product from Config is applied through the same path as a restored
            // selection. Without one, the list is only filtered for visibility.
            if (Config != null && !string.IsNullOrWhiteSpace(Config.ProductId))
            {
                _selectedProductId = Config.ProductId;
                ReApplyProduct();
            }
            else
            {
                ChangeProductVisibility();
            }
        }


        /// <summary>
        /// Changes the open state and selection state of the selected product and shows/ hides its descendants
        /// </summary>
        /// <param name="item"></param>
        public void ChangeProduct(ConditionWrapper<IProductTreeMember> item, bool changeVisibility = false)
        {
            // Switching products discards pending edits. ProductItemClicked asks for confirmation
            // before it gets here.
            DataHasChanged = false;

            // SelectItem toggles the clicked wrapper. The next assignment mirrors that toggle:
            // clicking the selected product again sets SelectedProduct to null, and clicking
            // another product selects it.
            SelectItem(item, SelectedProduct);
            // When a selection is restored, the list is refiltered first so the selected product
            // is part of Products before it is assigned.
            if (changeVisibility) ChangeProductVisibility();

            // The flag is raised only for this one assignment, so the new selection reloads
            // conditions. It is then lowered again, so later programmatic changes do not reload.
            _reloadConditions = true;
            SelectedProduct = SelectedProduct != item ? item : null;
            RaisePropertyChanged(nameof(SelectedProduct));
            _reloadConditions = false;
        }
        
        /// <summary>
        /// Shows or hides sub elements of the given product
        /// </summary>
        /// <param name="product">Product, whichs visibility shall be changed</param>
        public virtual void ToggleOpenCloseProduct(ConditionHeader<IProductTreeMember> product)
        {
            if (product == null)
            {
                Logger.Log("product == null");
                return;
            }

            // Opening or closing a header changes which descendants pass the visibility filter, so
            // the list is refiltered and scrolled to the header.
            product.IsOpen = !product.IsOpen;

            ChangeProductVisibility();

            ScrollToProduct?.Invoke(product, EventArgs.Empty);
        }
        
        /// <summary>
        /// Reloads all conditions
        /// </summary>
        /// <returns></returns>
        protected virtual async Task ReloadConditions()
        {
            // The order matters here. First the last sort keys are reset, so re-sorting keeps the
            // direction. Then the lists are loaded, deleted entries are filtered out, the lists
            // are sorted, and only then is loading cleared. That way the empty notes are not
            // evaluated on half-built lists.
            DataHasChanged = false;
            _lastSelected = null;
            _lastNetSelected = null;
            ConditionsLoading = true;
            int version;
            Task loadTask;
            lock (_conditionsLoadLock)
            {
                version = ++_conditionsLoadVersion;
                loadTask = LoadConditions();
            }
            await loadTask;
            // A newer reload has started meanwhile; it finishes the lists and clears the loading flag.
            if (version != _conditionsLoadVersion) return;
            FilterDeletedDiscounts();
            if(_selected != null)
            {
                SortDiscounts(_selected);
            }
            if (_netSelected != null)
            {
                SortNetDiscounts(_netSelected);
            }
            ConditionsLoading = false;
        }


        /// <summary>
        /// Loads Discounts for the given customer and product by the customer condition service
        /// </summary>
        private Task LoadConditions()
        {
            var version = _conditionsLoadVersion;
            return Task.Run(async () =>
            {
                // Loads the discounts for the current customer/product pair. Either selection may
                // be null. The result is split by IsPercental into the two displayed lists.
                var discounts = await CustomerConditionService.GetDiscountWrappersForCustomerAndProduct(SelectedCustomer, SelectedProduct, true, false, true, true);
                lock (_conditionsLoadLock)
                {
                    if (version != _conditionsLoadVersion) return;
                    _unfilteredDisounts = discounts;
                    PercentalDiscounts = _unfilteredDisounts.Where(item => item.IsPercental).ToObservableCollection();
                    NetPriceDiscounts = _unfilteredDisounts.Where(item => !item.IsPercental).ToObservableCollection();
                    // The search base is the unsorted split. A later search therefore starts from load
                    // order, and SearchAndSort re-sorts the result afterwards.
                    _discountFilterFunctions.SetUnfilteredItems(PercentalDiscounts);
                    _netDiscountFilterFunctions.SetUnfilteredItems(NetPriceDiscounts);
                }
            });
        }

        private void FilterDeletedDiscounts()
        {
            if (_unfilteredDisounts == null) return;
            // Discounts is the working set for deletion and tier removal. It leaves out entries
            // the synchronization service already marks as deleted, and it is ordered by
            // ProductId.
            Discounts = _unfilteredDisounts.Where(item => !SynchronizationService.CheckIfDeleted(item.Discount)).ToList().OrderBy(dis => dis.ProductId).ToObservableCollection();
            foreach (var discount in Discounts)
            {
                // Rows are editable only in the customer-conditions screen. In the group screen
                // they stay read-only.
                discount.IsEditable = this is CustomerConditionsViewModel;
            }
        }

        /// <summary>
        /// Marks <paramref name="discount"/> for deletion
        /// </summary>
        /// <param name="discount"></param>
        /// <returns></returns>
        public async Task RemoveDiscount(DiscountWrapper discount)
        {
            if (discount == null || Discounts == null) return;
            DataHasChanged = true;
            // When the discount can be marked for deletion, it is only removed locally until the
            // next synchronization. Otherwise it is deleted through the service and the conditions
            // are reloaded without awaiting that reload.
            if (SynchronizationService.MarkForDelete(discount.Discount))
            {
                _unfilteredDisounts.Remove(discount);
            }
            else
            {
                await CustomerConditionService.DeleteDiscount(discount.Discount as PercentalDiscount);
                ReloadConditions();
            }
            // Discounts is rebuilt right away, so the removed entry disappears before any reload
            // finishes.
            FilterDeletedDiscounts();
        }
        
        /// <summary>
        /// Removes the tier from each discount entry in which it was found.
        /// Marks the discount for being updated.
        /// </summary>
        /// <param name="tier"></param>
        public async void RemoveTier(TierWrapper tier)
        {
            // Tiers that are not deletable are ignored, and so is a call made before any discounts
            // are loaded.
            if (tier == null || Discounts == null || !tier.IsDeletable) return;
            DataHasChanged = true;
            foreach (var discountWrapper in Discounts)
            {
                if (discountWrapper.Tiers == null) continue;
                // The same tier may belong to several discounts. Each discount it was removed from
                // is marked for update; the others stay untouched.
                var removed = discountWrapper.Tiers.Remove(tier);

                if(removed) SynchronizationService.MarkForUpdate(discountWrapper.Discount);
            }
        }


        private async void ReApplyCustomer()
        {
            // Works like ReApplyProduct, but selects first and then waits longer before scrolling,
            // so the customer list has time to render.
            if (string.IsNullOrWhiteSpace(_selectedCustomerId) || CustomerFilterFunctions == null) return;
            var unfilteredGroups = CustomerFilterFunctions.GetUnfilteredItems();
            var customer = unfilteredGroups.FirstOrDefault(item => item.Id == _selectedCustomerId);
            if (customer == null) return;
            ChangeCustomer(customer);
            _selectedCustomerId = null;
            await Task.Delay(300);
            CustomerScroll();
        }

        /// <summary>
        /// Loads List of Customers via the CustomerService
        /// </summary>
        /// <returns></returns>
        protected virtual async Task LoadCustomers(bool includeCustomers = false, bool filterVisibility = true)
        {
            var unfilteredGroups = await CustomerService.GetCustomerOrderedByGroup(includeCustomers: includeCustomers);

            foreach (var wrapper in unfilteredGroups)
            {
                wrapper.ViewModel = this;
            }

            CustomerFilterFunctions.SetUnfilteredItems(unfilteredGroups);

            // With filterVisibility false, the full unfiltered group list is shown as is.
            if (filterVisibility)
            {
                ChangeCustomerVisibility();
            }
            else
            {
                CustomerGroups = unfilteredGroups;
            }
            
            // This is only cleared at the end, after CustomerGroups has been set by either path.
            CustomerGroupsLoading = false;
        }

        /// <summary>
        /// Changed the visibility of the customers 
        /// </summary>
        public void ChangeCustomerVisibility()
        {
            _reloadConditions = false;

            var preSelected = SelectedCustomer;

            CustomerGroups = CustomerFilterFunctions.Filter();

            SelectedCustomer =
                CustomerGroups.Contains(preSelected)
                ? preSelected
                : null;
        }

        /// <summary>
        /// Calls the ScrollToCustomer event, which should be implemented in the actual client
        /// </summary>
        protected void CustomerScroll()
        {
            ScrollToCustomer?.Invoke(SelectedCustomer, EventArgs.Empty);
        }
        
        /// <summary>
        /// Shows or hides descendants of the given customer or group
        /// </summary>
        /// <param name="customer">Customer which will be the new SelectedCustomer</param>
        public virtual void ToggleOpenCloseCustomer(ConditionHeader<ICustomerTreeMember> customer)
        {
        }
        
        public virtual void ChangeCustomer(ConditionWrapper<ICustomerTreeMember> item)
        {
        }
        
        /// <summary>
        /// Sorts the discounts
        /// </summary>
        /// <param name="selected">indicator of the list header. For sorting the corresponding field of the discounts.</param>
        protected void SortDiscounts(string selected)
        {
            // All column flags are cleared first, so only the chosen header shows as active.
            SetAllSelectedFalse();

            _selected = selected;
            // A second click on the same header flips the direction. For example, clicking
            // ProductId twice sorts ascending and then descending. SearchAndSort and
            // ReloadConditions null _lastSelected beforehand so their re-sorts keep the direction.
            if (InvertOrder)
            {
                IsAscending = !IsAscending;
            }

            // dynamic lets a single key selector return strings, dates or numbers. The comparison
            // is resolved at run time for whichever column was chosen.
            Func<DiscountWrapper, dynamic> order = null;
            switch (selected)
            {
                case nameof(IsTypeSelected):
                    IsTypeSelected = true;
                    order = (c) => c.Type;
                    break;
                    case nameof(IsFromSelected):
                    IsFromSelected = true;
                    order = (c) => c.From;
                    break;
                    case nameof(IsUntilSelected):
                    IsUntilSelected = true;
                    order = (c) => c.Until;
                    break;
                case nameof(IsIndividualsIdSelected):
                    IsIndividualsIdSelected = true;
                    order = (c) => c.IndividualsId;
                    break;
                case nameof(IsIndividualsNameSelected):
                    IsIndividualsNameSelected = true;
                    order = (c) => c.IndividualsName;
                    break;
                case nameof(IsProductIdSelected):
                    IsProductIdSelected = true;
                    order = (c) => c.ProductId;
                    break;
                case nameof(IsProductNameSelected):
                    IsProductNameSelected = true;
                    order = (c) => c.ProductName;
                    break;
                case nameof(IsKeySelected):
                    IsKeySelected = true;
                    order = (c) => c.MaxKey;
                    break;
                case nameof(IsValueSelected):
                    IsValueSelected = true;
                    order = (c) => c.Value;
                    break;
                default:
                    SetAllSelectedFalse();
                    break;
            }

            // This is recorded before the null check below, so a click made while no discounts are
            // loaded still counts towards toggling the direction.
            _lastSelected = selected;

            if (PercentalDiscounts == null) return;
            
            if (!IsAscending)
            {
                //desc
                var sortedDiscounts = PercentalDiscounts.ToList().OrderByDescending(order).ToList();
                PercentalDiscounts = sortedDiscounts.ToObservableCollection();
            }
            else
            {
                //asc
                var sortedDiscounts = PercentalDiscounts.ToList().OrderBy(order).ToList();
                PercentalDiscounts = sortedDiscounts.ToObservableCollection();
            }
        }

        /// <summary>
        /// Sorts the NetDiscounts
        /// </summary>
        /// <param name="selected">indicator of the list header. For sorting the corresponding field of the discounts.</param>
        protected void SortNetDiscounts(string selected)
        {
            // All net column flags are cleared first, so only the chosen header shows as active.
            SetAllNetSelectedFalse();

            _netSelected = selected;
            // Same toggle rule as the percental list, but it uses its own last key and its own
            // direction flag. The two lists therefore sort independently.
            if (InvertNetOrder)
            {
                IsNetAscending = !IsNetAscending;
            }

            Func<DiscountWrapper, dynamic> order = null;
            switch (selected)
            {
                case nameof(IsNetFromSelected):
                    IsNetFromSelected = true;
                    order = (c) => c.From;
                    break;
                case nameof(IsNetUntilSelected):
                    IsNetUntilSelected = true;
                    order = (c) => c.Until;
                    break;
                case nameof(IsNetIndividualsIdSelected):
                    IsNetIndividualsIdSelected = true;
                    order = (c) => c.IndividualsId;
                    break;
                case nameof(IsNetIndividualsNameSelected):
                    IsNetIndividualsNameSelected = true;
                    order = (c) => c.IndividualsName;
                    break;
                case nameof(IsNetArticleIdSelected):
                    IsNetArticleIdSelected = true;
                    order = (c) => c.ArticleId;
                    break;
                case nameof(IsNetArticleDescSelected):
                    IsNetArticleDescSelected = true;
                    order = (c) => c.ProductName;
                    break;
                case nameof(IsNetUnitSelected):
                    IsNetUnitSelected = true;
                    order = (c) => c.Unit;
                    break;
                case nameof(IsNetValueSelected):
                    IsNetValueSelected = true;
                    order = (c) => c.Value;
                    break;
                default:
                    SetAllNetSelectedFalse();
                    break;
            }

            _lastNetSelected = selected;

            // ArticleId is always an ascending second key, even when the main order is descending.
            // Rows with equal main values therefore keep a stable, predictable order.
            if (NetPriceDiscounts == null) return;
            //second sortorder artikelId
            if (!IsNetAscending)
            {
                //desc
                var sortedDiscounts = NetPriceDiscounts.ToList().OrderByDescending(order).ThenBy(item => item.ArticleId).ToList();
                NetPriceDiscounts = sortedDiscounts.ToObservableCollection();
            }
            else
            {
                //asc
                var sortedDiscounts = NetPriceDiscounts.ToList().OrderBy(order).ThenBy(item => item.ArticleId).ToList();
                NetPriceDiscounts = sortedDiscounts.ToObservableCollection();
            }
        }
        /// <summary>
        /// Sets all SelectedItem bools to false.
        /// </summary>
        protected void SetAllSelectedFalse()
        {
            IsTypeSelected = false;
            IsKeySelected = false;
            IsFromSelected = false;
            IsUntilSelected = false;
            IsIndividualsIdSelected = false;
            IsIndividualsNameSelected = false;
            IsProductIdSelected = false;
            IsProductNameSelected = false;
            IsValueSelected = false;
        }
        /// <summary>
        /// Sets all SelectedItem bools for NetDiscounts to false.
        /// </summary>
        protected void SetAllNetSelectedFalse()
        {
            IsNetFromSelected = false;
            IsNetUntilSelected = false;
            IsNetArticleIdSelected = false;
            IsNetArticleDescSelected = false;
            IsNetUnitSelected = false;
            IsNetValueSelected = false;
            IsNetIndividualsIdSelected = false;
            IsNetIndividualsNameSelected = false;
        }
    }
}
