/*
 * Exercises the current-tour and tour-management screens in a logged-in AppSession, checking both
 * the view models and the Tour, TourAllocation and route rows in the main connection. Tests
 * create, rename and delete tours and assign, move and reorder customers. Further tests check
 * synchronisation: an orphaned allocation must not block the tours, and a change the server
 * rejects stays queued as DeleteAfterOk. Customer, InTour and Tick are shared helpers that find
 * rows of the management screen and imitate a row click; Tick is internal so that other test
 * classes can reuse it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Dashboard
{
    /// <summary>
    /// Jobs 38 and 39: the current tour, the tour management.
    /// </summary>
    [Collection("Host")]
    public class TourTests
    {
        [Fact]
        public async Task CurrentTourStartsAContactReportForItsCustomer()
        {
            using var session = await AppSession.LoggedIn();
            var tour = Assert.IsType<CurrentTourViewModel>(await session.Click("Aktuelle Tour", "MO"));

            // the report button of the tour's second stop
            await session.Do(() => tour.ShowContactReport(tour.Customers[1].Customer.Id));
            // Customers[1] is the tour's second stop, and its report opens a new contact report
            // whose CustomerId is that customer's id.
            Assert.Equal("0000100002", Assert.IsType<NewCustomerContactReportViewModel>(session.Shown).CustomerId);
        }

        [Fact]
        public async Task ToursAreCreatedRenamedAndDeleted()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            // The seeded data holds exactly one tour, MO, which is kept for the rename and delete
            // steps below.
            var monday = Assert.Single(tours.Tours);

            await session.Do(() => tours.CreateNewTour("FREITAG", "Freitag Kiel"));
            // An id of seven characters is refused with a popup and nothing is created, while the
            // two-letter FR is accepted.
            Assert.Equal("Die Tour-ID darf nicht länger als 6 Zeichnen sein.", session.Setup.PopupCreator.Last.Message);
            await session.Do(() => tours.CreateNewTour("FR", "Freitag Kiel"));
            Assert.Equal(new[] { "FR", "MO" }, tours.Tours.Select(wrapper => wrapper.Tour.TourIdentifier));
            // The new tour is listed before MO and becomes the selected tour.
            Assert.Equal("FR", tours.SelectedTour.Tour.TourIdentifier);
            // A new tour is stored as Inserted, to be sent at the next synchronisation.
            Assert.Equal(SynchronizationStatus.Inserted, (await db.Table<Tour>().Where(t => t.TourIdentifier == "FR").FirstAsync()).SyncStatus);

            await session.Do(() => tours.TourRename(monday, "MO", "Montag Hamburg"));
            var stored = await db.Table<Tour>().Where(t => t.TourIdentifier == "MO").FirstAsync();
            // Renaming an existing tour stores the new description and marks the row Updated.
            Assert.Equal(("Montag Hamburg", SynchronizationStatus.Updated), (stored.Description, stored.SyncStatus));

            // a tour with customers stays; the new, empty one goes, and nothing is left to send
            await session.Do(() => tours.TourDeleteClicked(monday));
            Assert.Equal("Die Tour \"Montag Hamburg\" kann nicht gelöscht werden, so lange dieser noch Kunden zugeordnet sind", session.Setup.PopupCreator.Last.Message);
            // Tours.First() is the new FR tour, which the listing above placed first.
            await session.Do(() => tours.TourDeleteClicked(tours.Tours.First()));
            Assert.Equal("Soll die Tour \"Freitag Kiel\" wirklich gelöscht werden?", session.Setup.PopupCreator.Last.Message);
            await session.Yes();
            Assert.Equal(new[] { "MO" }, tours.Tours.Select(wrapper => wrapper.Tour.TourIdentifier));
            // A tour that was never synchronised is deleted from the table outright instead of
            // being marked for deletion.
            Assert.Equal(0, await db.Table<Tour>().Where(t => t.TourIdentifier == "FR").CountAsync());
        }

        [Fact]
        public async Task CustomersAreAssignedMovedAndReordered()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            var monday = tours.SelectedTour;
            await session.Do(() => tours.CreateNewTour("FR", "Freitag Kiel"));
            var friday = tours.SelectedTour;

            // tick a customer of another tour and save
            await session.Do(() => Tick(tours, "0000100001"));
            // The save stores the ticks of the selected tour, which is Friday because creation
            // selected it.
            await session.Do(() => tours.SaveAllocationsCommand.Execute(null));

            // move the other one over from Monday
            await session.Do(() => tours.SelectedTour = monday);
            await session.Do(() => tours.ShowMoveableList(Customer(tours, "0000100002")));
            // The command's argument is the target tour's local Id. The move asks for
            // confirmation, which Yes gives.
            await session.Do(() => tours.MoveCustomerCommand.Execute(friday.Tour.Id));
            await session.Yes();

            // Friday in the other order
            await session.Do(() => tours.SelectedTour = friday);
            // Friday now holds both customers in the order they arrived: the ticked one first, the
            // moved one second.
            Assert.Equal(new[] { "0000100001", "0000100002" }, InTour(tours));
            // MoveDown swaps the first customer with the next one, and the save stores the new
            // order.
            await session.Do(() => tours.MoveDown(Customer(tours, "0000100001")));
            await session.Do(() => tours.SaveAllocationsCommand.Execute(null));
            Assert.Equal(new[] { "0000100002", "0000100001" }, InTour(tours));

            var allocations = await db.Table<TourAllocation>().ToListAsync();
            var moved = allocations.Single(a => a.TourId == monday.Tour.Id && a.CustomerId == "0000100002");
            // The allocation on Monday is kept as DeleteAfterOk so that its removal reaches the
            // server.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, moved.SyncStatus);
            // Ordered by the stored Order, Friday's allocations follow the new order and are both
            // new, with status Inserted.
            var onFriday = allocations.Where(a => a.TourId == friday.Tour.Id).OrderBy(a => a.Order).ToList();
            Assert.Equal(new[] { "0000100002", "0000100001" }, onFriday.Select(a => a.CustomerId));
            Assert.All(onFriday, a => Assert.Equal(SynchronizationStatus.Inserted, a.SyncStatus));
        }

        [Fact]
        public async Task AnAssignmentWithoutItsTourDoesNotStopTheToursFromBeingSent()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            // the rename dialog confirmed unchanged
            await session.Do(() => tours.TourRename(tours.SelectedTour, "MO", "Montag Hamburg und Lübeck"));
            await session.Do(() => session.Setup.NavigationService.Close(tours));
            // an unsent assignment left over from a tour that is gone
            await db.InsertAsync(new TourAllocation { TourId = 99, CustomerId = "0000100001", UserId = "V11", SyncStatus = SynchronizationStatus.Inserted });

            await session.Synchronise();
            // MO reaching Ok shows that the tours were sent even though the inserted allocation's
            // TourId 99 matches no tour.
            Assert.Equal(SynchronizationStatus.Ok, (await db.Table<Tour>().Where(t => t.TourIdentifier == "MO").FirstAsync()).SyncStatus);
        }

        [Fact]
        public async Task AnAssignmentStaysToBeSentWhenTheServerRejectsItsTour()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            // the server no longer knows the tour under the id stored for it
            var monday = await db.Table<Tour>().Where(t => t.TourIdentifier == "MO").FirstAsync();
            // Only ExternalId changes, so locally the allocation made below still belongs to
            // Monday's Id.
            monday.ExternalId = 99;
            await db.UpdateAsync(monday);
            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            // 0000100002 is already on Monday, so this click unticks it. The save asks for
            // confirmation and turns the allocation into a removal to send.
            await session.Do(() => Tick(tours, "0000100002"));
            await session.Do(() => tours.SaveAllocationsCommand.Execute(null));
            await session.Yes();
            await session.Do(() => session.Setup.NavigationService.Close(tours));

            await session.Synchronise();
            var removed = await db.Table<TourAllocation>().Where(a => a.TourId == monday.Id && a.CustomerId == "0000100002").FirstOrDefaultAsync();
            // The rejected removal stays DeleteAfterOk and is kept for a later attempt; if the row
            // is gone, the null-conditional makes the assertion fail plainly.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, removed?.SyncStatus);
        }

        [Fact]
        public async Task ATourStaysToBeDeletedWhenTheServerRejectsItsDeletion()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            // a synchronised tour that the server no longer knows under the id stored for it
            await db.InsertAsync(new Tour { TourIdentifier = "FR", Description = "Freitag Kiel", DistrictId = "V11", ExternalId = 99, SyncStatus = SynchronizationStatus.Ok });
            var tours = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            await session.Do(() => tours.TourDeleteClicked(tours.Tours.Single(wrapper => wrapper.Tour.TourIdentifier == "FR")));
            await session.Yes();
            await session.Do(() => session.Setup.NavigationService.Close(tours));

            await session.Synchronise();
            var stored = await db.Table<Tour>().Where(t => t.TourIdentifier == "FR").FirstOrDefaultAsync();
            // After the rejected deletion the row is still there with DeleteAfterOk, instead of
            // being dropped.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, stored?.SyncStatus);
        }

        [Fact]
        public async Task ATourRouteAndATravelReportRouteWithTheSameIdAreStoredApart()
        {
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            var service = session.Resolve<ITourService>();
            var monday = await db.Table<Tour>().Where(t => t.TourIdentifier == "MO").FirstAsync();
            // The travel report is looked up by the tour's own Id, so both saves below use the
            // same number.
            var report = await db.Table<TravelReport>().Where(r => r.Id == monday.Id).FirstAsync();
            var home = await db.Table<Location>().FirstAsync();

            // the map's round trip from home, once for the tour and once for the day report
            await session.Do(() => service.SaveRoutes(monday.Id, new List<Route> { new Route { RouteOption = RouteOption.Highway, StartLocationId = home.Id, EndLocationId = home.Id } }));
            await session.Do(() => service.SaveRoutesForTravelReport(report.Id, new List<Route> { new Route { RouteOption = RouteOption.Highway, StartLocationId = home.Id, EndLocationId = home.Id } }));
            // Each lookup finds exactly one route, so saving under one owner neither replaced nor
            // added to the other.
            Assert.Single(await service.GetRoutesByTour(monday, RouteOption.Unknown));
            Assert.Single(await service.GetRoutesByTravelReport(report, RouteOption.Unknown));
        }

        /// <summary>
        /// OfType skips entries of other types in Customers, and Single fails when no row or
        /// several rows carry the id.
        /// </summary>
        private static CustomerTourWrapper Customer(TourManagementViewModel tours, string id)
        {
            return tours.Customers.OfType<CustomerTourWrapper>().Single(c => c.Customer.Id == id);
        }

        /// <summary>
        /// Returns the ids of the rows in the selected tour in list order, so the assertions
        /// compare the tour's order.
        /// </summary>
        private static string[] InTour(TourManagementViewModel tours)
        {
            return tours.Customers.OfType<CustomerTourWrapper>().Where(c => c.IsInCurrentTour).Select(c => c.Customer.Id).ToArray();
        }

        /// <summary>
        /// A click on a customer row (TourManagementView.CustomerListView_ItemClick).
        /// </summary>
        internal static void Tick(TourManagementViewModel tours, string id)
        {
            var customer = Customer(tours, id);
            // Asserting editability first makes a test fail at the click itself when the tour is
            // read-only.
            Assert.True(tours.TourIsEditable);
            // IsChecked is flipped before CustomerClicked, so the view model sees the new state.
            customer.IsChecked = !customer.IsChecked;
            tours.CustomerClicked(customer);
        }
    }
}
