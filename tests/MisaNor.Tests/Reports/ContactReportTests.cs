/*
 * Checks the contact report list and the customer contact, interest and internal reports written
 * from day reports, through the screens started by ReportScreens.Start. Three tests open the
 * single-reports page of a new day report for the fixed day in Friday. They write a report there
 * and check both what the screen shows afterwards and the rows stored. Reports dated before the
 * last synced day report are flagged to travel with a later day report. They then surface on that
 * report's late reports page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Reports.Management;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Reports
{
    /// <summary>
    /// Jobs 29–32: the contact report list (Kontaktberichte) and the customer contact, interest
    /// and internal contact reports, with the late reports of job 33 they lead to.
    /// </summary>
    [Collection("Host")]
    public class ContactReportTests
    {
        /// <summary>
        /// The day that the new day report tests use for their reports.
        /// </summary>
        private static readonly DateTime Friday = new DateTime(2026, 12, 11);

        [Fact]
        public async Task ContactReportListShowsTheSyncedReportsByDayAndOpensEachInItsEditor()
        {
            using var session = await ReportScreens.Start();
            var list = await session.OpenContactReports();
            // The day headers run newest first.
            Assert.Equal(new[] { "24.11.2026", "20.11.2026" }, list.Reports.OfType<ContactReportManagementHeader>().Select(header => header.Title));
            var entries = list.Reports.OfType<ContactReportManagementEntry>().Select(entry => entry.Report).ToList();
            // Each entry is compared by its description joined with the customer name, in list
            // order.
            Assert.Equal(new[] { "Interessentenbericht Haarwerk Gruber", "Besuch mit Auftrag Coiffeur Alpenglanz Inh. Max Huber", "Besuch mit Auftrag Salon Haarmonie Inh. Anja Berg" },
                entries.Select(entry => entry.Description + " " + entry.Customer));

            // Another rep's interest report opens read-only.
            await session.Do(() => list.ListItemClicked(list.Reports.OfType<ContactReportManagementEntry>().First()));
            var interest = await session.Screen<NewInterestReportViewModel>();
            Assert.Equal(("Interessentenbericht für: Haarwerk Gruber", false), (interest.Title, interest.IsEditable));
            await session.Do(() => session.Setup.NavigationService.Close(interest));

            // The own visit of a synced day report shows its order and stays read-only.
            await session.Do(() => list.ListItemClicked(list.Reports.OfType<ContactReportManagementEntry>().Last()));
            var visit = await session.Screen<NewCustomerContactReportViewModel>();
            // The visit opened from a synced day report shows its order id and cannot be edited.
            Assert.Equal(("V110000001", true, false), (visit.CurrentReport.OrderId, visit.ShowOrderInformation, visit.IsEditable));
        }

        [Fact]
        public async Task VisitReportLinkedToAnOrderMovesTheOrderToTheVisitDay()
        {
            using var session = await ReportScreens.Start();
            var singles = await session.SingleReportsOfNewDayReport(Friday);
            await session.Do(() => singles.ShowNewCustomerContactViewModel());
            var report = Assert.IsType<NewCustomerContactReportViewModel>(session.Shown);
            Assert.Equal("Neuer Kundenkontaktbericht", report.Title);

            // The order dialog: an order of Salon Haarmonie, whose synced visit report is dated 20.11.
            var order = await session.Db().Table<Order>().Where(o => o.CustomerId == "0000100001").FirstAsync();
            await session.Do(() => report.ChooseOrderCommand.Execute(order));
            // Choosing the order fills the report's address from the order's customer and shows
            // the order type as an order with visit.
            Assert.Equal(("Salon Haarmonie", "Auftrag mit Besuch", true), (report.CurrentReport.Address.Name1, report.OrderTypeString, report.ShowOrderInformation));
            report.Annotation = "Nachbestellung besprochen";
            await session.Do(() => report.SaveReportCommand.Execute(null));
            // The save returns to the single-reports page of the day report.
            Assert.Same(singles, session.Shown);

            var db = session.Db();
            var stored = Assert.Single(await db.Table<CustomerContactReport>().Where(r => r.OrderId == order.Id).ToListAsync());
            // Exactly one contact report is stored for the order, dated on the visit day, with the
            // note, and not flagged for another day report.
            Assert.Equal((Friday, "Nachbestellung besprochen", false), (stored.Date, stored.Annotation, stored.IsSendInOtherTravelReport));
            var moved = await db.Table<Order>().Where(o => o.Id == order.Id).FirstAsync();
            // The order's contract date moves to the visit day and the order is marked Updated so
            // the change is uploaded.
            Assert.Equal((Friday, SynchronizationStatus.Updated), (moved.ContractDate.Date, moved.SyncStatus));
        }

        [Fact]
        public async Task VisitReportIsSavedWhenItsOrderIsNoLongerStored()
        {
            using var session = await ReportScreens.Start();
            var singles = await session.SingleReportsOfNewDayReport(Friday);
            await session.Do(() => singles.ShowNewCustomerContactViewModel());
            var report = Assert.IsType<NewCustomerContactReportViewModel>(session.Shown);
            var db = session.Db();
            var order = await db.Table<Order>().Where(o => o.CustomerId == "0000100001").FirstAsync();
            await session.Do(() => report.ChooseOrderCommand.Execute(order));

            // The chosen order is removed from the device before the report is saved.
            await db.DeleteAsync(order);
            report.Annotation = "Auftrag storniert";
            await session.Do(() => report.SaveReportCommand.Execute(null));
            Assert.Same(singles, session.Shown);
            // The save still succeeds and stores the report under the removed order's id.
            Assert.Equal("Auftrag storniert", Assert.Single(await db.Table<CustomerContactReport>().Where(r => r.OrderId == order.Id).ToListAsync()).Annotation);
        }

        [Fact]
        public async Task InterestReportNeedsAProspectAndIsStoredForIt()
        {
            using var session = await ReportScreens.Start();
            var prospects = Assert.IsType<InterestedPersonsManagementViewModel>(await session.Open("Interessenten"));
            await session.Do(() => prospects.CreateInterestReportCommand.Execute(null));
            var report = await session.Screen<NewInterestReportViewModel>();
            Assert.Equal("Neuer Interessentenbericht", report.Title);

            await session.Do(() => report.SaveInterestReportCommand.Execute(null));
            // Saving with no prospect chosen is refused with the name prompt.
            Assert.Equal("Bitte geben Sie einen Namen ein.", session.Setup.PopupCreator.Last.Message);

            var prospect = report.InterestedPersonsForUser.Single(person => person.Id == "V110000001");
            await session.Do(() => report.ChooseInterestedPersonCommand.Execute(prospect));
            // Choosing the prospect puts its name into the title.
            Assert.Equal("Interessentenbericht für: Studio Neuschnitt", report.Title);
            report.InterestReport.Annotation = "Interesse an der Pflegeserie";
            await session.Do(() => report.SaveInterestReportCommand.Execute(null));
            Assert.Same(prospects, session.Shown);

            var stored = Assert.Single(await session.Db().Table<InterestReport>().Where(r => r.InterestedPersonId == "V110000001").ToListAsync());
            // The stored interest report carries the note and today's date.
            Assert.Equal(("Interesse an der Pflegeserie", DateTime.Today), (stored.Annotation, stored.Date));

            // The prospect becomes a customer: its report, with no day report yet, opens archived and read-only.
            await session.Do(() => prospects.ShowInterestedPerson(prospect.Id, 0d));
            var detail = await session.Screen<InterestedPersonDetailViewModel>(vm => vm.InterestedPerson != null && vm.Title != null);
            // Converting asks for confirmation, which the next line accepts before the customer
            // detail is awaited.
            await session.Do(() => detail.ChangeInterestedPersonToCustomer.Execute(null));
            await session.Do(() => session.Setup.PopupCreator.Last.YesButtonDelegate());
            await session.Screen<CustomerDetailViewModel>(vm => vm.MainCustomer != null && !vm.Initializing);
            while (!(session.Shown is DashboardViewModel)) await session.Do(() => session.Setup.NavigationService.Close(session.Shown));
            var list = await session.OpenContactReports();
            // The report is found by type and id, because the list also holds other entries.
            await session.Do(() => list.ListItemClicked(list.Reports.OfType<ContactReportManagementEntry>().Single(entry => entry.Report.Report is InterestReport && entry.Report.Report.Id == stored.Id)));
            var archived = await session.Screen<NewInterestReportViewModel>();
            Assert.Equal(("Archivierter Interessentenbericht für: Studio Neuschnitt", false), (archived.Title, archived.IsEditable));
        }

        [Fact]
        public async Task InternalReportNeedsANoteAndALateOneGoesWithTheNextDayReport()
        {
            using var session = await ReportScreens.Start();
            var singles = await session.SingleReportsOfNewDayReport(Friday);
            await session.Do(() => singles.ShowNewInternalContactReportViewModel());
            var report = await session.Screen<NewInternalContactReportViewModel>();
            // A new internal report is addressed to the rep's own field service entry and dated on
            // the day report's day.
            Assert.Equal(("Neuer Interner Kontaktbericht", "Außendienst V11", Friday), (report.Title, report.InternalContactReport.Address.Name1, report.Date));

            await session.Do(() => report.SaveReportCommand.Execute(null));
            // An empty note blocks the save.
            Assert.Equal("Sie müssen eine Kontaktnotiz angeben.", session.Setup.PopupCreator.Last.Message);

            // A day before the last synced day report.
            report.Date = new DateTime(2026, 11, 19);
            report.InternalContactReport.Annotation = "Messe vorbereitet";
            await session.Do(() => report.SaveReportCommand.Execute(null));
            // The earlier date is still saved. The popup only explains that the report goes with a
            // later day report.
            Assert.StartsWith("Da das Datum vor dem zuletzt synchronisierten Reisebericht liegt", session.Setup.PopupCreator.Last.Message);
            var stored = Assert.Single(await session.Db().Table<InternalContactReport>().ToListAsync());
            // Only this one internal report exists, and it is flagged to travel with another day
            // report.
            Assert.True(stored.IsSendInOtherTravelReport);

            // Back to the day report and on again: its late reports page lists the report.
            await session.Do(() => session.Setup.NavigationService.Close(singles));
            // Closing the single-reports page returns to the day report's detail.
            var detail = Assert.IsType<TravelReportDetailViewModel>(session.Shown);
            await session.Do(() => detail.NextViewCommand.Execute(null));
            singles = Assert.IsType<TravelReportSingleReportsViewModel>(session.Shown);
            // With a flagged report pending, the single-reports page offers its third page.
            Assert.True(singles.ShowThirdPage);
            await session.Do(() => singles.ShowThirdPageCommand.Execute(null));
            var late = Assert.IsType<TravelReportDelayedSingleReportsViewModel>(session.Shown);
            // The late reports page loads asynchronously, so the test polls until loading ends.
            await AppSession.Until(() => !late.IsLoading);
            Assert.Equal("Interner Kontaktbericht", Assert.Single(late.SingleReports).Description);
        }
    }
}
