/*
 * Drives the customer screens through a logged-in AppSession as a user would, then checks the view
 * models and, where data changes, the stored rows. The overview test applies filters, a search and
 * a sort one after another on the same screen, clearing each before the next. The mail test
 * compares the detail page's mailto link with the address that ICustomerService reports. The
 * delete test walks the command through its missing-reason popup and its confirm popup, then
 * recants. Each user action is wrapped in session.Do and awaited before the assertions read the
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.CustomerManagement;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Customers
{
    /// <summary>
    /// Jobs 9 and 10: the customer overview (list, filter, search, sort) and a customer's detail
    /// page with delete and recant.
    /// </summary>
    [Collection("Host")]
    public class CustomerManagementTests
    {
        [Fact]
        public async Task OverviewListsTheRepsCustomersAndFiltersSearchesAndSorts()
        {
            // The using declaration disposes the session when the method ends, also when an
            // assertion throws.
            using var session = await AppSession.LoggedIn();
            // Assert.IsType both checks and casts, so a wrong screen fails here instead of as a
            // null reference further down.
            var overview = Assert.IsType<CustomerManagementViewModel>(await session.Open("Kundenübersicht"));

            // only the rep's own district (his two customers and his own customer number); status
            // and tour from the synchronised data
            Assert.Equal(new[] { CustomerSteps.Haarmonie, CustomerSteps.Schnittpunkt, "0000190011" }, overview.Customers.Select(c => c.Customer.Id));
            // Index 0 is Haarmonie, as the assertion above fixes the order.
            var haarmonie = overview.Customers[0];
            Assert.Equal(("Salon Haarmonie", "Hamburg", "aktiv", "MO"), (haarmonie.Customer.Address.Name1, haarmonie.Customer.Address.Location.City, haarmonie.CustomerState, haarmonie.CustomerTourIdentifiers));

            // the filter dialog: status "ruhend" ticked
            var ruhend = overview.CustomerStatusValues.Single(value => value.CustomerAttributeValue.Description == "ruhend");
            // The list given is the complete set of active filters: the next call repeats the
            // status filter beside the newsletter one, and an empty list clears them.
            await session.Do(() => overview.ApplyFilter(new List<BaseFilter<CustomerManagementWrapper>> { new CustomerStatusFilter(ruhend.CustomerAttributeValue) }));
            Assert.Equal(CustomerSteps.Schnittpunkt, Assert.Single(overview.Customers).Customer.Id);

            // and newsletter "Newsletter ja", which no customer has: no customer passes both
            var newsletter = overview.CustomerNewsletterValues.Single(value => value.CustomerAttributeValue.Description == "Newsletter ja");
            await session.Do(() => overview.ApplyFilter(new List<BaseFilter<CustomerManagementWrapper>> { new CustomerStatusFilter(ruhend.CustomerAttributeValue), new CustomerNewsletterFilter(newsletter.CustomerAttributeValue) }));
            Assert.Empty(overview.Customers);

            // without filter, a search for the city
            await session.Do(() => overview.ApplyFilter(new List<BaseFilter<CustomerManagementWrapper>>()));
            // The search text is the command parameter; of the three rows only Haarmonie's address
            // is in Hamburg.
            await session.Do(() => overview.FilterCommand.Execute("Hamburg"));
            Assert.Equal(CustomerSteps.Haarmonie, Assert.Single(overview.Customers).Customer.Id);

            // the name column: the first press sorts descending (the list came ascending)
            await session.Do(() => overview.FilterCommand.Execute(""));
            // The parameter names the selection property, which the next assertion reads.
            await session.Do(() => overview.ClickButtonSortCommand.Execute("IsNameSelected"));
            Assert.True(overview.IsNameSelected);
            // Trim makes the comparison ignore whitespace around Name; S, F, A is descending
            // order.
            Assert.Equal(new[] { "Salon Haarmonie Inh. Anja Berg", "Friseur Schnittpunkt", "Außendienst V11 MisaNor Vertrieb Nord" }, overview.Customers.Select(c => c.Customer.Name.Trim()));
        }

        [Fact]
        public async Task PickupMailIsAddressedToTheCollectionOrderMail()
        {
            using var session = await AppSession.LoggedIn();
            // OpenCustomer goes through the overview tile and returns once the detail has its
            // customer and has finished initialising.
            var detail = await session.OpenCustomer(CustomerSteps.Haarmonie);
            var mail = await session.Resolve<ICustomerService>().GetCurrentCollectionOrderMail();
            // The address is read from the service rather than written here, and only the
            // recipient and the start of the query are checked, not the subject's value.
            Assert.StartsWith("mailto:" + mail + "?subject=", (await detail.GetMailToUri()).AbsoluteUri);
        }

        [Fact]
        public async Task DeletingAsksForAReasonMarksTheCustomerAndRecantUndoesIt()
        {
            using var session = await AppSession.LoggedIn();
            var detail = await session.OpenCustomer(CustomerSteps.Haarmonie);
            // Without this flag the delete command has nothing to test.
            Assert.True(detail.CanMarkAsDeleted);

            // without a reason the command refuses
            await session.Do(() => detail.DeleteCustomerCommand.Execute(""));
            Assert.Contains("muss eine Begründung angegeben werden", session.Setup.PopupCreator.Last.Message);

            // the view's reason dialog offers the synchronised delete reasons; the first is chosen
            var reason = (await session.Resolve<ICustomerService>().GetAllCustomerReasons<CustomerDeleteReason>()).First().Reason;
            // The reason text itself is the command parameter, as the view's dialog passes it.
            await session.Do(() => detail.DeleteCustomerCommand.Execute(reason));
            var confirm = session.Setup.PopupCreator.Last;
            Assert.Equal("Ja, markieren", confirm.YesButtonText);
            // Nothing is marked until the Yes delegate runs.
            await session.Do(() => confirm.YesButtonDelegate());

            // The row is read back from the database, so the check does not rest on the view
            // model's copy.
            var stored = await session.Db().Table<Customer>().Where(c => c.Id == CustomerSteps.Haarmonie).FirstAsync();
            Assert.Equal((SynchronizationStatus.DeleteAfterOk, "Geschäftsaufgabe"), (stored.SyncStatus, stored.ChangeReason));
            Assert.True(detail.MarkedAsDeleted);

            // Recant needs no parameter and no confirmation; the row is read again right after.
            await session.Do(() => detail.RecantCustomerCommand.Execute(null));
            stored = await session.Db().Table<Customer>().Where(c => c.Id == CustomerSteps.Haarmonie).FirstAsync();
            Assert.Equal(SynchronizationStatus.Ok, stored.SyncStatus);
            Assert.False(detail.MarkedAsDeleted);
        }
    }
}
