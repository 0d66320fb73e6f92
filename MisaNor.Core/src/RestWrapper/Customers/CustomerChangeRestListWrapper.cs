/*
 * Turns customer change records from the backend into local database state. The reasons wrapper
 * writes its list in one transaction. The changes wrapper walks each change and merges
 * contact-person address data from Address2. It then dispatches on ChangeType to a handler that
 * reads State, sets the sync status on the customer and its contact persons, and may raise a user
 * indication. The handler's result decides whether the customer is written through
 * CustomerListRestWrapper. After the loop, the collected change records, including any per-item
 * error text, are written to the customer_changes table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Holds the change reasons received from the customerchangereasons endpoint and writes them to
    /// the local database.
    /// </summary>
    [Endpoint(Models.Rest.HttpMethod.Get, "customerchangereasons")]
    [Endpoint(Models.Rest.HttpMethod.Post, "customerchangereasons")]
    [Endpoint(Models.Rest.HttpMethod.Put, "customerchangereasons")]
    [Name("Kundenänderung-Begründungen")]
    public class CustomerChangeReasonRestListWrapper : BaseRestWrapper<CustomerChangeReason>
    {
        [JsonProperty("customer_change_reasons")]
        public List<CustomerChangeReason> Reasons { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");

            var success = true;
            // A response without a reasons list counts as success and writes nothing, so no
            // transaction is opened.
            if (Reasons == null)
                return success;
            var totalWatch = Stopwatch.StartNew();
            // All reasons are written between BeginTransaction and Commit, so the batch is
            // committed as one unit.
            await connection.BeginTransaction();
            await connection.UpdateItems(Reasons, false, false, true);
            await connection.Commit();
            totalWatch.Stop();

            totalWatch.Log();
            return success;
        }
    }

    /// <summary>
    /// Receives customer changes, applies each one to the local customer data and stores the change
    /// records themselves.
    /// </summary>
    [Endpoint("customerchanges")]
    [Name("Kundenänderungen")]
    public class CustomerChangesRestListWrapper : BaseRestWrapper<CustomerChanges>
    {
        #region Enums
        /// <summary>
        /// ChangeType values dispatched in Migrate; NoRelevantChanges is matched against State in
        /// HandleUpdate instead.
        /// </summary>
        private const string Delete                  = "delete";
        private const string Insert                  = "insert";
        private const string Update                  = "update";
        private const string NoRelevantChanges       = "no_relevant_changes";
        #endregion

        #region States
        /// <summary>
        /// State values read by every handler; any other state makes the handler throw an
        /// ArgumentException.
        /// </summary>
        private const string Pending  = "pending";
        private const string Approved = "approved";
        private const string Rejected = "rejected";
        #endregion

        [JsonProperty("customer_changes")]
        public List<CustomerChangeRestWrapper> Changes { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");

            var totalWatch = Stopwatch.StartNew();
            var success = true;
            var step = GetFirstStep(pageNumber);
            // A change is added here before its handler runs, so an error message later stored in
            // SyncError is saved together with the record.
            var changes = new List<CustomerChangeWrapper>();
            foreach (var customerChangeRestWrapper in Changes)
            {
                try
                {
                    // A cancelled sync returns at once, so changes collected so far are not
                    // written by the final UpdateItems call.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        return success;
                    }

                    // Changes without a customer are neither stored nor counted in the progress
                    // notification.
                    if (customerChangeRestWrapper.Wrapper.Customer == null)
                    {
                        LoggerExtensions.ForAll("Kundenänderung mit version=" + customerChangeRestWrapper.Wrapper.DocNum + " hat keinen Kunden. Wird übersprungen!");
                        continue;
                    }

                    changes.Add(customerChangeRestWrapper.Wrapper);

                    // Merging needs both lists to be non-empty, because MergeContactPersons pairs
                    // their entries by index.
                    if (customerChangeRestWrapper.Wrapper.Customer.ContactPersons != null && customerChangeRestWrapper.Wrapper.Customer.ContactPersons.Any() && customerChangeRestWrapper.Wrapper.Address2 != null && customerChangeRestWrapper.Wrapper.Address2.Any())
                    {
                        // Einige Felder in den Ansprechpartnern sind nur in Address2 vorhanden
                        MergeContactPersons(customerChangeRestWrapper.Wrapper);
                    }

                    // The customer is hidden when its purchaser role points to another customer,
                    // e.g. customer 100 with purchaser 200 is hidden and with purchaser 100 it is
                    // shown; HandleDelete may override this value afterwards.
                    if (customerChangeRestWrapper.Wrapper.Customer.PartnerRoles != null)
                    {
                        var purchaser = customerChangeRestWrapper.Wrapper.Customer.PartnerRoles.FirstOrDefault(item => item.Role == CustomerPartnerrole.Purchaser);
                        customerChangeRestWrapper.Wrapper.Customer.HideInManagementView = purchaser.AssignedCustomerId != customerChangeRestWrapper.Wrapper.Customer.Id;
                    }

                    var insertOrUpdateCustomer = false;

                    // An unknown ChangeType throws into the catch below, so the change is saved
                    // with the error text and the loop goes on.
                    switch (customerChangeRestWrapper.Wrapper.ChangeType)
                    {
                        case Delete:
                            insertOrUpdateCustomer = await HandleDelete(customerChangeRestWrapper);
                            break;

                        case Update:
                            insertOrUpdateCustomer = await HandleUpdate(customerChangeRestWrapper);
                            break;

                        case Insert:
                            insertOrUpdateCustomer = await HandleInsert(customerChangeRestWrapper);
                            break;

                        default:
                            throw new ArgumentException($"[{customerChangeRestWrapper.Wrapper.Customer.Id}::{customerChangeRestWrapper.Wrapper.DocNum}]->ChangeType={customerChangeRestWrapper.Wrapper.ChangeType} is unkown");
                    }

                    // Only a rejected insert returns false, because its customer has already been
                    // deleted locally and must not be written back.
                    if (insertOrUpdateCustomer)
                    {
                        customerChangeRestWrapper.Wrapper.Customer.DocNum = null;
                        customerChangeRestWrapper.Wrapper.Customer.Cursor = null;

                        // The status the handler just set on the customer is passed as the status
                        // to store.
                        await CustomerListRestWrapper.InsertOrUpdateCustomer(customerChangeRestWrapper.Wrapper.Customer, connection, customerChangeRestWrapper.Wrapper.Customer.SyncStatus);
                    }
                }
                catch (Exception e)
                {
                    // The record is already in the changes list, so this message is persisted; the
                    // exception service is then notified and the loop continues with the next
                    // change.
                    customerChangeRestWrapper.Wrapper.SyncError = e.Message;

                    var exceptionService = Mvx.Resolve<IExceptionService>();
                    await exceptionService.HandleException(new HandledException(null, e));
                }

                synchronizationService.SendProgressNotification<CustomerChangeRestWrapper>(new
                    SynchronizationEventArgs("Kundenänderungen", ++step, GetActResultCount()));
            }

            // Every collected change record is written in a single call once the loop has
            // finished.
            await connection.UpdateItems(changes, false, false, true);

            totalWatch.Stop();
            totalWatch.Log();

            return success;
        }

        /// <summary>
        /// Always returns true, so the customer is written: hidden and Pending while the delete is
        /// pending, carrying DeleteFlag "X" once approved, and shown again with status Ok after
        /// rejection.
        /// </summary>
        private async Task<bool> HandleDelete(CustomerChangeRestWrapper customerChangeRestWrapper)
        {
            switch (customerChangeRestWrapper.Wrapper.State)
            {
                case Pending:
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Pending;
                    customerChangeRestWrapper.Wrapper.Customer.HideInManagementView = true;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                case Approved:
                    customerChangeRestWrapper.Wrapper.Customer.DeleteFlag = "X";
                    break;

                case Rejected:
                    customerChangeRestWrapper.Wrapper.Customer.HideInManagementView = false;
                    await CreateIndication(customerChangeRestWrapper.Wrapper.ChangedBy, customerChangeRestWrapper.Wrapper.Customer, $"Löschung abgelehnt: {customerChangeRestWrapper.Wrapper.RejectNote}");
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Ok;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                default:
                    throw new ArgumentException($"Type {customerChangeRestWrapper.Wrapper.State} nicht bekannt");
            }

            return true;
        }

        /// <summary>
        /// Pending marks the customer and its contacts Pending; approved, no-relevant-changes and
        /// rejected all settle to Ok, and only a rejection notifies the creator.
        /// </summary>
        private async Task<bool> HandleUpdate(CustomerChangeRestWrapper customerChangeRestWrapper)
        {
            switch (customerChangeRestWrapper.Wrapper.State)
            {
                case Pending:
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Pending;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Pending);
                    break;

                case Approved:
                case NoRelevantChanges:
                    // Beim NoRelevantChangeson sind relevante Änderungen reingelaufen und die nicht relevanten wurden ausgeklammert
                    // Aus diesem Grund ist es nicht nötig eine Benachrichtigung anzuzeigen.

                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Ok;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                case Rejected:
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Ok;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    await CreateIndication(customerChangeRestWrapper.Wrapper.ChangedBy, customerChangeRestWrapper.Wrapper.Customer, $"Änderung abgelehnt: {customerChangeRestWrapper.Wrapper.RejectNote}");
                    break;

                default:
                    throw new ArgumentException($"Type {customerChangeRestWrapper.Wrapper.State} nicht bekannt");
            }

            return true;
        }

        /// <summary>
        /// A rejected insert removes the customer through the customer service and returns false so
        /// Migrate skips writing it; the pending and approved states return true.
        /// </summary>
        private async Task<bool> HandleInsert(CustomerChangeRestWrapper customerChangeRestWrapper)
        {
            var insertOrUpdateCustomer = true;
            switch (customerChangeRestWrapper.Wrapper.State)
            {
                case Pending:
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Pending;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                case Approved:
                    customerChangeRestWrapper.Wrapper.Customer.SyncStatus = SynchronizationStatus.Ok;
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                case Rejected:
                    await DeleteCustomer(customerChangeRestWrapper.Wrapper.Customer);

                    insertOrUpdateCustomer = false;

                    // The indication still uses the id and name from the in-memory customer object
                    // after its local deletion.
                    await CreateIndication(customerChangeRestWrapper.Wrapper.ChangedBy, customerChangeRestWrapper.Wrapper.Customer, $"Neuanlage abgelehnt: {customerChangeRestWrapper.Wrapper.RejectNote}");
                    SetContactPersonState(customerChangeRestWrapper.Wrapper.Customer.ContactPersons, SynchronizationStatus.Ok);
                    break;

                default:
                    throw new ArgumentException($"Type {customerChangeRestWrapper.Wrapper.State} nicht bekannt");
            }

            return insertOrUpdateCustomer;
        }

        /// <summary>
        /// A null list is ignored; otherwise each contact person receives the given status.
        /// </summary>
        private void SetContactPersonState(List<ContactPerson> contactPersons, SynchronizationStatus state)
        {
            if (contactPersons == null)
                return;

            foreach (var contactPerson in contactPersons)
            {
                contactPerson.SyncStatus = state;
            }
        }

        /// <summary>
        /// Pairs ContactPersons[i] with Address2[i] by position, so Address2 must hold at least as
        /// many entries as there are contact persons. A location is merged only when the contact
        /// already has one.
        /// </summary>
        private void MergeContactPersons(CustomerChangeWrapper wrapper)
        {
            for (var i = 0; i < wrapper.Customer.ContactPersons.Count; i++)
            {
                wrapper.Customer.ContactPersons[i].Address = wrapper.Customer.ContactPersons[i].Address.Merge(wrapper.Address2[i].Address);
                if (wrapper.Customer.ContactPersons[i].Address.Location != null)
                {
                    wrapper.Customer.ContactPersons[i].Address.Location = wrapper.Customer.ContactPersons[i].Address.Location.Merge(wrapper.Address2[i].Address.Location);
                }
            }
        }

        /// <summary>
        /// Resolves the customer service from the MvvmCross container on each call.
        /// </summary>
        private async Task DeleteCustomer(Customer customer)
        {
            var customerservice = Mvx.Resolve<ICustomerService>();
            await customerservice.DeleteCompleteCustomer(customer);
        }

        /// <summary>
        /// Creates an appointment-type indication, due now, only when the change's creator equals
        /// the current user's district id; for any other creator it logs the mismatch and creates
        /// nothing.
        /// </summary>
        private async Task CreateIndication(string creator, Customer customer, string message)
        {
            var indicationService = Mvx.Resolve<IUserIndicationService>();
            var userService = Mvx.Resolve<IUserService>();

            if (userService.CurrentUser.DistrictId != creator)
            {
                Logger.Log($"Creator[{creator}] != CurrentUser[{userService.CurrentUser.DistrictId}]", Severity.Information);
                return;
            }

            var userIndication = new Models.Users.Indication
            {
                Flavor = Models.Users.IndicationFlavor.Appointment,
                Completed = false,
                DueTimestamp = DateTime.UtcNow,
                ObjectReference = customer.Id,
                ObjectTitle = customer.Name,
                CreatorId = userService.CurrentUser.DistrictId,
                Creator = userService.CurrentUser,
                SyncStatus = Models.Synchronization.SynchronizationStatus.Ok,
                UserMessage = message
            };

            await indicationService.SaveIndication(userIndication);
        }
    }

    /// <summary>
    /// Envelope for one entry of the customer_changes list; the JSON "customer" object holds the
    /// actual change.
    /// </summary>
    [SynchronizableIgnore]
    public class CustomerChangeRestWrapper
    {
        [JsonProperty("customer")]
        [Ignore]
        public CustomerChangeWrapper Wrapper { get; set; }
    }

    /// <summary>
    /// Change record stored in customer_changes; the IDOC customer payload and Address2 are marked
    /// Ignore, so they exist only during migration.
    /// </summary>
    [Table("customer_changes")]
    public class CustomerChangeWrapper : CustomerChanges
    {
        [JsonProperty("IDOC")]
        [Ignore]
        public CustomerRestWrapper Customer { get; set; }

        [JsonProperty("address2")]
        [Ignore]
        public List<RestAddress2Wrapper> Address2 { get; set; }
    }
}
