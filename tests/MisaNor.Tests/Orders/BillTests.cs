using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Orders.Management;
using MisaNor.Tests.Customers;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Orders
{
    /// <summary>
    /// Job 24: a customer's bills, reached from the customer's detail page, searched, and the
    /// bill's PDF.
    /// </summary>
    [Collection("Host")]
    public class BillTests
    {
        [Fact]
        public async Task CustomersBillsAreListedSearchedAndOpenTheirPdf()
        {
            using var session = await AppSession.LoggedIn();
            var customer = await session.OpenCustomer(CustomerSteps.Haarmonie);
            var bills = await session.Step<BillManagementViewModel>(() => customer.ShowBillManagementViewCommand.Execute(null));
            var entry = Assert.Single(bills.Bills.OfType<BillEntry>());
            Assert.Equal(("Salon Haarmonie Inh. Anja Berg", "90000001", "V110000001", 100.95m), (bills.SubTitle, entry.Bill.Id, entry.Bill.OrderId, entry.Bill.TotalAmount.Amount));
            await session.Do(() => bills.FilterCommand.Execute("90000002"));
            Assert.Empty(bills.Bills.OfType<BillEntry>());
            await session.Do(() => bills.FilterCommand.Execute("V110000001"));
            Assert.Same(entry, Assert.Single(bills.Bills.OfType<BillEntry>()));

            // The synchronisation asked the stand-in for each bill's documents and downloaded the
            // PDF of 90000001; 90000002 has none. Showing it is the UWP's PDF view's.
            var media = (await session.Db().Table<BillMedia>().ToListAsync()).ToDictionary(item => item.BillId);
            Assert.Equal((true, true), (media["90000001"].Downloaded, media["90000002"].NoPdf));
            var pdf = await session.Step<PdfViewModel>(() => bills.ItemClicked(entry));
            Assert.EndsWith("90000001.pdf", pdf.NavigationParameter.Path);
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(session.Setup.DataFolder, GlobalConstants.BillPdfFolderName, "90000001.pdf")));
        }

        [Fact]
        public async Task ABillPdfTheServerDoesNotDeliverIsNeitherShownNorMarkedDownloaded()
        {
            using var session = await AppSession.LoggedIn("V12", "vertrieb102");
            var customer = await session.OpenCustomer("0000200001");
            var bills = await session.Step<BillManagementViewModel>(() => customer.ShowBillManagementViewCommand.Execute(null));
            var entry = Assert.Single(bills.Bills.OfType<BillEntry>());

            // The stand-in answers 404 for the PDF of 90000002.
            await session.Do(() => bills.ItemClicked(entry));
            Assert.Same(bills, session.Shown);
            Assert.Equal("Momentan kann keine Verbindung zur Zentrale hergestellt werden. Bitte versuchen Sie es erneut.", session.Setup.PopupCreator.Last.Message);
            Assert.False((await session.Db().Table<BillMedia>().Where(media => media.BillId == "90000002").FirstAsync()).Downloaded);
        }

        [Fact]
        public async Task ArticlesBilledLinesAreOnlyThoseOfTheRepsCustomers()
        {
            using var session = await AppSession.LoggedIn();
            session.WithArticleDetailView();
            var list = await session.OpenTile<ArticleManagementViewModel>("Artikelübersicht");
            await session.Do(() => list.FilterCommand.Execute("Color"));
            var detail = await session.Step<ArticleDetailViewModel>(() => list.ArticleTemplates.OfType<ArticleWrapper>().Single().ShowArticleDetailsCommand.Execute(null), screen => !screen.Initializing);

            // 100002 is billed to Salon Haarmonie (V11) and to a customer of V12.
            var history = await session.Step<ArticleHistoryViewModel>(() => detail.OnArticleHistoryViewClickCommand.Execute(null));
            var line = Assert.Single(history.ShoppingCartItems);
            Assert.Equal(("0000100001", "90000001"), (line.CustomerId, line.ShoppingCartItem.BillId));
        }
    }
}
