/*
 * Drives a customer's contact-person screens through an AppSession. Commands run inside
 * session.Do, and session.Screen waits for the next view model to be filled. The first test views
 * and edits a contact person: a visit time that ends before it starts is refused, and the saved
 * change marks both the person and their customer Updated. The second test deletes the contact
 * person after a confirmation, then expects a DeleteAfterOk row and a null list on reopening. Both
 * tests belong to the Host collection, so xUnit does not run them in parallel with the other tests
 * in that collection.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Customers
{
    /// <summary>
    /// Job 13: a customer's contact persons, from the customer's detail page.
    /// </summary>
    [Collection("Host")]
    public class ContactPersonTests
    {
        [Fact]
        public async Task ContactPersonIsListedShownAndEditedWithCheckedVisitTimes()
        {
            using var session = await CustomerSteps.LoggedIn();
            var list = await OpenContactPersons(session);
            // Assert.Single also fails if the list holds more than one person.
            var anja = Assert.Single(list.ContactPersons);
            Assert.Equal(("Anja", "Berg"), (anja.Address.Name1, anja.Address.Name2));

            // a tap on the row, then the edit button
            await session.Do(() => list.ShowContactPersonDetailView($"{anja.Id}"));
            // VisitTimes being set marks the detail view as fully loaded; the test waits on it
            // rather than on the screen alone.
            var detail = await session.Screen<ContactPersonDetailViewModel>(vm => vm.VisitTimes != null);
            Assert.Equal("Anja Berg", detail.Title);
            await session.Do(() => detail.OnUpdateContactPersonViewClickCommand.Execute(null));
            var edit = await session.Screen<UpdateContactPersonViewModel>(vm => vm.VisitTimes != null);
            // The phone number is changed on the bound model, as the text box would change it.
            edit.ContactPerson.Address.Phone = "040 3012349";

            // Monday morning from 10 to 9 is refused
            var monday = edit.VisitTimes[0];
            monday.StartTime = TimeSpan.FromHours(10);
            monday.EndTime = TimeSpan.FromHours(9);
            // The first save must be refused with the popup and leave the edit view open.
            await session.Do(() => edit.SaveContactPersonCommand.Execute(null));
            Assert.Equal("Die Besuchszeiten konnten nicht gespeichert werden.", session.Setup.PopupCreator.Last.Message);
            // With the end after the start, 10 to 12 is accepted and the detail view comes back.
            monday.EndTime = TimeSpan.FromHours(12);
            await session.Do(() => edit.SaveContactPersonCommand.Execute(null));
            Assert.Same(detail, session.Shown);

            var db = session.Db();
            var stored = await db.Table<ContactPerson>().Where(c => c.Id == anja.Id).FirstAsync();
            // The first Monday slot is stored as MoAb1 10:00 and MoBi1 12:00.
            Assert.Equal((SynchronizationStatus.Updated, TimeSpan.FromHours(10), TimeSpan.FromHours(12)), (stored.SyncStatus, stored.MoAb1, stored.MoBi1));
            // The phone number is stored on the Address row that AddressId links to, not on the
            // contact person.
            Assert.Equal("040 3012349", (await db.Table<Address>().Where(a => a.Id == stored.AddressId).FirstAsync()).Phone);
            // the contact persons travel with their customer
            var customer = await db.Table<Customer>().Where(c => c.Id == CustomerSteps.Haarmonie).FirstAsync();
            Assert.Equal(SynchronizationStatus.Updated, customer.SyncStatus);
        }

        [Fact]
        public async Task DeletedContactPersonIsMarkedForDeletionAndLeavesTheList()
        {
            using var session = await CustomerSteps.LoggedIn();
            var list = await OpenContactPersons(session);
            var anja = Assert.Single(list.ContactPersons);
            await session.Do(() => list.ShowContactPersonDetailView($"{anja.Id}"));
            var detail = await session.Screen<ContactPersonDetailViewModel>(vm => vm.VisitTimes != null);

            // Delete only asks first; the Yes delegate of the last popup carries out the delete.
            await session.Do(() => detail.DeleteContactPersonCommand.Execute(null));
            var confirm = session.Setup.PopupCreator.Last;
            Assert.Equal("Möchten Sie die Kontaktperson Anja wirklich löschen", confirm.Message);
            await session.Do(() => confirm.YesButtonDelegate());

            Assert.Same(list, session.Shown);
            var stored = await session.Db().Table<ContactPerson>().Where(c => c.Id == anja.Id).FirstAsync();
            // The row is not removed from the table but marked DeleteAfterOk.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, stored.SyncStatus);
            // back to the customer and in again: nobody left to show
            await session.Do(() => list.GoBackCommand.Execute(null));
            var customer = Assert.IsType<CustomerDetailViewModel>(session.Shown);
            await session.Do(() => customer.OnContactPersonsViewClickCommand.Execute(null));
            // The wait condition also passes on a null list, because null?.Count is null and null
            // != 0 is true.
            list = await session.Screen<ContactPersonsViewModel>(vm => vm.Title != null && vm.ContactPersons?.Count != 0);
            // A customer without contact persons is expected to give a null list, not an empty
            // one.
            Assert.Null(list.ContactPersons);
        }

        /// <summary>
        /// Opens the customer, presses the contact persons button and waits until the list has a
        /// title and is either null or not empty.
        /// </summary>
        private static async Task<ContactPersonsViewModel> OpenContactPersons(AppSession session)
        {
            var customer = await session.OpenCustomer(CustomerSteps.Haarmonie);
            await session.Do(() => customer.OnContactPersonsViewClickCommand.Execute(null));
            return await session.Screen<ContactPersonsViewModel>(vm => vm.Title != null && vm.ContactPersons?.Count != 0);
        }
    }
}
