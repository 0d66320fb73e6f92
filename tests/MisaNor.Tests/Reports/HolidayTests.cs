/*
 * Tests drive the holiday planning screens through an AppSession, as a rep by default or as the
 * manager, and follow navigation by asserting on session.Shown. Commands run inside session.Do,
 * and the results are checked in the session's local database or, after synchronisation, against
 * the file the backend holds. OpenPlanning, OpenRequest and Stored share the steps the tests
 * repeat: open the list by its menu name, tap one request by its ExternalId and wait for its
 * detail, then read a request back from the database. Each test starts and disposes its own
 * session, so no test depends on another's changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Holidays;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Reports
{
    /// <summary>
    /// Jobs 35–37 and the PDF screen of job 40: holiday planning (Urlaubsplanung), a new request
    /// and the decisions on requests.
    /// </summary>
    [Collection("Host")]
    public class HolidayTests
    {
        /// <summary>
        /// Assert.IsType fails the test unless the opened screen is the planning list, and
        /// otherwise returns it already typed.
        /// </summary>
        private static async Task<HolidayManagementViewModel> OpenPlanning(AppSession session) =>
            Assert.IsType<HolidayManagementViewModel>(await session.Open("Urlaubsplanung"));

        /// <summary>
        /// A tap on a request of the list; the detail raises its loading flag at once and lowers
        /// it when loaded.
        /// </summary>
        private static async Task<HolidayRequestDetailViewModel> OpenRequest(AppSession session, HolidayManagementViewModel list, int externalId)
        {
            // Single throws unless exactly one listed request carries the given ExternalId, so the
            // id must be unique in the list; the tap runs through session.Do like any user action.
            await session.Do(() => list.ShowHolidayDetailCommand.Execute(list.HolidayRequests.Single(wrapper => wrapper.Request.ExternalId == externalId)));
            // The tap navigates, so the screen now shown must be the request's detail.
            var detail = Assert.IsType<HolidayRequestDetailViewModel>(session.Shown);
            await AppSession.Until(() => !detail.IsLoading);
            await session.Settle();
            return detail;
        }

        /// <summary>
        /// FirstAsync fails the test when no stored request has this ExternalId.
        /// </summary>
        private static Task<HolidayRequest> Stored(AppSession session, int externalId) =>
            session.Db().Table<HolidayRequest>().Where(request => request.ExternalId == externalId).FirstAsync();

        /// <summary>
        /// The rep's seeded data holds a single own request, ExternalId 1, already accepted.
        /// </summary>
        [Fact]
        public async Task RepSeesOwnRequestsAndCancelsAnAcceptedOne()
        {
            using var session = await ReportScreens.Start();
            var list = await OpenPlanning(session);
            var own = Assert.Single(list.HolidayRequests);
            // Comparing tuples checks the title and the state text in one assertion.
            Assert.Equal(("vom 21.12.2026 bis 31.12.2026", "genehmigt"), (own.Request.Title, own.Request.RequestStateString));

            var detail = await OpenRequest(session, list, 1);
            // A rep may cancel an own accepted request, but may not decide on it.
            Assert.Equal((true, false), (detail.CanCancel, detail.CanDecide));
            // The view asks for the reason once CheckCancellation has let it.
            await session.Do(() =>
            {
                Assert.True(detail.CheckCancellation());
                detail.CancelRequest("Termin verschoben");
            });
            // After the cancellation the app returns to the very list instance it came from.
            Assert.Same(list, session.Shown);

            var request = await Stored(session, 1);
            // The cancellation is a separate row, reached through the CancellationId written into
            // the stored request.
            var cancellation = await session.Db().Table<HolidayCancellation>().Where(c => c.Id == request.CancellationId).FirstAsync();
            // The new cancellation exists only locally, NotTransfered and marked Inserted for the
            // next synchronisation.
            Assert.Equal(("Termin verschoben", HolidayRequestState.NotTransfered, SynchronizationStatus.Inserted), (cancellation.Notice, cancellation.Status, cancellation.SyncStatus));
        }

        [Fact]
        public async Task NewRequestIsValidatedSignedAndSentWithItsPdf()
        {
            using var session = await ReportScreens.Start();
            var list = await OpenPlanning(session);
            await session.Do(() => list.OnNewHolidayRequestClickCommand.Execute(null));
            var request = Assert.IsType<NewHolidayRequestViewModel>(session.Shown);
            // A new request begins with exactly one section, which the test edits below.
            var section = Assert.Single(request.KindWrappers);

            // The date pickers: the request from Monday to Friday, its first section only to Wednesday.
            await session.Do(() =>
            {
                // 15 February 2027 is a Monday and 19 February the Friday of that week.
                request.RequestWrapper.Start = new DateTime(2027, 2, 15);
                request.RequestWrapper.End = new DateTime(2027, 2, 19);
                // The section ends on the Wednesday, so its end no longer matches the request's
                // end.
                section.End = new DateTime(2027, 2, 17);
            });
            await session.Do(() => request.SaveRequestCommand.Execute(null));
            // Saving is refused, and the most recent popup lists the mismatch of end dates as the
            // only error.
            Assert.Equal("In diesem Urlaubsantrag liegen folgende Fehler vor:\n\n- Die angegebenen Enddaten stimmen nicht überein.\n", session.Setup.PopupCreator.Last.Message);

            // Moving the section's end to the Friday removes the mismatch, so the second save goes
            // through.
            await session.Do(() => section.End = new DateTime(2027, 2, 19));
            await session.Do(() => request.SaveRequestCommand.Execute(null));
            // The request waits for its PDF to be signed.
            var pdf = Assert.IsType<PdfViewModel>(session.Shown);
            Assert.Equal((PdfViewType.Vacation, true), (pdf.PdfViewType, pdf.HasToSign));
            var holidays = session.Resolve<IHolidayService>();
            var pending = holidays.PendingRequest;
            // TotalDays is 5 for Monday 15 to Friday 19 February; the pending request belongs to
            // the rep and is still untransferred.
            Assert.Equal((AppSession.Rep, HolidayRequestState.NotTransfered, SynchronizationStatus.Inserted, 5), (pending.UserId, pending.RequestState, pending.SyncStatus, pending.TotalDays));
            Assert.Equal((new DateTime(2027, 2, 15), new DateTime(2027, 2, 19)), (pending.Start, pending.End));

            // pdftron's signature tool, then the save button: the request is stored, and sent with its PDF.
            pdf.Signed = true;
            await session.Do(async () =>
            {
                // With Signed set, CanSavePdf allows the save, and PdfSaved then finishes it.
                Assert.True(await pdf.CanSavePdf());
                pdf.PdfSaved();
            });
            // The request is now stored but still Inserted, so nothing has been sent yet.
            Assert.Equal(SynchronizationStatus.Inserted, (await session.Db().Table<HolidayRequest>().Where(r => r.Id == pending.Id).FirstAsync()).SyncStatus);
            while (!(session.Shown is DashboardViewModel)) await session.Do(() => session.Setup.NavigationService.Close(session.Shown));
            // Synchronise reports success with true.
            Assert.True(await session.Synchronise());
            var sent = await session.Db().Table<HolidayRequest>().Where(r => r.Id == pending.Id).FirstAsync();
            // After synchronisation the row is Ok and its PDF counts as uploaded.
            Assert.Equal((SynchronizationStatus.Ok, true), (sent.SyncStatus, sent.PdfUploaded));
            // The locally stored PDF must equal byte for byte the file the backend serves under
            // the ExternalId that synchronisation gave the request.
            var local = await File.ReadAllBytesAsync(await holidays.GetHolidayPdfPath(sent));
            Assert.Equal(local, await BackendStandIn.GetFile(AppSession.Rep, AppSession.RepPassword, $"vacations/{sent.ExternalId}/pdf"));
        }

        [Fact]
        public async Task ManagerAcceptsARequestBySigningItsPdf()
        {
            // The manager's login sees request 2, which is open for a decision.
            using var session = await ReportScreens.Start(AppSession.Manager, AppSession.ManagerPassword);
            var list = await OpenPlanning(session);
            var detail = await OpenRequest(session, list, 2);
            Assert.True(detail.CanDecide);
            await session.Do(() => detail.AcceptRequestCommand.Execute(null));
            var pdf = Assert.IsType<PdfViewModel>(session.Shown);
            Assert.Equal((PdfViewType.Vacation, true), (pdf.PdfViewType, pdf.HasToSign));

            // The PDF view's save button, first unsigned, then after the signature.
            await session.Do(async () => Assert.False(await pdf.CanSavePdf()));
            Assert.Equal("Das PDF muss vor dem Speichern unterschrieben werden.", session.Setup.PopupCreator.Last.Message);
            pdf.Signed = true;
            await session.Do(async () =>
            {
                Assert.True(await pdf.CanSavePdf());
                pdf.PdfSaved();
            });

            var request = await Stored(session, 2);
            // Accepting changes the stored request locally, so it is marked Updated until the next
            // synchronisation.
            Assert.Equal((HolidayRequestState.Accepted, SynchronizationStatus.Updated), (request.RequestState, request.SyncStatus));
        }

        [Fact]
        public async Task ManagerDeclinesARequestAndDecidesACancellation()
        {
            using var session = await ReportScreens.Start(AppSession.Manager, AppSession.ManagerPassword);
            var list = await OpenPlanning(session);
            var detail = await OpenRequest(session, list, 2);
            // Declining takes the note as its reason and returns to the list.
            await session.Do(() => detail.DeclineRequest("Urlaubssperre im Februar"));
            Assert.Same(list, session.Shown);
            var declined = await Stored(session, 2);
            // The note is stored as DeciderNote, and the change waits to be synchronised.
            Assert.Equal((HolidayRequestState.Rejected, "Urlaubssperre im Februar", SynchronizationStatus.Updated), (declined.RequestState, declined.DeciderNote, declined.SyncStatus));

            detail = await OpenRequest(session, list, 3);
            // Request 3 carries a cancellation whose reason the detail shows, and the manager may
            // accept it.
            Assert.Equal(("Messe verschoben", true), (detail.Reason, detail.CanAcceptCancellation));
            await session.Do(() => detail.DecideCancellation(HolidayRequestState.Accepted, "In Ordnung"));
            // The decided cancellation is read back through its own ExternalId 3.
            var cancellation = await session.Db().Table<HolidayCancellation>().Where(c => c.ExternalId == 3).FirstAsync();
            Assert.Equal((HolidayRequestState.Accepted, "In Ordnung", SynchronizationStatus.Updated), (cancellation.Status, cancellation.DeciderNotice, cancellation.SyncStatus));

            // The decided request waits as the pending one; once written, its form counts as not yet uploaded.
            Assert.True((await Stored(session, 3)).PdfUploaded);
            await session.Do(() => session.Resolve<IHolidayService>().UpdatePendingRequest());
            Assert.False((await Stored(session, 3)).PdfUploaded);
        }
    }
}
