using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using SQLite;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// What the order screens' views add to the session: they wait for the list a screen loads in
    /// the background (its loading flag), and the article detail page hooks its events on arrival.
    /// </summary>
    internal static class Screens
    {
        /// <summary>
        /// Does what a view does, then waits as a person waits for the screen on top to finish
        /// loading (and to be ready, for screens whose loading flag comes late); returns that
        /// screen.
        /// </summary>
        public static async Task<T> Step<T>(this AppSession session, Action action, Func<T, bool> ready = null) where T : class
        {
            await session.Do(action);
            return await session.Screen(ready);
        }

        public static async Task<T> OpenTile<T>(this AppSession session, string tile) where T : class
        {
            await session.Open(tile);
            return await session.Step<T>(() => { });
        }

        /// <summary>
        /// Tile "Auftragserfassung", the customer chosen with the header's customer button, and
        /// one delivery unit of each listed article entered with its plus button, group by group.
        /// </summary>
        public static async Task<RecordOrderViewModel> RecordOrder(this AppSession session, string customerId, params string[] articleIds)
        {
            var record = await session.OpenTile<RecordOrderViewModel>("Auftragserfassung");
            await session.Step<RecordOrderViewModel>(() => record.CustomerChoosenCommand.Execute(customerId));
            foreach (var group in record.MaterialGroups)
            {
                await session.Step<RecordOrderViewModel>(() => record.SelectedGroup = group);
                foreach (var article in record.ShoppingCartList.OfType<OrderListArticle>().Where(article => articleIds.Contains(article.ArticleId)))
                {
                    await session.Do(() => article.SetAmountFeeBasedByButton(1));
                }
            }

            return record;
        }

        /// <summary>
        /// Summary, delivery info and its save button; the finish button's view then takes the
        /// order entry pages off the back stack. Returns the order's number.
        /// </summary>
        public static async Task<string> SaveOrder(this AppSession session, RecordOrderViewModel record)
        {
            var summary = await session.Step<RecordOrderSummaryViewModel>(() => record.OnRecordOrderSummaryViewClickCommand.Execute(null));
            var delivery = await session.Step<RecordOrderDeliveryInfoViewModel>(() => summary.OnRecordOrderDeliveryInfoViewClickCommand.Execute(null));
            await session.Step<RecordOrderSummaryViewModel>(() => delivery.OnSaveOrderClickCommand.Execute(null));
            await session.Do(() =>
            {
                session.Setup.NavigationService.Close(summary);
                session.Setup.NavigationService.Close(record);
            });
            return summary.OrderId;
        }

        /// <summary>
        /// In the order overview: opens the month headers, then the day headers, as their clicks
        /// do; returns the orders then shown.
        /// </summary>
        public static async Task<string[]> OpenOrders(this AppSession session, OrderManagementViewModel overview)
        {
            foreach (var month in overview.Orders.OfType<OrderManagementHeader>().ToList())
            {
                await session.Do(() => { month.IsOpen = true; overview.FilterVisibility(); });
            }

            foreach (var day in overview.Orders.OfType<OrderManagementSectionHeader>().ToList())
            {
                await session.Do(() => { day.IsOpen = true; overview.FilterVisibility(); });
            }

            return overview.Orders.OfType<OrderManagementEntry>().Select(entry => entry.Order.Id).ToArray();
        }

        /// <summary>
        /// A click on the order's entry in the opened overview.
        /// </summary>
        public static async Task<T> ShowOrder<T>(this AppSession session, OrderManagementViewModel overview, string orderId, Func<T, bool> ready = null) where T : class
        {
            await session.OpenOrders(overview);
            var entry = overview.Orders.OfType<OrderManagementEntry>().Single(item => item.Order.Id == orderId);
            return await session.Step<T>(() => entry.ShowOrderDetailView(), ready);
        }

        public static SQLiteAsyncConnection Db(this AppSession session) => session.Resolve<IDatabaseConnectionService>().MainConnection;

        /// <summary>
        /// ArticleDetailView.OnNavigatedTo: the page listens to the view model's init events.
        /// </summary>
        public static void WithArticleDetailView(this AppSession session)
        {
            session.Setup.NavigationService.AfterNavigate += (sender, args) =>
            {
                if (!(args.ViewModel is ArticleDetailViewModel detail)) return;
                detail.FireInitComplete += (s, e) => { };
                detail.FireInitializeFavoriteButton += (s, e) => { };
            };
        }
    }
}
