/*
 * Abstract base for an order-editing screen. The user picks a material section, which loads its
 * groups; picking a group loads that group's articles into ShoppingCartList through the order
 * service. That list is kept as the unfiltered set in FilterFunctions, and its items get change
 * listeners that recompute the order total, delivery costs, customer discounts and the summary
 * flag. Basket carries cart items across group switches, because each load first merges the
 * visible list into it. The indexes of the selected section and group are saved to the page bundle
 * so a restored page can select the same group again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Materials;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Materials;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.ViewModels.Orders
{
    public abstract class BaseRecordUpdateViewModel : BaseOrderCustomerNavigationViewModel
    {
        /// <summary>
        /// Bundle keys for the selected section and group. The stored value is the item's index in
        /// its list, not its id.
        /// </summary>
        private const string SelectedSectionKey = "selectedsection";
        private const string SelectedGroupKey = "selectedgroup";
        #region fields

        private List<MaterialSectionWrapper> _materialSections;
        private List<MaterialGroup> _materialGroups;
        private MaterialSectionWrapper _selectedSection;
        private MaterialGroup _selectedGroup;
        private bool _showOrderWithVisit;
        private ObservableCollection<OrderListTemplate> _shoppingCartList;
        private Money _total;
        private bool _isSummaryEnabled;
        /// <summary>
        /// Cart items carried across group changes. RefreshShoppingCart rebuilds it from the
        /// visible list before each reload, and the order list for the next group is generated from
        /// it.
        /// </summary>
        protected List<OrderListTemplate> Basket;
        protected CustomerContactReport ContactReport;
        private Order _currentOrder;
        protected FilterFunctions<OrderListTemplate> FilterFunctions;

        /// <summary>
        /// Indexes restored from the bundle. _lcSelectedGroup is read once by LoadMaterialGroups
        /// and then reset to 0, so later section changes start at the first group.
        /// </summary>
        protected int _lcSelectedSection;
        protected int _lcSelectedGroup;
        /// <summary>
        /// Incremented by every LoadArticles call that passes its argument check. A load only
        /// publishes its list, and only clears IsLoading, while its captured number is still the
        /// newest.
        /// </summary>
        private int _loadArticlesVersion;

        protected readonly IMaterialService MaterialService;
        protected readonly IOrderService OrderService;
        protected readonly IArticleService ArticleService;
        protected readonly IPopupCreator PopupCreator;
        protected readonly ITravelReportService TravelReportService;

        #endregion

        #region properties

        /// <summary>
        /// Reference date for generating the order list and for discount calculation: the order's
        /// creation date, or the current time when there is no order.
        /// </summary>
        protected DateTime Date => CurrentOrder?.CreationDate ?? DateTime.Now;

        public List<MaterialSectionWrapper> MaterialSections
        {
            get { return _materialSections; }
            set
            {
                _materialSections = value;
                RaisePropertyChanged(() => MaterialSections);
            }
        }

        public List<MaterialGroup> MaterialGroups
        {
            get { return _materialGroups; }
            set
            {
                _materialGroups = value;
                RaisePropertyChanged(() => MaterialGroups);
            }
        }

        public MaterialSectionWrapper SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                // A null section is ignored, so the previous selection and its groups stay in
                // place.
                if (value == null) return;
                _selectedSection = value;
                // Starts the group load without awaiting it, so the property change below is
                // raised before the groups arrive.
                LoadMaterialGroups();
                RaisePropertyChanged(() => SelectedSection);
            }
        }

        public MaterialGroup SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                // A null group clears the selection without loading anything. Any other group
                // cancels pending page operations and starts an article load that is not awaited.
                _selectedGroup = value;
                if (_selectedGroup != null)
                {
                    // interrupt previous loading
                    CancelOperations();
                    LoadArticles(cancellationToken:PageCancellationTokenSource.Token);
                }

                RaisePropertyChanged(() => SelectedGroup);
            }
        }

        public bool ShowOrderWithVisit
        {
            get { return _showOrderWithVisit; }
            set
            {
                _showOrderWithVisit = value;
                RaisePropertyChanged(() => ShowOrderWithVisit);
            }
        }

        public ObservableCollection<OrderListTemplate> ShoppingCartList
        {
            get => _shoppingCartList;
            set
            {
                _shoppingCartList = value;
                RaisePropertyChanged(() => ShoppingCartList);
            }
        }

        public Money Total
        {
            get => _total;
            set
            {
                _total = value;
                RaisePropertyChanged(() => Total);
                // IsSummaryEnabled is derived from Total, so bindings to it are refreshed here as
                // well.
                RaisePropertyChanged(() => IsSummaryEnabled);
            }
        }

        public Money UsedContingent
        {
            // The used contingent comes from the current user's personal customer, falling back to
            // 0 euros when that customer or its value is missing.
            get { return UserService.CurrentUser.PersonalCustomer != null && UserService.CurrentUser.PersonalCustomer.ContingentIs.HasValue ? UserService.CurrentUser.PersonalCustomer.ContingentIs.Value : UserService.CurrentUser != null ? Money.Euro(0) : Money.Euro(0); }
        }

        public Money Contingent
        {
            // Same fallback as UsedContingent, but read from ContingentPlus.
            get { return UserService.CurrentUser.PersonalCustomer != null && UserService.CurrentUser.PersonalCustomer.ContingentPlus.HasValue ? UserService.CurrentUser.PersonalCustomer.ContingentPlus.Value : UserService.CurrentUser != null ? Money.Euro(0) : Money.Euro(0); }
        }


        public bool IsSummaryEnabled
        {
            // True when the total is above zero, or when the flag was set explicitly, for example
            // by CheckFreeArticles when free items exist with a zero total.
            get { return Total.Amount > 0 || _isSummaryEnabled; }
            set
            {
                _isSummaryEnabled = value;
                RaisePropertyChanged(() => IsSummaryEnabled);
            }
        }


        public bool ShowContingent
        {
            // Contingent values apply only when the order's customer is the current user's
            // personal customer.
            get { return CurrentOrder != null && CurrentOrder.CustomerId == UserService.CurrentUser.PersonalCustomerId; }
        }

        public Money DeliveryCosts
        {
            // Writes go through to CurrentOrder. Without an order, a write is dropped and the
            // getter keeps returning 0 euros.
            get { return CurrentOrder != null ? CurrentOrder.DeliveryCosts : Money.Euro(0); }
            set
            {
                if (CurrentOrder != null) CurrentOrder.DeliveryCosts = value;
                RaisePropertyChanged(() => DeliveryCosts);
            }
        }

        public Order CurrentOrder
        {
            get { return _currentOrder; }
            set
            {
                _currentOrder = value;
                RaisePropertyChanged(() => CurrentOrder);
                // ShowContingent depends on CurrentOrder, so its binding is refreshed together
                // with it.
                RaisePropertyChanged(() => ShowContingent);
            }
        }

        #endregion

        protected BaseRecordUpdateViewModel(ICustomerService customerService, IOrderService orderService, IMaterialService materialService,
                                         IArticleService articleService, IPopupCreator popupCreator, IUserService userService, ITravelReportService travelReportService,
                                         ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            IsLoading = false;
            MaterialService = materialService;
            ArticleService = articleService;
            PopupCreator = popupCreator;
            TravelReportService = travelReportService;
            OrderService = orderService;
            ReloadCustomer = false;
            ShowOrderWithVisit = true;
            // FilterFunctions is created here, so later calls such as GetUnfilteredItems can rely
            // on the instance existing.
            FilterFunctions = new FilterFunctions<OrderListTemplate>();
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // bundle id of selected group if not null
            if (SelectedSection != null && MaterialSections != null && MaterialSections.Count > 0)
            {
                // FindIndex yields -1 when the selected item is no longer in the list. On restore,
                // such an index falls back to the first entry.
                var index = MaterialSections.ToList().FindIndex(item => item.Id.Equals(SelectedSection.Id));
                bundle.Data.Add(SelectedSectionKey, index.ToString());
            }

            if (SelectedGroup != null && MaterialGroups != null && MaterialGroups.Count > 0)
            {
                var index = MaterialGroups.ToList().FindIndex(item => item.Id.Equals(SelectedGroup.Id));
                bundle.Data.Add(SelectedGroupKey, index.ToString());
            }

            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            // The base state is restored first, then the two saved indexes are parsed.
            base.ReloadFromBundle(state);

            var sSection = "";
            // When the key is missing, the field keeps its value. When the key exists but does not
            // parse, int.TryParse sets the field to 0.
            if (state.Data.TryGetValue(SelectedSectionKey, out sSection) && int.TryParse(sSection, out _lcSelectedSection))
            {
                Logger.Log($"{nameof(_lcSelectedSection)}={_lcSelectedSection}", Severity.Info);
            }
            
            var sGroup = "";
            if (state.Data.TryGetValue(SelectedGroupKey, out sGroup) && int.TryParse(sGroup, out _lcSelectedGroup))
            {
                Logger.Log($"{nameof(_lcSelectedGroup)}={_lcSelectedGroup}", Severity.Info);
            }
        }
        
        private async void LoadMaterialGroups()
        {
            // IsLoading is set to true here and is cleared on either early return. Otherwise it is
            // reset to false when LoadArticles finishes.
            IsLoading = true;
            if (SelectedSection == null)
            {
                Logger.Log("SelectedSection == null", Severity.Warning);
                IsLoading = false;
                return;
            }

            // The groups are replaced before the selection, so the bound list and the group index
            // below refer to the same list.
            MaterialGroups = await MaterialService.GetMaterialGroupsBySectionId(SelectedSection.Id);
            if (MaterialGroups == null || MaterialGroups.Count == 0)
            {
                ShowErrorMessage("Fehler", "Die MaterialGruppen konnten nicht geladen werden!");
                IsLoading = false;
                return;
            }
            // _lcSelectedGroup holds the group index restored from the bundle, or 0. An index
            // outside the freshly loaded list falls back to the first group.
            SelectedGroup = MaterialGroups[_lcSelectedGroup >= 0 && _lcSelectedGroup < MaterialGroups.Count ? _lcSelectedGroup : 0];
            // The restored index is consumed once. A later section change selects group 0.
            _lcSelectedGroup = 0;
        }

        protected async Task LoadArticles(CancellationToken cancellationToken = default(CancellationToken))
        {
            var loadVersion = 0;
            try
            {
                // Without a section, group and customer there is nothing to generate. This return
                // happens before the version number is taken.
                if (SelectedSection == null || SelectedGroup == null || MainCustomer == null)
                {
                    Logger.Log($"SelectedSection={SelectedSection}, SelectedGroup={SelectedGroup}, MainCustomer={MainCustomer}", Severity.Info);
                    return;
                }

                IsLoading = true;
                loadVersion = ++_loadArticlesVersion;
                // Edits in the currently visible list are merged into Basket before that list is
                // dropped, so they carry over to the next group.
                Basket = await OrderService.RefreshShoppingCart(ShoppingCartList, Basket, CurrentOrder);
                // The old items are detached before the list is replaced, so their later changes
                // no longer drive totals or discounts.
                RemoveOrderListTemplateListener();
                ShoppingCartList = null;
                var orderList =
                    await OrderService.GenerateOrderListByMaterialGroup(SelectedGroup, CurrentOrder, Basket, Date, true, true, IsEditable, cancellationToken);
                // A newer load has started; its result must not be overwritten.
                if (loadVersion != _loadArticlesVersion) return;
                // Checked after the stale-version test, so a cancelled load that is still the
                // newest publishes its list but skips the setup below.
                ShoppingCartList = orderList;
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    return;
                }

                var summaries = ShoppingCartList.OfType<OrderListSectionSummary>();
                foreach (var s in summaries)
                {
                    s.ShowChangePercentalDiscount = IsEditable;
                }

                // The complete generated list becomes the unfiltered source. Listeners and totals
                // work on this set, while ShoppingCartList is replaced by the filtered view.
                FilterFunctions.SetUnfilteredItems(ShoppingCartList);

                
                FilterVisibility();
                // The total is computed from the section summaries of all unfiltered items, not
                // only the visible ones.
                CalculateTotal();
                CheckFreeArticles();
                AddOrderListTemplateListener();

                if (ShoppingCartList == null) return;
                // This loop walks the filtered list produced above, so only items visible after
                // the first filter pass get the view model link, a closed header or the
                // editability flag.
                foreach (var el in ShoppingCartList)
                {
                    el.ViewModel = this;
                    var article = el as OrderListArticle;
                    var sectionHeader = el as OrderListSectionHeader;
                    if (sectionHeader != null)
                    {
                        sectionHeader.IsOpen = false;
                    }
                    if (article != null)
                        {
                            article.IsEditable = IsEditable;
                        }
                }
                // The filter runs again after headers are closed and articles are flagged, so the
                // visible list reflects those per-item changes.
                FilterVisibility();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);

            }
            // Also reached after an exception or an early cancel return, so the loading flag is
            // cleared unless a newer load has started, except on the early argument check.
            if (loadVersion == _loadArticlesVersion) IsLoading = false;
        }

        protected override async Task LoadCustomer(string id)
        {
            try
            {
                // The customer must be loaded before the articles, because LoadArticles returns
                // early while MainCustomer is null.
                await base.LoadCustomer(id);
                await LoadArticles(cancellationToken: PageCancellationTokenSource.Token);
                CustomerService.CurrentCustomer = CustomerAssortment.MainCustomer;
                // The contingent properties read the user's personal customer and are refreshed
                // once the customer and articles are in place.
                await RaisePropertyChanged(() => ShowContingent);
                await RaisePropertyChanged(() => UsedContingent);
                await RaisePropertyChanged(() => Contingent);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
            }
        }

        protected override void DoGoBackCommand()
        {
            RemoveOrderListTemplateListener();
            // The visible list is merged into the basket on leaving, so edits in the last shown
            // group are kept. The call is not awaited before navigating back.
            OrderService.RefreshShoppingCart(ShoppingCartList, Basket, CurrentOrder);
            base.DoGoBackCommand();
        }

        protected void RemoveOrderListTemplateListener()
        {
            var orderListCollection = FilterFunctions.GetUnfilteredItems();
            if (orderListCollection == null) return;
            // Listener counts how many times this view model subscribed to an item. The loop
            // unsubscribes that many times, so repeated Add calls are fully undone. For example, a
            // count of 2 means two removals per handler.
            foreach (var el in orderListCollection)
            {
                while (el.Listener > 0)
                {
                    el.Listener--;
                    el.PropertyChanged -= OnOrderListTemplateChanged;
                    el.ShowDetailView -= OrderListTemplateOnShowDetailView;
                }
            }
        }

        protected void AddOrderListTemplateListener()
        {
            var orderListCollection = FilterFunctions.GetUnfilteredItems();
            if (orderListCollection == null) return;
            foreach (var el in orderListCollection)
            {
                // Each call adds one subscription per item and raises its count. Calling this
                // twice without a removal makes every event fire the handlers twice.
                el.Listener++;
                el.PropertyChanged += OnOrderListTemplateChanged;
                el.ShowDetailView += OrderListTemplateOnShowDetailView;
            }
        }

        protected void OnOrderListTemplateChanged(object sender, PropertyChangedEventArgs args)
        {
            var summary = sender as OrderListSectionSummary;
            var article = sender as OrderListArticle;

            // sum changed on section summary; line based calculation
            if (summary != null && args.PropertyName.ToLower().Equals("total"))
            {
                CalculateTotal();
            }

            // calculations of changed items
            var propertyName = args.PropertyName.ToLower();
            // Senders other than articles stop here. A summary's total change has already been
            // handled above.
            if (article == null) return;
            switch (propertyName)
            {
                // A change in the paid amount can alter quantity-based customer conditions, so
                // discounts are recalculated across the visible articles.
                case "amountfeebased":
                    CalculateCustomerConditions(article);
                    break;
                case "total":
                    CalculateTotal();
                    break;
                // Free amounts can enable the summary even when the total is zero.
                case "amountfree":
                    CheckFreeArticles();
                    break;
            }
        }

        private void OrderListTemplateOnShowDetailView(object sender, EventArgs eventArgs)
        {
            var article = sender as OrderListArticle;
            if (article == null) return;
            // The pending articles for the detail view are the basket's articles when the tapped
            // item is in the basket, otherwise the articles of the visible list.
            ArticleService.PendingArticles = Basket.Contains(article) ? Basket.OfType<OrderListArticle>().Select(item => item.ShoppingCartItem.Article).ToList() :
                ShoppingCartList.OfType<OrderListArticle>().Select(item => item.ShoppingCartItem.Article).ToList();

        }

        private void CheckFreeArticles()
        {
            // This method only ever turns the summary flag on. It never clears a flag set earlier.
            if (ShoppingCartList == null || !ShoppingCartList.Any()) return;
            IEnumerable<OrderListArticle> articles = ShoppingCartList.OfType<OrderListArticle>();

            if (!articles.Any(orderListArticle => orderListArticle.AmountFree > 0)) return;
            IsSummaryEnabled = true;
        }

        protected async void CalculateTotal()
        {
            if (CurrentOrder == null || ShoppingCartList == null)
            {
                Logger.Log($"{nameof(CurrentOrder)}={CurrentOrder}, {nameof(ShoppingCartList)}={ShoppingCartList}", Severity.Warning);
                return;
            }

            // Total restarts at 0 euros and is the sum of every section summary's total in the
            // unfiltered items. For example, summaries of 20 € and 45 € give 65 €.
            Total = Money.Euro(0);
            var allSummaries = FilterFunctions.GetUnfilteredItems().Where(item => item is OrderListSectionSummary).ToList();
            if (allSummaries == null) return;
            Total = allSummaries.OfType<OrderListSectionSummary>().Aggregate(Total, (current, summary) => current + summary.Total);
            // The computed total is written back onto the order before the delivery figures are
            // awaited.
            CurrentOrder.TotalPrice = Total;
            var deliveryFigure = await OrderService.GetDeliveryFigures();
            if (deliveryFigure != null)
                DeliveryCosts = Total > deliveryFigure.DeliveryCostsThreshold || Total == new Money(0) ? new Money(0) : deliveryFigure.DeliveryCosts;
            else
            {
                Logger.Log("Versandkosten werden nicht gesetzt::deliveryFigure == null", Severity.Warning);
            }
        }

        protected async void CalculateCustomerConditions(OrderListArticle article)
        {
            if (article == null) return;
            // The discount calculation sees only the articles in the visible list.
            var articles = ShoppingCartList.OfType<OrderListArticle>().ToList();
            var articlesDiscounted = await ArticleService.CalculateArticleDisount(article, articles, Date);

            if (articlesDiscounted == null) return;
            foreach (var orderListArticle in articlesDiscounted)
            {
                // FirstOrDefault returns null when a returned article is not in the visible list,
                // and such an article is skipped.
                var oldElement = ShoppingCartList.OfType<OrderListArticle>().Where(item => item.ArticleId == orderListArticle.ArticleId).FirstOrDefault();
                if (oldElement == null) continue;
                 // An article is replaced in the visible list only when its percent discount or
                 // net price actually changed, which avoids needless replacements of unchanged
                 // articles.
                 if (oldElement.PercentalDiscount != orderListArticle.PercentalDiscount ||
                    oldElement.NetPrice != orderListArticle.NetPrice)
                    (ShoppingCartList).Update(orderListArticle);
            }
        }

        public void ChangeSelection(int index)
        {
            // An out-of-range index is logged and the current section is kept.
            if (index < 0 || index >= MaterialSections.Count)
            {
                Logger.Log($"Index ({index}) out of Range!", Severity.Warning);
            }
            else
                SelectedSection = MaterialSections[index];
        }

        /// <summary>
        /// Replaces ShoppingCartList with the filtered view of the unfiltered items. Calling it
        /// again rebuilds the view from the same source.
        /// </summary>
        public void FilterVisibility()
        {
            if (FilterFunctions != null)
            {
                ShoppingCartList = FilterFunctions.Filter(false);
            }
        }

        #region DiscountVisualisation
        public void RecalcDiscounts(OrderListArticle orderListArticle)
        {
            if (ShoppingCartList == null) return;
            var percentalDiscount = orderListArticle.ActiveDiscount as PercentalDiscount;
            // The basis stays at 0 euros unless the active discount is a percent discount.
            Money discountBasis = Money.Euro(0);

            if (percentalDiscount != null)
            {
                // The basis sums the totals of visible articles whose product locator overlaps the
                // discount's locator. For example, matching articles at 10 € and 15 € give a basis
                // of 25 €.
                var discountedArticles = ShoppingCartList.OfType<OrderListArticle>().Where(
                    item => new ProductLocator(item.ShoppingCartItem.Article.ProductId).Intersect(percentalDiscount
                        .ProductLocator));
                foreach (var oArticle in discountedArticles)
                {
                    discountBasis += oArticle.Total;
                }
            }

            // Every visible article recalculates with the same basis, not only the article that
            // triggered the call.
            foreach (var article in ShoppingCartList)
            {
                var currentArticle = article as OrderListArticle;
                if (currentArticle == null) { }
                else
                    currentArticle.RecalcDiscounts(discountBasis);
            }
        }
        #endregion

        protected async Task CheckAndShowOrderWithVisitErrorMessage()
        {
            if (CurrentOrder == null) return;
            // The travel report check on the order date decides whether the order can go with a
            // visit.
            ShowOrderWithVisit = await TravelReportService.CheckDateForSingleReport(CurrentOrder.OrderDate);
            // The warning is skipped for UpdateOrderViewModel and whenever the date check passes.
            // Otherwise a popup explains that the visit report follows with the next travel
            // report.
            if (this is UpdateOrderViewModel || ShowOrderWithVisit) return;
            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                "Da das Auftragsdatum vor dem zuletzt synchronisierten Reisebericht liegt, wird der zugehörige Besuchsbericht mit dem nächsten angelegten Reisebericht nachgereicht."), false);
        }


        #region Commands

        private MvxCommand _onRefreshCommand;

        public ICommand OnRefreshCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                _onRefreshCommand = _onRefreshCommand ?? new MvxCommand(DoRefreshCommand);
                return _onRefreshCommand;
            }
        }

        private async void DoRefreshCommand()
        {
            // A refresh is ignored while any load is running, so it cannot overlap an article
            // load.
            if (IsLoading) return;
            if (CurrentOrder == null)
            {
                Logger.Log("CurrentOrder == null", Severity.Warning);
                return;
            }

            IsLoading = true;
            RemoveOrderListTemplateListener();
            // The page's customer id is copied onto the order before the basket is rebuilt from
            // it.
            CurrentOrder.CustomerId = CustomerId;
            Basket = await OrderService.RefreshShoppingCart(ShoppingCartList, Basket, CurrentOrder);
            await LoadArticles(cancellationToken: PageCancellationTokenSource.Token);

            // LoadArticles may already have cleared IsLoading. Setting it here also covers the
            // case where LoadArticles returned early.
            IsLoading = false;
        }

        #endregion

        #region overrides
        public override bool DataHasChanged
        {
            // Changes are only reported for UpdateOrderViewModel instances. Other derived screens
            // always report false, while the setter still stores the value in the base.
            get { return base.DataHasChanged && this is UpdateOrderViewModel; }
            set { base.DataHasChanged = value; }
        }
        #endregion
    }
}
