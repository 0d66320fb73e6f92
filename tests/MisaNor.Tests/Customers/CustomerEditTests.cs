/*
 * Drives the customer screens end to end through AppSession. The tests cover a new customer, a
 * different consignee, an address change with a reason, and a bonus change that produces an
 * agreement PDF. Each test acts on view models inside session.Do, waits with session.Screen for
 * the next view, and then reads the local database: sync statuses, attributes, tour allocations,
 * partner roles and reminders. The bonus test then closes screens back to the Dashboard and
 * synchronises, expecting the agreement and its PDF to be marked as sent.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.BonusAgreement;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Core.Wrapper.BonusAgreement;
using MisaNor.Tests.Session;
using Xunit;

namespace MisaNor.Tests.Customers
{
    /// <summary>
    /// Jobs 11, 12 and 17: a new customer, a different consignee, a change to a customer, its
    /// bonus agreements.
    /// </summary>
    [Collection("Host")]
    public class CustomerEditTests
    {
        [Fact]
        public async Task NewCustomerIsCheckedThenStoredUnderATemporaryNumberAndJoinsTheChosenTour()
        {
            using var session = await AppSession.LoggedIn();
            // The customer overview is opened from the menu by its German title.
            var overview = Assert.IsType<CustomerManagementViewModel>(await session.Open("Kundenübersicht"));
            await session.Do(() => overview.OnCreateCustomerViewClickCommand.Execute(null));
            var create = await session.Screen<CreateNewCustomerViewModel>(vm => vm.Tours != null);
            var customer = create.Customer.MainCustomer;
            // Picks the first of the offered customer groups.
            create.SetCustomerGroup(0);
            customer.Address.Location.Street = "Große Bergstraße";
            customer.Address.Location.PostalCode = "22767";
            customer.Address.Location.City = "Hamburg";

            // the code's own checks: an invalid e-mail address, then the missing name
            customer.Address.EMail = "lockenwerk(at)example";
            // Save returns false and shows a popup; the e-mail check comes before the
            // required-field check, as the order of the two popups shows.
            Assert.False(await Save(session, create));
            Assert.Equal("Die E-Mail-Adresse ist nicht gültig.", session.Setup.PopupCreator.Last.Message);
            customer.Address.EMail = "info@lockenwerk.example";
            // The attribute is added while the customer has no number yet; further down it is
            // expected under the number given at save.
            await session.Do(() => create.AddNewsletterAttribute("01"));
            Assert.False(await Save(session, create));
            Assert.Equal("Mindestens ein Pflichtfeld wurde nicht ausgefüllt.", session.Setup.PopupCreator.Last.Message);

            customer.Address.Name1 = "Lockenwerk";
            // The MO tour is selected; it is stored as a TourAllocation with TourId 1 and status
            // Inserted.
            create.Tours.Single(wrapper => wrapper.Tour.TourIdentifier == "MO").IsSelected = true;
            Assert.True(await Save(session, create));
            // Closing returns to the customer overview, which is checked at the end.
            await session.Do(() => create.CloseView());

            var db = session.Db();
            var stored = await db.Table<Customer>().ToListAsync();
            // Only one stored customer may be Inserted, so the customers that already existed must
            // keep their status.
            var created = Assert.Single(stored, c => c.SyncStatus == SynchronizationStatus.Inserted);
            // the district and the next number of the user's range
            Assert.Matches("^V11[0-9]{7}$", created.Id);
            Assert.Equal(created.Id, created.TmpId);
            // the newsletter attribute, added before the customer had its number, is stored under it
            var attribute = Assert.Single(await db.Table<CustomerAttribute>().Where(a => a.CustomerId == created.Id).ToListAsync());
            Assert.Equal((6, "01"), (attribute.AttributeNameId, attribute.Value));
            var allocation = await db.Table<TourAllocation>().Where(a => a.CustomerId == created.Id).FirstAsync();
            Assert.Equal((1, SynchronizationStatus.Inserted), (allocation.TourId, allocation.SyncStatus));
            // no status attribute yet: a reminder on the Dashboard
            var reminders = await db.Table<Indication>().Where(i => i.ObjectReference == created.Id).ToListAsync();
            Assert.Equal(IndicationFlavor.MissingCustomerState, Assert.Single(reminders).Flavor);
            Assert.IsType<CustomerManagementViewModel>(session.Shown);
        }

        [Fact]
        public async Task DifferentConsigneeStartsFromTheCustomersAddressAndBecomesItsConsignee()
        {
            using var session = await AppSession.LoggedIn();
            var detail = await session.OpenCustomer(CustomerSteps.Haarmonie);
            await session.Do(() => detail.AddDifferentConsigneeCommand.Execute(null));
            var create = await session.Screen<CreateNewCustomerViewModel>(vm => vm.Tours != null);
            // The consignee reuses the create screen, with its own title and without the tour
            // choice.
            Assert.Equal("Warenempfänger erstellen", create.Title);
            Assert.False(create.ShowAddToTourControl);
            var consignee = create.Customer.MainCustomer;
            // Copied from the customer: its city and group 01 are already filled in.
            Assert.Equal(("Hamburg", "01"), (consignee.Address.Location.City, consignee.GroupId));

            consignee.Address.Name1 = "Salon Haarmonie Lager";
            // A new name is all that is needed; the address copied from the customer passes the
            // required-field check.
            Assert.True(await Save(session, create));

            var db = session.Db();
            var stored = await db.Table<Customer>().Where(c => c.Id == consignee.Id).FirstAsync();
            // The consignee is a new Inserted customer that is hidden from the customer overview.
            Assert.Equal((SynchronizationStatus.Inserted, true), (stored.SyncStatus, stored.HideInManagementView));
            var roles = await db.Table<CustomerPartnerroleAssignment>().Where(a => a.CustomerId == CustomerSteps.Haarmonie).ToListAsync();
            // It is linked as the customer's Consignee partner role, and the customer itself
            // becomes Updated.
            Assert.Equal(consignee.Id, roles.Single(a => a.Role == CustomerPartnerrole.Consignee).AssignedCustomerId);
            var haarmonie = await db.Table<Customer>().Where(c => c.Id == CustomerSteps.Haarmonie).FirstAsync();
            Assert.Equal(SynchronizationStatus.Updated, haarmonie.SyncStatus);
        }

        [Fact]
        public async Task ChangeOfAddressAsksForAReasonAndIsStoredWithTheAttributesForTheNextSynchronisation()
        {
            using var session = await CustomerSteps.LoggedIn();
            var detail = await session.OpenCustomer(CustomerSteps.Haarmonie);
            // the purchaser's section header
            await session.Do(() => detail.ShowUpdateCustomerViewCommand(detail.MainCustomer.Id));
            // Waits until initialising has ended and the customer is loaded.
            var update = await session.Screen<UpdateCustomerViewModel>(vm => !vm.Initializing && vm.Customer != null);
            var customer = update.Customer.MainCustomer;
            customer.Address.Location.PostalCode = "22765";
            customer.Address.Location.City = "Hamburg-Altona";
            // the attributes dialog: Kundenstatus "ruhend"
            var ruhend = update.AttributeValues.Single(v => v.AttributeName.Name == "Kundenstatus" && v.Description == "ruhend");
            // Adds the Kundenstatus value ruhend as if it were picked in the dialog; it is
            // expected in the database as attribute 7 with value 02.
            await session.Do(() => update.AddCustomerAttribute(new CustomerAttribute { AttributeName = ruhend.AttributeName, AttributeNameId = ruhend.AttributeName.Id, Value = ruhend.Value }));

            // the save button: the reason dialog lists what changed and offers the change reasons
            var ask = false;
            // ShowReasonDialog answers whether a reason must be asked for: city and postal code
            // changed, so it gives true, and Changes lists the two fields by their German labels.
            await session.Do(async () => ask = await update.ShowReasonDialog());
            Assert.True(ask);
            Assert.Equal(new[] { "Stadt", "PLZ" }, update.Changes);
            // The first reason offered is taken; it is stored as ChangeReason Umzug.
            var reason = update.ChangeReasons.OfType<CustomerChangeReason>().First().Reason;
            var saved = false;
            await session.Do(async () => saved = await update.DoUpdateCustomer(reason, null));
            Assert.True(saved);
            // After UserSaved the detail view is expected on top again, as checked at the end.
            await session.Do(() => update.UserSaved());

            var db = session.Db();
            var stored = await db.Table<Customer>().Where(c => c.Id == CustomerSteps.Haarmonie).FirstAsync();
            Assert.Equal((SynchronizationStatus.Updated, "Umzug"), (stored.SyncStatus, stored.ChangeReason));
            // The changed location is found by its new city, and exactly one row may carry that
            // city.
            var location = await db.Table<Location>().Where(l => l.City == "Hamburg-Altona").ToListAsync();
            Assert.Equal("22765", Assert.Single(location).PostalCode);
            var status = await db.Table<CustomerAttribute>().Where(a => a.CustomerId == CustomerSteps.Haarmonie && a.AttributeNameId == 7).ToListAsync();
            // Exactly one Kundenstatus attribute remains for the customer, holding the new value.
            Assert.Equal("02", Assert.Single(status).Value);
            Assert.Same(detail, session.Shown);
        }

        /// <summary>
        /// Job 17 and the bonus part of job 12: a new bonus percentage and sum make the save build
        /// the agreement and its PDF to sign, which the customer's bonus agreement overview then
        /// lists under its year and opens; the next synchronisation uploads it.
        /// </summary>
        [Fact]
        public async Task NewBonusMakesAnAgreementThatTheCustomersOverviewListsAndTheSyncUploads()
        {
            using var session = await CustomerSteps.LoggedIn();
            var detail = await session.OpenCustomer(CustomerSteps.Schnittpunkt);
            await session.Do(() => detail.ShowUpdateCustomerViewCommand(detail.MainCustomer.Id));
            var update = await session.Screen<UpdateCustomerViewModel>(vm => !vm.Initializing && vm.Customer != null);
            update.Customer.MainCustomer.BonusPercentage = 3;
            update.Customer.MainCustomer.BonusSumValue = 150m;

            // the save button without address changes: no reason asked, then the agreement
            var ask = true;
            // With only the bonus changed and no address field touched, no reason is needed, so
            // the answer is false.
            await session.Do(async () => ask = await update.ShowReasonDialog());
            Assert.False(ask);
            await session.Do(async () => Assert.True(await update.DoUpdateCustomer(null, null)));
            await session.Do(() => update.UserSaved());
            // The save sets the global flag; the test then builds the agreement, as the flag calls
            // for.
            Assert.True(GlobalConstants.DoUpdateBonusAgreement);
            await session.Do(() => update.DoUpdateBonusAgreement());
            // Building the agreement opens the PDF view for a bonus agreement that must be signed,
            // with its file already on disk.
            var pdf = Assert.IsType<PdfViewModel>(session.Shown);
            Assert.Equal((PdfViewType.BonusAgreement, true), (pdf.PdfViewType, pdf.HasToSign));
            Assert.True(File.Exists(pdf.Filepath));
            // pdftron's signature tool, then the save button
            pdf.Signed = true;
            await session.Do(async () =>
            {
                // Because Signed was set, CanSavePdf is expected to allow the save.
                Assert.True(await pdf.CanSavePdf());
                pdf.PdfSaved();
            });

            // Saving the PDF returns to the customer's detail view.
            Assert.Same(detail, session.Shown);
            await session.Do(() => detail.ShowBonusagreementOverview.Execute(null));
            var overview = await session.Screen<BonusAgreementViewModel>(vm => vm.BonusAgreementsTemplate != null);
            // With the only agreement still collapsed, the template holds a single year header.
            var year = Assert.IsType<BonusAgreementHeader>(Assert.Single(overview.BonusAgreementsTemplate));
            // a click on the year opens it
            year.IsOpen = true;
            // FilterData rebuilds the template from IsOpen, so the entry lands straight after its
            // header, at index 1.
            await session.Do(() => overview.FilterData());
            var entry = Assert.IsType<BonusAgreementEntry>(overview.BonusAgreementsTemplate[1]);
            // AnnualSales takes the bonus sum 150 and Percentage the 3 entered above, and the
            // agreement is marked current.
            Assert.Equal((CustomerSteps.Schnittpunkt, 150m, 3m, true), (entry.BonusAgreement.CustomerId, entry.BonusAgreement.AnnualSales, entry.BonusAgreement.Percentage, entry.BonusAgreement.IsCurrent));
            // the entry's PDF button opens its file
            await session.Do(() => overview.ShowPdf(entry.BonusAgreement));
            Assert.EndsWith(entry.BonusAgreement.Filename, Assert.IsType<PdfViewModel>(session.Shown).Filepath);

            while (!(session.Shown is DashboardViewModel)) await session.Do(() => session.Setup.NavigationService.Close(session.Shown));
            Assert.True(await session.Synchronise());
            var sent = await session.Db().Table<BonusAgreementRequest>().Where(b => b.Filename == entry.BonusAgreement.Filename).FirstAsync();
            // After the synchronisation the request is expected Ok, with its PDF marked uploaded.
            Assert.Equal((SynchronizationStatus.Ok, true), (sent.SyncStatus, sent.PdfUploaded));
        }

        /// <summary>
        /// Runs SaveCustomer inside session.Do and passes its result out through a captured
        /// variable, the same pattern the tests use elsewhere.
        /// </summary>
        private static async Task<bool> Save(AppSession session, CreateNewCustomerViewModel create)
        {
            var saved = false;
            await session.Do(async () => saved = await create.SaveCustomer());
            return saved;
        }
    }
}
