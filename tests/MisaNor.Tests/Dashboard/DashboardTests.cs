/*
 * Tests the Dashboard through DashboardClicks, which replays what its page does on a tile click.
 * One test starts without synchronising, so tiles other than the profile and synchronisation stay
 * locked until Synchronise succeeds. Another logs out and in again so the pending indications are
 * built, then opens two of them. The tour test answers the tour dialog on the first click and
 * expects no dialog on the second. The last logs in as the manager, selects the user with district
 * V11 in the sales groups, and checks that the tours narrow and come back on deselect.
 */
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.ViewModels.Users;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Dashboard
{
    /// <summary>
    /// Job 2, the Dashboard: its tiles, the pending indications, the current tour, the deputy
    /// deselect.
    /// </summary>
    [Collection("Host")]
    public class DashboardTests
    {
        [Fact]
        public async Task TilesStayLockedUntilTheFirstSynchronisation()
        {
            // Without the first synchronisation the Dashboard reports ViewsLocked, which Click
            // checks first.
            using var session = await AppSession.LoggedIn(synchronise: false);

            // The locked tile leaves the Dashboard shown and raises the error popup instead.
            Assert.IsType<DashboardViewModel>(await session.Click("Kundenübersicht"));
            Assert.Equal("Die Benutzerdaten sind nicht vollständig geladen. Bitte führen Sie zuerst einen Datenabgleich aus.", session.Setup.PopupCreator.Last.Message);
            // The profile tile is exempt from the lock.
            Assert.IsType<UserProfileViewModel>(await session.Click("Anwenderprofil"));
            await session.Back();

            Assert.True(await session.Synchronise());
            Assert.IsType<CustomerManagementViewModel>(await session.Click("Kundenübersicht"));
        }

        [Fact]
        public async Task PendingIndicationsLeadToTheirScreens()
        {
            using var session = await AppSession.LoggedIn();
            // Logging in again builds the Dashboard anew, now with the synchronised indications.
            var dashboard = await session.LogInAgain(AppSession.Rep, AppSession.RepPassword);
            var items = dashboard.PendingUserIndicationItems;

            // the stand-in's appointment opens as a popup and then offers its close button
            var appointment = items.Single(item => item.Indication.ObjectTitle == "Neue Preisliste");
            await session.Do(() => dashboard.SwitchToPendingUserIndicationViewCommand.Execute(appointment));
            Assert.Equal("Die neue Preisliste gilt ab sofort", session.Setup.PopupCreator.Last.Message);
            // The close button is offered only after the popup was shown.
            Assert.True(appointment.ShowCloseButton);

            // the decided holiday request opens its detail and is then done
            var decided = items.Single(item => item.Indication.Flavor == IndicationFlavor.DecidedHolidayRequest);
            Assert.Equal("Über den Urlaubsantrag vom 21.12.2026 bis 31.12.2026 wurde entschieden", decided.Indication.ObjectTitle);
            await session.Do(() => dashboard.SwitchToPendingUserIndicationViewCommand.Execute(decided));
            // The detail opened is the holiday request with id 1.
            Assert.Equal("1", Assert.IsType<HolidayRequestDetailViewModel>(session.Shown).NavigationParameter.Id);
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            // Opening the decided request marks its stored indication Completed.
            Assert.True((await db.Table<Indication>().Where(i => i.Flavor == IndicationFlavor.DecidedHolidayRequest).FirstAsync()).Completed);
        }

        [Fact]
        public async Task CurrentTourTileAsksForTodaysTourOnce()
        {
            using var session = await AppSession.LoggedIn();

            // No tour is current yet, so Click answers the dialog with the tour whose identifier
            // is MO.
            var tour = Assert.IsType<CurrentTourViewModel>(await session.Click("Aktuelle Tour", "MO"));
            Assert.Equal("MO Montag Hamburg und Lübeck", tour.Title);
            Assert.Equal(new[] { "0000100001", "0000100002" }, tour.Customers.Select(c => c.Customer.Id));
            // The choice is stored as a CurrentTour row whose TourId matches the screen's tour.
            var today = await session.Resolve<IDatabaseConnectionService>().MainConnection.Table<CurrentTour>().FirstAsync();
            Assert.Equal(tour.CurrentTour.Id, today.TourId);

            // with today's tour set, the tile opens it without asking
            await session.Back();
            // No tour argument here: had the dialog come up, Click would look for a tour with a
            // null identifier and Single would throw.
            Assert.Equal("MO Montag Hamburg und Lübeck", Assert.IsType<CurrentTourViewModel>(await session.Click("Aktuelle Tour")).Title);
        }

        [Fact]
        public async Task DeselectingTheDeputyBringsBackTheManagersOwnView()
        {
            using var session = await AppSession.LoggedIn(AppSession.Manager, AppSession.ManagerPassword);
            var dashboard = await session.LogInAgain(AppSession.Manager, AppSession.ManagerPassword);
            // The manager's own tours before any user is selected.
            Assert.Equal(new[] { "DI", "MO" }, dashboard.Tours.Select(tour => tour.TourIdentifier));

            var groups = Assert.IsType<UserManagementViewModel>(await session.Click("Verkäufergruppen"));
            await session.Do(() => groups.ListViewItemClicked(groups.AllUsers[0]));
            // Row gives the district for user rows, so this clicks the user in district V11.
            await session.Do(() => groups.ListViewItemClicked(groups.AllUsers.Single(row => DashboardClicks.Row(row) == "V11")));
            // The selection takes effect only after the popup's Yes.
            await session.Yes();
            await session.Back();
            // In sales manager mode the Dashboard lists only the selected user's tour.
            Assert.True(dashboard.IsSalesManagerModeActive);
            Assert.Equal(new[] { "MO" }, dashboard.Tours.Select(tour => tour.TourIdentifier));

            // Deselecting restores the manager's own mode and both tours.
            await session.Do(() => dashboard.DeselectMinorUserCommand.Execute(null));
            Assert.False(dashboard.IsSalesManagerModeActive);
            Assert.Equal(new[] { "DI", "MO" }, dashboard.Tours.Select(tour => tour.TourIdentifier));
        }
    }
}
