/*
 * Walks the user profile, the settings and the sales manager's screens in logged-in AppSessions,
 * run either as the rep or as the manager. Tests check which navigation items a profile offers and
 * that changed settings are stored as Updated, and that persisted sales sums can be exported and
 * cleared. The manager's test shows that tour management needs a deputy, who is chosen in the
 * contingents screen.
 */
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Statistics;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.ViewModels.Users;
using MisaNor.Core.Wrapper.Users;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Dashboard
{
    /// <summary>
    /// Jobs 6 to 8: the user profile, the user settings, the sales manager's groups, contingents
    /// and deputy mode.
    /// </summary>
    [Collection("Host")]
    public class UserTests
    {
        [Fact]
        public async Task ProfileOffersLogoutOnlyOnTheUsersOwn()
        {
            using var session = await AppSession.LoggedIn(AppSession.Manager, AppSession.ManagerPassword);
            await session.LogInAgain(AppSession.Manager, AppSession.ManagerPassword);

            var own = Assert.IsType<UserProfileViewModel>(await session.Click("Anwenderprofil"));
            Assert.Equal(AppSession.Manager, own.CurrentUser.DistrictId);
            // Only the user's own profile ends with the logout item.
            Assert.Equal(new[] { "Einstellungen", "Hilfe", "Abmelden" }, own.NavigationItems.Select(item => item.Name));
            await session.Back();

            // a rep's "Detailansicht" in the sales groups
            var groups = Assert.IsType<UserManagementViewModel>(await session.Click("Verkäufergruppen"));
            // The first row is a group header, and opening it adds the rep's row to AllUsers.
            await session.Do(() => groups.ListViewItemClicked(groups.AllUsers[0]));
            // DashboardClicks.Row yields a row's label, which for a user row is the district id.
            var rep = (UserManagementUser)groups.AllUsers.Single(row => DashboardClicks.Row(row) == AppSession.Rep);
            await session.Do(() => rep.ShowUserDetailCommand.Execute(null));
            var profile = Assert.IsType<UserProfileViewModel>(session.Shown);
            Assert.Equal(AppSession.Rep, profile.CurrentUser.DistrictId);
            // Another user's profile offers the same items without the logout.
            Assert.Equal(new[] { "Einstellungen", "Hilfe" }, profile.NavigationItems.Select(item => item.Name));
        }

        [Fact]
        public async Task SettingsAreSavedForTheNextSynchronisationAndPersistedSumsCleared()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            // the statistics keep the sums they computed
            var statistics = Assert.IsType<SalesStatisticsViewModel>(await session.Click("Umsatzstatistiken"));
            // Progress is reported as text, and waiting for full load ensures that the sums were
            // persisted before they are counted.
            await AppSession.Until(() => statistics.ArticleLoaded == "Umsatzstatistiken zu 100 % geladen");
            await session.Back();
            Assert.NotEqual(0, await db.Table<SalesStatisticsPersistence>().CountAsync());

            var profile = Assert.IsType<UserProfileViewModel>(await session.Click("Anwenderprofil"));
            // The first navigation item, Einstellungen, opens the settings screen.
            await session.Do(() => profile.SwitchToViewCommand(profile.NavigationItems[0]));
            var settings = Assert.IsType<UserSettingsViewModel>(session.Shown);
            Assert.Equal("179", settings.DatabaseScheme);
            Assert.True(settings.ExtendedDataSyncViewChecked);
            Assert.Equal("Noch nicht abgerufen", settings.NewestVersion);
            // the debug export sums each customer's stored sales per month
            string export = null;
            settings.DebugCustomerYear = "2026";
            await session.Do(async () => export = await settings.DoDebugSalesStats());
            // The export is tab-separated with a header line, and the first data row starts with
            // the quoted customer id and the district.
            var row = export.Split('\n')[1].Split('\t');
            Assert.Equal(new[] { "\"0000100001\"", "V11" }, row.Take(2));
            // With months starting at index 2, index 12 is November and index 14 the year. 71.25
            // in both means no other month of that year has sales for this customer.
            Assert.EndsWith("71.25", row[12]); // November
            Assert.EndsWith("71.25", row[14]); // the year

            // the clearing runs on its own; its button is enabled again when it is done
            await session.Do(() => settings.ClearPersistCommand.Execute(null));
            await AppSession.Until(() => settings.ClearPersistEnabled);
            Assert.Equal(0, await db.Table<SalesStatisticsPersistence>().CountAsync());

            await session.Do(() => settings.SimpleDataSyncViewChecked = true);
            await session.Back();
            // The row is read after Back has left the settings screen, and it carries the Simple
            // mode and status Updated.
            var stored = await db.Table<UserSettings>().Where(s => s.District == AppSession.Rep).FirstAsync();
            Assert.Equal(DataSyncViewModes.Simple, stored.DataSyncViewMode);
            Assert.Equal(SynchronizationStatus.Updated, stored.SyncStatus);
        }

        [Fact]
        public async Task SalesManagerPicksADeputyFromHisGroupsAndContingents()
        {
            using var session = await AppSession.LoggedIn(AppSession.Manager, AppSession.ManagerPassword);
            await session.LogInAgain(AppSession.Manager, AppSession.ManagerPassword);

            // without a deputy the tour management is refused
            Assert.IsType<DashboardViewModel>(await session.Click("Tourenverwaltung"));
            Assert.Equal("Die Tourenverwaltung kann nur mit einem angewählten Benutzer aufgerufen werden.", session.Setup.PopupCreator.Last.Message);

            // the groups open on a click on their header
            var groups = Assert.IsType<UserManagementViewModel>(await session.Click("Verkäufergruppen"));
            // The groups start closed, so only the group headers and the total row are listed.
            Assert.Equal(new[] { "Nord", "Süd", "Gesamt" }, groups.AllUsers.Select(DashboardClicks.Row));
            await session.Do(() => groups.ListViewItemClicked(groups.AllUsers[0]));
            Assert.Equal(new[] { "Nord", "V10", "V11", "Süd", "Gesamt" }, groups.AllUsers.Select(DashboardClicks.Row));
            // a search, cleared again, then the district column sorted: the cleared search stays cleared
            await session.Do(() => groups.FilterCommand.Execute("V12"));
            await session.Do(() => groups.FilterCommand.Execute(""));
            await session.Do(() => groups.ClickDistrictCommand.Execute(null));
            await session.Do(() => groups.ClickDistrictCommand.Execute(null));
            // The filter was cleared and the district column clicked twice. V11 now stands before
            // V10, so the order comes from the sort and all rows are back.
            Assert.Equal(new[] { "Nord", "V11", "V10", "Süd", "Gesamt" }, groups.AllUsers.Select(DashboardClicks.Row));
            await session.Back();

            var contingents = Assert.IsType<UserContingentManagementViewModel>(await session.Click("Verkäufer-\nkontingente"));
            Assert.Equal(new[] { "V10", "V11", "V12" }, contingents.AllUsers.Select(wrapper => wrapper.User.DistrictId));
            // Picking the third user, V12, and confirming makes V12 the deputy.
            await session.Do(() => contingents.ListViewItemClicked(contingents.AllUsers[2]));
            await session.Yes();
            Assert.Equal("V12", contingents.MinorSalesManagerDistrict);
            await session.Back();

            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            // With V12 as deputy, tour management opens and lists the single tour DI.
            Assert.Equal("DI", Assert.Single(tours.Tours).Tour.TourIdentifier);
        }
    }
}
