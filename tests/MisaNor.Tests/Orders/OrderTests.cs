/*
 * Exercises recording, pricing, saving, changing and deleting orders, and the order overview,
 * through the same session helpers the other screen tests use. Most tests record and save an order
 * for customer 0000100001 first and then reopen it from the overview. They check the screens'
 * figures against the rows written to the local database. The figures trace back to one article at
 * 12.50 gross with a 5 % discount, so each unit nets 11.875.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Filter.OrderManagement.OrderType;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using MisaNor.Tests.Session;
using NodaMoney;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// Jobs 21–23: recording an order (tile "Auftragserfassung"), changing and deleting it while
    /// it is local, and the order overview (tile "Auftragsübersicht") with its read-only detail.
    /// </summary>
    [Collection("Host")]
    public class OrderTests
    {
        [Fact]
        public async Task RecordedOrderIsPricedWithTheCustomersDiscountAndStoredForUpload()
        {
            using var session = await AppSession.LoggedIn();
            var record = await session.OpenTile<RecordOrderViewModel>("Auftragserfassung");
            // Choosing the customer reloads the recording screen, so Step waits for it instead of
            // Do.
            await session.Step<RecordOrderViewModel>(() => record.CustomerChoosenCommand.Execute("0000100001"));
            Assert.Equal(new[] { "02A", "02B" }, record.MaterialGroups.Select(group => group.Id));
            var shampoo = Assert.Single(record.ShoppingCartList.OfType<OrderListArticle>());
            // 12.50 less 5 % gives 11.875, shown rounded as 11.88. With an empty basket the
            // summary button stays disabled.
            Assert.Equal((12.50m, 11.88m, false), (shampoo.GrossPrice.Amount, shampoo.NetPrice.Amount, record.IsSummaryEnabled));

            // One press of the button leaves six units, which the next assertion checks.
            await session.Do(() => shampoo.SetAmountFeeBasedByButton(1));
            // Six units at 11.875 give 71.25. The 6.90 delivery costs are shown apart and are not
            // part of the total.
            Assert.Equal((6, 71.25m, 6.90m), (shampoo.AmountFeeBased, record.Total.Amount, record.DeliveryCosts.Amount));
            // Switching to the second material group rebuilds the article list, so its article is
            // looked up again afterwards.
            await session.Step<RecordOrderViewModel>(() => record.SelectedGroup = record.MaterialGroups[1]);
            await session.Do(() => record.ShoppingCartList.OfType<OrderListArticle>().Single(article => article.ArticleId == "100002").SetAmountFeeBasedByButton(1));
            // Six units of the second article add 56.43 to the 71.25, giving 127.68.
            Assert.Equal(Money.Euro(127.68m), record.Total);

            var summary = await session.Step<RecordOrderSummaryViewModel>(() => record.OnRecordOrderSummaryViewClickCommand.Execute(null));
            var all = summary.OrderSectionSummaries.Last();
            var id = record.CurrentOrder.Id;
            // The summary's last section holds the whole order: 134.40 gross, less 6.72 (5 %),
            // equals the 127.68 total, with delivery costs still listed separately.
            Assert.Equal(($"Auftrag: {id}", 134.40m, 6.72m, 6.90m), (summary.Title, all.TotalMoney.Amount, all.TotalDiscountMoney.Amount, all.DeliveryCosts.Amount));
            var delivery = await session.Step<RecordOrderDeliveryInfoViewModel>(() => summary.OnRecordOrderDeliveryInfoViewClickCommand.Execute(null));
            // Saving from the delivery page returns to the summary. The order is only checked in
            // the database after that.
            await session.Step<RecordOrderSummaryViewModel>(() => delivery.OnSaveOrderClickCommand.Execute(null));

            var order = await session.Db().Table<Order>().Where(item => item.Id == id).FirstAsync();
            // The stored order is marked Inserted, so it awaits upload. Its type defaults to an
            // order with visit.
            Assert.Equal((SynchronizationStatus.Inserted, "0000100001", 127.68m, OrderType.OrderWithVisit), (order.SyncStatus, order.CustomerId, order.TotalPrice.Amount, order.OrderType));
            var items = await session.Db().Table<ShoppingCartItem>().Where(item => item.OrderId == id).ToListAsync();
            // The items are sorted by article id before comparing, so their stored order does not
            // matter.
            Assert.Equal(new[] { ("100001", 6d), ("100002", 6d) }, items.Select(item => (item.ArticleId, item.AmountFeeBased)).OrderBy(item => item.ArticleId));
            // An order with visit also gets a customer contact report for the same customer.
            Assert.Equal("0000100001", (await session.Db().Table<CustomerContactReport>().Where(report => report.OrderId == id).FirstAsync()).CustomerId);
            // After the save no pending order row is left behind.
            Assert.Empty(await session.Db().Table<PendingOrder>().ToListAsync());
        }

        [Fact]
        public async Task DiscountTiersStoredOutOfOrderStillPriceTheOrder()
        {
            using var session = await AppSession.LoggedIn();
            var tier = await session.Db().Table<PercentalDiscountTier>().Where(item => item.Discount == 5m).FirstAsync();
            // The 5 % tier is replaced by two tiers. The 1000 tier is inserted before the 0 tier,
            // so the stored rows are not ascending by minimum.
            await session.Db().DeleteAsync(tier);
            await session.Db().InsertAsync(new PercentalDiscountTier { DiscountId = tier.DiscountId, MinSummedPriceValue = 1000m, Discount = 8m });
            await session.Db().InsertAsync(new PercentalDiscountTier { DiscountId = tier.DiscountId, MinSummedPriceValue = 0m, Discount = 5m });
            var record = await session.OpenTile<RecordOrderViewModel>("Auftragserfassung");
            await session.Step<RecordOrderViewModel>(() => record.CustomerChoosenCommand.Execute("0000100001"));
            var shampoo = Assert.Single(record.ShoppingCartList.OfType<OrderListArticle>());
            await session.Do(() => shampoo.SetAmountFeeBasedByButton(1));
            // 75 gross is below 1000, so the 5 % tier applies and gives 71.25 despite the
            // insertion order.
            Assert.Equal(71.25m, record.Total.Amount);
        }

        [Fact]
        public async Task SavedOrderKeepsItsNumberAsSubmissionNumber()
        {
            using var session = await AppSession.LoggedIn();
            var id = await session.SaveOrder(await session.RecordOrder("0000100001", "100001"));
            Assert.Equal(id, (await session.Db().Table<Order>().Where(item => item.Id == id).FirstAsync()).SubmissionNumber);
        }

        [Fact]
        public async Task SeparateDeliveryAddressNeedsAFiveDigitPostalCode()
        {
            using var session = await AppSession.LoggedIn();
            var record = await session.RecordOrder("0000100001", "100001");
            var summary = await session.Step<RecordOrderSummaryViewModel>(() => record.OnRecordOrderSummaryViewClickCommand.Execute(null));
            var delivery = await session.Step<RecordOrderDeliveryInfoViewModel>(() => summary.OnRecordOrderDeliveryInfoViewClickCommand.Execute(null));
            await session.Do(() =>
            {
                delivery.SeperateShippingAddressSelected = true;
                // A four-digit postal code on the separate delivery address is what the save must
                // reject.
                delivery.Order.SeparateShippingAddress.Location.PostalCode = "2009";
            });
            await session.Do(() => delivery.OnSaveOrderClickCommand.Execute(null));

            Assert.Equal("Die Postleitzahl muss fünf Stellen haben.", session.Setup.PopupCreator.Last.Message);
            Assert.Same(delivery, session.Shown);
            // The save is refused outright: the delivery page stays shown and no order with
            // Inserted status exists at all.
            Assert.Empty(await session.Db().Table<Order>().Where(item => item.SyncStatus == SynchronizationStatus.Inserted).ToListAsync());
        }

        [Fact]
        public async Task LocalOrderIsChangedThenDeletedFromTheOverview()
        {
            using var session = await AppSession.LoggedIn();
            var id = await session.SaveOrder(await session.RecordOrder("0000100001", "100001"));
            var overview = await session.OpenTile<OrderManagementViewModel>("Auftragsübersicht");

            // The update screen counts as loaded once a material group is selected.
            var update = await session.ShowOrder<UpdateOrderViewModel>(overview, id, screen => screen.SelectedGroup != null);
            var basketSection = update.ShoppingCartList.OfType<OrderListSectionHeader>().Single();
            // The basket section is opened and FilterVisibility is called so that its articles
            // appear in the list before one is picked.
            await session.Do(() => { basketSection.IsOpen = true; update.FilterVisibility(); });
            var shampoo = Assert.Single(update.ShoppingCartList.OfType<OrderListArticle>());
            // Passing the current six plus one leaves twelve units, as checked below.
            await session.Do(() => shampoo.SetAmountFeeBasedByButton(shampoo.AmountFeeBased + 1));
            await session.Do(() => update.CurrentOrderType = OrderType.OrderWithoutVisit);
            var summary = await session.Step<UpdateOrderSummaryViewModel>(() => update.OnOrderDeliveryInfoViewClickCommand.Execute(null));
            var delivery = await session.Step<UpdateOrderDeliveryInfoViewModel>(() => summary.OnRecordOrderDeliveryInfoViewClickCommand.Execute(null));
            await session.Step<UpdateOrderSummaryViewModel>(() => delivery.OnUpdateOrderViewClickCommand.Execute(null));

            var order = await session.Db().Table<Order>().Where(item => item.Id == id).FirstAsync();
            // Still Inserted because it was never sent. Twelve units at 11.875 give 142.50, and
            // the new type without visit is stored.
            Assert.Equal((SynchronizationStatus.Inserted, OrderType.OrderWithoutVisit, 142.50m), (order.SyncStatus, order.OrderType, order.TotalPrice.Amount));
            Assert.Equal(12d, (await session.Db().Table<ShoppingCartItem>().Where(item => item.OrderId == id).FirstAsync()).AmountFeeBased);
            // Switching to an order without visit leaves no contact report for it.
            Assert.Empty(await session.Db().Table<CustomerContactReport>().Where(report => report.OrderId == id).ToListAsync());

            await session.Do(() =>
            {
                // The summary is closed before the update screen, top of the stack first, so that
                // the overview is shown again before the order is reopened.
                session.Setup.NavigationService.Close(summary);
                session.Setup.NavigationService.Close(update);
            });
            update = await session.ShowOrder<UpdateOrderViewModel>(overview, id, screen => screen.SelectedGroup != null);
            await session.Do(() => update.DeleteOrderCommand.Execute(null));
            // Deleting only asks for confirmation. Nothing is removed until the yes delegate runs.
            Assert.Equal($"Soll der Auftrag \"{id}\" wirklich gelöscht werden?", session.Setup.PopupCreator.Last.Message);
            await session.Do(() => session.Setup.PopupCreator.Last.YesButtonDelegate());
            // The delete returns to the overview asynchronously, so the test polls until it is
            // shown.
            await AppSession.Until(() => session.Shown == overview);
            Assert.Empty(await session.Db().Table<Order>().Where(item => item.Id == id).ToListAsync());
            // The order's cart items are deleted along with the order.
            Assert.Empty(await session.Db().Table<ShoppingCartItem>().Where(item => item.OrderId == id).ToListAsync());
        }

        [Fact]
        public async Task OverviewFiltersAndShowsASentOrderReadOnly()
        {
            using var session = await AppSession.LoggedIn();
            var overview = await session.OpenTile<OrderManagementViewModel>("Auftragsübersicht");
            // The synced order is listed before any filter is applied.
            Assert.Contains("V110000001", await session.OpenOrders(overview));
            // The order-without-visit filter hides the synced order. An empty filter list
            // afterwards shows everything again.
            await session.Do(() => overview.ApplyFilter(new List<BaseFilter<BaseOrder>> { new OrderWithoutFilter() }));
            Assert.DoesNotContain(overview.Orders.OfType<OrderManagementEntry>(), entry => entry.Order.Id == "V110000001");
            await session.Do(() => overview.ApplyFilter(new List<BaseFilter<BaseOrder>>()));

            var detail = await session.ShowOrder<OrderDetailViewModel>(overview, "V110000001");
            Assert.Equal(("Auftrag aus der App: V110000001", "0000100001: Salon Haarmonie Inh. Anja Berg", 100.95m), (detail.Title, detail.SubTitle, detail.TotalPrice.Amount));
            // Every line of a sent order reports IsEditable false, which makes the detail
            // read-only.
            Assert.Equal(new[] { ("100001", 6, false), ("100002", 3, false) }, detail.OrderList.OfType<OrderListArticle>().Select(article => (article.ArticleId, article.AmountFeeBased, article.IsEditable)));

            var delivery = await session.Step<OrderDeliveryInfoViewModel>(() => detail.OnOrderDeliveryInfoViewClickCommand.Execute(null));
            Assert.Equal(("20095", "Hamburg"), (delivery.Address.Location.PostalCode, delivery.Address.Location.City));
        }

        [Fact]
        public async Task OpenOrdersNoticeShowsOnlyTheOpenOrders()
        {
            using var session = await AppSession.LoggedIn();
            var id = await session.SaveOrder(await session.RecordOrder("0000100001", "100001"));

            // what the Dashboard's aggregated open-orders notice runs
            await session.Do(() => Command.Create<ShowOrderManagementViewCommand>().OnlyOpenOrders().Execute());
            var overview = await session.Screen<OrderManagementViewModel>();
            // Only the locally saved order counts as open. The synced order from the overview test
            // is absent.
            Assert.Equal(new[] { id }, await session.OpenOrders(overview));
        }

        [Fact]
        public async Task OrderTypeOfAClosedDayIsRevertedAtEveryChange()
        {
            using var session = await AppSession.LoggedIn();
            var id = await session.SaveOrder(await session.RecordOrder("0000100001", "100001"));
            // the order's day has its travel report written, so the order's type is fixed
            var order = await session.Db().Table<Order>().Where(item => item.Id == id).FirstAsync();
            // The order's date is moved to today so that it falls on the day of the travel report
            // inserted next.
            order.OrderDate = DateTime.Now.Date;
            await session.Db().UpdateAsync(order);
            await session.Db().InsertAsync(new TravelReport { CreatingUserId = AppSession.Rep, Date = order.OrderDate, SyncStatus = SynchronizationStatus.Inserted });
            var overview = await session.OpenTile<OrderManagementViewModel>("Auftragsübersicht");
            var update = await session.ShowOrder<UpdateOrderViewModel>(overview, id, screen => screen.SelectedGroup != null);

            // Two rounds check that the type is reverted at every change, not only the first. A
            // fresh popup must appear each time, hence the comparison with the previous one.
            for (var change = 1; change <= 2; change++)
            {
                var popup = session.Setup.PopupCreator.Last;
                await session.Do(() => update.CurrentOrderType = OrderType.OrderWithoutVisit);
                Assert.NotSame(popup, session.Setup.PopupCreator.Last);
                Assert.Equal("Der zugehörige Auftrag ist bereits abgeschlossen. Der Auftragstyp kann nicht mehr bearbeitet werden.", session.Setup.PopupCreator.Last.Message);
                // The assignment is undone: the screen reports the order with visit again.
                Assert.Equal(OrderType.OrderWithVisit, update.CurrentOrderType);
            }
        }
    }
}
