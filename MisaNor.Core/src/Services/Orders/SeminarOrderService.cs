/*
 * Keeps one seminar and consultant-use order in memory while it is being built, stores it in the
 * local SQLite database as a pending draft, and turns it into the flat row list that the shopping
 * cart shows. PrepareOrder creates or reloads the current order. AddSeminarToBasket and
 * RemoveSeminarFromBasket keep the row list and the order's two cart item lists in step, and
 * RefreshSeminarShoppingCart applies edited amounts before calling SyncSeminarOrderWithDatabase.
 * The fields _currentSeminarOrder and _removedSeminarItems carry state between these calls, and
 * queued removals reach the database only on the next sync of a pending draft. FinishSeminarOrder
 * writes the order with Inserted status and then drops the in-memory state and the stored drafts,
 * while other methods read, delete and flag inserted orders.
 */
namespace MisaNor.Core.Services.Orders
{
    using MisaNor.Core.Extensions;
    using MisaNor.Core.Models.Articles;
    using MisaNor.Core.Models.Common;
    using MisaNor.Core.Models.Customers;
    using MisaNor.Core.Models.Orders;
    using MisaNor.Core.Models.Synchronization;
    using MisaNor.Core.Models.Users;
    using MisaNor.Core.Services.Articles;
    using MisaNor.Core.Services.Materials;
    using MisaNor.Core.Services.Reports;
    using MisaNor.Core.Services.Users;
    using MisaNor.Core.Wrapper.Orders.Detail;
    using SQLiteNetExtensionsAsync.Extensions;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Collections.ObjectModel;
    using global::System.Linq;
    using global::System.Linq.Expressions;
    using global::System.Threading.Tasks;
    using Prinonor.Common.Debugging;
    using Prinonor.Common.Sqlite.Services;
    using MisaNor.Core.Wrapper.Seminars;
    using NodaMoney;
    using global::System.Threading;

    /// <summary>
    /// Holds the order under construction between calls, so every caller sharing an instance works
    /// on the same current order until ClearCurrentSeminarOrder or FinishSeminarOrder resets it.
    /// </summary>
    public class SeminarOrderService : DatabaseAware, ISeminarOrderService
    {
        #region private members

        private readonly IOrderService _orderService;

        /// <summary>
        /// Set by PrepareOrder, either to today's pending order loaded from the database or to a
        /// new PendingSeminarOrder. It is null until then and again after ClearCurrentSeminarOrder.
        /// </summary>
        private OrderSeminar _currentSeminarOrder;
        /// <summary>
        /// Cart items taken out by RemoveSeminarFromBasket. They stay in the database until the
        /// next SyncSeminarOrderWithDatabase for an order whose runtime type is exactly
        /// PendingSeminarOrder deletes them and resets this field to null.
        /// </summary>
        private List<BaseShoppingCartItemSeminar> _removedSeminarItems;
        /// <summary>
        /// Material identifier compared with Seminar.MaterialIdentifier and with the
        /// materialIdentifier argument. A match picks the "Seminare" section name and the "Alle
        /// Seminare" header, and any other value picks the "Fachberatereinsätze" names.
        /// </summary>
        const string SeminarIdentifier = "S20";
        /// <summary>
        /// When GenerateSeminarOrderList is asked for this identifier, articles whose seminar has a
        /// HeadMaterial are dropped from the offer list.
        /// </summary>
        const string ConsultantUserIdentifier = "S25";

        private readonly IUserService _userService;
        private readonly IMaterialService _materialService;
        private readonly IArticleService _articleService;
        private readonly ISeminarService _seminarService;
        private readonly ISingleReportService _singleReportService;
        private readonly ITravelReportService _travelReportService;
        private readonly IUserIndicationService _userIndicationService;

        /// <summary>
        /// True while the current order is still the pending draft; because it uses an is test,
        /// subclasses of PendingSeminarOrder count as well.
        /// </summary>
        private bool SavePendingChanges => _currentSeminarOrder is PendingSeminarOrder;
        #endregion

        public SeminarOrderService(IDatabaseConnectionService connectionService,
            IUserService userService,
            IArticleService articleService,
            ISeminarService seminarService,
            IMaterialService materialService,
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            IUserIndicationService userIndicationService,
            IOrderService orderService) : base(connectionService)
        {
            _orderService = orderService;
            _userService = userService;
            _materialService = materialService;
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _userIndicationService = userIndicationService;
            _articleService = articleService;
            _seminarService = seminarService;
        }

        #region private helper methods
        /// <summary>
        /// Finds the section header for the seminar's material section by comparing SectionId with
        /// MaterialSection. The first match wins, and null means the section does not exist yet,
        /// which makes AddSeminarToBasket build a new one. Null arguments are logged and also give
        /// null.
        /// </summary>
        private OrderListSectionHeader GetSectionHeader(OrderSeminarListArticle seminar, IEnumerable<OrderListTemplate> basketList)
        {
            if (seminar == null || basketList == null)
            {
                Logger.Log($"seminar={seminar}; basketList={basketList}", Severity.Warning);
                return null;
            }

            List<OrderListSectionHeader> sectionHeaderList = basketList.OfType<OrderListSectionHeader>().Where(item => item.SectionId == seminar.MaterialSection).ToList();

            return sectionHeaderList != null && sectionHeaderList.Count > 0 ? sectionHeaderList[0] : null;
        }
        
        /// <summary>
        /// Same lookup as GetSectionHeader, but for the section's summary row, matched on its
        /// Section property. AddSeminarToBasket needs both rows and creates a new pair when either
        /// lookup gives null.
        /// </summary>
        private OrderListSectionSummary GetSectionSummary(OrderSeminarListArticle seminar, IEnumerable<OrderListTemplate> basketList)
        {
            if (seminar == null || basketList == null)
            {
                Logger.Log($"seminar={seminar}; basketList={basketList}", Severity.Warning);
                return null;
            }

            List<OrderListSectionSummary> sectionSummaryList = basketList.OfType<OrderListSectionSummary>().Where(item => item.Section == seminar.MaterialSection).ToList();

            return sectionSummaryList != null && sectionSummaryList.Count > 0 ? sectionSummaryList[0] : null;
        }

        /// <summary>
        /// Writes the order, its cart items, seminar participants, consultant-use items and their
        /// seminar allocations, in order of dependency. syncStatus becomes the status of the row
        /// that is written, so the same method saves both drafts (Pending) and finished orders
        /// (Inserted).
        /// </summary>
        private async Task SyncSeminarOrderWithDatabase(OrderSeminar order, SynchronizationStatus syncStatus)
        {
            // Finishing a pending draft writes a new OrderSeminar built from it instead of the
            // PendingSeminarOrder itself, so the result is stored as a regular order row. In every
            // other case the passed order is written directly.
            OrderSeminar insertOrder = syncStatus == SynchronizationStatus.Inserted && order is PendingSeminarOrder
                ? new OrderSeminar(order)
                : order;

            // A null order fails the condition above and leaves insertOrder null, so null input
            // ends here with ArgumentNullException before any database work.
            if (insertOrder == null) throw new ArgumentNullException(nameof(order));

            insertOrder.SyncStatus = syncStatus;

            // Exact type check: queued removals are applied only when the passed order is a
            // PendingSeminarOrder itself, and this also happens when that draft is being finished
            // as Inserted.
            if (order.GetType() == typeof(PendingSeminarOrder))
            {
                if (_removedSeminarItems != null)
                {
                    await MainConnection.DeleteAllAsync(_removedSeminarItems);

                    foreach (var itemSeminar in _removedSeminarItems)
                    {
                        if (!(itemSeminar is ShoppingCartItemSeminar shoppingCartSeminar))
                            continue;
                        await MainConnection.DeleteAllAsync(shoppingCartSeminar.SeminarParticipants);
                    }
                }

                // Cleared after the deletes so the same removals are not applied again on the next
                // sync.
                _removedSeminarItems = null;
            }

            // Foreign keys come from the incoming order's Id, which is the same Id that was copied
            // into insertOrder. The items are written here, as the order's write does not insert
            // them, so they have their ids before participants and consultant-use items point
            // back to them.
            foreach (ShoppingCartItemSeminar shoppingCartItem in insertOrder.ShoppingCartItemSeminar)
            {
                shoppingCartItem.OrderId = order.Id;
                await MainConnection.UpdateItem(shoppingCartItem);
            }

            foreach (ShoppingCartItemConsultantUse shoppingCartItemConsultantUse in insertOrder.ShoppingCartItemConsultantUse)
            {
                shoppingCartItemConsultantUse.OrderId = order.Id;
                await MainConnection.UpdateItem(shoppingCartItemConsultantUse);
            }

            await MainConnection.UpdateItem(insertOrder, true);

            // Participants are linked both by navigation property and by
            // ShoppingCartItemSeminarId, using the Id each seminar item has after its own write
            // above.
            foreach (ShoppingCartItemSeminar seminar in insertOrder.ShoppingCartItemSeminar)
            {
                foreach (SeminarParticipant participant in seminar.SeminarParticipants)
                {
                    participant.ShoppingCartItemSeminar = seminar;
                    participant.ShoppingCartItemSeminarId = seminar.Id;
                    await MainConnection.UpdateItem(participant);
                }
            }

            foreach (ShoppingCartItemConsultantUse shoppingCartItemConsultantUse in insertOrder.ShoppingCartItemConsultantUse)
            {
                foreach (var item in shoppingCartItemConsultantUse.SingleConsultantUseItems)
                {
                    item.ShoppingCartItemConsultantUse = shoppingCartItemConsultantUse;
                    item.ShoppingCartItemConsultantUseId = shoppingCartItemConsultantUse.Id;
                    // Each booked wrapper whose seminar is not yet in item.Articles links it both
                    // ways and writes an
                    // ArticleConsultantUseItemAllocation row. GetSeminarOrderByType reads those
                    // allocation rows back to rebuild item.Articles.
                    foreach (var wrapper in item.ArticleWrappers)
                    {
                        // Example: wrappers for seminars 4 (booked), 5 (booked) and 6 (not
                        // booked), with item.Articles already holding seminar 4. Only seminar 5 is
                        // loaded, linked and allocated, so running the sync twice does not add a
                        // second allocation for the same seminar.
                        if (wrapper.Booked && !item.Articles.Any(article => article != null && article.Id == wrapper.Seminar.Id))
                        {
                            // The seminar is loaded from the seminar service by Id. Both the
                            // seminar and the item are written so the new link is stored on each
                            // side before the allocation row that joins them.
                            Seminar seminar = await _seminarService.GetSeminarById(wrapper.Seminar.Id);
                            item.Articles.Add(seminar);
                            seminar.SingleConsultantUseItems.Add(item);
                            await MainConnection.UpdateItem(seminar);
                            await MainConnection.UpdateItem(item);
                            var allocation = new ArticleConsultantUseItemAllocation
                            {
                                ArticleId = seminar.Id,
                                SingleConsultantUseItemId = item.Id
                            };
                            await MainConnection.UpdateItem(allocation);
                        }
                    }
                    // Each consultant-use item is written once more after its allocations, also
                    // when no wrapper was booked, so its link to the parent cart item is saved.
                    await MainConnection.UpdateItem(item);
                }
            }
        }

        /// <summary>
        /// Takes a seminar row out of the cart list and its item out of the order (the current
        /// order when none is passed), and drops section rows that no longer hold any article.
        /// Header and SectionSummary are read from the row before it is removed.
        /// </summary>
        private List<OrderListTemplate> RemoveSeminarFromBasket(OrderSeminarListArticle seminar, List<OrderListTemplate> basketList, OrderSeminar order = null)
        {
            OrderListTemplate header = seminar.Header;
            OrderListSectionSummary sectionSummary = seminar.SectionSummary;

            if (order == null)
                order = _currentSeminarOrder;

            basketList.Remove(seminar);

            // Counts the articles still under the same section header, compared by reference,
            // after this one is gone.
            int amountArticles = basketList.OfType<OrderSeminarListArticle>().Count(tmpArticle => tmpArticle.Header == header);

            if (_removedSeminarItems == null)
                _removedSeminarItems = new List<BaseShoppingCartItemSeminar>();

            // The item is only queued here; the next sync of a pending draft deletes its database
            // rows.
            _removedSeminarItems.Add(seminar.ShoppingCartItem);

            switch (seminar.ShoppingCartItem)
            {
                case ShoppingCartItemSeminar itemSeminar:
                    order.ShoppingCartItemSeminar.Remove(itemSeminar);
                    break;
                case ShoppingCartItemConsultantUse itemSeminarConsultantUse:
                    order.ShoppingCartItemConsultantUse.Remove(itemSeminarConsultantUse);
                    break;
            }

            // Example: [Warenkorb, Seminare header, A, Seminare summary] minus A leaves no article
            // under the header, so the header and summary go too, leaving [Warenkorb].
            if (amountArticles == 0)
            {
                basketList.Remove(header);

                if (sectionSummary != null)
                    basketList.Remove(sectionSummary);
            }

            // In the layout AddSeminarToBasket builds, a single remaining row is the root cart
            // header, so the list is emptied. AddSeminarToBasket creates a new root header when it
            // next gets an empty list.
            if (basketList.Count == 1)
            {
                basketList.Clear();
            }

            return basketList;
        }

        /// <summary>
        /// Opens a position for an article in the correct position by material 
        /// </summary>
        /// <returns></returns>
        private int GetInsertPositionOfSeminar(OrderListSectionHeader header, OrderSeminarListArticle seminar, List<OrderListTemplate> basketList)
        {
            // Starts at the position _orderService gives for the section header and walks forward
            // past articles until it meets a section summary or an article with a larger
            // MaterialPositionNumber. Articles therefore stay sorted by that number, and equal
            // numbers keep insertion order.
            int index = _orderService.GetInsertPositionOfHeader(header, basketList);
            bool foundSection = false;

            for (int i = index; !foundSection && i < basketList.Count; i++)
            {
                var tmpOrderSeminarListArticle = basketList[i] as OrderSeminarListArticle;
                var tmpSection = basketList[i] as OrderListSectionSummary;

                // Example: from the start index the rows are a (position 10), b (position 30) and
                // the summary, and a new seminar has position 20. Row a does not stop the walk, so
                // index moves past it; row b does stop it, so the seminar is inserted before b.
                foundSection = tmpSection != null || tmpOrderSeminarListArticle != null && tmpOrderSeminarListArticle.MaterialPositionNumber > seminar.MaterialPositionNumber;

                if (!foundSection)
                    index++;
            }

            // If the walk runs off the end, index equals basketList.Count and the caller appends.
            return index;
        }

        /// <summary>
        /// Adds the seminar to its section of the shopping cart, creating and opening the section if needed, and adds its total to the section summary
        /// </summary>
        /// <returns></returns>
        private List<OrderListTemplate> AddSeminarToBasket(OrderSeminarListArticle seminar, List<OrderListTemplate> basketList, OrderSeminar order, bool modifyCurrentOrder = true)
        {
            OrderListHeader orderListHeader = null;
            // Both lookups run before the null check below. With a null basketList they only log a
            // warning and return null, which leads to a new section being created.
            OrderListSectionHeader sectionHeader = GetSectionHeader(seminar, basketList);
            OrderListSectionSummary sectionSummary = GetSectionSummary(seminar, basketList);

            // Copies the foreign key from the attached seminar so the cart item row refers to it
            // when saved.
            seminar.ShoppingCartItem.SeminarId = seminar.ShoppingCartItem.Seminar.Id;

            // Every basket list starts with one root OrderListHeader named "Warenkorb", and new
            // section headers are created as its children.
            if (basketList == null || basketList.Count == 0)
            {
                orderListHeader = new OrderListHeader("Warenkorb");
                basketList = new List<OrderListTemplate> { orderListHeader };
            }
            else
            {
                // If the first row is not an OrderListHeader, the new section header gets a null
                // parent.
                orderListHeader = basketList[0] as OrderListHeader;
            }

            if (sectionHeader == null || sectionSummary == null)
            {
                // The section name depends only on whether the seminar's material identifier
                // equals SeminarIdentifier. The section total starts at zero euros and grows
                // through AddToTotal below.
                string sectionName = seminar.ShoppingCartItem.Seminar.MaterialIdentifier.Equals(SeminarIdentifier) ? "Seminare" : "Fachberatereinsätze";
                sectionHeader = new OrderListSectionHeader(sectionName, seminar.MaterialSection, orderListHeader);
                sectionSummary = new OrderListSectionSummary(seminar.MaterialSection, sectionName, Money.Euro(0d), sectionHeader) {ShowChangePercentalDiscount = false};
                sectionHeader.SectionSummary = sectionSummary;

                int insertPosition = _orderService.GetInsertPositionOfHeader(sectionHeader, basketList);
                seminar.SectionSummary = sectionSummary;

                // Header, seminar and summary are inserted as three consecutive rows, starting at
                // the index the order service gives for the header.
                basketList.Insert(insertPosition, sectionHeader);
                basketList.Insert(++insertPosition, seminar);
                basketList.Insert(++insertPosition, sectionSummary);
            }
            else
            {
                // Reopens a collapsed section and its parent so the added row is visible.
                if (sectionHeader.Header != null)
                {
                    sectionHeader.Header.IsOpen = true;
                }

                sectionHeader.IsOpen = true;

                int index = GetInsertPositionOfSeminar(sectionHeader, seminar, basketList);

                if (index < basketList.Count)
                {
                    basketList.Insert(index, seminar);
                }
                else
                {
                    basketList.Add(seminar);
                }
            }

            seminar.Header = sectionHeader;
            // The seminar's total is added in both branches, so a new section's summary starts
            // with this seminar alone.
            sectionSummary.AddToTotal(seminar.Total);
            seminar.SectionSummary = sectionSummary;

            // Callers that build the list from an order which already holds these items pass
            // false, so the items are not added a second time.
            if (modifyCurrentOrder)
            {
                switch (seminar.ShoppingCartItem)
                {
                    case ShoppingCartItemSeminar itemSeminar:
                        order.ShoppingCartItemSeminar.Add(itemSeminar);
                        break;
                    case ShoppingCartItemConsultantUse itemSeminarConsultantUse:
                        order.ShoppingCartItemConsultantUse.Add(itemSeminarConsultantUse);
                        break;
                }
            }

            return basketList;
        }

        /// <summary>
        /// Reloads today's draft from the database. Only rows with Pending status are read, and of
        /// those the first one the current user may read whose CreationDate falls on today's local
        /// date is used. Drafts from earlier days are not loaded.
        /// </summary>
        private async Task<OrderSeminar> GetPendingSeminarOrder(CancellationToken cancellationToken = default(CancellationToken))
        {
            List<PendingSeminarOrder> list = await MainConnection.GetTable<PendingSeminarOrder>(item => item.SyncStatus == SynchronizationStatus.Pending, cancellationToken: cancellationToken);

            PendingSeminarOrder result = list?.FirstOrDefault(item =>
                _userService.UserCanReadUserData(item.CreatingUserId) &&
                item.CreationDate.Date.Equals(DateTime.Now.Date));

            // Navigation properties are filled level by level: order, cart items, seminar,
            // address, location. Address and location are only loaded when their foreign keys are
            // set.
            if (result == null) return null;
            await MainConnection.GetChildrenAsync(result);

            // Empty lists replace null ones so callers can add and count without null checks.
            if (result.ShoppingCartItemSeminar == null)
                result.ShoppingCartItemSeminar = new List<ShoppingCartItemSeminar>();

            if (result.ShoppingCartItemConsultantUse == null)
                result.ShoppingCartItemConsultantUse = new List<ShoppingCartItemConsultantUse>();

            foreach (ShoppingCartItemSeminar shoppingCartItem in result.ShoppingCartItemSeminar)
            {
                await MainConnection.GetChildrenAsync(shoppingCartItem);
                await MainConnection.GetChildrenAsync(shoppingCartItem.Seminar);

                if (shoppingCartItem.Seminar.AddressId.HasValue)
                {
                    await MainConnection.GetChildrenAsync(shoppingCartItem.Seminar.Address);
                }

                if (shoppingCartItem.Seminar.Address != null && shoppingCartItem.Seminar.Address.LocationId.HasValue)
                {
                    await MainConnection.GetChildrenAsync(shoppingCartItem.Seminar.Address.Location);
                }

                // A bed date in year 1 or year 9999 (the years of DateTime.MinValue and MaxValue)
                // counts as unset and takes the seminar's From or Until. For example, BedsFrom =
                // DateTime.MinValue becomes Seminar.From.
                if (shoppingCartItem.BedsFrom.Year == DateTime.MaxValue.Year ||
                    shoppingCartItem.BedsFrom.Year == DateTime.MinValue.Year)
                {
                    shoppingCartItem.BedsFrom = shoppingCartItem.Seminar.From;
                }

                if (shoppingCartItem.BedsUntil.Year == DateTime.MaxValue.Year ||
                    shoppingCartItem.BedsUntil.Year == DateTime.MinValue.Year)
                {
                    shoppingCartItem.BedsUntil = shoppingCartItem.Seminar.Until;
                }
            }

            foreach (ShoppingCartItemConsultantUse shoppingCartItemConsultantUse in result.ShoppingCartItemConsultantUse)
            {
                await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse);
                await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse.Seminar);
                if (shoppingCartItemConsultantUse.Seminar.AddressId.HasValue)
                {
                    await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse.Seminar.Address);
                }

                if (shoppingCartItemConsultantUse.Seminar.Address != null && shoppingCartItemConsultantUse.Seminar.Address.LocationId.HasValue)
                {
                    await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse.Seminar.Address.Location);
                }
                
            }

            return result;
        }

        /// <summary>
        /// Builds the order Id as CreatingUserId-CustomerId-number, with "0" in place of a missing
        /// customer, and picks the number from the orders already stored under that prefix. Without
        /// an order or a creating user it logs and returns an empty string.
        /// </summary>
        private async Task<string> GetOrderSeminarId(OrderSeminar order)
        {
            if (order == null || order.CreatingUser == null)
            {
                Logger.Log($"order={order}, order.CreatingUser={order?.CreatingUser}", Severity.Info);
                return "";
            }

            string id = order.CreatingUserId + "-" + (order.CustomerId ?? "0") + "-";

            // Prefix match on the stored OrderSeminar rows. The trailing dash keeps "12-0-" from
            // matching ids such as "12-01-3".
            List<OrderSeminar> orders = await MainConnection.Table<OrderSeminar>().Where(item => item.Id.StartsWith(id)).ToListAsync();
            
            int number = 0;

            if (orders != null && orders.Count > 0)
            {
                // The number comes from the last row the query returns, plus one. Example:
                // CreatingUserId "12", no customer, stored ids "12-0-0" and "12-0-1" with the
                // latter last; the split gives ["12", "0", "1"], number becomes 2 and the result
                // is "12-0-2".
                OrderSeminar last = orders.Last();
                string[] splitted = last.Id.Split('-');
                // If a part of the id contains a dash, the split has more than three parts and
                // number stays 0. int.Parse throws FormatException when the third part is not an
                // integer.
                if (splitted.Length == 3)
                {
                    number = int.Parse(splitted[2]) + 1;
                }
            }

            id += number.ToString();

            return id;
        }

        /// <summary>
        /// Removes every PendingSeminarOrder row, not just the current user's. With
        /// deleteShoppingCartItems true, the seminar cart items of each pending order are deleted
        /// first.
        /// </summary>
        private async Task DeletePendingSeminarOrders(bool deleteShoppingCartItems = true)
        {
            if (deleteShoppingCartItems)
            {
                var pendingOrders = await MainConnection.GetTable<PendingSeminarOrder>(null, true, false);

                foreach (var pendingOrder in pendingOrders)
                {
                    await MainConnection.DeleteAllAsync(pendingOrder.ShoppingCartItemSeminar);
                }
            }

            await MainConnection.DeleteAllAsync<PendingSeminarOrder>();
        }

        #endregion

        #region public interface

        public OrderSeminar GetCurrentOrderSeminar()
        {
            return _currentSeminarOrder;
        }

        /// <summary>
        /// Deletes a finished order together with its cart items and its local PDF, and updates the
        /// OpenOrder indication for the Id. Only orders stored with Inserted status are deleted;
        /// anything else, including an unknown Id, logs a warning and returns false.
        /// </summary>
        public async Task<bool> DeleteSeminarOrder(string id)
        {
            OrderSeminar order = await MainConnection.GetItem<OrderSeminar>(item => item.Id == id);

            if (order == null || order.SyncStatus != SynchronizationStatus.Inserted)
            {
                Logger.Log($"Order mit ID={id} konnte nicht gelöscht werden.", Severity.Warning);
                return false;
            }

            List<ShoppingCartItemSeminar> seminarShoppingCartItems =
                await MainConnection.GetTable<ShoppingCartItemSeminar>(item => item.OrderId == id);

            List<ShoppingCartItemConsultantUse> consultantUseShoppingCartItems =
                await MainConnection.GetTable<ShoppingCartItemConsultantUse>(item => item.OrderId == id);

            // The item lists are attached before DeleteLocalPdf is called, so that call receives
            // the order with its items.
            order.ShoppingCartItemSeminar = seminarShoppingCartItems;
            order.ShoppingCartItemConsultantUse = consultantUseShoppingCartItems;

            await _seminarService.DeleteLocalPdf(order);

            await MainConnection.DeleteItem(order);
            await MainConnection.DeleteItems<ShoppingCartItemSeminar>(seminarShoppingCartItems);
            await MainConnection.DeleteItems<ShoppingCartItemConsultantUse>(consultantUseShoppingCartItems);
            // The indication is updated with true after the rows are gone.
            await _userIndicationService.UpdateIndication(IndicationFlavor.OpenOrder, id, true);

            return true;
        }

            /// <summary>
            /// Returns an order by the id of the order and the type of child class
            /// </summary>
            /// <typeparam name="T">OrderClass</typeparam>
            /// <param name="id">id of the order</param>
            /// <returns></returns>
            public async Task<OrderSeminar> GetSeminarOrderByType<T>(string id, CancellationToken cancellationToken = default(CancellationToken)) where T : OrderSeminar, new()
        {
            // T chooses the table, so the same method reads a finished OrderSeminar or a
            // PendingSeminarOrder by Id. It returns null if there is no such row.
            try
            {
                T result = await MainConnection.GetItem<T>(item => item.Id == id, cancellationToken: cancellationToken);

                if (result == null)
                {
                    return null;
                }

                await MainConnection.GetChildrenAsync(result);
                

                // As in GetPendingSeminarOrder, null item lists become empty ones.
                if (result.ShoppingCartItemSeminar == null)
                    result.ShoppingCartItemSeminar = new List<ShoppingCartItemSeminar>();

                if (result.ShoppingCartItemConsultantUse == null)
                    result.ShoppingCartItemConsultantUse = new List<ShoppingCartItemConsultantUse>();

                if (result.Customer != null && result.Customer.AddressId.HasValue)
                {
                    await result.Customer.LoadAddress(MainConnection, cancellationToken);
                }

                foreach (ShoppingCartItemSeminar shoppingCartItem in result.ShoppingCartItemSeminar)
                {
                    // On cancellation the partly loaded order is returned rather than null, so
                    // later items in it may lack their children.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Logger.Info("cancelled");
                        return result;
                    }

                    await MainConnection.GetChildrenAsync(shoppingCartItem);
                    await MainConnection.GetChildrenAsync(shoppingCartItem.Seminar);
                    if (shoppingCartItem.Seminar.AddressId.HasValue)
                    {
                        await shoppingCartItem.Seminar.LoadAddress(MainConnection, cancellationToken);
                    }
                }

                foreach (ShoppingCartItemConsultantUse shoppingCartItemConsultantUse in result.ShoppingCartItemConsultantUse)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Logger.Info("cancelled");
                        return result;
                    }

                    await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse);
                    await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse.Seminar);
                    await MainConnection.GetChildrenAsync(shoppingCartItemConsultantUse.SingleConsultantUseItems);
                    foreach (var item in shoppingCartItemConsultantUse.SingleConsultantUseItems)
                    {
                        // Consultant-use items keep their seminars only through
                        // ArticleConsultantUseItemAllocation rows, so item.Articles is rebuilt
                        // from them with one Seminar lookup per allocation.
                        var allocations = await MainConnection.GetTable<ArticleConsultantUseItemAllocation>(alloc => alloc.SingleConsultantUseItemId == item.Id, cancellationToken: cancellationToken);
                        foreach (var allocation1 in allocations)
                        {
                            var seminars = await MainConnection.GetTable<Seminar>(seminar => seminar.Id == allocation1.ArticleId, cancellationToken: cancellationToken);
                            // If no seminar has the allocation's ArticleId, FirstOrDefault adds
                            // null. The Any check in SyncSeminarOrderWithDatabase skips null
                            // entries.
                            item.Articles.Add(seminars.FirstOrDefault());
                        }
                    }
                }

                return result;
            }
            catch (InvalidOperationException ex)
            {
                // Only InvalidOperationException is caught; it is logged and the method returns
                // null, while other exceptions reach the caller.
                Logger.Log(ex.ToString(), Severity.Error);
            }

            return null;
        }

        /// <summary>
        /// Creates an order if no order exists and returns all available offers if there is no current list of offers
        /// </summary>
        public async Task<List<OrderListTemplate>> PrepareOrder(string customerId = null, Customer customer = null)
        {
            // Needs a signed-in user; without one it logs and returns null.
            User user = _userService.CurrentUser;
            if (user == null)
            {
                Logger.Log("user == null", Severity.Warning);
                return null;
            }

            // An existing in-memory order is kept as it is, so customerId and customer only take
            // effect when a new draft is created. ChangeCurrentSeminarOrderCustomer changes the
            // customer of an existing one.
            if (_currentSeminarOrder == null)
            {
                // Today's stored draft wins over a new one. A new draft is dated today, has
                // OrderDate DateTime.MinValue and uses the user's DistrictId as CreatingUserId,
                // which also becomes the first part of the order Id.
                _currentSeminarOrder = await GetPendingSeminarOrder() ??
                                       new PendingSeminarOrder
                                       {
                                           CreationDate = DateTime.Now.Date,
                                           ContractDate = DateTime.Now.Date,
                                           OrderDate = DateTime.MinValue,
                                           CreatingUser = user,
                                           CreatingUserId = user.DistrictId,
                                           CustomerId = customerId,
                                           Customer = customer,
                                           OrderType = OrderType.OrderWithVisit,
                                           SyncStatus = SynchronizationStatus.Pending,
                                           ShoppingCartItemSeminar = new List<ShoppingCartItemSeminar>(),
                                           ShoppingCartItemConsultantUse = new List<ShoppingCartItemConsultantUse>()
                                       };
            }

            if (_currentSeminarOrder == null)
            {
                Logger.Log("_currentSeminarOrder == null", Severity.Warning);
                return null;
            }

            // The Id is recomputed on every call from the rows stored at that moment.
            _currentSeminarOrder.Id = await GetOrderSeminarId(_currentSeminarOrder);

            return await GenerateOrderSeminarTemplateList(_currentSeminarOrder);
        }

        /// <summary>
        /// Moves the draft to another customer. Because the order Id contains the customer Id, the
        /// stored drafts are deleted, a new Id is built and the draft is written again as Pending.
        /// Example: "12-0-0" with new customer "C7" becomes "12-C7-0" when no stored order starts
        /// with "12-C7-".
        /// </summary>
        public async Task ChangeCurrentSeminarOrderCustomer(string customerId, Customer customer)
        {
            if (_currentSeminarOrder == null)
            {
                Logger.Log("_currentSeminarOrder == null", Severity.Warning);
                return;
            }

            // Deletes all pending drafts with their seminar cart items; the sync below writes the
            // in-memory items again under the new OrderId.
            await DeletePendingSeminarOrders();

            _currentSeminarOrder.Customer = customer;
            _currentSeminarOrder.CustomerId = customerId;
            _currentSeminarOrder.Id = await GetOrderSeminarId(_currentSeminarOrder);

            await SyncSeminarOrderWithDatabase(_currentSeminarOrder, SynchronizationStatus.Pending);
        }

        public bool IsSeminarShoppingBasketEmpty(OrderSeminar order = null)
        {
            if (order == null)
                order = _currentSeminarOrder;

            // Empty means no order, a missing item list, or both lists without entries. A single
            // seminar or consultant-use item makes it non-empty.
            return order == null || order.ShoppingCartItemSeminar == null || order.ShoppingCartItemConsultantUse == null || order.ShoppingCartItemSeminar.Count == 0 && order.ShoppingCartItemConsultantUse.Count == 0;
        }

        /// <summary>
        /// Resets the in-memory draft and the removal queue, then deletes the stored drafts, so the
        /// next PrepareOrder builds a new draft.
        /// </summary>
        public async Task ClearCurrentSeminarOrder(bool deleteShoppingCartItems = true)
        {
            _removedSeminarItems = null;
            _currentSeminarOrder = null;
            await DeletePendingSeminarOrders(deleteShoppingCartItems);
        }

        public async Task FinishSeminarOrder(OrderSeminar order)
        {
            await SyncSeminarOrderWithDatabase(order, SynchronizationStatus.Inserted);
            // false keeps the cart item rows, which the sync above has just written under the
            // finished order's Id; only the PendingSeminarOrder rows are removed.
            await ClearCurrentSeminarOrder(false);
        }

        /// <summary>
        /// Refreshes the shopping basket
        /// </summary>
        public async Task<List<OrderListTemplate>> RefreshSeminarShoppingCart(ObservableCollection<OrderListTemplate> orderList, List<OrderListTemplate> basketList, OrderSeminar order)
        {
            // Any null argument leaves everything unchanged and returns basketList as given.
            if (orderList == null || basketList == null || order == null)
            {
                Logger.Log(
                    $"orderList={orderList}, basketList={basketList}, order={order}", Severity.Info);
                return basketList;
            }

            // Walks the full offer list, so edits to rows both inside and outside the basket are
            // applied. Each row's Amount sets the number of participants or consultant-use items
            // of its cart item.
            foreach (OrderListTemplate orderListTemplate in orderList)
            {
                if (orderListTemplate is OrderSeminarListArticle articleSeminarTemplate)
                {
                    BaseShoppingCartItemSeminar shoppingCartItem = articleSeminarTemplate.ShoppingCartItem;
                    var shoppingCartItemSeminar = shoppingCartItem as ShoppingCartItemSeminar;
                    var shoppingCartItemConsultantUse = shoppingCartItem as ShoppingCartItemConsultantUse;

                    if (shoppingCartItemSeminar != null)
                    {
                        // A positive difference adds blank SeminarParticipant objects, which are
                        // only stored by the sync at the end.
                        int addParticipants =
                            shoppingCartItem.Amount - shoppingCartItemSeminar.SeminarParticipants.Count;

                        for (int i = 0; i < addParticipants; i++)
                        {
                            shoppingCartItemSeminar.SeminarParticipants.Add(new SeminarParticipant());
                        }

                        if (addParticipants < 0)
                        {
                            // A negative difference removes from the end, with amountParticipants
                            // fixed before the loop. Example: 5 participants and Amount 3 give
                            // addParticipants -2; i = 0 yields index 4 and i = -1 yields index 3,
                            // so the last two are deleted from the database and then from the
                            // list.
                            for (int amountParticipants = shoppingCartItemSeminar.SeminarParticipants.Count,
                                i = 0;
                                i > addParticipants;
                                i--)
                            {
                                int index = amountParticipants - Math.Abs(i) - 1;
                                SeminarParticipant toDelete =
                                    shoppingCartItemSeminar.SeminarParticipants.ElementAt(index);
                                await MainConnection.DeleteItem(toDelete);

                                shoppingCartItemSeminar.SeminarParticipants.Remove(toDelete);
                            }
                        }
                    }

                    // Consultant-use items follow the same rule as participants: blank
                    // SingleConsultantUseItem objects are added, and surplus ones are deleted from
                    // the end.
                    if (shoppingCartItemConsultantUse != null)
                    {
                        int addConsultantuseItems =
                            shoppingCartItem.Amount - shoppingCartItemConsultantUse.SingleConsultantUseItems.Count;

                        for (int i = 0; i < addConsultantuseItems; i++)
                        {
                            shoppingCartItemConsultantUse.SingleConsultantUseItems.Add(new SingleConsultantUseItem());
                        }

                        if (addConsultantuseItems < 0)
                        {
                            for (int amountConsultantUseItems = shoppingCartItemConsultantUse.SingleConsultantUseItems.Count, i = 0;
                                i > addConsultantuseItems;
                                i--)
                            {
                                int index = amountConsultantUseItems - Math.Abs(i) - 1;
                                SingleConsultantUseItem toDelete =
                                    shoppingCartItemConsultantUse.SingleConsultantUseItems.ElementAt(index);
                                await MainConnection.DeleteItem(toDelete);

                                shoppingCartItemConsultantUse.SingleConsultantUseItems.Remove(toDelete);
                            }
                        }
                    }

                    // A row with zero participants leaves the basket, but only if its item is in
                    // the order; RemoveSeminarFromBasket queues the item for deletion.
                    if (articleSeminarTemplate.AmountParticipants == 0)
                    {
                        if (order.ShoppingCartItemSeminar.Contains(shoppingCartItem) ||
                            order.ShoppingCartItemConsultantUse.Contains(shoppingCartItem))
                        {
                            basketList = RemoveSeminarFromBasket(articleSeminarTemplate, basketList, order);
                        }
                    }
                    else
                    {
                        if (shoppingCartItemSeminar != null)
                        {
                            // Matching is by Seminar.Id. A known seminar has its item replaced in
                            // the order list, so the row's edited item object is the one saved; an
                            // unknown one is added to both the basket and the order.
                            int index = order.ShoppingCartItemSeminar.FindIndex(item => item.Seminar.Id == shoppingCartItem.Seminar.Id);
                            if (index >= 0)
                            {
                                order.ShoppingCartItemSeminar[index] = shoppingCartItemSeminar;
                            }
                            else
                            {
                                basketList = AddSeminarToBasket(articleSeminarTemplate, basketList, order);
                            }
                        }

                        if (shoppingCartItemConsultantUse != null)
                        {
                            int index = order.ShoppingCartItemConsultantUse.FindIndex(
                                item => item.Seminar.Id == shoppingCartItem.Seminar.Id);
                            if (index >= 0)
                            {
                                order.ShoppingCartItemConsultantUse[index] = shoppingCartItemConsultantUse;
                            }
                            else
                            {
                                basketList = AddSeminarToBasket(articleSeminarTemplate, basketList, order);
                            }
                        }
                    }
                }
            }

            // One sync at the end writes the order with its current status and applies queued
            // removals only if it is the pending draft.
            await SyncSeminarOrderWithDatabase(order, order.SyncStatus);

            return basketList;
        }

        /// <summary>
        /// Get a list of OrderListTemplates from an OrderSeminar, with each seminar added to its section of the shopping cart.
        /// </summary>
        /// <returns>Returns a list of OrderListTemplates</returns>
        public async Task<List<OrderListTemplate>> GenerateOrderSeminarTemplateList(OrderSeminar order, bool editableArticles = true)
        {
            // A null order gives null, while an order without any article templates gives an empty
            // list.
            if (order == null) return null;

            ObservableCollection<OrderSeminarListArticle> generatedShoppingList = await _seminarService.GetOrderListTemplatesByShoppingCartSeminarItems(order);

            if (generatedShoppingList == null || generatedShoppingList.Count == 0)
                return new List<OrderListTemplate>();

            List<OrderListTemplate> result = new List<OrderListTemplate>();

            foreach (var article in generatedShoppingList)
            {
                // With editableArticles false each row is marked read-only; true leaves IsEditable
                // as the seminar service set it.
                if (!editableArticles)
                    article.IsEditable = false;

                // Each article goes through AddSeminarToBasket with modifyCurrentOrder false
                // because the items already belong to the order. This builds the sections and
                // summary totals from scratch.
                result = AddSeminarToBasket(article, result, order, false);
            }

            return result;
        }

        /// <summary>
        /// Gets a list of all seminars or consultant uses as OrderListTemplates. 
        /// All entries already displayed in the shopping cart are set to the beginning of the list.
        /// A header and the list of all templates not already in the shopping cart are added to the end of the list.
        /// The header is only visible if there is at least one such template.
        /// </summary>
        /// <param name="discount">True, if the discount should be calculated based on the list of seminar after adding additional templates this method generates by itself.</param>
        /// <param name="filterBySalesState">True, if the list should be filtered by the salesState.</param>
        /// <param name="materialIdentifier">Defines if the templates are seminars or consultant uses</param>
        /// <returns></returns>
        public async Task<ObservableCollection<OrderListTemplate>> GenerateSeminarOrderList(OrderSeminar order,
            List<OrderListTemplate> basketList, DateTime date, string materialIdentifier,
            bool discount = false, bool filterBySalesState = false)
        {
            // Unlike GenerateOrderSeminarTemplateList, a null order gives an empty collection.
            if (order == null)
            {
                Logger.Log("order == null");
                return new ObservableCollection<OrderListTemplate>();
            }

            // Offers are fetched for the order's creation date and customer. The date parameter is
            // used only for the discount calculation at the end.
            var articles = await _seminarService.GetSeminarOrderListTemplates(materialIdentifier,
                order.CreationDate, order.Customer, filterBySalesState);

            if (materialIdentifier == ConsultantUserIdentifier)
            {
                var tmpArticles = articles.Where(article => article.ShoppingCartItem.Seminar.HeadMaterial == null).ToList();
                articles = new ObservableCollection<OrderSeminarListArticle>(tmpArticles);
            }

            OrderListHeader articleHeader = materialIdentifier.Equals(SeminarIdentifier)
                ? new OrderListHeader("Alle Seminare")
                : new OrderListHeader("Alle Fachberatereinsätze");

            ObservableCollection<OrderListTemplate> result = new ObservableCollection<OrderListTemplate>();

            // Basket rows come first, in their current order, followed by the header of all
            // remaining offers.
            foreach (OrderListTemplate orderListTemplate in basketList)
            {
                result.Add(orderListTemplate);
            }

            result.Add(articleHeader);
            bool visible = false;

            if (articles != null)
            {
                OrderListSectionSummary allArticleSection = new OrderListSectionSummary { ShowChangePercentalDiscount = false };

                foreach (OrderSeminarListArticle orderListArticle in articles)
                {
                    // An offer is skipped when any basket article refers to a seminar with the
                    // same Id, so a seminar appears either in the basket or in the offer list.
                    List<OrderListTemplate> contains = basketList.Where(item => item is OrderSeminarListArticle && (item as OrderSeminarListArticle).ShoppingCartItem.Seminar.Id == orderListArticle.ShoppingCartItem.Seminar.Id).ToList();

                    if (contains == null || contains.Count == 0)
                    {
                        // Offers outside the basket share one header and one section summary, the
                        // latter created without arguments.
                        orderListArticle.Header = articleHeader;
                        orderListArticle.SectionSummary = allArticleSection;
                        result.Add(orderListArticle);
                        visible = true;
                    }
                }

                // The summary goes after the offers. With a null article list, neither offers nor
                // the summary are added, only the header.
                result.Add(allArticleSection);
            }

            articleHeader.IsVisible = visible;

            // With discount true, the whole collection, basket rows included, goes through
            // CalculateAllDiscounts for date, and its result is returned instead.
            return discount ? await _articleService.CalculateAllDiscounts(result, date) : result;
        }

        /// <summary>
        /// Saves with the order's own status. For a PendingSeminarOrder whose status is already
        /// Inserted, this writes a new OrderSeminar built from it, as FinishSeminarOrder does.
        /// </summary>
        public async Task UpdateSeminarOrder(OrderSeminar order)
        {
            await SyncSeminarOrderWithDatabase(order, order.SyncStatus);
        }

        /// <summary>
        /// Writes the participants of the given items only; the items and the order are not
        /// written.
        /// </summary>
        public async Task UpdateParticipantsForSeminarOrder(List<ShoppingCartItemSeminar> seminars)
        {
            foreach (ShoppingCartItemSeminar seminar in seminars)
            {
                foreach (SeminarParticipant participant in seminar.SeminarParticipants)
                {
                    await MainConnection.UpdateItem(participant);
                }
            }
        }

        /// <summary>
        /// Brings OpenSeminarOrder indications in line with the inserted orders the current user
        /// may read. Each such order gets its indication updated with false, and every pending
        /// indication without such an order is updated with true.
        /// </summary>
        public async Task ShowOpenOrders()
        {
            List<OrderSeminar> orders =
                await MainConnection.GetTable<OrderSeminar>(item => item.SyncStatus == SynchronizationStatus.Inserted);

            List<Indication> indications = (await _userIndicationService.LoadPendingIndications(item => item.Flavor == IndicationFlavor.OpenSeminarOrder)).ToList();
            
            List<Indication> notCompletedOrders = new List<Indication>();
            // Starts as a copy of all pending indications. Entries are removed for every order
            // found, so what remains belongs to no visible inserted order.
            List<Indication> completedOrders= new List<Indication>(indications);

            orders = orders.Where(o => _userService.UserCanReadUserData(o.CreatingUserId, _userService.CurrentUser)).ToList();

            if (orders == null)
                return;

            // Example: indications for A and B, and visible orders A and C. A and C are updated
            // with false (C without an earlier indication), and B, left in completedOrders, is
            // updated with true.
            foreach (var order in orders)
            {
                Indication indication =
                    indications.FirstOrDefault(item => item.ObjectReference == order.Id);

                if (indication != null)
                    notCompletedOrders.Add(indication);

                completedOrders.Remove(indication);
                await _userIndicationService.UpdateIndication(IndicationFlavor.OpenSeminarOrder, order.Id, false);
            }

            foreach (var completedOrder in completedOrders)
            {
                await _userIndicationService.UpdateIndication(IndicationFlavor.OpenSeminarOrder, completedOrder.ObjectReference, true);
            }
        }
        #endregion
    }
}
