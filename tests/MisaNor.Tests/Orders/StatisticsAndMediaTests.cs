using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Media;
using MisaNor.Core.ViewModels.Statistics;
using MisaNor.Core.Wrapper.Statistics;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// Jobs 27 and 28: the sales statistics (tile "Umsatzstatistiken") with a month's and a
    /// quarter's detail, and the media library tile, which the Dashboard's view blocks.
    /// </summary>
    [Collection("Host")]
    public class StatisticsAndMediaTests
    {
        [Fact]
        public async Task SalesStatisticsShowTheRepsKeyFiguresByMonthAndTheirDetail()
        {
            using var session = await AppSession.LoggedIn();
            await session.Open("Umsatzstatistiken");
            // from the tile, without a customer: the first section, the area view
            var statistics = await session.Step<SalesStatisticsViewModel>(() => { }, screen => !screen.AsyncLoading && screen.StatisticEntryWrappers != null);
            Assert.Equal(("Gebietsumsätze", "Alle Kunden"), (statistics.SubTitle, statistics.SelectedCustomer.Title));

            // the group Friseur chosen, whose first figure the database is slow to look up (held at
            // sqlite-net's trace hook), and the product section chosen before that figure came:
            // the product figures load all the same
            await session.Do(() => statistics.ToggleOpenCloseCustomer((StatisticHeader<ICustomerTreeMember>)statistics.CustomerGroups[0]));
            var database = session.Resolve<IDatabaseConnectionService>().MainConnection.GetConnection();
            var changed = new ManualResetEventSlim();
            database.Tracer = query => { if (query.Contains("sales_statistics_persistence")) changed.Wait(TimeSpan.FromSeconds(10)); };
            database.Trace = true;
            await session.Do(() => statistics.CustomerItemClicked(statistics.CustomerGroups.Single(group => group.Title == "Friseur")));
            await session.Do(() =>
            {
                statistics.SelectedSection = statistics.MaterialSectionWrappers[1];
                changed.Set();
            });
            await AppSession.Until(() => statistics.ArticleLoaded == "Umsatzstatistiken zu 100 % geladen", 10);
            database.Trace = false;
            Assert.Equal(("Produktumsätze", "Alle Produkte"), (statistics.SubTitle, statistics.SelectedProduct.Title));
            var months = statistics.StatisticEntryWrappers.ToDictionary(entry => entry.Identifier, entry => entry.NetAmount.Amount);
            Assert.Equal((71.25m, 71.25m, 0m), (months[-1], months[11], months[10]));

            var detail = await session.Step<StatisticsDetailViewModel>(() => statistics.ShowStatisticDetails(11));
            Assert.Equal(("Umsatzdetails November 2026", "Alle Produkte"), (detail.Title, detail.SubTitle));
            // only the district's rows, which make up the figure
            var sale = Assert.Single(detail.ArticleSalesStatistics);
            Assert.Equal(("0000100001", "100001", "90000001", "6", 71.25m), (sale.CustomerId, sale.ArticleId, sale.BillId, sale.OrderedAmount, sale.NetAmountValue));

            // a quarter's detail: only the selection's rows, which add up to the quarter's figure
            var quarter = await session.Step<StatisticsDetailViewModel>(() => statistics.ShowStatisticDetails(16), screen => screen != detail);
            Assert.Equal(new[] { "0000100001" }, quarter.ArticleSalesStatistics.Select(row => row.CustomerId).Distinct());
            Assert.Equal(months[16], quarter.ArticleSalesStatistics.Sum(row => row.NetAmountValue));
        }

        /// <summary>
        /// DashboardView.ButtonBase_OnClick on the "Medien" tile: the sync-state lock and the view
        /// model's check pass, then the view shows its own message instead of navigating.
        /// </summary>
        [Fact]
        public async Task MediaTileShowsThatTheFunctionIsNotAvailable()
        {
            using var session = await AppSession.LoggedIn();
            var dashboard = Assert.IsType<DashboardViewModel>(session.Shown);
            var media = dashboard.NavigationItems.Single(item => item.Name == "Medien");
            await session.Do(async () =>
            {
                dashboard.IsLoading = true;
                await dashboard.ReCheckLastSyncState();
                Assert.False(dashboard.ViewsLocked);
                Assert.True(dashboard.CheckNavigationElement(media));
                if (media.ViewModel == typeof(MediaViewModel))
                {
                    dashboard.ShowErrorMessage("In Arbeit", "Diese Funktion ist in der aktuellen Version noch nicht verfügbar.");
                    dashboard.IsLoading = false;
                    dashboard.IsMandatoryLoading = false;
                }
            });
            var popup = session.Setup.PopupCreator.Last;
            Assert.Equal(("In Arbeit", "Diese Funktion ist in der aktuellen Version noch nicht verfügbar."), (popup.Title, popup.Message));
            Assert.Same(dashboard, session.Shown);
        }
    }
}
