/*
 * Converts orders in both directions between the local SQLite tables and the backend's
 * qualifier-keyed REST format. SendItems takes every local order whose status is Inserted, builds
 * an OrderRestWrapper through GetOrderRestWrapper (a chain of Handle steps that each fill one
 * section of a copy of the order), posts it and marks the order Pending. A backend order-id error
 * instead sends the order through SetNewOrderNumber, which re-keys the order and its dependent
 * rows under a fresh number. Migrate runs the other way inside one transaction: it rebuilds each
 * received wrapper as an Order or OrderSeminar, replacing local copies still Inserted or Pending,
 * and commits only if no wrapper threw. Both loops poll SynchronizationService.CancelSync between
 * orders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Application;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Orders;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using Refit;

namespace MisaNor.Core.RestWrapper.Orders
{
    [Endpoint("orders")]
    [Name("Aufträge")]
    public class OrderListRestWrapper : BaseRestWrapper<Order>
    {
        /// <summary>
        /// Date qualifiers are matched against OrderIdocDateQualifier.Qualifier. Reading and
        /// writing use different creation-date codes ("012" read, "029" written), while delivery
        /// uses "002" both ways. ValutaDateQualifier carries either the valuta date or the target
        /// date, and OrderInfos.PaymentKey tells which one it is.
        /// </summary>
        private const string ValutaDateQualifier = "024";
        private const string SapCreationDateQualifier = "011";
        private const string SendDeliveryDateQualifier = "002";
        private const string SendCreationDateQualifier = "029";
        private const string GetDeliveryDateQualifier = "002";
        private const string GetOrderDateQualifier = "022";
        private const string GetCreationDateQualifier = "012";
        /// <summary>
        /// Reference qualifiers are matched against OrderReferenceWrapper.Qualifier.
        /// IdocNumberQualifier has the same value as the delivery date qualifiers, but it is only
        /// looked up in the reference list, so the two never meet.
        /// </summary>
        private const string SubmissionNumberQualifier = "007";
        private const string CustomerBelnrQualifier = "001";
        private const string IdocNumberQualifier = "002";
        /// <summary>
        /// CashOnDeliveryQualifier is compared with OrderInfos.ShippingKey, and TargetQualifier
        /// with OrderInfos.PaymentKey, both when reading and when writing.
        /// </summary>
        private const string CashOnDeliveryQualifier = "41";
        private const string TargetQualifier = "0003";
        private const string ArticleTypeQualifier = "002";
        private const string RecommendedRetailPriceQualifier = "ZUPE";
        private const string GrossPriceQualifier = "PR00";
        /// <summary>
        /// NetPriceQualifier conditions carry an absolute total price. GrossPriceDiscountQualifier
        /// conditions carry a percentage that is sent as a negative number or zero.
        /// </summary>
        private const string NetPriceQualifier = "ZNET";
        private const string GrossPriceDiscountQualifier = "ZSP1";
        /// <summary>
        /// OrderTypeQualifier selects the organization entry. On send, every order carries
        /// OrderInAppQualifier as its content; on receive, the matching entry's content becomes
        /// DescriptionKey.
        /// </summary>
        private const string OrderTypeQualifier = "012";
        public const string OrderInAppQualifier = "ZTAA";
        /// <summary>
        /// Mapped to and from OrderType by the two HandleOrderInfos overloads. Any other received
        /// code becomes OrderType.Unknown.
        /// </summary>
        private const string OrderWithVisitQualifier = "AMB";
        private const string OrderWithoutVisitQualifier = "AOB";
        /// <summary>
        /// Used as the Id of the text block when texts are sent. On receive, the incoming text
        /// block Id is also the CustomerTextSection Id.
        /// </summary>
        private const string OrderTextQualifier = "Z001";

        /// <summary>
        /// Filled from the "orders" array of a download. Migrate iterates it directly, so it must
        /// be set before Migrate runs.
        /// </summary>
        [JsonProperty("orders")]
        public List<OrderRestWrapper> Orders { get; set; }

        /// <summary>
        /// Uploads local orders one at a time and reports progress as subStep out of the number of
        /// orders found. A failure or exception on one order is logged, and the remaining orders
        /// are still sent. The result is false if any order failed. When CancelSync is set, the
        /// method returns at once and the remaining orders are left Inserted for a later run.
        /// </summary>
        public override async Task<bool> SendItems(SQLiteAsyncConnection connection,
            ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            var success = true;

            // Only Inserted orders are picked up. A successful send moves an order to Pending, so
            // it is not sent again.
            var orders = await connection.GetTable<Order>(item => item.SyncStatus == SynchronizationStatus.Inserted);
            var subStep = 0;
            var maxSubSteps = orders.Count;

            foreach (var order in orders)
            {
                // The progress text uses the order number and falls back to the Id while no order
                // number is set.
                var msg = "Auftrag " + (order.OrderNumber ?? order.Id);
                synchronizationService.SendProgressNotification<OrderListRestWrapper>(
                    new SynchronizationEventArgs(msg, ++subStep, maxSubSteps, true));

                try
                {
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        return success;
                    }

                    // Success stays false once any order has failed, even if later orders succeed.
                    if (!await HandleSendOrder(order, connection, synchronizationService))
                        success = false;
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Debug);
                    Logger.Log(e.StackTrace, Severity.Debug);
                    success = false;
                }
            }

            return success;
        }

        /// <summary>
        /// Each Handle step replaces one section of the wrapper. HandleReferences must put the
        /// submission-number reference in place, because SetNewOrderNumber later reads it back from
        /// this wrapper. The contact-person, shopping-cart and text steps read the database. The
        /// cart step also loads the order's cart items onto the passed order object.
        /// </summary>
        public async Task<OrderRestWrapper> GetOrderRestWrapper(Order order, SQLiteAsyncConnection connection)
        {
            //das ganze als Copy um den Auftrag nicht zu verändern
            var wrapper = order.Copy<OrderRestWrapper>();

            wrapper = HandleReferences(order, wrapper);
            wrapper = HandleIdocDateQualifiers(order, wrapper);
            wrapper = HandleOrderInfos(order, wrapper);
            wrapper = HandleIdocOrganizations(order, wrapper);
            wrapper = await HandleOrderContactPersonWrapper(order, wrapper, connection);
            wrapper = await HandleShoppingCartRestWrappers(order, wrapper, connection);
            wrapper = await HandleOrderTextReverse(order, wrapper, connection);

            return wrapper;
        }

        /// <summary>
        /// Text lines are taken from the stored text allocations, not from Description. They are
        /// sent only when the order service returns allocations and Description is not blank;
        /// otherwise TextWrapper is cleared. If building the lines throws, the error is logged and
        /// TextWrapper keeps whatever value the copy gave it.
        /// </summary>
        private async Task<OrderRestWrapper> HandleOrderTextReverse(Order order, OrderRestWrapper wrapper,
            SQLiteAsyncConnection connection)
        {
            var orderService = Mvx.IoCProvider.Resolve<IOrderService>();
            var allocations = await orderService.GetOrderTextAllocationsForOrder(order.Id);
            if (allocations == null || !allocations.Any() || string.IsNullOrWhiteSpace(order.Description))
            {
                wrapper.TextWrapper = null;
                return wrapper;
            }

            var textWrapper = new OrderTextRestWrapper
            {
                Id = OrderTextQualifier,
                TextLineWrappers = new List<OrderTextLineRestWrapper>()
            };

            try
            {
                // One line per allocation, in the order the service returns them, with FormatSign
                // sent as Format.
                foreach (var allocation in allocations)
                    textWrapper.TextLineWrappers.Add(
                        new OrderTextLineRestWrapper {Line = allocation.OrderTextLine.Line, Format = allocation.OrderTextLine.FormatSign});
                wrapper.TextWrapper = textWrapper;
            }
            catch (Exception e)
            {
                Logger.Log(e.ToString(), Severity.Debug);
            }

            return wrapper;
        }

        /// <summary>
        /// Returns true on cancel, so an order skipped by cancellation does not make SendItems
        /// report a failure.
        /// </summary>
        private async Task<bool> HandleSendOrder(Order order, SQLiteAsyncConnection connection, ISynchronizationService synchronizationService)
        {
            if (SynchronizationService.CancelSync)
            {
                Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                return true;
            }

            var wrapper = await GetOrderRestWrapper(order, connection);
            return await SendOrder(order, wrapper, connection, synchronizationService);
        }

        /// <summary>
        /// Posts the wrapper. On success the order becomes Pending with no SyncError, and the
        /// open-order indication is updated. For an ApiException whose body carries the order-id
        /// error code, the order is re-keyed by SetNewOrderNumber and not written here. Other API
        /// errors write the order back unchanged, so it stays Inserted and is retried on the next
        /// sync. Any other exception stores its message in SyncError.
        /// </summary>
        private async Task<bool> SendOrder(Order order, OrderRestWrapper wrapper, SQLiteAsyncConnection connection, ISynchronizationService synchronizationService)
        {
            if (wrapper == null)
            {
                Logger.Log("wrapper == null",Severity.Error);
                return false;
            }

            var success = true;
            var json = string.Empty;
            var updateOrder = true;

            try
            {
                Logger.Log("Sende Auftrag: " + order.Id);

                // A missing indication service only produces a warning; the send still goes ahead
                // without the indication update.
                if (!Mvx.IoCProvider.TryResolve<IUserIndicationService>(out var indicationService))
                {
                    Logger.Log("indicationService konnte nicht resolved werden!", Severity.Warning);
                }

                await synchronizationService.SendSyncItem(wrapper, "orders", HttpMethod.Post, true, true);
                json = JsonConvert.SerializeObject(wrapper, Formatting.Indented);
                // Pending marks an order as sent but not yet confirmed. Migrate still replaces
                // Pending orders when the server's copy arrives.
                order.SyncStatus = SynchronizationStatus.Pending;
                order.SyncError = null;

                if (indicationService != null)
                    await indicationService.UpdateIndication(IndicationFlavor.OpenOrder, order.Id, true, null, null, null);
            }
            catch (ApiException e)
            {
                success = false;

                if (!string.IsNullOrWhiteSpace(e.Content))
                {
                    // An exception thrown while reading the error body escapes this catch.
                    // SendItems' catch then logs it and counts the order as failed.
                    var error = JsonConvert.DeserializeObject<BackendErrorResponse>(e.Content);
                    if (!string.IsNullOrWhiteSpace(error?.ErrorCode))
                        if (error.ErrorCode == GlobalConstants.OrderIdErrorCode)
                        {
                            // SetNewOrderNumber writes the order under its new Id and deletes the
                            // old one. Writing this in-memory order afterwards would store it
                            // again under the old Id.
                            updateOrder = false;
                            await SetNewOrderNumber(wrapper, connection);
                        }
                }
            }
            catch (Exception e)
            {
                Logger.Log("ORDER=" + order.Id,Severity.Error);
                Logger.Log(e.Message,Severity.Error);
                Logger.Log(e.StackTrace,Severity.Error);
                order.SyncError = e.Message;
                success = false;
            }

            if (!success) Logger.Log(json, Severity.Error);
            // Runs both on success and on failures other than a renumbering.
            if (updateOrder) await connection.UpdateItem(order);
            return success;
        }

        /// <summary>
        /// Gives an order that the backend rejected for its Id a new Id, built from the district
        /// and the settings counter. The order goes back to Inserted with SyncError set to the
        /// error code, so the next SendItems sends it again. Cart items, contact reports and text
        /// allocations are moved to the new Id. Example: OrderNumber "41" and district "123" give
        /// the Id "1230000041", and the stored counter becomes "42". A non-numeric counter makes
        /// int.Parse throw, and SendItems' catch handles it.
        /// </summary>
        private async Task SetNewOrderNumber(OrderRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            var idElement =
                wrapper.OrderReferences.FirstOrDefault(item => item.Qualifier == SubmissionNumberQualifier);
            if (idElement?.Number == null)
            {
                Logger.Log("idElement == null", Severity.Warning);
                return;
            }

            var oldId = idElement.Number;

            var userService = Mvx.IoCProvider.Resolve<IUserService>();
            // The settings row is chosen by the current user's district, so each district keeps
            // its own counter.
            var mySettings =
                await connection.GetItem<UserSettings>(item => item.District == userService.CurrentUser.DistrictId);

            if (mySettings == null)
            {
                Logger.Log("Settings == null", Severity.Warning);
                return;
            }

            // The current counter value becomes the new number, and the counter is advanced for
            // the next renumbering.
            var actNumber = int.Parse(mySettings.OrderNumber);
            mySettings.OrderNumber = (actNumber + 1).ToString();
            var newNumber = actNumber.ToString().PadLeft(7, '0');
            var newId = userService.CurrentUser.DistrictId + newNumber;
            Logger.Log(
                "Setze neue OrderId[" + newId + "] für Auftrag[" + oldId + "]");
            // This only changes the wrapper in memory; it is not resent in this call.
            idElement.Number = newId;
            //Falls es sich um einen bereits bekannten Auftrag handelt, müssen auch die Shoppingcartitems aktualisiert werden
            var order = await connection.GetItem<Order>(item => item.Id == oldId);
            if (order == null)
            {
                Logger.Log("Order " + oldId + " lokal nicht vorhanden", Severity.Warning);
                return;
            }

            var shoppingCartItems =
                await connection.GetTable<ShoppingCartItem>(item => item.OrderId == oldId);
            order.Id = newId;
            order.SyncStatus = SynchronizationStatus.Inserted;
            order.SyncError = GlobalConstants.OrderIdErrorCode;
            //Abhängigkeiten müssen ebenfalls aktualisiert werden

            Logger.Log(
                $"Setze {shoppingCartItems.Count} shoppingCartItems auf neue OrderId[{newId}] für alten Auftrag[{oldId}]");
            // Each dependent row has both its foreign key and its navigation reference pointed at
            // the renamed order.
            foreach (var shoppingCartItem in shoppingCartItems)
            {
                shoppingCartItem.OrderId = newId;
                shoppingCartItem.Order = order;
            }

            var customerContactReports =
                await connection.GetTable<CustomerContactReport>(item => item.OrderId == oldId);
            Logger.Log(
                $"Setze {customerContactReports.Count} Kundenkontaktberichte auf neue OrderId[{newId}] für alten Auftrag[{oldId}]");
            foreach (var customerContactReport in customerContactReports)
            {
                customerContactReport.OrderId = newId;
                customerContactReport.Order = order;
            }

            var texts =
                await connection.GetTable<OrderTextAllocation>(item => item.OrderId == oldId);
            Logger.Log(
                $"Setze {texts.Count} TextAllocations auf neue OrderId[{newId}] für alten Auftrag[{oldId}]");
            foreach (var orderTextAllocation in texts)
            {
                orderTextAllocation.OrderId = newId;
                orderTextAllocation.Order = order;
            }

            // Write order: the settings, then the renamed order, then the deletion of the old Id
            // through the order service, then the dependent rows under the new Id.
            Logger.Log("Aktualisiere Einstellungen");
            await connection.UpdateItem(mySettings);
            Logger.Log("Aktualisiere Order");
            await connection.UpdateItem(order);

            var orderService = Mvx.IoCProvider.Resolve<IOrderService>();
            await orderService.DeleteOrder(oldId);

            Logger.Log($"Aktualisiere {shoppingCartItems.Count} ShoppingCartItems");
            await connection.UpdateItems(shoppingCartItems);
            Logger.Log($"Aktualisiere {customerContactReports.Count} Kundenkontaktberichte");
            await connection.UpdateItems(customerContactReports);
            Logger.Log($"Aktualisiere {texts.Count} TextAllocations");
            await connection.UpdateItems(texts);
        }

        /// <summary>
        /// Imports the downloaded Orders within one transaction. Old local rows are deleted by the
        /// handlers as they go, while the rebuilt orders are only collected and written together at
        /// the end. If any wrapper throws, success becomes false, and the rollback also undoes
        /// those deletions and any customers inserted along the way. When CancelSync is set, what
        /// has been collected so far is written and committed.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection,
            ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log(string.Format("Migrate von Type: {0} wird ausgeführt", Type));
            var totalWatch = Stopwatch.StartNew();
            var watch = new Stopwatch();
            var success = true;

            // weil wir am Anfang des nächsten Durchlaufs ein + rechnen
            var step = GetFirstStep(pageNumber);
            var orders = new List<Order>();
            var ordersSeminar = new List<OrderSeminar>();

            await connection.BeginTransaction();

            foreach (var orderRestWrapper in Orders)
                try
                {
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        // Cancel writes the orders collected so far and commits what was done.
                        await connection.UpdateItems(orders);
                        await connection.UpdateItems(ordersSeminar);
                        await connection.Commit();
                        return success;
                    }

                    synchronizationService.SendProgressNotification<OrderListRestWrapper>(
                        new SynchronizationEventArgs("Aufträge", ++step, GetActResultCount(), true));


                    // Orders whose every cart line holds an article with an Id starting with "S"
                    // are stored as OrderSeminar; all others are stored as Order.
                    if (IsSeminarOrder(orderRestWrapper))
                    {
                        var seminar = await HandleOrderSeminar(orderRestWrapper, connection);
                        if (seminar != null) ordersSeminar.Add(seminar);
                    }
                    else
                    {
                        // A null result means the local copy is in a state that must not be
                        // overwritten, and the wrapper is skipped without counting as a failure.
                        var order = await HandleOrder(orderRestWrapper, connection);
                        if (order != null)
                            orders.Add(order);
                    }

                    watch.Log("Sync einer Order");
                    watch.Restart();
                }
                catch (Exception e)
                {
                    // The loop moves on to the next wrapper, but this single failure makes the
                    // whole list roll back at the end.
                    Logger.Log("IDOC=" + orderRestWrapper.DocNum,Severity.Error);
                    Logger.Log(e.Message,Severity.Error);
                    Logger.Log(e.StackTrace,Severity.Error);
                    success = false;
                }

            Logger.Log($"{orders.Count} Aufträge werden in die Datenbank geschrieben.");
            
            // Orders that share an Id are only reported. They are still written below together
            // with all the other orders.
            var doubleId = orders
                .GroupBy(i => i.Id)
                .Where(i => i.Count() >= 2)
                .ToList();

            if (doubleId != null && doubleId.Any())
            {
                Logger.Log($"Es gibt {doubleId.Count} doppelte Ids");
                
               
                // The individual Ids are logged only outside the live system.
                if (GlobalConstants.SystemType != SystemType.LiveSystem)
                {
                    foreach (var group in doubleId)
                    {
                        foreach (var order in group)
                        {
                            Logger.Log("ID=" + order.Id);
                        }
                    }
                }
            }

            // The collected orders are written and committed only when every wrapper was handled
            // without an exception.
            if (success)
            {
                await connection.UpdateItems(orders);
                await connection.UpdateItems(ordersSeminar);
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Rebuilds one received order. A local copy that is not Inserted or Pending, such as an Ok
        /// order with a bill, is left alone and null is returned. Otherwise the local order and its
        /// cart items are deleted and rebuilt from the wrapper. Step order matters:
        /// HandleOrderReferences sets the final Id before texts, cart items and the bill are looked
        /// up by it, and the contact-person step sets CustomerId before HandleCreatingUser reads
        /// it.
        /// </summary>
        private async Task<Order> HandleOrder(OrderRestWrapper orderRestWrapper, SQLiteAsyncConnection connection)
        {
            // The match uses the document number or the submission number, so an order created
            // locally is found again when the server sends it back under its own number.
            var localOrder = await GetLocalOrder<Order>(orderRestWrapper, connection);

            if (localOrder != null && localOrder.SyncStatus != SynchronizationStatus.Inserted &&
                localOrder.SyncStatus != SynchronizationStatus.Pending)
            {
                Logger.Log($"Auftrag mit Id={localOrder.Id} hat SyncState={localOrder.SyncStatus}. Wird ignoriert", Severity.Warning);
                return null;
            }

            if (localOrder != null)
            {
                Logger.Log("IDOC=" + orderRestWrapper.DocNum + "; Order mit ID=" + localOrder.Id + " lokal vorhanden", Severity.Debug);
                var shoppingCartItems =
                    await connection.GetTable<ShoppingCartItem>(item => item.OrderId == localOrder.Id);
                Logger.Log($"Lösche {shoppingCartItems.Count} ShoppingcartItems", Severity.Debug);

                await connection.DeleteItems(shoppingCartItems);
                Logger.Log("Lösche Order=" + localOrder.Id, Severity.Debug);
                await connection.DeleteItem(localOrder);
            }

            //der Auftrag wird neu erstellt
            var order = localOrder ?? new Order(orderRestWrapper);
            order = await HandleOrderContactPersonWrapper<Order>(order, orderRestWrapper.OrderContactPersonWrapper, connection);
            order = await HandleIdocDateQualifiers<Order>(order, orderRestWrapper.OrderInfos,
                orderRestWrapper.IdocDateQualifiers);
            order = HandleIdocOrganizations<Order>(order, orderRestWrapper.IdocOrganizations);
            // Throws when neither a document number nor a submission number is present. Migrate
            // catches this and rolls back the whole list.
            order = HandleOrderReferences<Order>(order, orderRestWrapper.OrderReferences, orderRestWrapper.DocNum);
            order = HandleTotalSum<Order>(order, orderRestWrapper.TotalOrderValueWrappers);
            order = await HandleOrderTexts(order, orderRestWrapper.TextWrapper, connection);
            order.DocNum = orderRestWrapper.DocNum;
            order.Cursor = orderRestWrapper.Cursor;
            // Runs after the date step, whose order date may already have been replaced by the
            // customer reference date inside HandleOrderReferences.
            order = HandleOrderInfos(order, orderRestWrapper.OrderInfos);

            // Runs after HandleOrderReferences so it uses the final Id. Cart items under the local
            // order's Id were already deleted above.
            var localShoppingCartItems =
                await connection.GetTable<ShoppingCartItem>(item => item.OrderId == order.Id);
            order = await BaseShoppingCartWrapper<Order>.HandleShoppingCartRestWrappers<ShoppingCartItem>(order,
                orderRestWrapper.ShoppingCartRestWrappers, connection, null, null, localShoppingCartItems);
            // Needs the CustomerId set by HandleOrderContactPersonWrapper.
            order = await HandleCreatingUser<Order>(order, connection);

            //Wenn es schon eine Rechnung gibt kann der Auftrag nicht mehr verändert werden
            var bill = await connection.GetItem<Bill>(item => item.OrderId == order.Id);
            // An order with a bill is marked Ok (sent, final) so later downloads leave it alone;
            // otherwise Pending (transferred, may still change on the server).
            order.SyncStatus = bill == null ? SynchronizationStatus.Pending : SynchronizationStatus.Ok;

            return order;
        }

        /// <summary>
        /// Does the same as HandleOrder for seminar orders, but with seminar cart items and without
        /// the text and order-info steps. The separate shipping address, delivery date and valuta
        /// or target date apply only to Order, so the shared handlers skip them here through their
        /// type checks.
        /// </summary>
        private async Task<OrderSeminar> HandleOrderSeminar(OrderRestWrapper orderRestWrapper, SQLiteAsyncConnection connection)
        {
            var localOrder = await GetLocalOrder<OrderSeminar>(orderRestWrapper, connection);

            if (localOrder != null && localOrder.SyncStatus != SynchronizationStatus.Inserted &&
                localOrder.SyncStatus != SynchronizationStatus.Pending)
            {
                Logger.Log($"Auftrag mit Id={localOrder.Id} hat SyncState={localOrder.SyncStatus}. Wird ignoriert", Severity.Warning);
                return null;
            }

            if (localOrder != null)
            {
                Logger.Log("IDOC=" + orderRestWrapper.DocNum + "; Order mit ID=" + localOrder.Id + " lokal vorhanden");
                var shoppingCartItems =
                    await connection.GetTable<ShoppingCartItem>(item => item.OrderId == localOrder.Id);
                Logger.Log($"Lösche {shoppingCartItems.Count} ShoppingcartItems");
                await connection.DeleteItems(shoppingCartItems);
                Logger.Log("Lösche Order=" + localOrder.Id);
                await connection.DeleteItem(localOrder);
            }

            //der Auftrag wird neu erstellt
            var orderSeminar = localOrder ?? new OrderSeminar(orderRestWrapper);
            orderSeminar = await HandleOrderContactPersonWrapper<OrderSeminar>(orderSeminar, orderRestWrapper.OrderContactPersonWrapper, connection);
            orderSeminar = await HandleIdocDateQualifiers<OrderSeminar>(orderSeminar, orderRestWrapper.OrderInfos,
                orderRestWrapper.IdocDateQualifiers);
            orderSeminar = HandleOrderReferences<OrderSeminar>(orderSeminar, orderRestWrapper.OrderReferences, orderRestWrapper.DocNum);
            orderSeminar = HandleIdocOrganizations<OrderSeminar>(orderSeminar, orderRestWrapper.IdocOrganizations);
            orderSeminar = HandleTotalSum<OrderSeminar>(orderSeminar, orderRestWrapper.TotalOrderValueWrappers);
            orderSeminar.DocNum = orderRestWrapper.DocNum;
            orderSeminar.Cursor = orderRestWrapper.Cursor;
            var localShoppingCartItems =
                await connection.GetTable<ShoppingCartItemSeminar>(item => item.OrderId == orderSeminar.Id);
            orderSeminar = await BaseShoppingCartWrapper<OrderSeminar>.HandleShoppingCartSeminarRestWrappers(orderSeminar, orderRestWrapper.ShoppingCartRestWrappers, connection, localShoppingCartItems);
            orderSeminar = await HandleCreatingUser<OrderSeminar>(orderSeminar, connection);

            //Wenn es schon eine Rechnung gibt kann der Auftrag nicht mehr verändert werden
            var bill = await connection.GetItem<Bill>(item => item.OrderId == orderSeminar.Id);
            // As for regular orders, an existing bill makes the order final (Ok), so later
            // downloads ignore it.
            orderSeminar.SyncStatus = bill == null ? SynchronizationStatus.Pending : SynchronizationStatus.Ok;

            return orderSeminar;
        }

        /// <summary>
        /// DescriptionKey becomes the content of the organization entry with OrderTypeQualifier, or
        /// null when there is no such entry or no list. The cast returns the same object, because
        /// callers always pass an instance of T.
        /// </summary>
        private T HandleIdocOrganizations<T>(BaseOrder order, List<OrderIdocOrganization> organizations)
            where T : BaseOrder
        {
            var organization = organizations?.FirstOrDefault(item => item.Qualifier == OrderTypeQualifier);
            order.DescriptionKey = organization?.Content;
            return order as T;
        }

        /// <summary>
        /// The creating user is given as the district of the order's customer. It stays unchanged
        /// when the order has no CustomerId or the customer is not stored locally.
        /// </summary>
        private async Task<T> HandleCreatingUser<T>(BaseOrder order, SQLiteAsyncConnection connection)
            where T : BaseOrder
        {
            if (!string.IsNullOrWhiteSpace(order.CustomerId))
            {
                var customer = await connection.GetItem<Customer>(item => item.Id == order.CustomerId);
                if (customer != null) order.CreatingUserId = customer.DistrictId;
            }

            return order as T;
        }

        /// <summary>
        /// The total comes from the second value entry only. Example: with entries [a, b],
        /// TotalPriceValue becomes b.Sum. With fewer than two entries, the total stays unchanged.
        /// </summary>
        private T HandleTotalSum<T>(BaseOrder order, List<IdocTotalOrderValueWrapper> totalOrderValueWrappers)
            where T : BaseOrder
        {
            if (totalOrderValueWrappers != null && totalOrderValueWrappers.Count >= 2)
                order.TotalPriceValue = totalOrderValueWrappers.ElementAt(1).Sum;

            return order as T;
        }

        // Check, ob eine Order mit deviante Id im lokalen bereits vorhanden ist
        private async Task<T> GetLocalOrder<T>(OrderRestWrapper orderRestWrapper,
            SQLiteAsyncConnection connection)
            where T : BaseOrder, new()
        {
            // Without references there is nothing to match, so the order counts as new.
            if (orderRestWrapper.OrderReferences == null)
            {
                return null;
            }

            var submissionElement =
                orderRestWrapper.OrderReferences.FirstOrDefault(item => item.Qualifier == SubmissionNumberQualifier);
            var numberElement =
                orderRestWrapper.OrderReferences.FirstOrDefault(item => item.Qualifier == IdocNumberQualifier);

            var submissionId = submissionElement?.Number;
            var numberId = numberElement?.Number;

            if (submissionId == null && numberId == null)
            {
                return null;
            }

            // A local row matches when its Id equals the document number, its Id equals the
            // submission number, or its SubmissionNumber equals the submission number. Example: an
            // order sent under Id X comes back with submission number X and document number Y, and
            // is found through Id == X.
            return await connection.GetItem<T>(item =>
                numberId != null && numberId == item.Id ||
                submissionId != null && submissionId == item.Id ||
                submissionId != null && submissionId == item.SubmissionNumber
            );
        }

        /// <summary>
        /// Needs both a purchaser and a consignee entry; if either is missing, only a warning is
        /// logged and CustomerId stays unchanged. For Order, a consignee that differs from the
        /// purchaser becomes the separate shipping address. A purchaser not yet stored locally is
        /// inserted together with its address and location. In every other case CustomerId becomes
        /// the purchaser's Id.
        /// </summary>
        private async Task<T> HandleOrderContactPersonWrapper<T>(BaseOrder order, List<OrderContactPersonWrapper> items,
            SQLiteAsyncConnection connection)
            where T : BaseOrder
        {
            var purchaser = items.FirstOrDefault(item => item.PartnerRoles.Role == CustomerPartnerrole.Purchaser);

            var consignee = items.FirstOrDefault(item => item.PartnerRoles.Role == CustomerPartnerrole.Consignee);

            if (purchaser == null || consignee == null)
            {
                Logger.Log($"purchaser={purchaser}, consignee={consignee}",Severity.Warning);
                return order as T;
            }

            // A missing customer Id is filled from the role assignment, so the lookups and
            // comparisons below work with the assigned Id.
            if (purchaser.Customer.Id == null)
            {
                purchaser.Customer.Id = purchaser.PartnerRoles.AssignedCustomerId;
            }

            if (consignee.Customer.Id == null)
            {
                consignee.Customer.Id = consignee.PartnerRoles.AssignedCustomerId;
            }

            var localCustomers = await connection.GetTable<Customer>(item => item.Id == purchaser.Customer.Id);
            var localCustomer = localCustomers.FirstOrDefault();

            if (purchaser.Customer.Id != consignee.Customer.Id && order is Order extendedOrder)
            {
                extendedOrder.SeparateShippingAddress = consignee.Customer.Address;
                // The location is written before the address, and the address before the order
                // takes its Id, so each row's Id is read after the row it depends on has been
                // stored.
                await connection.UpdateItem(extendedOrder.SeparateShippingAddress.Location);
                extendedOrder.SeparateShippingAddress.LocationId = consignee.Customer.Address.Location.Id;
                await connection.UpdateItem(extendedOrder.SeparateShippingAddress);
                extendedOrder.SeparateShippingAddressId = extendedOrder.SeparateShippingAddress.Id;
            }

            if (localCustomer == null)
            {
                // The same dependency order as above: location, then address, then customer. A
                // customer that already exists locally is not changed.
                await connection.InsertOrReplaceAsync(purchaser.Customer.Address.Location);
                purchaser.Customer.Address.LocationId = purchaser.Customer.Address.Location.Id;
                await connection.InsertOrReplaceAsync(purchaser.Customer.Address);
                purchaser.Customer.AddressId = purchaser.Customer.Address.Id;
                await connection.InsertOrReplaceAsync(purchaser.Customer);
            }

            order.CustomerId = localCustomer != null ? localCustomer.Id : purchaser.Customer.Id;

            return order as T;
        }

        /// <summary>
        /// When both are present, the order date wins over the creation date for ContractDate.
        /// Example: creation date A and order date B give ContractDate B; with only A present,
        /// ContractDate is A. The valuta-qualifier date goes to TargetDate when PaymentKey equals
        /// TargetQualifier, and to ValutaDate otherwise. The info object is only read in that case.
        /// </summary>
        private async Task<T> HandleIdocDateQualifiers<T>(BaseOrder order, OrderInfoWrapper info,
            List<OrderIdocDateQualifier> items) where T : BaseOrder
        {
            // Creation dates are read with the Get code, which differs from the code written on
            // send. Delivery dates are read with the Send code, which has the same value as the
            // Get code.
            var creationDate = items.FirstOrDefault(item => item.Qualifier == GetCreationDateQualifier);
            var deliveryDate = items.FirstOrDefault(item => item.Qualifier == SendDeliveryDateQualifier);
            var orderDate = items.FirstOrDefault(item => item.Qualifier == GetOrderDateQualifier);
            var valutaTargetDate = items.FirstOrDefault(item => item.Qualifier == ValutaDateQualifier);
            DateTime? contractDate = null;

            if (creationDate != null)
            {
                order.CreationDate = creationDate.Date;
                contractDate = creationDate.Date;
            }

            if (deliveryDate != null && order is Order extendedOrder) extendedOrder.DateOfDelivery = deliveryDate.Date;

            if (orderDate != null)
            {
                order.OrderDate = orderDate.Date;
                contractDate = orderDate.Date;
            }

            if (contractDate != null)
            {
                order.ContractDate = (DateTime) contractDate;
            }

            if (valutaTargetDate != null && order is Order extendedOrder2)
            {
                if (info.PaymentKey == TargetQualifier)
                    extendedOrder2.TargetDate = valutaTargetDate.Date;
                else
                    extendedOrder2.ValutaDate = valutaTargetDate.Date;
            }

            return order as T;
        }

        /// <summary>
        /// Id is cleared and then rebuilt, with the document number taking precedence over the
        /// submission number. Example: when both are present, Id is the document number,
        /// SubmissionNumber is the submission number and HasSubmissionNumber is true. When only the
        /// submission number is present, it also becomes the Id. When neither is present, an
        /// exception is thrown.
        /// </summary>
        private T HandleOrderReferences<T>(BaseOrder order, List<OrderReferenceWrapper> references, string docnum)
            where T : BaseOrder
        {
            var customerReference =
                references.FirstOrDefault(item => item.Qualifier == CustomerBelnrQualifier);
            var submissionId =
                references.FirstOrDefault(item => item.Qualifier == SubmissionNumberQualifier);
            var numberId =
                references.FirstOrDefault(item => item.Qualifier == IdocNumberQualifier);

            order.Id = null;

            if (customerReference != null)
            {
                order.OrderNumber = customerReference.Number;
                // Replaces the order date taken from the date qualifiers, using DateTime.MinValue
                // when the reference has no date. ContractDate keeps the value set by the date
                // step.
                order.OrderDate = customerReference.Date ?? DateTime.MinValue;
            }

            if (numberId != null)
            {
                order.Id = numberId.Number;
                order.HasSubmissionNumber = false;
            }

            if (submissionId != null)
            {
                order.Id = order.Id ?? submissionId.Number;
                order.SubmissionNumber = submissionId.Number;
                order.HasSubmissionNumber = true;
            }

            if (submissionId == null && numberId == null)
                throw new Exception("ORDER [IDOC=" + docnum + "] HAT KEINE ID");

            return order as T;
        }

        /// <summary>
        /// CashOnDelivery is true only for an exact match of the shipping key. Order type codes
        /// other than the two known ones map to Unknown.
        /// </summary>
        private Order HandleOrderInfos(Order order, OrderInfoWrapper item)
        {
            order.CashOnDelivery = item.ShippingKey == CashOnDeliveryQualifier;

            if (item.OrderType == OrderWithVisitQualifier)
                order.OrderType = OrderType.OrderWithVisit;
            else if (item.OrderType == OrderWithoutVisitQualifier)
                order.OrderType = OrderType.OrderWithoutVisit;
            else
                order.OrderType = OrderType.Unknown;

            return order;
        }

        /// <summary>
        /// A null text block leaves the stored texts untouched. Otherwise all of the order's text
        /// allocations are deleted and one new line and allocation is created per incoming line.
        /// The section is reused if it is stored; if not, a new one is made in memory with the
        /// block Id and only linked, not written here.
        /// </summary>
        private async Task<Order> HandleOrderTexts(Order order, OrderTextRestWrapper textWrapper,
            SQLiteAsyncConnection connection)
        {
            if (textWrapper == null) return order;

            var localTexts = await connection.GetTable<OrderTextAllocation>(item => item.OrderId == order.Id);
            var localSections =
                await connection.GetTable<CustomerTextSection>(item => item.Id == textWrapper.Id);
            await connection.DeleteItems(localTexts);

            order.Texts = new List<OrderTextAllocation>();
            // Only one existing allocation is reused; its Id is given to the first new allocation
            // only, the others get their own Id.
            var localText = localTexts.FirstOrDefault(item => item.CustomerTextSectionId == textWrapper.Id);
            var section = localSections.FirstOrDefault() ?? new CustomerTextSection {Id = textWrapper.Id};

            if (textWrapper.TextLineWrappers != null)
            {
                var orderNumber = 0;
                foreach (var orderTextLineRestWrapper in textWrapper.TextLineWrappers)
                {
                    // The old allocation's text line is deleted. The same lookup repeats on every
                    // pass, but only the first pass still finds the line.
                    if (localText != null)
                    {
                        var localTextLines =
                            await connection.GetTable<OrderTextLine>(item =>
                                item.Id == localText.OrderTextLineId);
                        var localTextLine = localText != null ? localTextLines.FirstOrDefault() : null;
                        if (localTextLine != null) await connection.DeleteItem(localTextLine);
                    }

                    // Lines are numbered from 1 in the order received; three incoming lines get 1,
                    // 2 and 3. Each line is written before its allocation so that textLine.Id can
                    // be copied.
                    var textLine = new OrderTextLine
                    {
                        OrderNumber = ++orderNumber,
                        FormatSign = orderTextLineRestWrapper.Format,
                        Line = orderTextLineRestWrapper.Line
                    };
                    await connection.UpdateItem(textLine);
                    
                    var allocation = new OrderTextAllocation
                    {
                        Id = orderNumber == 1 ? localText?.Id : null,
                        OrderId = order.Id,
                        Order = order,
                        CustomerTextSectionId = textWrapper.Id,
                        CustomerTextSection = section,
                        OrderTextLine = textLine,
                        OrderTextLineId = textLine.Id
                    };

                    order.Texts.Add(allocation);
                }
            }

            // When TextLineWrappers is null this list is empty, so the old allocations are removed
            // and none are added.
            await connection.UpdateItems(order.Texts);
            return order;
        }

        /// <summary>
        /// Returns true only if every cart wrapper has an article Id starting with "S", and the
        /// loop stops at the first cart that has none. Example: carts [S1] and [A2] give false. An
        /// empty cart list gives true, a null list gives false, and any exception gives false.
        /// </summary>
        private bool IsSeminarOrder(OrderRestWrapper orderRestWrapper)
        {
            try
            {
                if (orderRestWrapper?.ShoppingCartRestWrappers == null) return false;

                var isSeminar = true;
                for (var i = 0; isSeminar && i < orderRestWrapper.ShoppingCartRestWrappers.Count; i++)
                {
                    var cartWrapper = orderRestWrapper.ShoppingCartRestWrappers[i];
                    isSeminar = cartWrapper?.ArticleRestWrappers?.FirstOrDefault(item => item.Id != null && item.Id.StartsWith("S"))
                        != null;
                }

                return isSeminar;
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Debug);
                Logger.Log(e.StackTrace, Severity.Debug);
                return false;
            }
        }

        /// <summary>
        /// Always sends the order's Id as the submission-number reference. GetLocalOrder later
        /// matches that value on the way back, and SetNewOrderNumber reads it on an Id error. The
        /// customer reference is added only if the order number is not blank or the order date
        /// passes IsValid().
        /// </summary>
        private OrderRestWrapper HandleReferences(BaseOrder order, OrderRestWrapper wrapper)
        {
            wrapper.OrderReferences = new List<OrderReferenceWrapper>
            {
                new OrderReferenceWrapper
                {
                    Qualifier = SubmissionNumberQualifier,
                    Number = order.Id,
                    Date = null
                }
            };

            var customerBelnrWrapper = new OrderReferenceWrapper
            {
                Qualifier = CustomerBelnrQualifier,
                Date = null
            };
            var any = false;

            if (!string.IsNullOrWhiteSpace(order.OrderNumber))
            {
                any = true;
                customerBelnrWrapper.Number = order.OrderNumber;
            }

            if (order.OrderDate.IsValid())
            {
                customerBelnrWrapper.Date = order.OrderDate;
                any = true;
            }

            if (any) wrapper.OrderReferences.Add(customerBelnrWrapper);

            return wrapper;
        }
        
        /// <summary>
        /// Builds one wrapper per paid cart line, plus a separate zero-discount wrapper for the
        /// free quantity. The free wrapper is added first: an item with 2 free and 5 paid gives
        /// amounts 2, then 5. Items with no paid quantity produce only the free wrapper, or
        /// nothing. Price conditions are chosen in this order: manual net price, manual discount,
        /// net price, net discount, percentage discount, then a 0% default.
        /// </summary>
        public static async Task<OrderRestWrapper> HandleShoppingCartRestWrappers(Order order, OrderRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            await order.LoadShoppingCartItems(connection);

            wrapper.ShoppingCartRestWrappers = new List<ShoppingCartRestWrapper<ShoppingCartItem>>();
            foreach (var shoppingCartItem in order.ShoppingCartItem)
            {
                // Amount is the paid quantity only, and Base is the loaded cart item itself.
                var newItem = new ShoppingCartRestWrapper<ShoppingCartItem> { Base = shoppingCartItem, Amount = (decimal)shoppingCartItem.AmountFeeBased };

                var conditionWrapper = new ConditionWrapper();
                var shoppingCartArticleRestWrapper = new ShoppingCartArticleRestWrapper { Qualifier = ArticleTypeQualifier, Id = shoppingCartItem.ArticleId };

                if (shoppingCartItem.AmountFree > 0)
                {
                    wrapper = await HandleFreeTypeShoppingCartItem(shoppingCartItem, wrapper, connection);
                }

                if (shoppingCartItem.AmountFeeBased <= 0)
                {
                    Logger.Log($"AmountFeeBased == {shoppingCartItem.AmountFeeBased}: Artikel {shoppingCartItem.ArticleId} wird übersprungen");
                    continue;
                }

                // Set on the cart item that was loaded onto the order and used as Base above.
                shoppingCartItem.FreeType = FreeType.None;

                // Prices are sent as totals, unit price times paid quantity, with two decimals and
                // an invariant culture. Example: 2.50 times 4 gives "10.00".
                if (shoppingCartItem.ManualNetPriceValue > 0)
                {
                    conditionWrapper.ConditionType = NetPriceQualifier;
                    conditionWrapper.ConditionPercentage = null;
                    var total = shoppingCartItem.ManualNetPriceValue * (decimal)shoppingCartItem.AmountFeeBased;
                    conditionWrapper.ConditionTotalPrice = total.ToString("0.00", CultureInfo.InvariantCulture);
                }
                else if (shoppingCartItem.ManualPercentalDiscount != null && shoppingCartItem.ManualPercentalDiscount > 0)
                {
                    conditionWrapper.ConditionType = GrossPriceDiscountQualifier;
                    conditionWrapper.ConditionTotalPrice = null;
                    var percentage = (double)shoppingCartItem.ManualPercentalDiscount;
                    if (percentage > 0)
                    {
                        // Discounts are sent as negative numbers: 10 becomes -10.
                        percentage = -1 * percentage;
                    }
                    conditionWrapper.ConditionPercentage = (decimal)percentage;
                }
                else if (shoppingCartItem.NetPriceValue > 0)
                {
                    conditionWrapper.ConditionType = NetPriceQualifier;
                    var total = shoppingCartItem.NetPriceValue * (decimal)shoppingCartItem.AmountFeeBased;
                    conditionWrapper.ConditionTotalPrice = total.ToString("0.00", CultureInfo.InvariantCulture);
                }
                else if (shoppingCartItem.NetDiscountValue != null)
                {
                    conditionWrapper.ConditionPricePerUnit = null;
                    conditionWrapper.ConditionType = NetPriceQualifier;
                    conditionWrapper.ConditionTotalPrice = null;
                    var total = shoppingCartItem.NetDiscountValue * (decimal)shoppingCartItem.AmountFeeBased;
                    conditionWrapper.ConditionTotalPrice = total.Value.ToString("0.00", CultureInfo.InvariantCulture);
                }
                else if (shoppingCartItem.PercentalDiscountValue != null)
                {
                    conditionWrapper.ConditionPricePerUnit = null;
                    conditionWrapper.ConditionType = GrossPriceDiscountQualifier;
                    conditionWrapper.ConditionTotalPrice = null;
                    var percentage = (decimal)shoppingCartItem.PercentalDiscountValue;
                    if (percentage > 0)
                    {
                        percentage = -1 * percentage;
                    }
                    conditionWrapper.ConditionPercentage = percentage;
                }
                else
                {
                    // Without any price or discount, a 0% gross discount is sent.
                    conditionWrapper.ConditionType = GrossPriceDiscountQualifier;
                    conditionWrapper.ConditionTotalPrice = null;
                    conditionWrapper.ConditionPercentage = 0;
                }

                // Every wrapper carries exactly one condition and one article reference.
                newItem.Conditions = new List<ConditionWrapper> { conditionWrapper };
                newItem.ArticleRestWrappers = new List<ShoppingCartArticleRestWrapper> { shoppingCartArticleRestWrapper };
                wrapper.ShoppingCartRestWrappers.Add(newItem);
            }

            return wrapper;
        }

        /// <summary>
        /// Repeats the free-quantity check, so it also works when called on its own. It creates the
        /// cart list if needed and adds one wrapper for the free quantity with a 0% gross discount,
        /// using a copy of the item as Base.
        /// </summary>
        private static async Task<OrderRestWrapper> HandleFreeTypeShoppingCartItem(ShoppingCartItem shoppingCartItem, OrderRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            if (!(shoppingCartItem.AmountFree > 0)) return wrapper;

            if (wrapper.ShoppingCartRestWrappers == null)
                wrapper.ShoppingCartRestWrappers = new List<ShoppingCartRestWrapper<ShoppingCartItem>>();

            var shoppingCartArticleRestWrapper = new ShoppingCartArticleRestWrapper
            {
                Qualifier = ArticleTypeQualifier,
                Id = shoppingCartItem.ArticleId
            };
            var conditionWrapper = new ConditionWrapper
            {
                ConditionType = GrossPriceDiscountQualifier,
                ConditionTotalPrice = null,
                ConditionPercentage = 0
            };
            var item =
                new ShoppingCartRestWrapper<ShoppingCartItem>
                {
                    ArticleRestWrappers =
                        new List<ShoppingCartArticleRestWrapper> {shoppingCartArticleRestWrapper},
                    Base = shoppingCartItem.Copy<ShoppingCartItem>(),
                    Amount = (decimal) shoppingCartItem.AmountFree,
                    Conditions = new List<ConditionWrapper> {conditionWrapper}
                };
            wrapper.ShoppingCartRestWrappers.Add(item);
            return wrapper;
        }

        /// <summary>
        /// Builds the contact-person list: the purchaser, the creating user's person Id as
        /// Appropriate, and the consignee only when the separate shipping address differs from the
        /// customer's consignee address. If no customer assortment is found, it returns early and
        /// the copied list stays as it was. Location numbers are cut to six characters, so
        /// "1234567" becomes "123456".
        /// </summary>
        private async Task<OrderRestWrapper> HandleOrderContactPersonWrapper(Order order, OrderRestWrapper wrapper,
            SQLiteAsyncConnection connection)
        {
            CustomerPartnerroleAssortment customer = null;

            order.CreatingUser = await connection.GetItem<User>(item => item.DistrictId == order.CreatingUserId);
            var personId = string.Empty;

            // An empty person Id is sent if no matching user is stored.
            if (order.CreatingUserId != null) personId = order.CreatingUser?.PersonId ?? string.Empty;

            if (Mvx.IoCProvider.TryResolve(out ICustomerService service))
                customer = await service.GetCustomerAssortmentByCustomerId(order.CustomerId);

            if (customer == null)
            {
                Logger.Log("customer == null",Severity.Error);
                return wrapper;
            }

            var consignee = customer.Consignee;
            Customer seperateConsignee = null;

            // The address counts as separate if an Id is set. With a location number it is
            // compared to the consignee address; without one it stays separate without any
            // comparison.
            var seperateAddress = order.SeparateShippingAddressId.HasValue;
            if (seperateAddress)
            {
                seperateConsignee = new Customer {AddressId = order.SeparateShippingAddressId};
                await seperateConsignee.LoadAddress(connection);

                if (!string.IsNullOrWhiteSpace(seperateConsignee.Address?.Location?.Number))
                {
                    seperateAddress = !seperateConsignee.Address.Equals(consignee.Address);

                    if (seperateAddress && seperateConsignee.Address.Location.Number.Length > 6)
                    {
                        seperateConsignee.Address.Location.Number = seperateConsignee.Address.Location.Number.Substring(0, 6);
                    }
                }
                
            }

            wrapper.OrderContactPersonWrapper = new List<OrderContactPersonWrapper>
            {
                new OrderContactPersonWrapper
                {
                    Customer = null,
                    PartnerRoles = new CustomerPartnerroleAssignment
                    {
                        Role = CustomerPartnerrole.Purchaser,
                        AssignedCustomerId = customer.Purchaser.Id
                    }
                },
                new OrderContactPersonWrapper
                {
                    Customer = null,
                    PartnerRoles = new CustomerPartnerroleAssignment
                    {
                        Role = CustomerPartnerrole.Appropriate,
                        AssignedCustomerId = personId
                    }
                }
            };

            if (seperateAddress)
            {
                var contactPerson = new OrderContactPersonWrapper
                {
                    Customer = seperateConsignee,
                    PartnerRoles = new CustomerPartnerroleAssignment
                    {
                        Role = CustomerPartnerrole.Consignee,
                        AssignedCustomerId = customer.Consignee.Id
                    }
                };

                wrapper.OrderContactPersonWrapper.Add(contactPerson);
            }

            // The first two entries have no Customer, so in practice only the consignee entry, if
            // present, is shortened here.
            foreach (var personWrapper in wrapper.OrderContactPersonWrapper)
            {
                if (string.IsNullOrWhiteSpace(personWrapper.Customer?.Address?.Location?.Number))
                {
                    continue;
                }

                if (personWrapper.Customer.Address.Location.Number.Length > 6)
                {
                    personWrapper.Customer.Address.Location.Number = personWrapper.Customer.Address.Location.Number.Substring(0, 6);
                }
            }

            return wrapper;
        }

        /// <summary>
        /// Only valid dates are sent. Valuta and target dates share the same qualifier, and valuta
        /// wins when both are valid. PaymentKey, set in HandleOrderInfos, tells the receiver which
        /// of the two it is.
        /// </summary>
        private OrderRestWrapper HandleIdocDateQualifiers(Order order, OrderRestWrapper item)
        {
            var items = new List<OrderIdocDateQualifier>();

            var creationDateWrapper =
                new OrderIdocDateQualifier
                {
                    Qualifier = SendCreationDateQualifier,
                    Date = order.CreationDate,
                    Time = null
                };
            var deliveryDateWrapper =
                new OrderIdocDateQualifier
                {
                    Qualifier = SendDeliveryDateQualifier,
                    Date = order.DateOfDelivery,
                    Time = null
                };
            var valutaDateWrapper =
                new OrderIdocDateQualifier
                {
                    Qualifier = ValutaDateQualifier,
                    Date = order.ValutaDate,
                    Time = null
                };
            var targetDateWrapper =
                new OrderIdocDateQualifier
                {
                    Qualifier = ValutaDateQualifier,
                    Date = order.TargetDate,
                    Time = null
                };

            if (creationDateWrapper.Date.IsValid()) items.Add(creationDateWrapper);

            if (deliveryDateWrapper.Date.IsValid()) items.Add(deliveryDateWrapper);

            if (valutaDateWrapper.Date.IsValid())
                items.Add(valutaDateWrapper);
            else if (targetDateWrapper.Date.IsValid()) items.Add(targetDateWrapper);

            item.IdocDateQualifiers = items;
            return item;
        }

        private OrderRestWrapper HandleIdocOrganizations(Order order, OrderRestWrapper wrapper)
        {
            wrapper.IdocOrganizations = new List<OrderIdocOrganization>
            {
                new OrderIdocOrganization
                {
                    Qualifier = OrderTypeQualifier,
                    Content = OrderInAppQualifier
                }
            };
            
            return wrapper;
        }

        private async Task<Order> HandleShippingConditions(Order order, List<OrderShippingConditionWrapper> items,
            SQLiteAsyncConnection connection)
        {
            return order;
        }

        /// <summary>
        /// Maps OrderType to its code; Unknown sends no code. Any other enum value throws, which
        /// stops this order in SendItems. PaymentKey is set whenever TargetDate is valid, which
        /// matches how the import chooses between TargetDate and ValutaDate.
        /// </summary>
        private OrderRestWrapper HandleOrderInfos(Order order, OrderRestWrapper wrapper)
        {
            string orderType = null;
            switch (order.OrderType)
            {
                case OrderType.OrderWithVisit:
                    orderType = OrderWithVisitQualifier;
                    break;
                case OrderType.OrderWithoutVisit:
                    orderType = OrderWithoutVisitQualifier;
                    break;
                case OrderType.Unknown:
                    orderType = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            wrapper.OrderInfos = new OrderInfoWrapper
            {
                PaymentKey = order.TargetDate.IsValid() ? TargetQualifier : null,
                ShippingKey = order.CashOnDelivery ? CashOnDeliveryQualifier : null,
                PaymentNumber = order.OrderNumber,
                OrderType = orderType
            };
            return wrapper;
        }
    }
}
