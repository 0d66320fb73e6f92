/*
 * Tests the prospect screens on one prospect of the logged-in rep, each test reaching its detail
 * page through OpenProspect. The edit test first clears phone and e-mail to meet the validation
 * message, then saves with a phone and checks both the InterestedPerson row and its separate
 * Address row. The delete test confirms the popup and checks that the prospect leaves the reloaded
 * list while its row stays, marked DeleteAfterOk. The conversion test confirms the popup, lands on
 * a new customer's detail, and checks that the prospect row is marked the same way. Sessions come
 * from CustomerSteps.LoggedIn.
 */
using System.Linq;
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
    /// Job 14: prospects (Interessenten): list, detail, edit, delete, conversion to a customer.
    /// </summary>
    [Collection("Host")]
    public class ProspectTests
    {
        /// <summary>
        /// The prospect whose name the confirm text shows as Studio Neuschnitt.
        /// </summary>
        private const string Neuschnitt = "V110000001";

        [Fact]
        public async Task ProspectIsListedShownAndEditedWhenItKeepsANameAndAWayToReachIt()
        {
            using var session = await CustomerSteps.LoggedIn();
            var detail = await OpenProspect(session);
            Assert.Equal("Interessent: Studio Neuschnitt", detail.Title);

            await session.Do(() => detail.OnEditInterestedPersonViewClickCommand.Execute(null));
            // The null-conditional makes the predicate false rather than throwing while
            // InterestedPerson is still unloaded.
            var edit = await session.Screen<UpdateInterestedPersonViewModel>(vm => vm.InterestedPerson?.Id == Neuschnitt);
            var address = edit.InterestedPerson.Address;
            // With both phone and e-mail empty the save must be refused.
            address.Phone = "";
            address.EMail = "";
            await session.Do(() => edit.ClickSaveInterestedPersonCommand.Execute(null));
            Assert.Equal("Geben Sie mindestens einen Namen und Telefon oder E-Mail-Adresse an.", session.Setup.PopupCreator.Last.Message);
            address.Phone = "040 4901299";
            await session.Do(() => edit.ClickSaveInterestedPersonCommand.Execute(null));
            // A valid save returns to the very same detail instance; Assert.Same compares
            // references.
            Assert.Same(detail, session.Shown);

            var stored = await session.Db().Table<InterestedPerson>().Where(p => p.Id == Neuschnitt).FirstAsync();
            // The edit is stored with status Updated.
            Assert.Equal(SynchronizationStatus.Updated, stored.SyncStatus);
            // The address lives in its own table, reached through AddressId.
            var storedAddress = await session.Db().Table<Address>().Where(a => a.Id == stored.AddressId).FirstAsync();
            Assert.Equal("040 4901299", storedAddress.Phone);
        }

        [Fact]
        public async Task DeletedProspectIsMarkedForDeletionAndLeavesTheList()
        {
            using var session = await CustomerSteps.LoggedIn();
            var detail = await OpenProspect(session);
            await session.Do(() => detail.OnDeleteInterestedPersonViewClickCommand.Execute(null));
            var confirm = session.Setup.PopupCreator.Last;
            Assert.Equal("Möchten Sie den Interessenten Studio Neuschnitt wirklich löschen?", confirm.Message);
            await session.Do(() => confirm.YesButtonDelegate());

            // After the deletion the list screen is shown.
            var list = Assert.IsType<InterestedPersonsManagementViewModel>(session.Shown);
            // Reloading reads the stored prospects, so the check sees the database and not rows
            // the list held from before.
            await session.Do(() => list.LoadInterestedPersons());
            Assert.DoesNotContain(list.InterestedPersons, wrapper => wrapper.Person.Id == Neuschnitt);
            var stored = await session.Db().Table<InterestedPerson>().Where(p => p.Id == Neuschnitt).FirstAsync();
            // The row is not removed, only its status changes.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, stored.SyncStatus);
        }

        [Fact]
        public async Task ConvertedProspectBecomesANewCustomerAndIsMarkedForDeletion()
        {
            using var session = await CustomerSteps.LoggedIn();
            var detail = await OpenProspect(session);
            await session.Do(() => detail.ChangeInterestedPersonToCustomer.Execute(null));
            var confirm = session.Setup.PopupCreator.Last;
            Assert.Equal("Ja, Interessenten umwandeln", confirm.YesButtonText);
            await session.Do(() => confirm.YesButtonDelegate());

            var customer = await session.Screen<CustomerDetailViewModel>(vm => vm.MainCustomer != null && !vm.Initializing);
            // The new customer exists only locally so far, as its Inserted status shows.
            Assert.Equal(("Studio", "Hamburg", SynchronizationStatus.Inserted), (customer.MainCustomer.Address.Name1, customer.MainCustomer.Address.Location.City, customer.MainCustomer.SyncStatus));
            // A new id: V11 followed by exactly seven digits, ten characters in all like the
            // prospect's.
            Assert.Matches("^V11[0-9]{7}$", customer.MainCustomer.Id);
            var stored = await session.Db().Table<InterestedPerson>().Where(p => p.Id == Neuschnitt).FirstAsync();
            // Conversion leaves the prospect row in the same state as a plain delete.
            Assert.Equal(SynchronizationStatus.DeleteAfterOk, stored.SyncStatus);
        }

        /// <summary>
        /// The Interessenten tile, then a tap on the rep's prospect.
        /// </summary>
        private static async Task<InterestedPersonDetailViewModel> OpenProspect(AppSession session)
        {
            var list = Assert.IsType<InterestedPersonsManagementViewModel>(await session.Open("Interessenten"));
            // prospects uploaded by other runs may join the list
            var row = list.InterestedPersons.Single(wrapper => wrapper.Person.Id == Neuschnitt);
            // Every listed prospect must have been created by the logged-in rep.
            Assert.DoesNotContain(list.InterestedPersons, wrapper => wrapper.Person.CreatingUserId != AppSession.Rep);
            await session.Do(() => list.ShowInterestedPerson(row.Person.Id, 0d));
            // The detail counts as ready only when both its prospect and its title are set.
            return await session.Screen<InterestedPersonDetailViewModel>(vm => vm.InterestedPerson != null && vm.Title != null);
        }
    }
}
