/*
 * Books a seminar for customer 0000100001, changes and deletes the local booking, and checks the
 * sent booking's detail and the receipt PDF. BookSeminar and FinishSeminar share the booking flow.
 * NameParticipants must run between them, because finishing refuses unnamed participants.
 * FinishSeminar pops the booking screens off the navigation stack so that later tests can open the
 * overview tile again. Receipts are written under the seminar folder and are checked on disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Core.ViewModels.Seminars;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// Jobs 25 and 26: booking a seminar (tile "Seminare") with its receipt, changing and deleting
    /// the booking while it is local, and its read-only detail once sent.
    /// </summary>
    [Collection("Host")]
    public class SeminarTests
    {
        /// <summary>
        /// What the summary's participant fields take: a salutation and both names.
        /// </summary>
        private static void NameParticipants(BaseRecordUpdateSeminarSummaryViewModel summary)
        {
            // SelectMany covers the participants of every seminar in the summary, so no
            // participant is left unnamed.
            foreach (var participant in summary.Seminars.OfType<ShoppingCartItemSeminar>().SelectMany(seminar => seminar.SeminarParticipants))
            {
                (participant.Salutation, participant.Name1, participant.Name2) = ("Frau", "Anja", "Berg");
            }
        }

        private static async Task<RecordSeminarSummaryViewModel> BookSeminar(AppSession session, int participants)
        {
            var record = await session.OpenTile<RecordSeminarViewModel>("Seminare");
            await session.Step<RecordSeminarViewModel>(() => record.CustomerChoosenCommand.Execute("0000100001"));
            var seminar = Assert.Single(record.ShoppingCartList.OfType<OrderSeminarListArticle>());
            // Before any participant is added, the seminar summary button is disabled.
            Assert.Equal(("S00001", 249m, false), (seminar.ArticleId, seminar.GrossPrice.Amount, record.IsSeminarSummaryEnabled));
            for (var i = 0; i < participants; i++)
            {
                // Each participant is added in its own Do, one increment per pass, so two passes
                // give two participants.
                await session.Do(() => ++seminar.AmountParticipants);
            }

            // The summary counts as ready only once its seminar list is set.
            return await session.Step<RecordSeminarSummaryViewModel>(() => record.OnRecordOrderSeminarSummaryViewClickCommand.Execute(null), summary => summary.Seminars != null);
        }

        /// <summary>
        /// The finish button's view takes the booking pages off the back stack; the receipt's PDF
        /// page is closed with its close button.
        /// </summary>
        private static async Task<string> FinishSeminar(AppSession session, RecordSeminarSummaryViewModel summary)
        {
            // Finishing shows the receipt's PDF screen.
            await session.Step<PdfViewModel>(() => summary.FinishSeminarOrder.Execute(null));
            await session.Do(() =>
            {
                // Everything after the stack's first two entries is closed. Reverse closes them
                // from the last entry back.
                foreach (var screen in session.Setup.NavigationService.Stack.Skip(2).Reverse()) session.Setup.NavigationService.Close(screen);
            });
            return summary.OrderId;
        }

        [Fact]
        public async Task BookedSeminarNeedsNamedParticipantsIsStoredAndSent()
        {
            using var session = await AppSession.LoggedIn();
            var summary = await BookSeminar(session, 2);
            // Two participants at 249 each give 498.
            Assert.Equal(498m, summary.TotalPrice.Amount);
            await session.Do(() => summary.FinishSeminarOrder.Execute(null));
            Assert.Equal("Bitte geben Sie für alle 2 Seminar-Teilnehmer eine Anrede und einen Vor- und Nachnamen ein.", session.Setup.PopupCreator.Last.Message);
            // The refusal keeps the summary shown and stores nothing.
            Assert.Same(summary, session.Shown);

            NameParticipants(summary);
            var id = await FinishSeminar(session, summary);
            var order = await session.Db().Table<OrderSeminar>().Where(item => item.Id == id).FirstAsync();
            Assert.Equal((SynchronizationStatus.Inserted, "0000100001", 498m), (order.SyncStatus, order.CustomerId, order.TotalPrice.Amount));
            // Both participants were stored with the surname NameParticipants set.
            Assert.Equal(2, await session.Db().Table<SeminarParticipant>().Where(participant => participant.Name2 == "Berg").CountAsync());

            Assert.True(await session.Synchronise());
            var overview = await session.OpenTile<OrderManagementViewModel>("Auftragsübersicht");
            // After the sync the booking opens as a read-only seminar detail instead of the update
            // screen.
            var detail = await session.ShowOrder<SeminarDetailViewModel>(overview, id, screen => screen.Seminars != null);
            Assert.Equal(($"Auftrag aus der App: {id}", "0000100001: Salon Haarmonie Inh. Anja Berg", "S00001"), (detail.Title, detail.SubTitle, Assert.Single(detail.Seminars).SeminarId));
        }

        [Fact]
        public async Task LocalSeminarBookingIsChangedThenDeleted()
        {
            using var session = await AppSession.LoggedIn();
            var booking = await BookSeminar(session, 1);
            NameParticipants(booking);
            var id = await FinishSeminar(session, booking);
            var receipt = Path.Combine(session.Setup.DataFolder, GlobalConstants.SeminarFolderName, $"{AppSession.Rep}_{id}_seminar.pdf");
            // The finished booking wrote its receipt under the seminar folder, named by the rep
            // and booking id.
            Assert.True(File.Exists(receipt));
            var overview = await session.OpenTile<OrderManagementViewModel>("Auftragsübersicht");

            var update = await session.ShowOrder<UpdateSeminarViewModel>(overview, id, screen => screen.CustomerId != null && screen.ShoppingCartList != null);
            await session.Do(() => update.FilterVisibility());
            var seminar = Assert.Single(update.ShoppingCartList.OfType<OrderSeminarListArticle>());
            // One added participant makes two, so the total doubles to 498.
            await session.Do(() => ++seminar.AmountParticipants);
            var summary = await session.Step<UpdateSeminarSummaryViewModel>(() => update.OnUpdateOrderSeminarSummaryViewClickCommand.Execute(null), screen => screen.Seminars != null);
            Assert.Equal($"Auftrag: {id}", summary.Title);
            NameParticipants(summary);
            // Saving the change shows a fresh receipt PDF and keeps the booking Inserted, since it
            // was never sent.
            await session.Step<PdfViewModel>(() => summary.OnUpdateOrderViewClickCommand.Execute(null));
            var order = await session.Db().Table<OrderSeminar>().Where(item => item.Id == id).FirstAsync();
            Assert.Equal((SynchronizationStatus.Inserted, 498m), (order.SyncStatus, order.TotalPrice.Amount));
            Assert.Equal(2, await session.Db().Table<SeminarParticipant>().Where(participant => participant.Name2 == "Berg").CountAsync());

            await session.Do(() =>
            {
                // Here the first three stack entries stay open, leaving the overview to show the
                // booking again.
                foreach (var screen in session.Setup.NavigationService.Stack.Skip(3).Reverse()) session.Setup.NavigationService.Close(screen);
            });
            update = await session.ShowOrder<UpdateSeminarViewModel>(overview, id, screen => screen.CustomerId != null && screen.ShoppingCartList != null);
            // Deleting also deletes the booking's receipt.
            await session.Do(() => update.DeleteOrderCommand.Execute(null));
            await session.Do(() => session.Setup.PopupCreator.Last.YesButtonDelegate());
            await AppSession.Until(() => session.Shown == overview);
            Assert.Empty(await session.Db().Table<OrderSeminar>().Where(item => item.Id == id).ToListAsync());
            // After the confirmed delete the booking row and its receipt file are both gone.
            Assert.False(File.Exists(receipt));
        }

        [Fact]
        public async Task ReceiptOfABookingWithoutItsLinesReadsThemBack()
        {
            using var session = await AppSession.LoggedIn();
            var booking = await BookSeminar(session, 1);
            NameParticipants(booking);
            var id = await FinishSeminar(session, booking);

            // the stored booking handed over with an empty seminar list: the lines come from the
            // database
            var order = await session.Resolve<ISeminarOrderService>().GetSeminarOrderByType<OrderSeminar>(id);
            // Replacing the seminar list with an empty one makes CreateSeminarPdf read the lines
            // from the database.
            order.ShoppingCartItemSeminar = new List<ShoppingCartItemSeminar>();
            string receipt = null;
            // The receipt is created inside Do and its path is captured for the check below.
            await session.Do(async () => receipt = await session.Resolve<ISeminarService>().CreateSeminarPdf(order));
            // The receipt is read as text lines. It must name the seminar article fetched back
            // from storage.
            Assert.Contains("S00001", File.ReadAllLines(receipt));
        }
    }
}
