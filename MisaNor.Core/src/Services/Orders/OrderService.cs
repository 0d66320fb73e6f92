/*
 * Manages the order being entered on the device and the stored orders in the local SQLite
 * database. One in-progress order lives in _currentOrder as a PendingOrder; basket edits pass
 * through AddArticleToBasket and RemoveArticleFromBasket into a sorted list of basket header,
 * section headers, articles and section summaries, and SyncWithDatabase writes the order, its cart
 * items and removed items. FinishOrder stores the pending order as an Order with status Inserted,
 * advances the order number in the user settings, writes the description as text lines and clears
 * the pending state. Other members read, delete and list stored orders, keep indications and
 * contact reports in step, and hold edited orders in the persistence service.
 */
#region Using Directives

using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;

using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Extensions;

using SQLite;

using SQLiteNetExtensionsAsync.Extensions;

using MvvmCross.Plugin.Messenger;

using SQLitePCL;



#endregion

namespace MisaNor.Core.Services.Orders
{
    /// <summary>
    /// Most members work on a single shared in-progress order, so calls from different screens see
    /// and change the same _currentOrder and _removedItems.
    /// </summary>
    public class OrderService : DatabaseAware, IOrderService
	{
        #region Fields

        /// <summary>
        /// The order being entered, or null when none is prepared. PrepareOrder fills it and
        /// ClearCurrentOrder resets it. While it is a PendingOrder, changes are written to the
        /// database at once; otherwise edits go to the persistence service through
        /// AddUpdatingOrder.
        /// </summary>
        private Order _currentOrder;

        /// <summary>
        /// Cart items taken out of the basket since the last save of a pending order.
        /// SyncWithDatabase deletes them from the database and resets the list to null, and
        /// ClearCurrentOrder drops them without deleting.
        /// </summary>
        private List<ShoppingCartItem> _removedItems;

        /// <summary>
        /// Passed as the parameter name of the ArgumentNullException thrown in SyncWithDatabase;
        /// the persistence keys are built from a separate "order_" literal.
        /// </summary>
        private const string PersistKey = "order";

        private readonly IUserService _userService;

        private readonly IArticleService _articleService;

        private readonly ISingleReportService _singleReportService;

        private readonly ITravelReportService _travelReportService;

        private readonly IUserIndicationService _userIndicationService;

        private readonly IPersistenceService _persistenceService;

        /// <summary>
        /// The MvvmCross messenger keeps subscriptions through the returned token, so the token is
        /// kept in a field for as long as the service exists.
        /// </summary>
        private MvxSubscriptionToken _token;

        #endregion



        #region Properties

        /// <summary>
        /// Gibt an, ob der _currentOrder (Typ: PendingOrder) in die DB gespeichert werden soll
        /// Bis zu einer erfolgreichen Bestellung wird der aktuell in Erstellung befindliche Auftrag von
        /// PendingOrder zu Order gecastet und als solcher weiterbearbeitet.
        /// </summary>
        private bool SavePendingChanges => _currentOrder is PendingOrder;

        #endregion
        #region Constructors

        public OrderService (IDatabaseConnectionService connectionService, IUserService userService,
                                                                           IArticleService articleService,
                                                                           ISingleReportService singleReportService,
                                                                           ITravelReportService travelReportService,
                                                                           IUserIndicationService userIndicationService,
                                                                           IPersistenceService persistenceService,
                                                                           IMvxMessenger messenger) : base ( connectionService )
        {
            _userService = userService ;
            _singleReportService = singleReportService ;
            _travelReportService = travelReportService ;
            _userIndicationService = userIndicationService ;
            _persistenceService = persistenceService;
            // Orders of a customer removed elsewhere are deleted through OnCustomerDeleted
            // whenever the messenger publishes an ItemDeleted<Customer> message.
            _token = messenger.Subscribe<ItemDeleted<Customer>>(OnCustomerDeleted);

            _articleService = articleService;
        }

        #endregion



        #region Private methods

        /// <summary>
        /// Writes the order description as numbered text lines and links each line to the order
        /// with an OrderTextAllocation. With replaceOld the existing allocations and their lines
        /// are deleted first, so UpdateOrder does not leave two sets of text for one order.
        /// </summary>
        private async Task HandleOrderText(Order order, bool replaceOld = false)
        {
            if(replaceOld)
            {
                // GetOrderTextAllocationsForOrder loads the allocations with their children, which
                // is what makes alloc.OrderTextLine available for deletion here.
                var oldOrderTextAllocs = await GetOrderTextAllocationsForOrder(order.Id);

                foreach(var alloc in oldOrderTextAllocs)
                {
                    var otl = alloc.OrderTextLine;
                    await MainConnection.DeleteItem(otl);
                }

                // The allocations go only after their text lines, since each line is reached
                // through its allocation.
                await MainConnection.DeleteItems(oldOrderTextAllocs);
            }

            // Lines are cut at carriage return or line feed and at 70 characters. A null or
            // whitespace description yields an empty list, so the method returns without writing
            // text; with replaceOld the old text is already gone, which clears it.
            var splittedStrings = SplitString(order.Description, '\r', '\n', 70)?.ToList();

            if (splittedStrings == null || !splittedStrings.Any())
                return;

            // The lines are stored before the allocations are built, and each allocation then
            // copies the Id of its stored line.
            await MainConnection.UpdateItems(splittedStrings);

            foreach (var orderTextLine in splittedStrings)
            {
                // create new OTA
                var allocation = new OrderTextAllocation
                {
                    Order = order,
                    OrderId = order.Id,
                    OrderTextLine = orderTextLine,
                    OrderTextLineId = orderTextLine.Id
                };

                await MainConnection.UpdateItem(allocation);
            }
        }

        /// <summary>
        /// Aufbereiten des Bestelltextes 
        /// </summary>
        /// <param name="sInput">INPUT</param>
        /// <param name="firstsearch">1. Steuerzeichen</param>
        /// <param name="secondSearch">2. Steuerzeichen</param>
        /// <param name="maxlength">Maximale Zeilenlänge (Druckzeile)</param>
        private IEnumerable<OrderTextLine> SplitString(string sInput, char firstsearch, char secondSearch, int maxlength)
        {
            var sOut = new List<OrderTextLine>();
            int iPos = 0;
            int lastPos = 0;
            int count = 1;
            // Set to true at the first cut caused by length and never reset. From then on break
            // characters no longer end a line: they are only stripped, and lines are cut by length
            // alone.
            var weiterei = false;

            if (string.IsNullOrWhiteSpace(sInput))
                return new List<OrderTextLine>();

            foreach (char ch in sInput)
            {
                // A break character ends the current segment. lastPos moves onto the break
                // character itself, so the next segment begins with it and it counts towards that
                // segment's length before Replace removes it.
                if ((ch == firstsearch && !weiterei) || (ch == secondSearch && !weiterei))
                {
                    var line = new OrderTextLine
                    {
                        FormatSign = "*",
                        Line = sInput.Substring(lastPos, iPos - lastPos).Replace("\r", "").Replace("\n", ""),
                        OrderNumber = count
                    };
                    
                    lastPos = iPos;

                    // For "\r\n" the segment between the two characters holds only the line feed,
                    // becomes empty after stripping and is skipped here, so a Windows line end
                    // produces one line, not two.
                    if (!string.IsNullOrWhiteSpace(line.Line))
                    {
                        count++;
                        sOut.Add(line);
                    }
                }
                else if (iPos - lastPos == maxlength)
                {
                    weiterei = true;

                    // On a length cut all lines collected so far are re-signed: the first keeps
                    // "*" and every later one gets "=". The new line gets "=" when lines already
                    // exist and "*" when it is the first.
                    for (var x = sOut.Count; x > 0; x--)
                    {
                        sOut.ElementAt(x - 1).FormatSign = x == 1 ? "*" : "=";
                    }

                    var line = new OrderTextLine {
                        Line = sInput.Substring(lastPos, iPos - lastPos).Replace("\r", "").Replace("\n", ""),
                        OrderNumber = count,
                        FormatSign = sOut.Any() ? "=" : "*"
                    };

                    lastPos = iPos;

                    if (!string.IsNullOrWhiteSpace(line.Line))
                    {
                        count++;
                        sOut.Add(line);
                    }
                }

                iPos++;
            }

            // Whatever follows the last cut becomes the final line, unless it is empty after
            // stripping the break characters.
            var lastLine = sInput.Substring(lastPos, iPos - lastPos).Replace("\r", "").Replace("\n", "");

            if (string.IsNullOrWhiteSpace(lastLine)) return sOut;

            var finalLine = new OrderTextLine
            {
                FormatSign = weiterei ? "=" : null,
                Line = lastLine,
                OrderNumber = count
            };

            sOut.Add(finalLine);

            return sOut;
        }

        /// <summary>
        /// Builds a customer contact report from the order's customer, address, creating user and
        /// contract date. order.Customer must be set, since its Address and Id are read without a
        /// null check. The result is true when SaveReport returns zero or more.
        /// </summary>
        private async Task<bool> CreateContactReport(Order order)
        {
            var report = new CustomerContactReport
            {
                Order = order,
                OrderId = order.Id,
                Address = order.Customer.Address,
                AddressId = order.Customer.AddressId,
                Customer = order.Customer,
                CustomerId = order.Customer.Id,
                User = order.CreatingUser,
                UserId = order.CreatingUserId,
                Date = order.ContractDate,
                CreationDateTime = DateTime.UtcNow
            };

            var result = await _singleReportService.SaveReport(report);
            return result >= 0;
        }

        /// <summary>
        /// Handler, for when a customer is deleted (by the scheduler).
        /// Deletes the customer's orders and pending orders with status Inserted
        /// </summary>
        /// <param name="obj"></param>
        private async void OnCustomerDeleted(ItemDeleted<Customer> obj)
        {
            var customer = obj.Item;
            if (customer == null) return;

            var orders = await MainConnection.GetAllAsync<Order>(item => item.CustomerId == customer.Id && item.SyncStatus == SynchronizationStatus.Inserted);
            await MainConnection.DeleteItems(orders, true, true);

            var pendingOrders = await MainConnection.GetAllAsync<PendingOrder>(item => item.CustomerId == customer.Id && item.SyncStatus == SynchronizationStatus.Inserted);
            await MainConnection.DeleteItems(pendingOrders, true, true);
        }

        /// <summary>
        /// Gibt einen aktuellen Auftrag (Typ: PendingOrder) aus der Datenbank zurück, 
        /// welcher noch nicht abschließend erstellt und übermittelt wurde.
        /// </summary>
        /// <returns></returns>
        private async Task<Order> GetPendingOrder()
        {
            var pendingOrders = await MainConnection.Table<PendingOrder>().Where(item => item.SyncStatus == SynchronizationStatus.Pending).ToListAsync();
            if (pendingOrders == null) return null;

            // Passing null as the second argument of UserCanReadUserData checks against the
            // default user of the user service rather than a given one.
            var result = pendingOrders.FirstOrDefault(item => _userService.UserCanReadUserData(item.CreatingUserId, null) && item.CreationDate.Date.Equals(DateTime.Now.Date));

            if (result == null) return null;

            // The order's children are loaded first, then each cart item's children and its
            // article's children, because the basket templates need the article data.
            await MainConnection.GetChildrenAsync(result);

            // A returned order always has a non-null ShoppingCartItem list, which the basket code
            // iterates and appends to without checking.
            if (result.ShoppingCartItem == null) result.ShoppingCartItem = new List<ShoppingCartItem>();

            foreach (var shoppingCartItem in result.ShoppingCartItem)
            {
                await MainConnection.GetChildrenAsync(shoppingCartItem);
                if (shoppingCartItem.Article != null)
                    await MainConnection.GetChildrenAsync(shoppingCartItem.Article);
            }

            if (result.SeparateShippingAddress != null)
            {
                await MainConnection.GetChildrenAsync(result.SeparateShippingAddress);
            }

            return result;
        }

        /// <summary>
        /// Turns the cart items of an order into the basket template list. The article service
        /// builds one template per cart item, and each is sorted into place by AddArticleToBasket
        /// with modifyCurrentOrder false, because the items are already in order.ShoppingCartItem
        /// and must not be appended again. Null order gives null; no templates gives an empty list.
        /// </summary>
        public async Task<List<OrderListTemplate>> GenerateOrderTemplateList(Order order, bool editableArticles = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (order == null) return null;

            var generatedShoppingList = await _articleService.GetOrderListTemplatesByShoppingCartItems(order.ShoppingCartItem, order.CreationDate, order.Customer);

            if (generatedShoppingList == null || generatedShoppingList.Count == 0)
                return new List<OrderListTemplate>();

            List<OrderListTemplate> result = new List<OrderListTemplate>();

            foreach (var article in generatedShoppingList)
            {
                // With editableArticles false every template is made read-only, for showing an
                // order that must not be changed.
                if (!editableArticles) article.IsEditable = false;

                // Contingent values are shown only when the order is for the current user's own
                // personal customer; _userService.CurrentUser must not be null here.
                var showContingent = order.CustomerId == _userService.CurrentUser.PersonalCustomerId;
                article.ContingentVisible = showContingent;

                // The first call receives an empty list and returns a new one headed by the basket
                // header, so result is reassigned on every pass.
                result = await AddArticleToBasket(article, result, order, modifyCurrentOrder: false);
            }

            return result;
        }

        /// <summary>
        /// Hole in _currentOrder gespeicherten Auftragsdaten (Typ: Order or PendingOrder), zusammen mit 
        /// allen referenzierten Objekte aus der Datenbank und synchronisiere entsprechende Daten.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="syncStatus"></param>
        /// <returns></returns>
        private async Task SyncWithDatabase(Order order, SynchronizationStatus syncStatus)
        {
            var watch = new Stopwatch();
            watch.Start();

            var insertOrder = syncStatus == SynchronizationStatus.Inserted && order is PendingOrder ? new Order(order) : order;
            if (insertOrder == null) throw new ArgumentNullException(PersistKey);

            insertOrder.SyncStatus = syncStatus;
            // Every save sets the description key to "ZTAA", the same code GetOrderTypeDescription
            // falls back to, replacing any key the order had.
            insertOrder.DescriptionKey = "ZTAA";

            // A cash-on-delivery customer forces cash on delivery on the order. A customer without
            // it never clears the flag. The flag is set on the stored copy.
            if (order.Customer != null && order.Customer.CashOnDelivery && !order.CashOnDelivery)
            {
                insertOrder.CashOnDelivery = order.Customer.CashOnDelivery;
            }

            // Only for a pending order are the cart items removed since the last save deleted and
            // the list reset, so the next save starts with an empty removal list.
            if (order is PendingOrder)
            {
                if (_removedItems != null)
                {
                    await MainConnection.DeleteAllAsync(_removedItems, false);
                }               
                
                _removedItems = null;

                // On submission the order number in the user settings is raised by one. A value
                // that does not parse as an integer is left unchanged and not saved.
                if (syncStatus == SynchronizationStatus.Inserted)
                {
                    var settings = await _userService.LoadSettings();
                    int parsed = 0;

                    if (Int32.TryParse(settings.OrderNumber, out parsed))
                    {
                        settings.OrderNumber = (parsed + 1).ToString();
                        await _userService.SaveSettings(settings);
                    }

                    // The submission number is the order Id, which GetOrderId built from the
                    // number before this increment. Example: district "12" with order number "41"
                    // gives Id "120000041", and the setting becomes "42".
                    insertOrder.SubmissionNumber = order.Id;
                }
            }

            // Each cart item is tied to the passed order's Id and stored on its own before the
            // order is stored.
            foreach (var shoppingCartItem in insertOrder.ShoppingCartItem)
            {
                shoppingCartItem.OrderId = order.Id;
                await MainConnection.UpdateItem(shoppingCartItem);
            }

            // The location is stored before the address so that its Id can be copied into
            // LocationId. A separate shipping address must therefore have a non-null Location.
            if (insertOrder.SeparateShippingAddress != null)
            {
                await MainConnection.UpdateItem(insertOrder.SeparateShippingAddress.Location, true);
                insertOrder.SeparateShippingAddress.LocationId = insertOrder.SeparateShippingAddress.Location.Id;
                await MainConnection.UpdateItem(insertOrder.SeparateShippingAddress, true);
            }

            await MainConnection.UpdateItem(insertOrder, true);

            watch.Stop();
            Logger.Log($"SyncWithDatabase hat {watch.Elapsed} gebraucht.");
        }

        /// <summary>
        /// Gibt den zutreffenden Header zu einem bestimmten Artikel zurück falls dieser in der Liste vorhanden ist.
        /// </summary>
        /// <param name="article"></param>
        /// <param name="basketList"></param>
        /// <returns></returns>
        private OrderListSectionHeader GetSectionHeader(OrderListArticle article, IEnumerable<OrderListTemplate> basketList)
        {
            if (article == null || basketList == null) return null;

            var headerList = basketList.OfType<OrderListSectionHeader>().Where(item => item.SectionId == article.MaterialSection).ToList();
            
            return headerList != null && headerList.Count > 0 ? headerList[0] : null;
        }
        
        /// <summary>
        /// Gibt die zutreffende Summary zu einem bestimmten Artikel zurück falls dieser in der Liste vorhanden ist.
        /// </summary>
        /// <param name="article"></param>
        /// <param name="basketList"></param>
        /// <returns></returns>
        private OrderListSectionSummary GetSectionSummary(OrderListArticle article, IEnumerable<OrderListTemplate> basketList)
        {
            if (article == null || basketList == null) return null;

            var summList = basketList.OfType<OrderListSectionSummary>().Where(item => item.Section == article.MaterialSection).ToList();

            return summList != null && summList.Count > 0 ? summList[0] : null;
        }

        /// <summary>
        /// Gibt die Position im Warenkorb zurück, in welcher ein gegebener Artikel eingefügt werden soll. 
        /// </summary>
        /// <param name="header">Der header à la Sparte zu dem der Artikel (article) gehören soll</param>
        /// <param name="article">Der Artikel zu welchem die Position ermittelt werden soll</param>
        /// <param name="basketList">Der Warenkorb (Out)</param>
        /// <returns></returns>
        private int GetInsertPositionOfArticle(OrderListSectionHeader header, OrderListArticle article, List<OrderListTemplate> basketList)
        {
            // Die Position des Sparten Headers
            int pos = GetInsertPositionOfHeader(header, basketList);

            var sizeFound = false;

            // Iteriere über den Warenkorb von postition des Spartenheaders aus
            for (int i = pos; !sizeFound && i < basketList.Count; i++)
            {
                var nextElement = basketList[i] as OrderListArticle;
                var nextSummaryElement = basketList[i] as OrderListSectionSummary;

                // Wenn zusammenfassung z.B "Homöopathie" gefunden wird => break
                if (nextSummaryElement != null)
                {
                    sizeFound = true;
                }
                // Falls ein Artikel gefunden wird => Compare [Austührungsgrad] 
                else if (nextElement != null)
                {
                    int val = String.Compare(article.Group, nextElement.Group, StringComparison.CurrentCulture);
                    var isNextMaterialHigher = nextElement.MaterialPositionNumber > article.MaterialPositionNumber;
                    // An equal group with an equal position number does not stop the walk, so a
                    // new article goes after existing ones with the same position.
                    sizeFound = val < 0 || (val == 0 && isNextMaterialHigher);
                }

                // Setze die Position auf die Stelle wo der Artikel eingefügt werden sollte
                if (!sizeFound) pos++;
            }

            // When no summary is reached the result is basketList.Count, which the caller treats
            // as appending.
            return pos;
        }

        /// <summary>
        /// Puts an article template into the basket list at its sorted place and updates the
        /// section totals. The basket list may be replaced by a new one, so callers must use the
        /// returned list. With modifyCurrentOrder false the order's cart items are left untouched.
        /// </summary>
        private async Task<List<OrderListTemplate>> AddArticleToBasket(OrderListArticle article, List<OrderListTemplate> basketList, Order order, bool modifyCurrentOrder = true)
        {
            var sectionHeader = GetSectionHeader(article, basketList);
            var sectionSummary = GetSectionSummary(article, basketList);

            // ArticleId is taken from the attached Article so that the stored cart item refers to
            // the right article.
            if (article.ShoppingCartItem.Article != null)
            {
                article.ShoppingCartItem.ArticleId = article.ShoppingCartItem.Article.Id;
            }

            OrderListHeader basketHeader;
            // An empty or null basket gets a new list starting with the "Warenkorb" header.
            // Otherwise the first element is taken as that header, which is why
            // RemoveArticleFromBasket clears a list that holds nothing but it.
            if (basketList == null || basketList.Count == 0)
            {
                basketHeader = new OrderListHeader("Warenkorb");
                basketList = new List<OrderListTemplate> { basketHeader };
            }
            else
            {
                basketHeader = basketList[0] as OrderListHeader;
            }

            // Falls kein Header oder Summary erstellt wurde => bestehender Header/Summary wird nicht genutzt
            if (sectionHeader == null || sectionSummary == null) // => Create new Section
            {
                // A missing MaterialSection row leaves the section name empty instead of failing.
                var section = await MainConnection.GetItem<MaterialSection>(item => item.Id == article.MaterialSection);
                var sectionName = section != null ? section.Name : string.Empty;

                sectionHeader = new OrderListSectionHeader(sectionName, article.MaterialSection, basketHeader);
                
                // The new summary starts at zero euro and receives the article's total further
                // down. The discount option is offered only when editing the current order.
                sectionSummary = new OrderListSectionSummary(article.MaterialSection, sectionName, NodaMoney.Money.Euro(0), sectionHeader)
                {
                    ShowChangePercentalDiscount = modifyCurrentOrder
                };

                sectionHeader.SectionSummary = sectionSummary;

                
                // The basket header at index 0 is not a section header, so the insert position is
                // at least 1. The section is placed before the first section header whose
                // SectionId is ordinally equal or greater, and header, article and summary follow
                // one another from there.
                var insertPos = GetInsertPositionOfHeader(sectionHeader, basketList);
                article.SectionSummary = sectionSummary;

                basketList.Insert(insertPos, sectionHeader);
                basketList.Insert(++insertPos, article);
                basketList.Insert(++insertPos, sectionSummary);
            }
            else // => Add article to existing existing section
            {
                // Adding to an existing section opens both the basket header and the section so
                // the new article is visible.
                if (sectionHeader.Header != null)
                {
                    sectionHeader.Header.IsOpen = true;
                }

                sectionHeader.IsOpen = true;

                var insertPos = GetInsertPositionOfArticle(sectionHeader, article, basketList);

                if (insertPos < basketList.Count)
                {
                    basketList.Insert(insertPos, article);
                }
                else
                {
                    basketList.Add(article);
                }
            }

            article.Header = sectionHeader;

            // Totals are only ever added here, so the summary reflects every article that passed
            // through this method for that section.
            sectionSummary.AddToTotal(article.Total);
            sectionSummary.AddChild(article);

            article.SectionSummary = sectionSummary;

            // Only here is the cart item appended to the order; RefreshShoppingCart relies on this
            // to put newly filled items into the order.
            if (modifyCurrentOrder) order.ShoppingCartItem.Add(article.ShoppingCartItem);

            return basketList;
        }

        /// <summary>
        /// Entferne Artikel aus einem Warenkorb (Liste OrderListTemplate). Wird der letzte Artikel aus einem Spartenabschnitt entfernt, so werden auch der Sparten-Header 
        /// und die OrderListSectionSummary-Objekt aus der Liste entfernt
        /// </summary>
        /// <param name="article"></param>
        /// <param name="basketList"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        private List<OrderListTemplate> RemoveArticleFromBasket(OrderListArticle article, List<OrderListTemplate> basketList, Order order = null)
        {
            if (order == null) order = _currentOrder;

            var header = article.Header;
            var summary = article.SectionSummary;

            basketList.Remove(article);

            // Articles are matched to the section by reference to the same header object, counted
            // after the removal.
            int count = basketList.OfType<OrderListArticle>().Count(tmpArticle => tmpArticle.Header == header);

            if(_removedItems == null) _removedItems = new List<ShoppingCartItem>();
            _removedItems.Add(article.ShoppingCartItem);
            order.ShoppingCartItem.Remove(article.ShoppingCartItem);

            // When no article of the section is left, the section header and summary go too.
            if (count == 0)
            {                
                basketList.Remove(header);

                if (summary != null) basketList.Remove(summary);
            }

            // A list holding only the basket header is emptied, so the next AddArticleToBasket
            // starts a fresh basket header.
            if(basketList.Count == 1)
            {
                basketList.Clear();
            }

            return basketList;
        }

        /// <summary>
        /// Builds the order Id from the current user's DistrictId followed by the settings order
        /// number padded to seven digits. Example: district "12" and number "41" give "120000041".
        /// A null order number gives seven zeros; a non-numeric one throws. Without an order or
        /// creating user the result is an empty string.
        /// </summary>
        private async Task<string> GetOrderId(Order order)
        {
            if (order == null || order.CreatingUser == null)
            {
                Logger.Log($"order={order}, order.CreatingUser={order?.CreatingUser}", Severity.Warning);
                return "";
            }

            var settings = await _userService.LoadSettings();

            int parsed = 0;

            if (settings.OrderNumber != null 
                && !Int32.TryParse(settings.OrderNumber, out parsed))
            {
                throw new Exception($"Die Kundennummer {settings.CustomerNumber} für Bezirk {_userService.CurrentUser.DistrictId} konnte nicht geparsed werden");
            }

            return $"{_userService.CurrentUser.DistrictId}{parsed:D7}";
        }

        /// <summary>
        /// Deletes every PendingOrder row and, when requested, their cart items first. FinishOrder
        /// passes false because those same cart items now belong to the submitted order.
        /// </summary>
        private async Task DeletePendingOrders(bool deleteShoppingCartItems = true)
        {
            if (deleteShoppingCartItems)
            {
                var pendingOrders = await MainConnection.GetTable<PendingOrder>(null, true, false);

                foreach (var pendingOrder in pendingOrders)
                {
                    await MainConnection.DeleteAllAsync(pendingOrder.ShoppingCartItem, false);
                }
            }

            await MainConnection.DeleteAllAsync<PendingOrder>();
        }

        /// <summary>
        /// Doubles every double quote, so the value stays inside the double-quoted literals that
        /// GetAllOrders builds for its raw query. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value) => value?.Replace("\"", "\"\"");

        #endregion

        #region Public methods

        /// <summary>
        /// Gibt einen aktuellen Auftrag, welcher in Erstellung ist zurück
        /// </summary>
        /// <returns></returns>
        public Order GetCurrentOrder() => _currentOrder;

        /// <summary>
        /// Gibt einen Auftrag anhand der Id und des Ordertypes zurück
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<Order> GetOrderByType<T>(string id, CancellationToken cancellationToken = default(CancellationToken)) where T : Order, new()
        {
            try
            {
                var result = await MainConnection.GetItem<T>(item => item.Id == id);
                if (result == null) return null;

                await MainConnection.GetChildrenAsync(result);

                if (result.SeparateShippingAddress?.LocationId != null)
                {
                    result.SeparateShippingAddress.Location = await MainConnection.GetAsync<Location>(result.SeparateShippingAddress.LocationId);
                }

                if (result.ShoppingCartItem == null) result.ShoppingCartItem = new List<ShoppingCartItem>();

                if (result.Customer?.AddressId != null)
                {
                    result.Customer.Address = await MainConnection.GetAsync<Address>(result.Customer.AddressId);

                    if (result.Customer.Address.LocationId != null)
                    {
                        result.Customer.Address.Location = await MainConnection.GetAsync<Location>(result.Customer.Address.LocationId);
                    }
                }


                foreach (var shoppingCartItem in result.ShoppingCartItem)
                {
                    await MainConnection.GetChildrenAsync(shoppingCartItem);
                    if (shoppingCartItem.Article != null)
                    {
                        await MainConnection.GetChildrenAsync(shoppingCartItem.Article);                      
                    }
                }

                return result;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Log(ex.ToString(), Severity.Error);
                return null;
            }
        }

        /// <summary>
        /// Löschen des Auftrags (lokal verweigert)
        /// </summary>
        /// <param name="id">Auftragsid</param>
        /// <returns></returns>
        public async Task<bool> DeleteOrder(string id)
        {
            var order = await MainConnection.GetItem<Order>(item => item.Id == id);
            
            if(order == null || order.SyncStatus != SynchronizationStatus.Inserted)
            {
                Logger.Log($"Order mit ID={id} konnte nicht gelöscht werden.", Severity.Warning);
                return false;
            }

            Logger.Log($"Auftrag mit Id={id} wird gelöscht");

            var shoppingCartItems = await MainConnection.GetTable<ShoppingCartItem>(item => item.OrderId == id);

            var contactReport = await _singleReportService.GetContactReportForOrder(id);

            await MainConnection.DeleteItem(order);

            await MainConnection.DeleteItems(shoppingCartItems);

            Logger.Log($"Lösche {shoppingCartItems.Count} shoppingCartItems");

            // The allocations are held in memory, so their text lines can still be found by
            // OrderTextLineId after the allocation rows are deleted.
            var texts = await MainConnection.GetTable<OrderTextAllocation>(item => item.OrderId == id);
            Logger.Log($"Lösche {texts.Count} textAllocations");
            await MainConnection.DeleteItems(texts);

            foreach(var orderTextAllocation in texts)
            {
                var textLine = await MainConnection.GetItem<OrderTextLine>(item =>
                                                                   item.Id == orderTextAllocation.OrderTextLineId);
                if (textLine != null)
                    await MainConnection.DeleteItem(textLine);
            }

            if (contactReport != null)
            {
                Logger.Log("Lösche Kundenkontaktreport");
                await MainConnection.DeleteItem(contactReport);
            }

            // The open-order indication for the deleted Id is updated with true, the same value
            // ShowOpenOrders uses for indications that no longer have an open order.
            await _userIndicationService.UpdateIndication(IndicationFlavor.OpenOrder, id, true, null);

            return true;
        }

        /// <summary>
        /// Gibt die Position im Warenkorb zurück, in welcher ein gegebener Header (OrderListSectionHeader) eingefügt werden soll. 
        /// </summary>
        /// <param name="header">Der header à la Sparte zu dem der Artikel (article) gehören soll</param>
        /// <param name="basketList">Der Warenkorb (Out)</param>
        /// <returns></returns>
        public int GetInsertPositionOfHeader(OrderListSectionHeader header, List<OrderListTemplate> basketList)
        {
            var itemCount = 0;
            
            bool foundPosition = false;
            
            for (var i = 0; !foundPosition && i < basketList.Count; i++)
            {
                var nextHeader = basketList[i] as OrderListSectionHeader;
                foundPosition = nextHeader != null && string.Compare(nextHeader.SectionId, header.SectionId, StringComparison.Ordinal) >= 0;

                if (!foundPosition) itemCount++;
            }

            return itemCount;
        }

        /// <summary>
        /// True when an order is in memory or today's readable pending order exists in the
        /// database; it does not load that order into _currentOrder.
        /// </summary>
        public async Task<bool> IsOrderPending()
        {
            bool isOrderPending = _currentOrder != null;

            if (!isOrderPending)
                isOrderPending = await GetPendingOrder() != null;

            return isOrderPending;
        }

        /// <summary>
        /// Defaults to _currentOrder; a missing order or missing cart list counts as empty.
        /// </summary>
        public bool IsShoppingBasketEmpty(Order order = null)
        {
            if (order == null) order = _currentOrder;

            return order == null || order.ShoppingCartItem == null || order.ShoppingCartItem.Count == 0;
        }

        /// <summary>
        /// Ändert den Typ des aktuell in Erstellung befindlichen Auftrags
        /// </summary>
        /// <param name="newType"></param>
        /// <param name="order"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Gibt an ob Typ der geändert wurde</returns>
        public async Task<bool> ChangeOrderType(OrderType newType, BaseOrder order = null, CancellationToken cancellationToken = new CancellationToken())
        {
            order = order ?? _currentOrder;
            if (order == null) return false;

            var changed = order.OrderType != newType;

            order.OrderType = newType;

            if (SavePendingChanges)
            {
                await MainConnection.UpdateItem(_currentOrder);
            }
            else
            {
                AddUpdatingOrder(order as Order, changed ? true : default(bool?));
            }

            return changed;
        }

        /// <summary>
        /// Gibt alle Sparten-Header des Warenkorbs zurück
        /// </summary>
        /// <param name="basketList"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">Wird geworfen falls die Liste "basketList" null oder leer ist</exception>
        public List<OrderListSectionHeader> GetAllSectionHeaders(List<OrderListTemplate> basketList, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (basketList == null || basketList.Count == 0)
            {
                throw new ArgumentNullException(nameof(basketList));
            }

            return basketList.OfType<OrderListSectionHeader>().ToList();
        }

        /// <summary>
        /// Bereitet einen neuen Auftrag vor
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="customer"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<List<OrderListTemplate>> PrepareOrder(string customerId = null, Customer customer = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var user = _userService.CurrentUser;
            if (user == null)
            {
                Logger.Log("user == null", Severity.Warning);
                return null;
            }

            if (_currentOrder == null)
            {
                var order = await GetPendingOrder() 
                            ?? new PendingOrder
                                {
                                    Id = "pending",
                                    CreationDate = DateTime.Now.Date,
                                    ContractDate = DateTime.Now.Date,
                                    OrderDate = DateTime.MinValue,
                                    DateOfDelivery = DateTime.MinValue,
                                    CreatingUser = user,
                                    CreatingUserId = user.DistrictId,
                                    CustomerId = customerId,
                                    Customer = customer,
                                    OrderType = OrderType.OrderWithVisit,
                                    SyncStatus = SynchronizationStatus.Pending,
                                    ShoppingCartItem = new List<ShoppingCartItem>()
                                };

                _currentOrder = order;
            }

            if (_currentOrder == null)
            {
                Logger.Log("_currentOrder == null", Severity.Warning);
                return null;
            }

            _currentOrder.Id = await GetOrderId(_currentOrder);

            return await GenerateOrderTemplateList(_currentOrder);
        }

        /// <summary>
        /// Only a pending order carries this flag; it is saved at once, and for any other order the
        /// call does nothing.
        /// </summary>
        public async Task ChangeCreateContactReport(bool value, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_currentOrder is PendingOrder order)
            {    
                order.CreateContactReport = value;
                await SyncWithDatabase(_currentOrder, SynchronizationStatus.Pending);
            }
        }

        /// <summary>
        /// Changing the customer first deletes all pending order rows and their cart items from the
        /// database. The in-memory order keeps its cart items, gets a new Id and, while it is still
        /// pending, is saved again through SyncWithDatabase.
        /// </summary>
        public async Task ChangeCurrentOrderCustomer(string customerId, Customer customer, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (_currentOrder == null)
            {
                Logger.Log("_currentOrder == null", Severity.Warning);
                return;
            }

            await DeletePendingOrders();

            _currentOrder.Customer = customer;
            _currentOrder.CustomerId = customerId;

            _currentOrder.Id = await GetOrderId(_currentOrder);

            if (SavePendingChanges) await SyncWithDatabase(_currentOrder, SynchronizationStatus.Pending);
        }

        public async Task<List<ShoppingCartItem>> GetShoppingCarItems(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The live list of the current order is returned, so changes to it change the order; a
            // new empty list is returned when there is none.
            return _currentOrder != null && _currentOrder.ShoppingCartItem != null ? _currentOrder.ShoppingCartItem : new List<ShoppingCartItem>();
        }

        /// <summary>
        /// Drops the in-memory order and removal list before deleting the pending rows, so no later
        /// save can write them back.
        /// </summary>
        public async Task ClearCurrentOrder(bool deleteShoppingCartItems = true)
        {
            _removedItems = null;

            _currentOrder = null;
            await DeletePendingOrders(deleteShoppingCartItems);
        }

        /// <summary>
        /// The steps must run in this order: the Order copy with status Inserted is stored first,
        /// the description text is written for the same Id, and only then are the pending rows
        /// removed while the cart items now linked to the new order are kept.
        /// </summary>
        public async Task FinishOrder(Order order)
        {
            await SyncWithDatabase(order, SynchronizationStatus.Inserted);
            await HandleOrderText(order);
            await ClearCurrentOrder(false);
        }

        /// <summary>
        /// Saves an order with its current status and replaces its stored text lines with ones
        /// built from the current description.
        /// </summary>
        public async Task UpdateOrder(Order order, CancellationToken cancellationToken = default(CancellationToken))
        {
            await SyncWithDatabase(order, order.SyncStatus);
            await HandleOrderText(order, true);
        }

        /// <summary>
        /// Gibt alle Aufträge aus der lokalen DB zurück
        /// </summary>
        /// <param name="user"></param>
        /// <param name="customerId"></param>
        /// <param name="minDate"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<BaseOrder>> GetAllOrders(User user = null, string customerId = null, DateTime minDate = default(DateTime), CancellationToken cancellationToken = default(CancellationToken))
        {
            var watch = Stopwatch.StartNew();

            // The minimum date is moved back to midnight on the first of its month and converted
            // to UTC before its ticks are taken, so a date in the middle of a month includes that
            // whole month.
            minDate = new DateTime(minDate.Year, minDate.Month, 1).ToUniversalTime();
            var minDateTicks = minDate.Ticks;

            string orderExpr = string.Empty;
            string orderSeminarExpr = string.Empty;

            if (minDate.IsValid())
            {
                orderExpr = "CreationDate >= " + minDateTicks;
                orderSeminarExpr = "CreationDate >= " + minDateTicks;
            }

            if (user != null)
            {
                if (!minDate.IsValid())
                {
                    // Values are escaped before being placed between double quotes in the raw
                    // where clause.
                    orderExpr = "CreatingUserId == \"" + EscapeSqlValue(user.DistrictId) + "\"";
                    orderSeminarExpr = "CreatingUserId == \"" + EscapeSqlValue(user.DistrictId) + "\"";
                }
                else
                {
                    orderExpr = "CreatingUserId == \"" + EscapeSqlValue(user.DistrictId) + "\"";
                    orderSeminarExpr = "CreatingUserId == \"" + EscapeSqlValue(user.DistrictId) + "\"";

                    orderExpr = orderExpr.CombineWithAnd("CreationDate >= " + minDateTicks);
                    orderSeminarExpr = orderSeminarExpr.CombineWithAnd("CreationDate >= " + minDateTicks);
                }
            }

            if (!string.IsNullOrWhiteSpace(customerId))
            {
                if (!minDate.IsValid())
                {
                    orderExpr = "CustomerId == \"" + EscapeSqlValue(customerId) + "\"";
                    orderSeminarExpr = "CustomerId == \"" + EscapeSqlValue(customerId) + "\"";
                }
                else
                {
                    orderExpr = "CustomerId == \"" + EscapeSqlValue(customerId) + "\"";
                    orderSeminarExpr = "CustomerId == \"" + EscapeSqlValue(customerId) + "\"";

                    orderExpr = orderExpr.CombineWithAnd("CreationDate >= " + minDateTicks);
                    orderSeminarExpr = orderSeminarExpr.CombineWithAnd("CreationDate >= " + minDateTicks);
                }
            }

            List<Order> orders;
            List<OrderSeminar> seminarOrders;

            // Without any filter expression the whole tables are read through GetTable, because
            // GetAllOrdersWithExpression refuses to run without a where clause.
            if (string.IsNullOrWhiteSpace(orderExpr) || string.IsNullOrWhiteSpace(orderSeminarExpr))
            {
                orders = await MainConnection.GetTable<Order>();
                seminarOrders = await MainConnection.GetTable<OrderSeminar>();
            }
            else
            {
                orders = await GetAllOrdersWithExpression<Order>(orderExpr, "orders", cancellationToken);
                seminarOrders = await GetAllOrdersWithExpression<OrderSeminar>(orderSeminarExpr, "orders_seminar", cancellationToken);
            }

            // Passing user may be null; UserCanReadUserData decides how that case is handled.
            orders = orders.Where(item => _userService.UserCanReadUserData(item.CreatingUserId, user)).ToList();
            seminarOrders = seminarOrders.Where(item => _userService.UserCanReadUserData(item.CreatingUserId, user)).ToList();

            // Each seminar order costs two further queries, one for consultant-use items and one
            // for seminar items.
            foreach (var order in seminarOrders)
            {
                order.ShoppingCartItemConsultantUse = await MainConnection.GetTable<ShoppingCartItemConsultantUse>(item => item.OrderId == order.Id);
                order.ShoppingCartItemSeminar = await MainConnection.GetTable<ShoppingCartItemSeminar>(item => item.OrderId == order.Id);
            }

            var allOrders = new List<BaseOrder>();
            allOrders.AddRange(orders);
            allOrders.AddRange(seminarOrders);

            // The customer table is read once and matched in memory by Id; orders whose customer
            // is missing keep a null Customer and are still returned.
            var customers = await MainConnection.GetTable<Customer>();
            foreach (var order in allOrders)
            {
                order.Customer = customers.FirstOrDefault(item => item.Id == order.CustomerId);
                if (order.Customer == null) continue;

                order.Customer.Address = await order.Customer.LoadAddress(MainConnection);
            }

            // Multiplying by -1 reverses the comparison, giving descending contract dates.
            allOrders.Sort((a, b) => -1 * a.ContractDate.CompareTo(b.ContractDate));

            watch.Stop();
            watch.Log();

            return allOrders;
        }

        /// <summary>
        /// Reads orders with a raw SQLite statement on the synchronous connection, on a thread-pool
        /// thread. Table name and where clause are inserted into the SQL as given, so any values in
        /// them must already be escaped. Columns are read by position, which ties this code to the
        /// column order of the "orders" and "orders_seminar" tables: adding or reordering columns
        /// changes which values land in which property. Any T other than Order is read as
        /// OrderSeminar.
        /// </summary>
        public async Task<List<T>> GetAllOrdersWithExpression<T>(string where, string table, CancellationToken cancellationToken = default(CancellationToken))
            where T : BaseOrder
        {
            return await Task.Run(() => 
            {
                var watch = Stopwatch.StartNew();

                var result = new List<T>();

                // An empty clause throws, since it would load the whole table.
                if (string.IsNullOrWhiteSpace(where))
                {
                    throw new Exception("WHERE == null. Dieser Aufruf darf nur mit einer Where-Klausel aufgerufen werden. Sonst gibt es Speicher- und Performance Problem");
                }

                string joinLine = $"select * from {table} where {where}";

                var stmt = SQLite3.Prepare2(SynchronousMainConnection.Handle, joinLine);
                int count = 0;
                var isOrderType = typeof(T) == typeof(Order);

                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    if (isOrderType)
                    {
                        // Dates are stored as tick counts and turned back with new
                        // DateTime(ticks); the total price is read as a double and converted to
                        // decimal.
                        var order = new Order
                        { 
                            DateOfDelivery = new DateTime(SQLite3.ColumnInt64(stmt, 0)),
                            ValutaDate = new DateTime(SQLite3.ColumnInt64(stmt, 1)),             
                            Id = SQLite3.ColumnText16(stmt, 6),
                            CreationDate = new DateTime(SQLite3.ColumnInt64(stmt, 7)),
                            ContractDate = new DateTime(SQLite3.ColumnInt64(stmt, 8)),
                            OrderDate = new DateTime(SQLite3.ColumnInt64(stmt, 9)),
                            OrderType = (OrderType)SQLite3.ColumnInt(stmt, 11),
                            Description = SQLite3.ColumnText16(stmt, 12),
                            TotalPriceValue = (decimal)SQLite3.ColumnDouble(stmt, 13),
                            CustomerId = SQLite3.ColumnText16(stmt, 14),
                            CreatingUserId = SQLite3.ColumnText16(stmt, 15),
                            HasSubmissionNumber = SQLite3.ColumnInt(stmt, 16) == 1,
                            SubmissionNumber = SQLite3.ColumnText16(stmt, 17),
                            DescriptionKey = SQLite3.ColumnText16(stmt, 18),
                            SyncStatus = (SynchronizationStatus)SQLite3.ColumnInt(stmt, 21)
                        };

                        result.Add(order as T);
                    }
                    else
                    {
                        var seminarOrder = new OrderSeminar
                        {
                            ExternalSeminarId = SQLite3.ColumnText16(stmt, 0),
                            ExternalConsultantId = SQLite3.ColumnText16(stmt, 1),
                            SeminarPdfSend = SQLite3.ColumnInt(stmt, 2) == 1,
                            ConsultantPdfSend = SQLite3.ColumnInt(stmt, 3) == 1,
                            ExternalId = SQLite3.ColumnText16(stmt, 4),
                            Id = SQLite3.ColumnText16(stmt, 5),
                            CreationDate = new DateTime(SQLite3.ColumnInt64(stmt, 6)),
                            ContractDate = new DateTime(SQLite3.ColumnInt64(stmt, 7)),
                            OrderDate = new DateTime(SQLite3.ColumnInt64(stmt, 8)),
                            OrderNumber = SQLite3.ColumnText16(stmt, 9),
                            OrderType = (OrderType)SQLite3.ColumnInt(stmt, 10),
                            Description = SQLite3.ColumnText16(stmt, 11),
                            TotalPriceValue = (decimal)SQLite3.ColumnDouble(stmt, 12),
                            CustomerId = SQLite3.ColumnText16(stmt, 13),
                            CreatingUserId = SQLite3.ColumnText16(stmt, 14),
                            HasSubmissionNumber = SQLite3.ColumnInt(stmt, 15) == 1,
                            SubmissionNumber = SQLite3.ColumnText16(stmt, 16),
                            DescriptionKey = SQLite3.ColumnText16(stmt, 17),
                            SyncStatus = (SynchronizationStatus)SQLite3.ColumnInt(stmt, 20)
                        };

                        result.Add(seminarOrder as T);
                    }

                    count++;
                }

                // The statement is finalized after the last row so its native resources are
                // released.
                SQLite3.Finalize(stmt);

                watch.Stop();
                watch.Log();

                return result;
            });
        }

        /// <summary>
        /// Zeigt offene Aufträge an
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task ShowOpenOrders(CancellationToken cancellationToken = default(CancellationToken))
        {
            var orders = await MainConnection.GetTable<Order>(item => item.SyncStatus == SynchronizationStatus.Inserted);
            var indications = (await _userIndicationService.LoadPendingIndications(item => item.Flavor == IndicationFlavor.OpenOrder)).ToList();

            var notCompletedOrders = new List<Indication>();
            // Starts as a copy of all open-order indications; each one matched by an open order is
            // removed, so the rest belong to orders that are no longer open.
            var completedOrders = new List<Indication>(indications);

            orders = orders.Where(o => _userService.UserCanReadUserData(o.CreatingUserId, _userService.CurrentUser)).ToList();

            if (orders == null) return;

            foreach (var order in orders)
            {
                var indication = indications.FirstOrDefault(item => item.ObjectReference == order.Id);
                if (indication != null) notCompletedOrders.Add(indication);

                completedOrders.Remove(indication);

                await _userIndicationService.UpdateIndication(IndicationFlavor.OpenOrder, order.Id, false, null);
            }

            foreach (var completedOrder in completedOrders)
            {
                await _userIndicationService.UpdateIndication(IndicationFlavor.OpenOrder, completedOrder.ObjectReference, true, null);
            }
        }

        /// <summary>
        /// Gibt Aufträge zurück als Template Liste. Die Aufträge werden im "profil" (Auftragsverwaltung) angezeigt.
        /// </summary>
        /// <param name="minDate"></param>
        /// <param name="user"></param>
        /// <param name="customerId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<OrderManagementTemplate>> GetAllOrdersAsTemplates(DateTime minDate, User user = null, string customerId = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var orders = minDate.IsValid() ? await GetAllOrders(user, customerId, minDate) : await GetAllOrders(user, customerId, minDate: new DateTime(2016, 1, 1));

            orders = orders.OrderByDescending(order => order.CreationDate).ThenByDescending(order => order.Id);

            return await OrdersToManagementTemplates(orders, customerId);
        }

        /// <summary>
        /// Loads an Order by Id and fills its relations by separate queries: customer with address
        /// and payment condition, shipping address with location, cart items and creating user.
        /// Unlike GetOrderByType, the cart items' articles are not loaded here.
        /// </summary>
        public async Task<Order> GetOrderForOrderId(string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            var currentOrder = await MainConnection.GetItem<Order>(item => item.Id == id);
            if (currentOrder == null) return null;

            var customer = await MainConnection.GetItem<Customer>(item => item.Id == currentOrder.CustomerId);
            if(customer != null) await customer.LoadAddress(MainConnection);

            if (customer?.PaymentConditionId != null)
            {
                customer.PaymentCondition = await MainConnection.GetItem<PaymentCondition>(item => item.Id == customer.PaymentConditionId);
            }

            currentOrder.SeparateShippingAddress = await MainConnection.GetItem<Address>(item => item.Id == currentOrder.SeparateShippingAddressId);

            if (currentOrder.SeparateShippingAddress != null)
            {
                currentOrder.SeparateShippingAddress.Location = await MainConnection.GetItem<Location>(item => item.Id == currentOrder.SeparateShippingAddress.LocationId);
            }

            currentOrder.ShoppingCartItem = await MainConnection.GetTable<ShoppingCartItem>(item => item.OrderId == id);
            currentOrder.CreatingUser = await _userService.GetUserById(currentOrder.CreatingUserId);
            currentOrder.Customer = customer;

            return currentOrder;
        }

        /// <summary>
        /// Searches all orders of every user filter, since GetAllOrders is called without
        /// arguments. The key matches case-insensitively anywhere in the Id, the customer Id or the
        /// customer name.
        /// </summary>
        public async Task<IEnumerable<BaseOrder>> GetAllOrdersContainingKey(string key, CancellationToken cancellationToken = default(CancellationToken))
        {
            var allOrders = await GetAllOrders();
            return allOrders.Where(order => order.Id.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0  || order.CustomerId.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 || (order.Customer != null && order.Customer.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>
        /// Keeps the contact report in step with a change of order type, compared against the
        /// version stored under the same Id. While _currentOrder is not pending the method returns
        /// true without touching reports. Reports change only when the travel report for the order
        /// date still allows it. From with-visit to without-visit the report is deleted; the other
        /// way round one is created. False comes only from a failed creation.
        /// </summary>
        public async Task<bool> HandleContactReportsOnOrderTypeChange(Order order, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (order == null)
            {
                Logger.Log("Order == null", Severity.Warning);
                return false;
            }

            if (!SavePendingChanges)
            {
                Logger.Log($"Order mit Id={order.Id} wird nicht in DB gespeichert.");
                return true;
            }

            var success = true;

            Order originalOrder = await GetOrderForOrderId(order.Id);

            if(originalOrder != null && await CheckIfOrderTypeCanBeEdited(originalOrder))
            {
                if (originalOrder.OrderType == OrderType.OrderWithVisit && order.OrderType == OrderType.OrderWithoutVisit)
                {
                    var report = await _singleReportService.GetContactReportForOrder(order.Id);
                    await _singleReportService.DeleteReport(report);
                }

                if (originalOrder.OrderType == OrderType.OrderWithoutVisit && order.OrderType == OrderType.OrderWithVisit)
                {
                    success = await CreateContactReport(order);
                }
            }

            return success;
        }

        /// <summary>
        /// Prüft anhand des Reiseberichts zum Auftragsdatum, ob der Auftragstyp geändert werden darf.
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public async Task<bool> CheckIfOrderTypeCanBeEdited(Order order)
        {
            TravelReport travelReport = await _travelReportService.GetTravelReportByDate(order.OrderDate, order.CreatingUser);
            return travelReport == null || travelReport.SyncStatus != SynchronizationStatus.Inserted ? true : false; 
        }

        public async Task<DeliveryFigure> GetDeliveryFigures(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Returns the last row as the table returns it, or null for an empty table.
            var table = await MainConnection.GetAllAsync<DeliveryFigure>();

            return table?.LastOrDefault();
        }

		/// <summary>
		/// Applies the quantities edited in the displayed list to the basket and the order.
		/// Articles whose free and paid amounts are both zero are removed when their cart item is
		/// in the order. Other articles either replace the order's cart item for the same article
		/// or are added to the basket. The pending order is then saved, and the list returned must
		/// be used because it may be a new one.
		/// </summary>
		public async Task<List<OrderListTemplate>> RefreshShoppingCart(ObservableCollection<OrderListTemplate> orderList, List<OrderListTemplate> basketList, Order order)
		{
		    Stopwatch watch = new Stopwatch();
		    watch.Start();

            if (orderList == null || basketList == null || order == null)
            {
                Logger.Log($"orderList={orderList}, basketList={basketList}, order={order}", Severity.Warning);
                return basketList;
            }

            // Contingent visibility is recomputed on both lists, since the order's customer may
            // have changed since they were built.
            var showContingent = order.CustomerId == _userService.CurrentUser.PersonalCustomerId;

            foreach (var result in basketList.OfType<OrderListArticle>())
            {
                result.ContingentVisible = showContingent;
            }

		    foreach (var orderListTemplate in orderList )
		    {
		        var articleTemplate = orderListTemplate as OrderListArticle;

			    if (articleTemplate != null)
			    {
			        articleTemplate.ContingentVisible = showContingent;

			        var shoppingCartItem = articleTemplate.ShoppingCartItem;

			        if (shoppingCartItem.AmountFree == 0 && shoppingCartItem.AmountFeeBased == 0)
			        {
				        // Removal needs the very cart item held by the order, found through
				        // Contains, so a zero-quantity row that was never in the basket is
				        // ignored.
				        if (order.ShoppingCartItem.Contains(shoppingCartItem))
				        {
					        basketList = RemoveArticleFromBasket(articleTemplate, basketList, order);
				        }
			        }
			        else
			        {
				        // Matches by article Id, so every cart item in the order must have its
				        // Article loaded. An existing entry is replaced by the edited item object,
				        // and the basket list is left as it is.
				        var index = order.ShoppingCartItem.FindIndex(item => item.Article.Id == shoppingCartItem.Article.Id);

				        if (index >= 0)
				        {
					        order.ShoppingCartItem[index] = shoppingCartItem;
				        }
				        else
				        {
					        basketList = await AddArticleToBasket(articleTemplate, basketList, order);
				        }
			        }
			    }
			}

            watch.Stop();
            watch.Log();

            if (SavePendingChanges)
            {
                watch.Restart();
                await SyncWithDatabase(order, order.SyncStatus);
                watch.Stop();
                watch.Log("RefreshShoppingCart [SyncWithDataBase]"); 
            }
            else
            {
                Logger.Log($"Order={order.Id}: Änderungen werden nicht in die Datenbank übernommen");
            }

            return basketList;
		}

		/// <summary>
		/// Builds the list shown for a material group. The current basket entries come first, then
		/// an "Alle Artikel" header, the group's articles not yet in the basket with a position
		/// number above zero, and a shared summary. The header is visible only when
		/// includeAllArticles is set and at least one article was added. A cancellation returns the
		/// list built so far, without the summary.
		/// </summary>
		public async Task<ObservableCollection<OrderListTemplate>> GenerateOrderListByMaterialGroup(
                    MaterialGroup group, 
                    Order order, 
                    List<OrderListTemplate> basketList, 
                    DateTime date, 
                    bool discount = false, 
                    bool filterBySalesState = false, 
                    bool includeAllArticles = true, 
                    CancellationToken cancellationToken = default(CancellationToken))
		{
			var articles = await _articleService.GetOrderListTemplatesByMaterialGroup(group, order.CreationDate, order.Customer, filterBySalesState, cancellationToken);
            var articleHeader = new OrderListHeader("Alle Artikel");
            var result = new ObservableCollection<OrderListTemplate>();

            var showContingent = order.CustomerId == _userService.CurrentUser.PersonalCustomerId;

		    foreach (var orderListTemplate in basketList)
		    {
				result.Add(orderListTemplate);
		    }

			result.Add(articleHeader);
		    bool visible = false;
			if (articles != null)
			{
				var allArticleSection = new OrderListSectionSummary { ShowChangePercentalDiscount = true };

                foreach (var orderListArticle in articles)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						Logger.Info("cancelled");
						return result;
					}

                    // An article counts as in the basket when any basket article has the same
                    // article Id, so each basket article must have its ShoppingCartItem.Article
                    // set.
                    var contains = basketList
						.Where(item => item is OrderListArticle && (item as OrderListArticle).ShoppingCartItem.Article.Id == orderListArticle.ShoppingCartItem.Article.Id)
						.ToList();

					if (orderListArticle.MaterialPositionNumber > 0 && (contains == null || contains.Count == 0))
					{
						orderListArticle.Header = articleHeader;
						orderListArticle.SectionSummary = allArticleSection;
					    orderListArticle.ContingentVisible = showContingent;

                        allArticleSection.AddChild(orderListArticle);

						result.Add(orderListArticle);
					    visible = true;
                    }
				}

				result.Add(allArticleSection);
			}

		    articleHeader.IsVisible = includeAllArticles && visible;

			// With discount set, the finished list is passed to the article service and its result
			// is returned instead.
			return discount ? await _articleService.GetAllDiscounts(result) : result;
		}

		/// <summary>
		/// Loads the text allocations of an order with their children. Each allocation with a
		/// section Id gets its CustomerTextSection from the section table, read once and matched in
		/// memory; an unknown Id leaves it null.
		/// </summary>
		public async Task<List<OrderTextAllocation>> GetOrderTextAllocationsForOrder(string orderId, CancellationToken cancellationToken = default(CancellationToken))
        {
            var ctas = await MainConnection.GetAllWithChildrenAsync<OrderTextAllocation>
				(item => item.OrderId == orderId);
			
            var sections = await MainConnection.GetTable<CustomerTextSection>();

            if(sections != null && sections.Count > 0)
            {
                foreach(var alloc in ctas)
                {
                    if(!string.IsNullOrWhiteSpace(alloc.CustomerTextSectionId))
                    {
                        alloc.CustomerTextSection = sections.FirstOrDefault(section => section.Id == alloc.CustomerTextSectionId);
                    }
                }
            }

            return ctas;
        }

        /// <summary>
        /// Looks up the description for the order's DescriptionKey, falls back to the entry for
        /// "ZTAA", and returns defaultValue when neither exists or the order or key is null.
        /// </summary>
        public async Task<string> GetOrderTypeDescription(BaseOrder order, string defaultValue = "")
        {
            if(order?.DescriptionKey == null)
            {
                return defaultValue;    
            }

            var types = await MainConnection.GetTable<OrderTypeDescription>();

            var description = types.FirstOrDefault(item => item.Code == order.DescriptionKey) ?? 
                              types.FirstOrDefault(item => item.Code == "ZTAA");
            
            return description?.Description ?? defaultValue;
        }

        /// <summary>
        /// Edited stored orders are kept under the key "order_" plus the order Id; data of another
        /// type under that key gives null.
        /// </summary>
        public OrderPersist GetUpdatingOrder(string orderId)
        {
            return _persistenceService.GetData($"order_{orderId}") as OrderPersist;
        }

        /// <summary>
        /// Stores an edited order in the persistence service, reusing an existing entry so that
        /// DataHasChanged keeps its earlier value when null is passed. The Order reference is
        /// always replaced by the one given.
        /// </summary>
        public void AddUpdatingOrder(Order order, bool? dataHasChanged = null)
        {
            if (order == null)
            {
                Logger.Log("order == null", Severity.Warning);
                return;
            }

            var persist = GetUpdatingOrder(order.Id) 
                          ?? new OrderPersist();

            if (dataHasChanged.HasValue)
            {
                persist.DataHasChanged = dataHasChanged.Value;
            }

            persist.Order = order;

            var key = $"order_{order.Id}";
            _persistenceService.PersistData(key, persist);
        }

        public void ClearAllUpdatingOrders()
        {
            // ClearData is called without a key, so what it removes is decided by the persistence
            // service, not limited to "order_" entries.
            _persistenceService.ClearData();
        }

        public void ClearUpdatingOrder(string orderId)
        {
            if (orderId == null)
            {
                Logger.Log("orderId==null", Severity.Warning);
                return;
            }

            // Uses the same key format as AddUpdatingOrder and GetUpdatingOrder.
            var key = $"order_{orderId}";

            _persistenceService.ClearData(key);
        }

        #region Private Methods

        /// <summary>
        /// Converts given orders into management template
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        private async Task<IEnumerable<OrderManagementTemplate>> OrdersToManagementTemplates(IEnumerable<BaseOrder> orders, string customerId = null)
        {
            var watch = Stopwatch.StartNew();

            var result = new List<OrderManagementTemplate>();

            OrderManagementSectionSummary currentSectionTemplate = null;

            OrderManagementSectionHeader currentSectionHeader = null;

            OrderManagementHeader currentHeader = null;

            foreach (var order in orders)
            {
                // Grouping compares only with the previous order, so orders that are not sorted by
                // date would split one day into several sections.
                if (currentSectionTemplate == null || currentSectionTemplate.Date.Date != order.CreationDate.Date)
                {
                    if (currentSectionTemplate != null)
                    {
                        // Closing a day copies the finished total into its header and appends the
                        // summary before any new month header.
                        currentSectionHeader.Total = currentSectionTemplate.Total;
                        result.Add(currentSectionTemplate);
                    }

                    if (currentHeader == null || currentHeader.Date.Month != order.CreationDate.Month || currentHeader.Date.Year != order.CreationDate.Year)
                    {
                        currentHeader = new OrderManagementHeader(order.CreationDate) { IsOpen = false };
                        result.Add(currentHeader);
                    }

                    currentSectionHeader = new OrderManagementSectionHeader(order.CreationDate, currentHeader) { IsOpen = false };
                    currentSectionTemplate = new OrderManagementSectionSummary(order.CreationDate, currentSectionHeader);
                    result.Add(currentSectionHeader);
                }

                // The description table is read once per order through GetOrderTypeDescription.
                var typeDescription = await GetOrderTypeDescription(order);
                var entry = new OrderManagementEntry(order) { Header = currentSectionHeader, OrderTypeDescription = typeDescription};
                currentSectionTemplate.AddOrder(entry);

                result.Add(entry);
            }

            // After the loop the last day is closed the same way; an empty input adds nothing.
            if (result.Any())
            {
                if (currentSectionHeader != null)
                    currentSectionHeader.Total = currentSectionTemplate.Total;

                result.Add(currentSectionTemplate);
            }

            watch.Stop();
            watch.Log();

            return result;
        }

        #endregion

        #endregion
    }
}
