using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Orders.Management;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MisaNor.Core.ViewModels.Articles
{
    /// <summary>
    /// The view model responsible for the article history. 
    /// </summary>
    public class ArticleHistoryViewModel : BaseCustomerNavigationViewModel
    {
        /// <summary>
        /// The internal config.
        /// </summary>
        private Configuration _config;
        /// <summary>
        /// Init the view model with the passed parameters.
        /// </summary>
        /// <param name="config">The article and customer to load the history for.</param>
        public async void Init(Configuration config)
        {
            // The && binds tighter than ||, so this fails only when config is null or when both
            // ids are blank. A config with just one id passes and loads that part only.
            if (config == null || string.IsNullOrWhiteSpace(config.ArticleId) && string.IsNullOrWhiteSpace(config.CustomerId))
            {
                Logger.Log("ArticleId und CustomerId == null", Severity.Warning);
                // The popup's button closes this view. Leaving _config unset makes sense here
                // because no other step of Init runs after this return.
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Die Artikelhistorie konnte nicht geladen werden. Bitte versuchen Sie es später erneut.", "OK",
                    null, delegate{ Close(this); }));

                return;
            }

            _config = config;

            // The article history loads with no customer filter first. If a CustomerId is also
            // given, LoadCustomer reloads the list for that customer, so with both ids the bill
            // items are fetched twice and the second result wins.
            if (!string.IsNullOrWhiteSpace(_config.ArticleId))
            {
                Article = await _articleService.GetArticleById(_config.ArticleId);
                // If the article is not found, the subtitle stays empty, but the history still
                // loads by the configured ArticleId.
                SubTitle = Article != null ? $"{Article.Id}: {Article.Name}" : string.Empty;
                await LoadArticles();
            }

            if (!string.IsNullOrWhiteSpace(_config.CustomerId))
            {
                await LoadCustomer(_config.CustomerId);
            }

            // IsLoading is set here but raises no change for ShowEmptyArticleHistoryNote itself,
            // so the explicit raise is what updates the empty-history placeholder.
            IsLoading = false;
            await RaisePropertyChanged(() => ShowEmptyArticleHistoryNote);
            // The customer can be cleared only when the caller did not pass one. A customer given
            // in the config stays fixed.
            CustomerDeselectable = string.IsNullOrWhiteSpace(_config.CustomerId);
        }

        #region Properties

        /// <summary>
        /// The passed article.
        /// </summary>
        public Article Article
        {
            get { return _article; }
            set
            {
                _article = value;
                RaisePropertyChanged(() => Article);
            }
        }
        /// <summary>
        /// Holds all the shopping cart items.
        /// </summary>
        public ObservableCollection<BillShoppingCartEntry> ShoppingCartItems
        {
            get { return _shoppingCartItems; }
            set
            {
                _shoppingCartItems = value;
                RaisePropertyChanged(() => ShoppingCartItems);
                RaisePropertyChanged(() => ShowEmptyArticleHistoryNote);
            }
        }
        /// <summary>
        /// Determines whether the empty article history placeholder should be shown.
        /// </summary>
        public bool ShowEmptyArticleHistoryNote => !IsLoading && (ShoppingCartItems == null || ShoppingCartItems.Count == 0);
        /// <summary>
        /// Determines wether the sorted list is ascending.
        /// </summary>
        public bool IsAscending
        {
            get { return _isAscending; }
            set
            {
                _isAscending = value;
                RaisePropertyChanged(() => IsAscending);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by ArticleId.
        /// </summary>
        public bool IsArticleSelected
        {
            get { return _isArticleSelected; }
            set
            {
                _isArticleSelected = value;
                RaisePropertyChanged(() => IsArticleSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by Unit.
        /// </summary>
        public bool IsUnitSelected
        {
            get { return _isUnitSelected; }
            set
            {
                _isUnitSelected = value;
                RaisePropertyChanged(() => IsUnitSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by ArticleNr.
        /// </summary>
        public bool IsArticleNrSelected
        {
            get { return _isArticleNrSelected; }
            set
            {
                _isArticleNrSelected = value;
                RaisePropertyChanged(() => IsArticleNrSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by OrderNr.
        /// </summary>
        public bool IsOrderNrSelected
        {
            get { return _isOrderNrSelected; }
            set
            {
                _isOrderNrSelected = value;
                RaisePropertyChanged(() => IsOrderNrSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by OrderDate.
        /// </summary>
        public bool IsOrderDateSelected
        {
            get { return _isOrderDateSelected; }
            set
            {
                _isOrderDateSelected = value;
                RaisePropertyChanged(() => IsOrderDateSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by BillNr.
        /// </summary>
        public bool IsBillNrSelected
        {
            get { return _isBillNrSelected; }
            set
            {
                _isBillNrSelected = value;
                RaisePropertyChanged(() => IsBillNrSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by feeBased.
        /// </summary>
        public bool IsFeeBasedSelected
        {
            get { return _isFeeBasedSelected; }
            set
            {
                _isFeeBasedSelected = value;
                RaisePropertyChanged(() => IsFeeBasedSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by free.
        /// </summary>
        public bool IsFreeSelected
        {
            get { return _isFreeSelected; }
            set
            {
                _isFreeSelected = value;
                RaisePropertyChanged(() => IsFreeSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by GrossPrice.
        /// </summary>
        public bool IsGrossPriceSelected
        {
            get { return _isGrossPriceSelected; }
            set
            {
                _isGrossPriceSelected = value;
                RaisePropertyChanged(() => IsGrossPriceSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by GrossPriceReduction.
        /// </summary>
        public bool IsGrossPriceReductionSelected
        {
            get { return _isGrossPriceReductionSelected; }
            set
            {
                _isGrossPriceReductionSelected = value;
                RaisePropertyChanged(() => IsGrossPriceReductionSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by PercentalDiscountAbsolute.
        /// </summary>
        public bool IsPercentalDiscountAbsoluteSelected
        {
            get { return _isPercentalDiscountAbsoluteSelected; }
            set
            {
                _isPercentalDiscountAbsoluteSelected = value;
                RaisePropertyChanged(() => IsPercentalDiscountAbsoluteSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by NetPrice.
        /// </summary>
        public bool IsNetPriceSelected
        {
            get { return _isNetPriceSelected; }
            set
            {
                _isNetPriceSelected = value;
                RaisePropertyChanged(() => IsNetPriceSelected);
            }
        }
        /// <summary>
        /// Determines wether the datasource is sorted by TotalValue.
        /// </summary>
        public bool IsTotalValueSelected
        {
            get { return _isTotalValueSelected; }
            set
            {
                _isTotalValueSelected = value;
                RaisePropertyChanged(() => IsTotalValueSelected);
            }
        }

        /// <summary>
        /// Determines wether the datasource is sorted by CustomerId.
        /// </summary>
        public bool IsCustomerIdSelected
        {
            get { return _isCustomerIdSelected; }
            set
            {
                _isCustomerIdSelected = value;
                RaisePropertyChanged(() => IsCustomerIdSelected);
            }
        }
                                
        /// <summary>
        /// Determines wether the datasource is sorted by DeliveryDate.
        /// </summary>
        public bool IsDeliveryDateSelected
        {
            get { return _isDeliveryDateSelected; }
            set
            {
                _isDeliveryDateSelected = value;
                RaisePropertyChanged(() => IsDeliveryDateSelected);
            }
        }

        /// <summary>
        /// Determines wether the datasource is sorted by CustomerName.
        /// </summary>
        public bool IsCustomerNameSelected
        {
            get { return _isCustomerNameSelected; }
            set
            {
                _isCustomerNameSelected = value;
                RaisePropertyChanged(() => IsCustomerNameSelected);
            }
        }

        /// <summary>
        /// Only user-generated customer views are deselectable.
        /// </summary>
        public bool CustomerDeselectable
        {
            get { return _customerDeselectable; }
            set
            {
                _customerDeselectable = value;
                RaisePropertyChanged(() => CustomerDeselectable);
            }
        }
                
        #endregion

        #region Variables

        /// <summary>
        /// The instance of the billService.
        /// </summary>
        private readonly IBillService _billService;
        /// <summary>
        /// The instance of the articleService.
        /// </summary>
        private readonly IArticleService _articleService;
        /// <summary>
        /// The string to sort by.
        /// </summary>
        private string _sortString;
        /// <summary>
        /// The instance of the FilterFunctions class.
        /// </summary>
        private readonly FilterFunctions<BillShoppingCartEntry> _filterFunctions;
        /// <summary>
        /// Article
        /// </summary>
        private Article _article;
        /// <summary>
        /// The filter command.
        /// </summary>
        private MvxCommand<string> _filterCommand;
        /// <summary>
        /// The sort command.
        /// </summary>
        private MvxCommand<string> _clickButtonSortCommand;
        /// <summary>
        /// The command for deselecting the customer.
        /// </summary>
        private MvxCommand _deselectCustomerCommand;
        #endregion

        #region Filter Variables

        /// <summary>
        /// The shopping cart.
        /// </summary>
        private ObservableCollection<BillShoppingCartEntry> _shoppingCartItems;
        /// <summary>
        /// Determines wether the datasource is ascending.
        /// </summary>
        private bool _isAscending;
        /// <summary>
        /// Determines wether the datasource is sorted by Article.
        /// </summary>
        private bool _isArticleSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by Unit.
        /// </summary>
        private bool _isUnitSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by ArticleNr.
        /// </summary>
        private bool _isArticleNrSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by OrderNr.
        /// </summary>
        private bool _isOrderNrSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by OrderDate.
        /// </summary>
        private bool _isOrderDateSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by BillNr.
        /// </summary>
        private bool _isBillNrSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by feeBased.
        /// </summary>
        private bool _isFeeBasedSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by free.
        /// </summary>
        private bool _isFreeSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by GrossPrice.
        /// </summary>
        private bool _isGrossPriceSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by GrossPriceReduction.
        /// </summary>
        private bool _isGrossPriceReductionSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by PercentalDiscountAbsolute.
        /// </summary>
        private bool _isPercentalDiscountAbsoluteSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by NetPrice.
        /// </summary>
        private bool _isNetPriceSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by TotalValue.
        /// </summary>
        private bool _isTotalValueSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by CustomerId.
        /// </summary>
        private bool _isCustomerIdSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by DeliveryDate.
        /// </summary>
        private bool _isDeliveryDateSelected;
        /// <summary>
        /// Determines wether the datasource is sorted by CustomerName.
        /// </summary>
        private bool _isCustomerNameSelected;
        /// <summary>
        /// Only user-generated customer views are deselectable.
        /// </summary>
        private bool _customerDeselectable;
        #endregion

        //Constructs the article history control view model.
        public ArticleHistoryViewModel(ICustomerService customerService, IPopupCreator popupCreator, IUserService userService , IBillService billService,
            IArticleService articleService, IMvxNavigationService navigationService) :
            base(customerService, popupCreator, userService, navigationService)
        {
            // IsLoading starts true so the empty-history note stays hidden until Init has finished
            // loading.
            IsLoading = true;
            _billService = billService;
            _articleService = articleService;
            Title = "Artikelhistorie";
            _filterFunctions = new FilterFunctions<BillShoppingCartEntry>();
            // This flag is shared by all instances of the bill service. It is reset here so that a
            // previous view's RemoveListener, which sets it to true, does not leave this view's
            // loads cancelled.
            BillService.Cancel = false;
        }
        

        public class Configuration
        {
            public string CustomerId { get; set; }
            public string ArticleId { get; set; }
        }

        #region Filter Commands

        /// <summary>
        /// The FilterCommand to search the shopping cart items
        /// with the passed key.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                // The command is created lazily once and reused, so bindings always get the same
                // instance.
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        //The command function to search with the passed key.
        private void DoFilterCommand(string key)
        {
            // Search works on the unfiltered items that LoadArticles stored. Until the first load
            // has finished, there is nothing to search.
            if (_filterFunctions != null)
                ShoppingCartItems = _filterFunctions.Search(key, _filterFunctions.FilterByBillShoppingCartTemplate);
        }

        /// <summary>
        /// Click Buttons sort Command.
        /// </summary>
        public IMvxCommand ClickButtonSortCommand
        {
            get
            {
                _clickButtonSortCommand = _clickButtonSortCommand ?? new MvxCommand<string>(DoClickButtonSortCommand);
                return _clickButtonSortCommand;
            }
        }

        // Executes the command to sort by the cart item.
        public void DoClickButtonSortCommand(string selected)
        {
            SortArticles(selected);
        }
        /// <summary>
        /// Command for deselecting the customer.
        /// </summary>
        public ICommand DeselectCustomerCommand
        {
            get
            {
                _deselectCustomerCommand = _deselectCustomerCommand ?? new MvxCommand(DeselectCustomer);
                return _deselectCustomerCommand;
            }
        }

        /// <summary>
        /// This is async void because it is called straight from an MvxCommand. Any exception from
        /// LoadArticles is not awaited by the caller.
        /// </summary>
        private async void DeselectCustomer()
        {
            // The selected customer is cleared before reloading, and the reload passes no customer
            // id, so the list shows every customer's bills for this article.
            CustomerAssortment = null;
            await RaisePropertyChanged(() => CustomerChoosen);
            await LoadArticles();
        }
                
        #endregion
        #region Command Functionality

        /// <summary>
        /// All view models need to at least override this function.
        /// In this function all event listener belonging to the current
        /// page should be deregistered.
        /// </summary>
        public override void RemoveListener()
        {
            // Sets the shared cancel flag so that bill loading still in progress can stop once
            // this view removes its listeners. The constructor of the next view clears it again.
            BillService.Cancel = true;
            base.RemoveListener();
        }

        /// <summary>
        /// Loads all articles and their history.
        /// </summary>
        private async Task LoadArticles(string customerId = null)
        {
            IsLoading = true;

            // The list is cleared first so the old results disappear while the new ones load. This
            // also raises ShowEmptyArticleHistoryNote, which is false while IsLoading is true.
            ShoppingCartItems = null;
            // Passing a null customerId loads the article's history across all customers, which is
            // what DeselectCustomer relies on.
            var tmp = await _billService.GetAllBillShoppingCartItems(_config.ArticleId, customerId);
            // The unfiltered items are handed over before their CustomerChoosen flags are set
            // below. The loop still affects them, because it changes the same entries that the
            // filter already holds.
            _filterFunctions.SetUnfilteredItems(tmp);

            foreach (var t in tmp)
            {
                // Every entry is marked with whether this load was limited to a customer. The
                // entries themselves carry that flag.
                t.CustomerChoosen = !string.IsNullOrWhiteSpace(customerId);
            }

            // FilterVisibility rebuilds ShoppingCartItems from the filter's stored items, so
            // collapsed headers hide their entries right after loading.
            FilterVisibility();

            IsLoading = false;
        }

        /// <summary>
        /// Load all customer relevant data for one single customer.
        /// </summary>
        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);
            // The history is reloaded only when the base class actually produced a MainCustomer.
            // With an unknown id, the list from the article-only load stays in place.
            if (MainCustomer != null)
            {
                await LoadArticles(MainCustomer.Id);
            }
        }

        /// <summary>
        /// Toggles the visibility of child items for each Header item.
        /// In addition, navigates to ArticleDetail when an Article is
        /// selected.
        /// </summary>
        public void ListViewItemClicked(BillShoppingCartTemplate billShoppingCartTemplate)
        {
            if (billShoppingCartTemplate == null)
            {
                Logger.Log("billShoppingCartTemplate == null", Severity.Error);
                return;
            }
            var header = billShoppingCartTemplate as BillShoppingCartHeader;
            // A template that is neither a header nor an entry falls through both branches below
            // and does nothing.
            var entry = billShoppingCartTemplate as BillShoppingCartEntry;
            if (header != null)
            {
                // Toggling a header changes only its open state. FilterVisibility then rebuilds
                // the visible list from the stored items, so the header's entries appear or
                // disappear.
                header.IsOpen = !header.IsOpen;
                FilterVisibility();
            }
            else if (entry != null)
            {
                // Selecting an entry opens details for that entry's article. Its ArticleId can be
                // any article on the bill line, and need not be the one in the config.
                Command.Create<ShowArticleDetailViewCommand>().Execute(entry.ShoppingCartItem.ArticleId);
            }
        }
        /// <summary>
        /// Filter the internal datasource to only contain relevant items.
        /// </summary>
        private void FilterVisibility()
        {
            // The result replaces ShoppingCartItems, which also refreshes the empty-history note.
            // Any order from an earlier sort is replaced by the filter's own order.
            ShoppingCartItems = _filterFunctions.FilterVisibility();
        }

        #endregion

        #region Sorting

        /// <summary>
        /// Resort the datasource depending on the passed string.
        /// </summary>
        private void SortArticles(string selected)
        {
            // The chosen name is stored in _sortString. SetAllSelectedFalse must run before the
            // matching flag is set, so that exactly one column appears selected at a time.
            _sortString = selected;
            SetAllSelectedFalse();

            Func<BillShoppingCartEntry, object> func = null;

            switch (selected)
            {
                case "IsArticleNrSelected":
                    IsArticleNrSelected = true;
                    func = c => c.ShoppingCartItem.ArticleId;
                    break;

                case "IsOrderNrSelected":
                    IsOrderNrSelected = true;
                    func = c => c.ShoppingCartItem.Bill.OrderId;
                    break;

                case "IsOrderDateSelected":
                    IsOrderDateSelected = true;
                    func = c => c.Date;
                    break;

                case "IsUnitSelected":
                    IsUnitSelected = true;
                    func = c => c.ShoppingCartItem.Article.Unit;
                    break;

                case "IsBillNrSelected":
                    IsBillNrSelected = true;
                    func = c => c.ShoppingCartItem.BillId;
                    break;

                case "IsFeeBasedSelected":
                    IsFeeBasedSelected = true;
                    func = c => c.ShoppingCartItem.AmountFeeBased;
                    break;

                case "IsFreeSelected":
                    IsFreeSelected = true;
                    func = c => c.ShoppingCartItem.AmountFree;
                    break;

                case "IsGrossPriceSelected":
                    IsGrossPriceSelected = true;
                    func = c => c.ShoppingCartItem.GrossPriceValue;
                    break;

                case "IsGrossPriceReductionSelected":
                    IsGrossPriceReductionSelected = true;
                    func = c => c.ShoppingCartItem.ManualPercentalDiscount;
                    break;

                case "IsPercentalDiscountAbsoluteSelected":
                    IsPercentalDiscountAbsoluteSelected = true;
                    func = c => c.ShoppingCartItem.PercentalDiscountAbsolute;
                    break;

                case "IsNetPriceSelected":
                    IsNetPriceSelected = true;
                    func = c => c.ShoppingCartItem.NetTotalValue;
                    break;

                case "IsTotalValueSelected":
                    IsTotalValueSelected = true;
                    func = c => c.ShoppingCartItem.TotalValue;
                    break;

                case "IsArticleSelected":
                    IsArticleSelected = true;
                    func = c => c.ShoppingCartItem.Article.Name;
                    break;

                case "IsCustomerIdSelected":
                    IsCustomerIdSelected = true;
                    func = c => c.CustomerId;
                    break;

                case "IsCustomerNameSelected":
                    IsCustomerNameSelected = true;
                    func = c => c.CustomerName;
                    break;

                case "IsDeliveryDateSelected":
                    IsDeliveryDateSelected = true;
                    func = c => c.ShoppingCartItem.Bill.DeliveryDate;
                    break;
                // For an unknown string, func stays null and every sort flag is already false. The
                // ordering below still runs with that null key selector, so every caller must pass
                // one of the names listed above.
                default:
                    SetAllSelectedFalse();
                    break;
            }

            if (ShoppingCartItems == null)
                return;

            // The sort direction flips on every call, whichever column is chosen: the first click
            // sorts ascending (IsAscending starts false), and the next click sorts descending,
            // even when the second click picks a different column. The flag records the direction
            // just applied, not the next one.
            if (IsAscending)
            {
                IsAscending = false;
                // The sort runs on the currently shown ShoppingCartItems, not on the unfiltered
                // items, so it keeps any active search or collapsed headers. While LoadArticles is
                // running ShoppingCartItems is null, and the sort is skipped above.
                var tmp = ShoppingCartItems.ToList().OrderByDescending(func).ToList();
                ShoppingCartItems = tmp.ToObservableCollection();
            }
            else
            {
                IsAscending = true;
                var tmp = ShoppingCartItems.ToList().OrderBy(func).ToList();
                ShoppingCartItems = tmp.ToObservableCollection();
            }
        }
        /// <summary>
        /// Set all the of the potential sorting options to false.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            // This list has to cover every Is...Selected property used in SortArticles. A column
            // missing here would stay highlighted after another column is chosen.
            IsArticleNrSelected = false;
            IsOrderNrSelected = false;
            IsOrderDateSelected = false;
            IsBillNrSelected = false;
            IsUnitSelected = false;
            IsFeeBasedSelected = false;
            IsFreeSelected = false;
            IsGrossPriceSelected = false;
            IsGrossPriceReductionSelected = false;
            IsPercentalDiscountAbsoluteSelected = false;
            IsNetPriceSelected = false;
            IsTotalValueSelected = false;
            IsArticleSelected = false;
            IsCustomerIdSelected = false;
            IsCustomerNameSelected = false;
            IsDeliveryDateSelected = false;
        }

        #endregion
    }
}
