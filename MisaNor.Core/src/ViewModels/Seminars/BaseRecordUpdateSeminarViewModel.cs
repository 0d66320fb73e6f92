/*
 * Shows the seminar and consultant-use articles of the current seminar order as a grouped,
 * filterable cart list and keeps the order total in step with it. Choosing a section, switching
 * customer or refreshing all end in LoadArticles. It detaches the item listeners, syncs Basket
 * through the seminar order service, rebuilds the list, applies filters, sums the totals and
 * attaches the listeners again. FilterFunctions holds the full item set, while ShoppingCartList
 * holds only the visible rows. The selected section id is saved to the state bundle and restored
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.Core.Wrapper.Materials;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.ViewModels.Seminars
{
    /// <summary>
    /// Subclasses supply CurrentOrder; Date and every total calculation read it.
    /// </summary>
    public abstract class BaseRecordUpdateSeminarViewModel : BaseOrderCustomerNavigationViewModel
    {
        protected readonly IOrderService OrderService;
        private readonly IArticleService _articleService;
        private readonly ISeminarService _seminarService;

        private ObservableCollection<OrderListTemplate> _shoppingCartList;
        private String _searchString;
        private Money _total;
        private bool _isSeminarSummaryEnabled;
        private List<MaterialSectionWrapper> _materialSections;
        private MaterialSectionWrapper _selectedSection;

        /// <summary>
        /// Section ids; the selected one is passed to GenerateSeminarOrderList to pick which
        /// articles are listed.
        /// </summary>
        protected const String SeminarId = "S20";
        protected const String ConsultantUseId = "S25";

        /// <summary>
        /// Cart state kept between reloads; each refresh passes it to the seminar order service and
        /// takes back the result.
        /// </summary>
        protected List<OrderListTemplate> Basket;

        protected abstract OrderSeminar CurrentOrder { get; set; }
        public ObservableCollection<OrderListTemplate> ShoppingCartList
        {
            get => _shoppingCartList;
            set
            {
                _shoppingCartList = value;
                RaisePropertyChanged(() => ShoppingCartList);
            }
        }

        public String SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }
        public Money Total
        {
            get => _total;
            set
            {
                _total = value;

                RaisePropertyChanged(() => Total);
                // The enabled flag depends on the total, so the view is told to re-read it too.
                RaisePropertyChanged(() => IsSeminarSummaryEnabled);
            }
        }
        public bool IsSeminarSummaryEnabled
        {
            // True when the total is above zero or the backing flag was set; for example, a total
            // of 0 with the flag false gives false.
            get => _total.Amount > decimal.Zero || _total.Amount > decimal.Zero && CustomerChoosen ||
                   _isSeminarSummaryEnabled;
            set
            {
                _isSeminarSummaryEnabled = value;
                RaisePropertyChanged(() => IsSeminarSummaryEnabled);
            }
        }


        public List<MaterialSectionWrapper> MaterialSections
        {
            get => _materialSections;
            set
            {
                _materialSections = value;
                RaisePropertyChanged(() => MaterialSections);
            }
        }

        public MaterialSectionWrapper SelectedSection
        {
            get => _selectedSection;
            set
            {
                // Null is ignored, so a section id restored from the bundle that matches nothing
                // keeps the current selection.
                if (value == null) return;
                _selectedSection = value;
                SelectionChanged();
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        /// <summary>
        /// Holds the unfiltered list; listener wiring and totals use it, so rows hidden by filters
        /// still count.
        /// </summary>
        protected FilterFunctions<OrderListTemplate> FilterFunctions;

        /// <summary>
        /// Falls back to the current time while no order is set.
        /// </summary>
        protected DateTime Date => CurrentOrder != null ? CurrentOrder.CreationDate : DateTime.Now;

        protected CustomerContactReport ContactReport;
        
        
        protected BaseRecordUpdateSeminarViewModel(ICustomerService customerService, IOrderService orderService, IPopupCreator popupCreator, IUserService userService, IArticleService articleService,
            ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(customerService,
            orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            IsLoading = true;
            OrderService = orderService;
            _articleService = articleService;
            _seminarService = seminarService;
            FilterFunctions = new FilterFunctions<OrderListTemplate>();
            MaterialSections = CreateMaterialSections();
            // Setting the first section here already starts an article load through
            // SelectionChanged.
            SelectedSection = MaterialSections.FirstOrDefault();
            SubTitle = "Seminare";
        }

        private List<MaterialSectionWrapper> CreateMaterialSections()
        {
            return new List<MaterialSectionWrapper>
            {
                new MaterialSectionWrapper(SeminarId, "/Assets/cat_seminare.png", "Seminare"),
                new MaterialSectionWrapper(ConsultantUseId, "/Assets/cat_fachberatereinsatz.png", "Fachberater-\neinsätze")
            };
        }

        /// <summary>
        /// Async void: the caller does not wait for the load, and its errors are logged inside
        /// LoadArticles.
        /// </summary>
        protected async void SelectionChanged()
        {
            SubTitle = SelectedSection.Id.Equals(SeminarId) ? "Seminare" : "Fachberatereinsätze";
            
            await LoadArticles();
        }
        
        private MvxCommand _onRefreshCommand;
        public ICommand OnRefreshCommand
        {
            get
            {
                _onRefreshCommand = _onRefreshCommand ?? new MvxCommand(DoRefreshCommand);
                return _onRefreshCommand;
            }
        }
        private async void DoRefreshCommand()
        {
            IsLoading = true;
            try
            {
                RemoveOrderListTemplateListener();
                // The order gets the screen's customer before the cart is refreshed against it.
                CurrentOrder.CustomerId = CustomerId;
                Basket = await SeminarOrderService.RefreshSeminarShoppingCart(ShoppingCartList, Basket, CurrentOrder);
                await LoadArticles();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error, "DoRefreshCommand");
                Logger.Log(e.StackTrace, Severity.Error, "DoRefreshCommand");
            }
            // Reset outside the try, so the loading state also ends after an error.
            IsLoading = false;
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
        /// Stores the key as the active search string, then searches the list again.
        /// </summary>
        private void DoFilterCommand(string key)
        {
            if (FilterFunctions != null)
                FilterFunctions.ActiveSearchString = key;

            FilterAndSearch();
        }

        protected override void DoGoBackCommand()
        {
            // Clears the pending article list before leaving the screen.
            _articleService.PendingArticles = null;
            base.DoGoBackCommand();
        }

        protected override async Task LoadCustomer(String id)
        {
            try
            {
                await base.LoadCustomer(id);
                // After the base loads the customer, the current seminar order is moved to that
                // customer and the list is rebuilt.
                await SeminarOrderService.ChangeCurrentSeminarOrderCustomer(id, MainCustomer);
                await LoadArticles();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error, "LoadCustomer");
                Logger.Log(e.StackTrace, Severity.Error, "LoadCustomer");
            }
        }
        protected async Task LoadArticles()
        {
            try
            {
                IsLoading = true;
                // Listeners must come off the old items before the list is replaced, or handlers
                // would stay on items no longer shown.
                RemoveOrderListTemplateListener();
                Basket = await SeminarOrderService.RefreshSeminarShoppingCart(ShoppingCartList, Basket, CurrentOrder);
                // Cleared first so bindings see the old list go before the new one arrives.
                ShoppingCartList = null;
                ShoppingCartList = await SeminarOrderService.GenerateSeminarOrderList(CurrentOrder, Basket, Date, SelectedSection.Id, true, true);

                // The full list is registered before filtering, so FilterVisibility and
                // CalculateTotal work on every item.
                FilterFunctions.SetUnfilteredItems(ShoppingCartList);

                FilterVisibility();
                CalculateTotal();

                var count = ShoppingCartList != null ? ShoppingCartList.Count : 0;
                for (var i = 0; i < count; i++)
                {
                    if (ShoppingCartList[i] is OrderListSectionHeader sectionHeader)
                    {
                        // Assigns IsOpen to itself so its setter runs again for each header in the
                        // new list.
                        sectionHeader.IsOpen = sectionHeader.IsOpen;
                    }
                }

                AddOrderListTemplateListener();
            }
            catch (Exception e)
            {
                // Only the stack trace is logged; IsLoading is still reset below.
                Logger.Log(e.StackTrace, Severity.Error, "LoadArticles");
            }

            IsLoading = false;
        }

        /// <summary>
        /// The null check looks at the visible list, but handlers come off every unfiltered item.
        /// </summary>
        protected void RemoveOrderListTemplateListener()
        {
            if (ShoppingCartList == null) return;
            foreach (var orderListTemplate in FilterFunctions.GetUnfilteredItems())
            {
                orderListTemplate.PropertyChanged -= OnOrderListTemplateChanged;
                orderListTemplate.ShowDetailView -= OrderListTemplateOnShowDetailView;
            }
        }
        protected void AddOrderListTemplateListener()
        {
            if (ShoppingCartList == null) return;
            foreach (var orderListTemplate in FilterFunctions.GetUnfilteredItems())
            {
                orderListTemplate.PropertyChanged += OnOrderListTemplateChanged;
                orderListTemplate.ShowDetailView += OrderListTemplateOnShowDetailView;
            }
        }

        /// <summary>
        /// Property names are matched case-insensitively; only a summary's Total or an article's
        /// AmountParticipants triggers a new total.
        /// </summary>
        protected void OnOrderListTemplateChanged(object sender, PropertyChangedEventArgs args)
        {
            var summary = sender as OrderListSectionSummary;
            var article = sender as OrderSeminarListArticle;

            if (summary != null && args.PropertyName.ToLower().Equals("total"))
            {
                CalculateTotal();
            }  
            if(article != null)
            {
                if (args.PropertyName.ToLower().Equals("amountparticipants"))
                {
                    CalculateTotal();
                }
            }
        }

        private void OrderListTemplateOnShowDetailView(object sender, EventArgs eventArgs)
        {
            var orderSeminarListArticle = sender as OrderSeminarListArticle;

            if (orderSeminarListArticle == null) return;
            // When the tapped article is in Basket, the pending seminars come from Basket;
            // otherwise they come from the visible list.
            _seminarService.PendingArticles = Basket.Contains(orderSeminarListArticle)
                ? Basket.OfType<OrderSeminarListArticle>().Select(item => item.ShoppingCartItem.Seminar).ToList() 
                : ShoppingCartList.OfType<OrderSeminarListArticle>().Select(item => item.ShoppingCartItem.Seminar).ToList();
        }

        protected void CalculateTotal()
        {
            // Reset first, so a missing list or order leaves a zero euro total.
            Total = Money.Euro(0.0);

            if (ShoppingCartList == null || CurrentOrder == null) return;

            var summaries = FilterFunctions.GetUnfilteredItems().Where(item => item is OrderListSectionSummary).ToList();

            // Adds up every section summary, hidden ones included; summaries of 10 and 25.50 give
            // 35.50 EUR, which is also written to the order.
            Total = summaries.OfType<OrderListSectionSummary>().Aggregate(Total, (current, summary) => current + summary.Total);

            CurrentOrder.TotalPrice = Total;
        }

        public void FilterVisibility()
        {
            if (FilterFunctions != null)
            {
                // Replaces the visible list with the filter result, without a search.
                ShoppingCartList = FilterFunctions.Filter(false, null);
            }
        }

        public void FilterAndSearch()
        {
            if (FilterFunctions != null)
            {
                // Applies the active search string through the seminar template filter.
                ShoppingCartList = FilterFunctions.Search(FilterFunctions.FilterBySeminarTemplate, true);
            }

            // Wrapped in a new collection so bindings get a fresh ObservableCollection instance.
            var observableCollection = new ObservableCollection<OrderListTemplate>(ShoppingCartList);
            ShoppingCartList = observableCollection;
        }


        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // Only the section id is stored; ReloadFromBundle matches it against MaterialSections.
            bundle.Data["section"] = SelectedSection.Id;

            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            var sectionId = state.Data["section"];

            var matSections = MaterialSections.Where(matSection => matSection.Id.Equals(sectionId));
            var matSection = matSections.FirstOrDefault();

            SelectedSection = matSection;
        }
    }
}
