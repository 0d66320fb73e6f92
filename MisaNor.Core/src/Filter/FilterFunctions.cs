/*
 * Keeps a private copy of a list of items and produces filtered copies of it. Two filters are
 * combined: a text search, and a visibility filter that drops items implementing IVisibility whose
 * IsVisible is false. Search stores the text in ActiveSearchString before it runs the predicate.
 * The FilterBy and Search predicate methods then read that stored text, so they only give
 * meaningful results while a search is running or after one has run. SetUnfilteredItems must be
 * called first; until then, Search and FilterVisibility log and return empty or unfiltered
 * results. Static helpers lower-case values for substring matching and store the search text in an
 * MvvmCross bundle under the key "searchfilter".
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.Core.Wrapper.Reports.Management;
using MisaNor.Core.Wrapper.Statistics;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Core.Wrapper.Users;
using Prinonor.Common.Debugging;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace MisaNor.Core.Filter
{
    /// <summary>
    /// One instance serves one list; the base collection and the active search text are the state
    /// shared by every method below.
    /// </summary>
    public class FilterFunctions<T>
    {
        /// <summary>
        /// Predicate that Filter() passes to Search; when it is null, Search makes every item
        /// visible again and returns the base collection.
        /// </summary>
        public Func<T, bool> SearchFilterFunction { get; set; }

        /// <summary>
        /// Rebuilt by SetUnfilteredItems, so later changes to the caller's collection do not show
        /// here; the elements themselves are added as they are.
        /// </summary>
        private ObservableCollection<T> _unfilteredItems;
        /// <summary>
        /// Raw text as last assigned; some predicates lower it per comparison, others go through
        /// ActiveSearchString.
        /// </summary>
        private string _activeSearchString;

        /// <summary>
        /// True when search text is set or at least one IVisibility item is hidden; it enumerates
        /// _unfilteredItems, which Search checks for null before calling it.
        /// </summary>
        public bool IsFilterActive => !string.IsNullOrWhiteSpace(ActiveSearchString) ||
            _unfilteredItems.OfType<IVisibility>().Any(item => !item.IsVisible);

        /// <summary>
        /// Static, so one value is shared by all instances with the same T, and every constructor
        /// call sets it back to false; only GetString reads it.
        /// </summary>
        public static bool CaseSensitive { get; set; }
        public string ActiveSearchString
        {
            // Always returned lower-cased (current culture), whatever CaseSensitive says, e.g. a
            // stored "Weber" reads as "weber"; null stays null.
            get => _activeSearchString?.ToLower();
            set => _activeSearchString = value;
        }

        #region Functions

        public FilterFunctions()
        {
            CaseSensitive = false;
        }

        /// <summary>
        /// A null argument only logs and leaves the previous base as it was.
        /// </summary>
        public void SetUnfilteredItems(ObservableCollection<T> items)
        {
            if (items == null)
            {
                Logger.Log("items == null", Severity.Warning);
                return;
            }

            _unfilteredItems = new ObservableCollection<T>();

            foreach (var item in items)
                _unfilteredItems.Add(item);
        }

        /// <summary>
        /// The as-cast yields a sequence only when T is BaseFilter&lt;ArticleTemplate&gt; or a
        /// reference type it converts to through IEnumerable covariance.
        /// </summary>
        public void SetUnfilteredItems(List<BaseFilter<ArticleTemplate>> filters)
        {
            if (filters == null)
            {
                Logger.Log("FilterItems==null", Severity.Error);
                return;
            }

            _unfilteredItems = new ObservableCollection<T>();
            ObservableCollection<T> items = new ObservableCollection<T>(filters as IEnumerable<T>);

            foreach (var item in items)
                _unfilteredItems.Add(item);
        }

        /// <summary>
        /// Blank filter without filterAll returns the visibility-filtered base, and the blank text
        /// becomes the active search. With filterAll, searchInAll decides whether hidden items
        /// are returned too.
        /// </summary>
        public ObservableCollection<T> Search(string filter, Func<T, bool> searchFunction, bool searchInAll = false, bool filterAll  = false)
        {
            // Must be set before the predicate runs, because the FilterBy methods read
            // ActiveSearchString or _activeSearchString rather than taking the text as a
            // parameter; a blank text too, so a later Filter() does not bring an old search back.
            ActiveSearchString = filter;

            // Blank text with filterAll false returns only visible items; FilterVisibility builds
            // a new collection here.
            if (string.IsNullOrWhiteSpace(filter) && !filterAll)
                return FilterVisibility(_unfilteredItems);

            // Reached only with filterAll true; with searchInAll the internal base collection
            // itself is returned, so changes to the result change the base.
            if (string.IsNullOrWhiteSpace(filter) & filterAll)
                return searchInAll ? _unfilteredItems : FilterVisibility(_unfilteredItems);

            var filteredItems = new ObservableCollection<T>();

            // Base never set or reset: logs and returns an empty collection instead of throwing.
            if (_unfilteredItems == null)
            {
                Logger.Log($"Filter [{filter}] kann auf [{typeof(T).FullName}] nicht angewendet werden. UnfilteredItems == null.", Severity.Exception);
                return filteredItems;
            }

            // Blank text has already returned above, so IsFilterActive is true here and this
            // branch is taken when searchFunction is null.
            if (!IsFilterActive || searchFunction == null)
            {
                // Sets IsVisible to true on every IVisibility item before the whole base is handed
                // back.
                ResetSearchVisibility();
                return _unfilteredItems;
            }

            // searchInAll lets hidden items be searched as well; otherwise only visible ones are
            // tested.
            ObservableCollection<T> items = searchInAll ? _unfilteredItems : FilterVisibility(_unfilteredItems);

            List<T> filter_List = items.Where(searchFunction).ToList();

            foreach (T _item in filter_List)
            {
                filteredItems.Add(_item);
            }

            return filteredItems;
        }

        /// <summary>
        /// Reuses the stored text, read through the lower-casing getter: a stored "ABC" is
        /// searched, and stored again, as "abc".
        /// </summary>
        public ObservableCollection<T> Search(Func<T, bool> searchFunction, bool searchInAll = false, bool filterAll = false)
        {
            return Search(ActiveSearchString, searchFunction, searchInAll, filterAll);
        }

        /// <summary>
        /// Without an argument, works on a fresh copy of the base.
        /// </summary>
        public ObservableCollection<T> FilterVisibility(ObservableCollection<T> items = null)
        {
            ObservableCollection<T> itemsToFilter = items ?? GetUnfilteredItems();

            ObservableCollection<T> visibilityFilteredItems = new ObservableCollection<T>();

            // The argument is returned unchanged when the base is null, even if items were passed.
            if (_unfilteredItems == null)
            {
                Logger.Log($"VisibilityFilter für [{typeof(T).FullName}] kann nicht angewendet werden. UnfilteredItems == null.", Severity.Error);
                return itemsToFilter;
            }
            var isVisibility = itemsToFilter.OfType<IVisibility>().ToList();
            // Lists without any IVisibility item come back unchanged, as the same instance.
            if (isVisibility == null || !isVisibility.Any())
            {
                Logger.Log($"VisibilityFilter für [{typeof(T).FullName}] kann nicht angewendet werden. Keine IVisibility-items", Severity.Error);
                return itemsToFilter;
            }

            // Contains compares with Equals, so an item that is equal to a hidden one is dropped
            // too.
            var invisibleItems = isVisibility.Where(item => !item.IsVisible).ToList();
            foreach (T itemToFilter in itemsToFilter)
            {

                // Once the list holds any IVisibility item, items that do not implement it are
                // left out. Example: visible A, hidden B and plain C give just A.
                if (!(itemToFilter is IVisibility itemToDelete))
                    continue;

                if (!invisibleItems.Contains(itemToDelete))
                    visibilityFilteredItems.Add(itemToFilter);
            }

            return visibilityFilteredItems;
        }

        /// <summary>
        /// With itemsToFilter, no search runs and only hidden items are removed.
        /// </summary>
        public ObservableCollection<T> Filter(bool searchInAll = false, ObservableCollection<T> itemsToFilter = null)
        {
            if (itemsToFilter != null)
                return FilterVisibility(itemsToFilter);


            // Runs the stored text through SearchFilterFunction. The visibility pass below removes
            // hidden items even when searchInAll let them through the search.
            var JustSearchItemsOriginalFunction = Search(SearchFilterFunction, searchInAll);

            //visibility functionality
            return FilterVisibility(JustSearchItemsOriginalFunction);
        }

        /// <summary>
        /// Afterwards Search with text returns an empty list and GetUnfilteredItems returns an
        /// empty list, until SetUnfilteredItems is called again.
        /// </summary>
        public void ResetUnfilteredItems()
        {
            _unfilteredItems = null;
        }

        /// <summary>
        /// Returns a new collection on each call, so callers cannot alter the base through it.
        /// </summary>
        public ObservableCollection<T> GetUnfilteredItems()
        {
            var selection = new ObservableCollection<T>();

            if (_unfilteredItems == null)
                return selection;

            foreach (var item in _unfilteredItems)
                selection.Add(item);
            return selection;
        }

        /// <summary>
        /// Any template that is not a CustomerTourWrapper passes unconditionally.
        /// </summary>
        public bool FilterByCustomerTourTemplate(CustomerTourTemplate customerTourTemplate)
        {
            if (!(customerTourTemplate is CustomerTourWrapper customerTourWrapper))
                return true;

            return FilterByCustomer(customerTourWrapper.Customer);
        }

        public bool FilterByArticleTemplate(ArticleTemplate articleTemplate)
        {
            // ArticleHeader rows always pass, so they stay in a searched list.
            if (articleTemplate is ArticleHeader article)
                return true;

            if (articleTemplate is ArticleWrapper articleWrapper)
            {
                var baseArticle = articleWrapper.BaseArticle;
                // Taken apart, the expression is true when Id, Name, Ean (skipped when null) or
                // Unit contains the text; each side is lowered here and not through GetString.
                return !(!baseArticle.Id.ToLower().Contains(_activeSearchString.ToLower())
                        && !baseArticle.Name.ToLower().Contains(_activeSearchString.ToLower())
                        && (baseArticle.Ean == null || !baseArticle.Ean.ToLower().Contains(_activeSearchString.ToLower())))
                       || baseArticle.Unit.ToLower().Contains(_activeSearchString.ToLower());
            }
            // Templates of any other type pass.
            return true;
        }

        public bool FilterByBillShoppingCartTemplate(BillShoppingCartTemplate shoppingCartTemplate)
        {
            if (shoppingCartTemplate is BillShoppingCartHeader article)
                return true;

            if (shoppingCartTemplate is BillShoppingCartEntry articleWrapper)
            {
                var baseArticle = articleWrapper.ShoppingCartItem;
                // Matches on ArticleId, BillId or Article.Description, each skipped when blank.
                return (!string.IsNullOrWhiteSpace(baseArticle.ArticleId) && baseArticle.ArticleId.ToLower().Contains(_activeSearchString.ToLower()))
                       || ((!string.IsNullOrWhiteSpace(baseArticle.BillId) && baseArticle.BillId.ToLower().Contains(_activeSearchString.ToLower())))
                       || ((!string.IsNullOrWhiteSpace(baseArticle.Article?.Description)) && baseArticle.Article.Description.ToLower().Contains(_activeSearchString.ToLower()));
            }
            // Unlike the article filter, unknown template types are excluded here.
            return false;
        }

        public bool FilterByUserWrapper(UserManagementWrapper wrapper)
        {
            // Rows that are not UserManagementUser pass unconditionally.
            if (!(wrapper is UserManagementUser managementUser))
                return true;

            return FilterByUser(managementUser.User);
        }

        public bool FilterByUserContingentWrapper(UserContingentManagementWrapper wrapper)
        {
            // No null check: the wrapper must not be null.
            return FilterByUser(wrapper.User);
        }

        public bool FilterByUser(User user)
        {
            // Blank text lets every user through before any field is read.
            if (string.IsNullOrWhiteSpace(_activeSearchString))
                return true;

            // A user without DistrictId never matches, even when the name would.
            if (user.DistrictId == null)
                return false;

            return user.DistrictId.ToLower().Contains(_activeSearchString.ToLower())
                   || user.Name.ToLower().Contains(_activeSearchString.ToLower());
        }

        public bool FilterByInterestedPerson(InterestedPerson interestedPerson)
        {
            // Matches on the name or on the address city, each skipped when null.
            return (interestedPerson.Name != null && interestedPerson.Name.ToLower().Contains(_activeSearchString.ToLower())
                   ||
                   interestedPerson.Address?.Location?.City != null && interestedPerson.Address.Location.City.ToLower().Contains(_activeSearchString.ToLower()));
        }

        public bool FilterByManagementWrapper(CustomerManagementWrapper customerWrapper)
        {
            // Besides the customer fields, the state, B2b and Newsletter strings of the wrapper
            // are searched; these three are lowered without a null check.
            return (FilterByCustomer(customerWrapper.Customer) ||
                    customerWrapper.CustomerState.ToLower().Contains(_activeSearchString.ToLower()) ||
                    customerWrapper.B2b.ToLower().Contains(_activeSearchString.ToLower()) ||
                    customerWrapper.Newsletter.ToLower().Contains(_activeSearchString.ToLower()));
        }

        public bool FilterByCustomer(Customer customer)
        {
            // Customers without an Address never match, even on name or id.
            if (customer?.Address == null)
                return false;
            // GetString turns null fields into empty strings, so a missing field simply does not
            // match.
            return GetString(customer.Name).Contains(ActiveSearchString) ||
                   GetString(customer.DistrictId).Contains(ActiveSearchString) ||
                   GetString(customer.MatchCode).Contains(ActiveSearchString) ||
                   GetString(customer.Id).Contains(ActiveSearchString) ||
                   GetString(customer.Address?.Phone).Contains(ActiveSearchString) ||
                   GetString(customer.Address?.Location?.Street).Contains(ActiveSearchString) ||
                   GetString(customer.Address?.Location?.PostalCode).Contains(ActiveSearchString) ||
                   GetString(customer.Address?.Location?.City).Contains(ActiveSearchString) ||
                   GetString(customer.BonusGroupValue).Contains(ActiveSearchString);
        }

        /// <summary>
        /// Variant for the customer dialog: uses Address.Name1 instead of Name, and searches
        /// PostalCode and City only when Location is set.
        /// </summary>
        public bool FilterByCustomerForDialog(Customer customer)
        {
            if (customer?.Address == null)
                return false;
            return GetString(customer.Address.Name1).Contains(ActiveSearchString) ||
                   GetString(customer.MatchCode).Contains(ActiveSearchString) ||
                   GetString(customer.Id).Contains(ActiveSearchString) ||
                   (customer.Address.Location != null &&
                    (GetString(customer.Address?.Location?.PostalCode).Contains(ActiveSearchString) ||
                   GetString(customer.Address?.Location?.City).Contains(ActiveSearchString)));
        }

        public bool FilterByOrder(BaseOrder order)
        {
            // Orders whose customer has no name are excluded entirely.
            if (order?.Customer?.Name == null)
                return false;
            return GetString(order.Id).Contains(ActiveSearchString) ||
                   GetString(order.CustomerId).Contains(ActiveSearchString) ||
                   GetString(order.Customer?.Name).Contains(ActiveSearchString) ||
                   GetStringFromOrderType(order).Contains(ActiveSearchString);
        }

        public bool FilterByOrderManagementTemplate(OrderManagementTemplate template)
        {
            if (!(template is OrderManagementEntry entry))
                return true;

            return FilterByOrder(entry.Order);
        }

        /// <summary>
        /// Besides the ids, the creation date in dd.MM.yyyy form and the TotalAmount text in the
        /// current culture are searched.
        /// </summary>
        public bool FilterByBill(Bill bill)
        {
            if(
                bill != null && (
                GetString(bill.Id).Contains(ActiveSearchString) ||
                GetString(bill.CustomerId).Contains(ActiveSearchString) ||
                GetString(bill.OrderId).Contains(ActiveSearchString) ||
                GetString(bill.CreationDate.ToString("dd.MM.yyyy")).Contains(ActiveSearchString) ||
                GetString(bill.TotalAmount.ToString()).Contains(ActiveSearchString))
            )
            return true;
            return false;
        }

        public bool FilterByBillTemplate(BillTemplate template)
        {
            if (!(template is BillEntry entry))
                return true;

            return FilterByBill(entry.Bill);
        }

        public bool FilterByMonthlyReport(MonthlyReportWrapper report)
        {
            if (report == null)
                return false;

            // Matches the display date text or the user's name or district.
            return GetString(report.DisplayDate).Contains(ActiveSearchString) ||
                   GetString(report.User?.Name).Contains(ActiveSearchString) ||
                   GetString(report.User?.DistrictId).Contains(ActiveSearchString);
        }

        public bool FilterByTravelReport(TravelReport report)
        {
            if (report == null)
                return false;

            // The date is turned into text with this custom pattern, so parts of that text can be
            // searched.
            var reportDateToSearch = report.Date.ToString("dd MMMM mm yyyy");
            DateTimeFormatInfo dfi = CultureInfo.CurrentCulture.DateTimeFormat;
            // Weekday name in the current culture, lowered by GetString, so a typed day name finds
            // the reports of that weekday.
            string dayInWeek = dfi.GetDayName(report.Date.DayOfWeek);


            return GetString(reportDateToSearch).Contains(ActiveSearchString) ||
                   GetString(report.CreatingUser?.Name).Contains(ActiveSearchString) ||
                   GetString(report.CreatingUserId).Contains(ActiveSearchString) ||
                   GetString(dayInWeek).Contains(ActiveSearchString);
        }

        public bool FilterByInterestPerson(InterestedPerson person)
        {
            // The text goes through GetString, so a null search text becomes empty and every
            // person matches.
            return GetString(person.Name).Contains(GetString(ActiveSearchString)) ||
                   GetString(person.Address?.Location?.Street).Contains(GetString(ActiveSearchString)) ||
                   GetString(person.Address?.Location?.City).Contains(GetString(ActiveSearchString)) ||
                   GetString(person.Address?.Phone).Contains(GetString(ActiveSearchString)) ||
                   GetString(person.Address?.EMail).Contains(GetString(ActiveSearchString));

        }

        public bool FilterByInterestPersonWrapper(InterestedPersonWrapper person)
        {
            // A null wrapper is excluded before the person is read.
            return person != null && FilterByInterestPerson(person.Person);

        }

        public bool FilterBySeminarTemplate(OrderListTemplate orderListTemplate)
        {
            // Only seminar article rows are searched, on the article id and the seminar
            // description and address; all other rows pass.
            if (orderListTemplate is OrderSeminarListArticle seminar)
            {
                return GetString(seminar.ArticleId).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Description).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Address?.Location?.City).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Address?.Location?.PostalCode).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Address?.Location?.StreetWithNumber).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Address?.Name1).Contains(ActiveSearchString) ||
                       GetString(seminar.ShoppingCartItem?.Seminar?.Address?.Name2).Contains(ActiveSearchString);
            }

            return true;
        }

        /// <summary>
        /// Side effect: a header passed in is opened when something below it matches and closed
        /// otherwise. Nested headers are not opened or closed here.
        /// </summary>
        public bool FilterByStatisticsWrapper<TItem>(StatisticWrapper<TItem> wrapper) where TItem : class
        {
            if (wrapper == null)
                return false;

            var matchesSearch = SearchStatisticsWrapperRecursive(wrapper);

            if (wrapper is StatisticHeader<TItem> header)
                header.IsOpen = matchesSearch;

            return matchesSearch;
        }

        private bool SearchStatisticsWrapperRecursive<TItem>(StatisticWrapper<TItem> wrapper) where TItem : class
        {
            if (wrapper == null)
                return false;

            // Only leaves (Children null) compare their own Title and Id; a node with children is
            // judged by its children alone.
            if (wrapper.Children == null)
            {
                return GetString(wrapper.Title).Contains(ActiveSearchString) ||
                       GetString(wrapper.Id).Contains(ActiveSearchString);
            }

            var matchesSearch = false;
            // |= does not short-circuit, so every child is searched. An empty, non-null Children
            // list yields false. Example: children titled "Alpha" and "Beta" with text "bet" give
            // true.
            foreach (var child in wrapper.Children)
                matchesSearch |= SearchStatisticsWrapperRecursive(child);

            return matchesSearch;
        }

        /// <summary>
        /// Same scheme as the statistics wrapper: a header's IsOpen follows the result.
        /// </summary>
        public bool FilterByConditionWrapper<TItem>(ConditionWrapper<TItem> wrapper) where TItem : class
        {
            if (wrapper == null)
                return false;

            var matchesSearch = SearchConditionWrapperRecursive(wrapper);

            if (wrapper is ConditionHeader<TItem> header)
                header.IsOpen = matchesSearch;

            return matchesSearch;
        }

        private bool SearchConditionWrapperRecursive<TItem>(ConditionWrapper<TItem> wrapper) where TItem : class
        {
            if (wrapper == null)
                return false;

            // Condition leaves compare only Title.
            if (wrapper.Children == null)
                return GetString(wrapper.Title).Contains(ActiveSearchString);

            var matchesSearch = false;
            foreach (var child in wrapper.Children)
                matchesSearch |= SearchConditionWrapperRecursive(child);

            return matchesSearch;
        }

        public bool SearchDiscountWrapper(DiscountWrapper wrapper)
        {
            if (wrapper == null)
                return false;

            // Text fields plus wrapper.ContainsValue; any single hit is enough.
            return GetString(wrapper.IndividualsId).Contains(ActiveSearchString) ||
                   GetString(wrapper.Type).Contains(ActiveSearchString) ||
                   GetString(wrapper.IndividualsName).Contains(ActiveSearchString) ||
                   GetString(wrapper.ProductId).Contains(ActiveSearchString) ||
                   GetString(wrapper.ProductName).Contains(ActiveSearchString) ||
                   GetString(wrapper.ValueCurrency).Contains(ActiveSearchString) ||
                   GetString(wrapper.SingleValue).Contains(ActiveSearchString) ||
                   GetString(wrapper.ValueCurrency).Contains(ActiveSearchString) ||
                   wrapper.ContainsValue(ActiveSearchString);
        }

        /// <summary>
        /// Variant for net discounts: the same fields plus ArticleId and Unit.
        /// </summary>
        public bool SearchNetDiscountWrapper(DiscountWrapper wrapper)
        {
            if (wrapper == null)
                return false;

            return SearchDiscountWrapper(wrapper) ||
                   GetString(wrapper.ArticleId).Contains(ActiveSearchString) ||
                   GetString(wrapper.Unit).Contains(ActiveSearchString);
        }

        /// <summary>
        /// A null template is excluded, non-entry rows pass, and entries match only on the order's
        /// CustomerId.
        /// </summary>
        public bool SearchCustomerInOrderManagementTemplate(OrderManagementTemplate template)
        {
            if (template == null)
                return false;

            if (!(template is OrderManagementEntry entry))
                return true;

            return entry.Order != null && GetString(entry.Order.CustomerId).Contains(ActiveSearchString);
        }

        public bool SearchSingleReport(SingleReport report)
        {
            if (report == null)
                return false;

            // Matches the user id or the report date written as dd.MM.yyyy.
            return GetString(report.UserId).Contains(ActiveSearchString) ||
                GetString(report.Date.ToString("dd.MM.yyyy")).Contains(ActiveSearchString);
        }

        public bool SearchSingleReportWrapper(SingleReportWrapper reportWrapper)
        {
            if (reportWrapper == null)
                return false;

            // The wrapper's display fields are tried first, then the underlying report through
            // SearchSingleReport.
            return GetString(reportWrapper.CustomerId).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.City).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.PostalCode).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.Notes).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.Total).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.Description).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.Customer).Contains(ActiveSearchString) ||
                   GetString(reportWrapper.StreetWithNumber).Contains(ActiveSearchString) ||
                   SearchSingleReport(reportWrapper.Report);
        }

        public bool SearchContactReportManagementTemplate(ContactReportManagementTemplate template)
        {
            if (template == null)
                return false;

            // Rows that are not ContactReportManagementEntry pass unconditionally.
            if (!(template is ContactReportManagementEntry reportEntry))
                return true;

            return SearchSingleReportWrapper(reportEntry.Report);
        }

        #endregion


        #region STATIC FUNCTIONS

        public static IMvxBundle SaveSearchStringToBundle(FilterFunctions<T> functions, IMvxBundle bundle)
        {
            // Blank text is not stored, and a null bundle is returned as null; the stored value is
            // the lower-cased text from the getter.
            if (functions != null && !string.IsNullOrWhiteSpace(functions.ActiveSearchString) && bundle != null)
            {
                bundle.Data.Add("searchfilter", functions.ActiveSearchString);
            }
            return bundle;
        }

        /// <summary>
        /// Returns null when the bundle is null or has no "searchfilter" entry; TryGetValue leaves
        /// the out value null then.
        /// </summary>
        public static string ReloadSearchStringFromBundle(IMvxBundle bundle)
        {
            string filterString = null;
            if (bundle != null)
            {
                bundle.Data.TryGetValue("searchfilter", out filterString);
            }

            return filterString;
        }

        #endregion


        #region Helpers

        /// <summary>
        /// Null becomes an empty string, so every Contains call on it is safe. When CaseSensitive
        /// is true, the value is compared unchanged with the always lower-cased search text.
        /// </summary>
        public static string GetString(string value)
        {
            if (value == null)
                return string.Empty;

            return CaseSensitive ? value : value.ToLower();
        }

        /// <summary>
        /// Builds a lower-case label so an order's type can be found by text.
        /// </summary>
        public static string GetStringFromOrderType(BaseOrder order)
        {
            if (order is OrderSeminar orderSeminar)
            {
                // Seminar items win over consultant-use items; an OrderSeminar with neither gets
                // an empty label.
                if (orderSeminar.ShoppingCartItemSeminar != null && orderSeminar.ShoppingCartItemSeminar.Any())
                    return "seminar";

                if (orderSeminar.ShoppingCartItemConsultantUse != null && orderSeminar.ShoppingCartItemConsultantUse.Any())
                    return "fachberatereinsatz";

                return string.Empty;
            }

            // Order types other than these two give an empty label, which matches only empty text.
            switch (order.OrderType)
            {
                case OrderType.OrderWithoutVisit:
                    return "auftrag ohne besuch";

                case OrderType.OrderWithVisit:
                    return "auftrag mit besuch";
            }

            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Shows every IVisibility item in the base again; the null test in the loop condition is
        /// never true, since ToList does not return null.
        /// </summary>
        private void ResetSearchVisibility()
        {
            var visibilityItems = _unfilteredItems.OfType<IVisibility>().ToList();
            for (int i = 0; visibilityItems != null && i < visibilityItems.Count; i++)
                visibilityItems[i].IsVisible = true;
        }
    }
}
