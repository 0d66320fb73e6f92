/*
 * Runs the data synchronisation end to end against the backend in xUnit tests that share the
 * "Host" collection. The first test checks that a logged-in session already holds the downloaded
 * customers, articles, orders, bills, tours and users and that its dashboard is unlocked. The
 * second makes local changes through the services and the screens (a tour, a new customer, a
 * holiday request, an order and a day report), synchronises, and then reads the backend's
 * collections with BackendStandIn.Get to find each change. It ends by emptying and deleting the
 * tour and synchronising again, which must mark the tour deleted on the backend and drop it
 * locally.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Tests.Dashboard;
using MisaNor.Tests.Orders;
using MisaNor.Tests.Reports;
using MisaNor.Core.Wrapper.Holidays;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Session
{
    /// <summary>
    /// Job 3, Datenabgleich: download everything, upload what changed.
    /// </summary>
    [Collection("Host")]
    public class SynchronisationTests
    {
        [Fact]
        public async Task FirstSynchronisationFillsTheDatabaseAndUnlocksTheDashboard()
        {
            // Nothing is synchronised explicitly here, so every table asserted below must already
            // be filled once LoggedIn returns.
            using var session = await AppSession.LoggedIn();
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;

            // The ids are zero-padded strings of equal length, so the string sort gives numeric
            // order and Take(2) yields the two lowest customer numbers.
            Assert.Equal(new[] { "0000100001", "0000100002" }, (await db.Table<Customer>().ToListAsync()).Select(c => c.Id).OrderBy(id => id).Take(2));
            Assert.NotEmpty(await db.Table<Article>().ToListAsync());
            Assert.NotEmpty(await db.Table<Order>().ToListAsync());
            Assert.NotEmpty(await db.Table<Bill>().ToListAsync());
            Assert.NotEmpty(await db.Table<Tour>().ToListAsync());
            // The user table must hold exactly three rows after the download.
            Assert.Equal(3, await db.Table<User>().CountAsync());
            // Takes the last row the query returns and requires that run to have finished.
            var last = (await db.Table<Synchronization>().ToListAsync()).Last();
            Assert.Equal(SynchronizationState.Finished, last.State);
            // The dashboard shown after the first synchronisation must no longer have its views
            // locked.
            Assert.False(Assert.IsType<DashboardViewModel>(session.Shown).ViewsLocked);
        }

        [Fact]
        public async Task LocalChangesAreSentAndComeBack()
        {
            using var session = await AppSession.LoggedIn();
            var users = session.Resolve<IUserService>();
            var tours = session.Resolve<ITourService>();
            var tour = await tours.CreateNewTour("T-SYNC", "Tour aus dem Test", users.CurrentUser);
            var customers = session.Resolve<ICustomerService>();
            // AddCustomerToTour returns false when the customer is not added, so the assertion
            // stops the test before any synchronisation.
            Assert.True(await tours.AddCustomerToTour(tour, await customers.GetCustomerById("0000100001")));
            // The temporary id is used as both Id and TmpId, which is how the customer is later
            // found again by GetCustomerById(newId).
            var newId = await customers.CreateTmpCustomerId();
            await customers.InsertCustomer(new Customer
            {
                Id = newId,
                TmpId = newId,
                Address = new Address { Name1 = "Neukunde", Name2 = "aus dem Test", Location = new Location { Street = "Teststraße 1", PostalCode = "20095", City = "Hamburg", CountryCode = "DE" } }
            });

            var holidays = session.Resolve<IHolidayService>();
            var request = HolidayRequest.CreateNewRequest(users.CurrentUser);
            var holiday = DateTime.Today.AddDays(40);
            // Forty days ahead keeps the holiday in the future, with start and end on the same
            // day.
            request.KindElements.Add(new HolidayKindElement(HolidayTypes.Normal) { Start = holiday, End = holiday });
            Assert.True(holidays.CreateHolidayRequest(new HolidayRequestWrapper(request) { Start = holiday, End = holiday }));
            // Runs after CreateHolidayRequest, so the new request is in place before the
            // synchronisation.
            await holidays.UpdatePendingRequest();

            // an order, recorded on its screens
            var orderId = await session.SaveOrder(await session.RecordOrder("0000100002", "100001"));
            while (!(session.Shown is DashboardViewModel)) await session.Do(() => session.Setup.NavigationService.Close(session.Shown));

            // a day report, made on its screens and left for the next synchronisation
            var day = new DateTime(2026, 12, 10);
            var report = await session.NewDayReport(day);
            // The travel segment times are set directly, while the kilometre change goes through
            // session.Do.
            report.TravelSegments[0].Segment.Start = TimeSpan.FromHours(8);
            report.TravelSegments[0].Segment.End = TimeSpan.FromHours(16);
            // Single requires exactly one car row that is not a header; the reading is a string.
            await session.Do(() => report.Cars.Single(c => !c.IsHeader).EndKilometres = "48300");
            await session.Do(() => report.NextViewCommand.Execute(null));
            await session.Do(() => Assert.IsType<TravelReportSingleReportsViewModel>(session.Shown).SaveTravelReportCommand.Execute(null));
            while (!(session.Shown is DashboardViewModel)) await session.Do(() => session.Setup.NavigationService.Close(session.Shown));

            Assert.True(await session.Synchronise());

            var orders = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "orders", "orders");
            Assert.Contains(orders, o => o.ToString().Contains(orderId));
            var db = session.Resolve<IDatabaseConnectionService>().MainConnection;
            // After the upload the order is found on the backend, yet locally it still carries
            // Pending.
            Assert.Equal(SynchronizationStatus.Pending, (await db.Table<Order>().Where(o => o.Id == orderId).FirstAsync()).SyncStatus);

            var reports = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "dailyreports", "daily_reports");
            // The report is matched by employee, month and day, together with the driven business
            // kilometres the backend holds for it.
            Assert.Contains(reports, r => (string)r["employee"] == "V11" && (int)r["month"] == 12 && (int)r["day"] == 10 && (int)r["driven_business_kilometres"] == 90);

            var vacations = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "vacations", "vacations");
            var sent = (await holidays.GetAllHolidayRequests()).Single(r => r.Id == request.Id);
            // A non-zero ExternalId shows that the backend's id was written back to the local
            // request, and the next line finds that id in the backend's vacations.
            Assert.NotEqual(0, sent.ExternalId);
            Assert.Contains(vacations, vacation => (int)vacation["id"] == sent.ExternalId);

            var held = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "tours", "tours");
            Assert.Contains(held, t => (string)t["tour_identifier"] == "T-SYNC" && t["customer_numbers"].Any(c => (string)c["customer_number"] == "0000100001"));
            var changes = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "customerchanges", "customer_changes");
            Assert.Contains(changes, change => change.ToString().Contains("Neukunde"));
            // The new customer goes out as a customer change and stays Pending, unlike the tour
            // below, which becomes Ok and gets an external id.
            Assert.Equal(SynchronizationStatus.Pending, (await customers.GetCustomerById(newId)).SyncStatus);
            var local = await tours.GetTourByIdentifier("T-SYNC");
            Assert.Equal(SynchronizationStatus.Ok, local.SyncStatus);
            Assert.NotNull(local.ExternalId);

            // the tour emptied and deleted on the tour management: deleted at the next
            // synchronisation, not sent again
            var management = Assert.IsType<TourManagementViewModel>(await session.Click("Tourenverwaltung"));
            var known = management.Tours.Single(wrapper => wrapper.Tour.TourIdentifier == "T-SYNC");
            // The customer has to be unticked and the allocation saved before the delete click, so
            // the tour is deleted empty.
            await session.Do(() => management.SelectedTour = known);
            await session.Do(() => TourTests.Tick(management, "0000100001"));
            await session.Do(() => management.SaveAllocationsCommand.Execute(null));
            await session.Do(() => management.TourDeleteClicked(known));
            // Confirms the delete prompt, and Back returns to the dashboard before the next
            // synchronisation.
            await session.Yes();
            await session.Back();
            Assert.True(await session.Synchronise());
            held = await BackendStandIn.Get(AppSession.Rep, AppSession.RepPassword, "tours", "tours");
            // The backend keeps the tour under its external id with deleted_at set, and the local
            // tour is gone.
            Assert.NotNull((string)held.Single(t => (int)t["id"] == local.ExternalId)["deleted_at"]);
            Assert.Null(await tours.GetTourByIdentifier("T-SYNC"));
        }
    }
}
