/*
 * Moves customer records between the local SQLite database and the server in both directions. For
 * upload, SendItems selects customers by sync status, and SendCustomers turns each one into a
 * wrapper through GetCustomerRestWrapper. That wrapper carries attributes, partner roles, contact
 * persons and phone and fax data; it is posted, and the outcome is written back to the customer
 * and its contact persons. For download, Migrate flattens the deserialized Customers list and
 * passes each entry through InsertOrUpdateCustomer inside one transaction. The Handle…Reverse
 * methods build the outgoing form of the data that HandleAttributes, HandlePartnerRoles and
 * HandleContactPersons read back on import.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Common;
using MisaNor.Core.Extensions.Models.Customers;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Wrapper for the customer payload. On download it holds the deserialized Customers list that
    /// Migrate stores; on upload it sends changed local customers one at a time.
    /// </summary>
    [Endpoint("customers")]
    [Name("Kunden")]
    public class CustomerListRestWrapper : BaseRestWrapper<Models.Customers.Customer>
    {
        /// <summary>
        /// Target width for customer Ids. InsertOrUpdateCustomer left-pads shorter Ids with '0', so
        /// "12345" becomes "0000012345"; Ids already 10 or more characters long are left unchanged.
        /// </summary>
        private const int CustomerIdLength = 10;

        /// <summary>
        /// ChangeType values placed on outgoing customer and contact person wrappers. SendCustomers
        /// also compares its type argument against Delete to decide whether to hide the customer.
        /// </summary>
        private const string Delete = "delete";
        private const string Insert = "insert";
        private const string Update = "update";
        /// <summary>
        /// Set on a contact person whose SyncStatus is Ok, so it is sent along with the customer
        /// without being marked as changed.
        /// </summary>
        private const string Unchanged = "unchanged";

        /// <summary>
        /// Written as the Type of every contact person entry in Address2Wrapper.
        /// </summary>
        private const string CustomerQualifier = "BUS1006001";
        /// <summary>
        /// The two DeleteFlag values that HandleDeleteCustomer acts on; any other non-blank flag
        /// only produces a warning there. Only CustomerMovedFlag additionally removes article sales
        /// statistics.
        /// </summary>
        public const string CustomerMovedFlag = "moved";
        public const string SapDeleteFlag = "X";

        /// <summary>
        /// Incoming entries, each holding an optional main Customer and optional Dependencies.
        /// Migrate reads this list and expects it to be non-null.
        /// </summary>
        [JsonProperty("customers")]
        public List<CustomerAndDepedenciesRestWrapper> Customers { get; set; }

        /// <summary>
        /// Uploads inserted, then updated, then deleted customers, in that order. Both
        /// DeleteAfterOk and DeleteAfterUpdate count as deleted. The result is false if any of the
        /// three batches had a failure.
        /// </summary>
        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            var newCustomers = await connection.GetTable<Models.Customers.Customer>(item => item.SyncStatus == SynchronizationStatus.Inserted);
            var updatedCustomers = await connection.GetTable<Models.Customers.Customer>(item => item.SyncStatus == SynchronizationStatus.Updated);
            var deletedCustomers = await connection.GetTable<Models.Customers.Customer>(item => item.SyncStatus == SynchronizationStatus.DeleteAfterOk || item.SyncStatus == SynchronizationStatus.DeleteAfterUpdate);

            var success = await SendCustomers("Neue Kunden", Insert, newCustomers, connection, synchronizationService);
            // The call stands left of && so every batch is sent even after an earlier one failed;
            // writing success first would short-circuit and skip the remaining sends.
            success = await SendCustomers("Geänderte Kunden", Update, updatedCustomers, connection, synchronizationService) && success;
            success = await SendCustomers("Gelöschte Kunden", Delete, deletedCustomers, connection, synchronizationService) && success;

            return success;
        }

        /// <summary>
        /// Copies the locally stored attribute rows onto the wrapper's flat attribute properties,
        /// reversing what HandleAttributes does on import. AttributeNameId 1 to 7 select Fashion,
        /// B2b, MyService, MyServiceAd, MyServiceNotification, Newsletter and State in that order.
        /// </summary>
        private async Task<CustomerRestWrapper> HandleAttributesReverse(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var localAttributes = await connection.GetTable<CustomerAttribute>(item => item.CustomerId == customerRestWrapper.Id);
            foreach (var customerAttribute in localAttributes)
            {
                // If two rows share an AttributeNameId, the later one in the query result
                // overwrites the property.
                switch (customerAttribute.AttributeNameId)
                {
                    case 1:
                        customerRestWrapper.AttributeFashion = customerAttribute.Value;
                        break;

                    case 2:
                        customerRestWrapper.AttributeB2b = customerAttribute.Value;
                        break;

                    case 3:
                        customerRestWrapper.AttributeMyService = customerAttribute.Value;
                        break;

                    case 4:
                        customerRestWrapper.AttributeMyServiceAd = customerAttribute.Value;
                        break;

                    case 5:
                        customerRestWrapper.AttributeMyServiceNotification = customerAttribute.Value;
                        break;

                    case 6:
                        customerRestWrapper.AttributeNewsletter = customerAttribute.Value;
                        break;

                    case 7:
                        customerRestWrapper.AttributeState = customerAttribute.Value;
                        break;

                    default:
                        // An unmapped id is logged and skipped, so it never reaches the server.
                        Logger.Log($"AttributeNameId={customerAttribute.AttributeNameId} ist unbekannt", Severity.Warning);
                        break;
                }
            }

            return customerRestWrapper;
        }

        /// <summary>
        /// Replaces PartnerRoles with exactly four assignments: Purchaser, Consignee, Regulator and
        /// InvoiceRecipient. Each takes its assigned customer from the assortment that
        /// ICustomerService returns for this customer. The connection parameter is not used; the
        /// service is resolved from the MvvmCross IoC container.
        /// </summary>
        private async Task<CustomerRestWrapper> HandlePartnerRolesReverse(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();
            var assortment = await customerService.GetCustomerAssortmentByCustomerId(customerRestWrapper.Id);

            customerRestWrapper.PartnerRoles = new List<CustomerPartnerroleAssignment>
            {
                new CustomerPartnerroleAssignment{CustomerId = customerRestWrapper.Id, AssignedCustomerId = assortment.Purchaser.Id, Role = CustomerPartnerrole.Purchaser},
                new CustomerPartnerroleAssignment{CustomerId = customerRestWrapper.Id, AssignedCustomerId = assortment.Consignee.Id, Role = CustomerPartnerrole.Consignee},
                new CustomerPartnerroleAssignment{CustomerId = customerRestWrapper.Id, AssignedCustomerId = assortment.Regulator.Id, Role = CustomerPartnerrole.Regulator},
                new CustomerPartnerroleAssignment{CustomerId = customerRestWrapper.Id, AssignedCustomerId = assortment.InvoiceRecipient.Id, Role = CustomerPartnerrole.InvoiceRecipient}
            };

            return customerRestWrapper;
        }

        /// <summary>
        /// Fills AddressWrapper.Faxnumbers, so it has to run after HandlePhoneInfos, which replaces
        /// AddressWrapper with a new object and would discard any fax list set earlier.
        /// </summary>
        private async Task<CustomerRestWrapper> HandleFaxInfos(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var allocations = await connection.GetTable<Models.Common.FaxAddressAllocation>(item => item.AddressId == customerRestWrapper.AddressId);
            // When no allocation rows exist, the fax number on the customer's address is sent as a
            // single entry with no Consnumber, Country or Extension.
            if (allocations == null || !allocations.Any())
            {
                customerRestWrapper.AddressWrapper.Faxnumbers = new List<TeleFaxAddressWrapper>
                {
                    new TeleFaxAddressWrapper
                    {
                        Fax = customerRestWrapper.Address.Fax
                    }
                };

                return customerRestWrapper;
            }

            // Otherwise each allocation becomes one entry, and Address.Fax is not used.
            customerRestWrapper.AddressWrapper.Faxnumbers = allocations.Select(item => new TeleFaxAddressWrapper
            {
                Fax = item.Fax, 
                Consnumber = item.Consnumber, 
                Country = item.Country, 
                Extension = item.Extension
            }).ToList();

            return customerRestWrapper;
        }

        /// <summary>
        /// Reconciles the three phone fields on the customer's address with the per-address phone
        /// and usage allocation rows. It then builds a fresh RestAddressWrapper from the lists,
        /// which this method only changes in memory and never writes to the database.
        /// </summary>
        private async Task<CustomerRestWrapper> HandlePhoneInfos(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var phoneUsage = await connection.GetTable<Models.Common.PhoneUseAllocation>(item => item.AddressId == customerRestWrapper.AddressId);
            var phoneAddress = await connection.GetTable<Models.Common.PhoneAddressAllocation>(item => item.AddressId == customerRestWrapper.AddressId);

            // The extension methods pick the allocation that currently plays each role, judged by
            // the usage rows; a null result means no allocation exists for that role yet.
            var firstPhone = phoneAddress.PhoneAddressAllocationForFirstPhone(phoneUsage);
            var secondPhone = phoneAddress.PhoneAddressAllocationForSecondPhone(phoneUsage);
            var mobilePhone = phoneAddress.PhoneAddressAllocationForMobilePhone(phoneUsage);

            // An existing allocation always takes the address value, even a blank one. A new
            // allocation is created only when the address value is non-blank.
            if (firstPhone != null)
            {
                firstPhone.Telephone = customerRestWrapper.Address.Phone;
            }
            else if (!string.IsNullOrWhiteSpace(customerRestWrapper.Address.Phone))
            {
                // The next consnumber is computed from the lists as they stand, and the new rows
                // are added before the next call. Each phone created in this run therefore gets
                // its own consnumber.
                var consnumber = phoneAddress.NextConsnumber(phoneUsage);
                firstPhone = new Models.Common.PhoneAddressAllocation
                {
                    AddressId = customerRestWrapper.AddressId,
                    Consnumber = consnumber,
                    Telephone = customerRestWrapper.Address.Phone
                };

                phoneAddress.Add(firstPhone);
                // The usage row marks the new allocation as the default telephone, so the
                // first-phone lookup finds it on the next upload.
                phoneUsage.Add(new Models.Common.PhoneUseAllocation
                {
                    AddressId = customerRestWrapper.AddressId,
                    CommType = "TEL",
                    Consnumber = consnumber,
                    CommUsage = Models.Common.CommUsageType.Default.CommTypeToString()
                });
            }

            if (secondPhone != null)
            {
                secondPhone.Telephone = customerRestWrapper.Address.SecondPhone;
            }
            else if (!string.IsNullOrWhiteSpace(customerRestWrapper.Address.SecondPhone))
            {
                var consnumber = phoneAddress.NextConsnumber(phoneUsage);
                secondPhone = new Models.Common.PhoneAddressAllocation
                {
                    AddressId = customerRestWrapper.AddressId,
                    Consnumber = consnumber,
                    Telephone = customerRestWrapper.Address.SecondPhone
                };

                phoneAddress.Add(secondPhone);
            }

            if (mobilePhone != null)
            {
                mobilePhone.Telephone = customerRestWrapper.Address.MobilePhone;
            }
            else if (!string.IsNullOrWhiteSpace(customerRestWrapper.Address.MobilePhone))
            {
                var consnumber = phoneAddress.NextConsnumber(phoneUsage);
                mobilePhone = new Models.Common.PhoneAddressAllocation
                {
                    AddressId = customerRestWrapper.AddressId,
                    Consnumber = consnumber,
                    Telephone = customerRestWrapper.Address.MobilePhone
                };

                phoneAddress.Add(mobilePhone);
                // Marked with the MbDefault usage, which is how the mobile slot is told apart from
                // the first phone.
                phoneUsage.Add(new Models.Common.PhoneUseAllocation
                {
                    AddressId = customerRestWrapper.AddressId,
                    CommType = "TEL",
                    Consnumber = consnumber,
                    CommUsage = Models.Common.CommUsageType.MbDefault.CommTypeToString()
                });
            }

            // Every allocation is sent, including ones for this address that are not among the
            // three slots, not only the three handled above.
            var phonenumbers = phoneAddress.Select(item => new TeleAddressWrapper
            {
                Country = item.Country,
                Consnumber = item.Consnumber,
                Telephone = item.Telephone,
                Extension = item.Extension,
                R3 = item.R3User
            }).ToList();

            var usages = phoneUsage.Select(item => new Common.PhoneUsage
            {
                CommType = item.CommType,
                Consnumber = item.Consnumber,
                CommUsage = item.CommUsage
            }).ToList();

            // Creates a new wrapper, discarding any earlier AddressWrapper contents. This is why
            // HandleFaxInfos must be called afterwards.
            customerRestWrapper.AddressWrapper = new RestAddressWrapper
            {
                Phonenumbers = phonenumbers,
                PhoneUsages = usages
            };

            return customerRestWrapper;
        }

        /// <summary>
        /// Builds one Address2Wrapper entry per local contact person that has an address, with a
        /// change type taken from its SyncStatus. ContactPersons receives the full list, including
        /// persons skipped for lacking an address, and SendCustomers later updates their status
        /// from it.
        /// </summary>
        private async Task<CustomerRestWrapper> HandleContactPersonsReverse(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var localContactPersons = await connection.GetTable<ContactPerson>(item => item.CustomerId == customerRestWrapper.Id);
            customerRestWrapper.Address2Wrapper = new List<RestAddress2Wrapper>();
            foreach (var localContactPerson in localContactPersons)
            {
                // A person without a stored address gets no Address2Wrapper entry, but it still
                // stays in ContactPersons below.
                var address = await localContactPerson.LoadAddress(connection);
                if (address == null)
                {
                    continue;
                }

                // A blank Name2 leaves a trailing space, e.g. "Meyer " for Name1 "Meyer".
                address.FullName = $"{address.Name1} {address.Name2}";
                if (!string.IsNullOrWhiteSpace(address.Sex))
                {
                    // Only the exact string "männlich" gives 1; any other non-blank Sex gives 2,
                    // and a blank Sex gives 0. HandleContactPersons maps 1 back to "männlich" and
                    // every other value to "weiblich".
                    localContactPerson.Parge = address.Sex.Equals("männlich") ? 1 : 2;
                }
                else
                {
                    localContactPerson.Parge = 0;
                }

                var addressWrapper = new RestAddress2Wrapper
                {
                    Address = address,
                    DocNum = localContactPerson.DocNum,
                    Cursor = localContactPerson.Cursor,
                    Type = CustomerQualifier,
                    ObjectId = localContactPerson.PartnerId
                };

                // A SyncStatus not listed here leaves ChangeType unset on the entry.
                switch (localContactPerson.SyncStatus)
                {
                    case SynchronizationStatus.DeleteAfterOk:
                        addressWrapper.ChangeType = Delete;
                        break;
                    case SynchronizationStatus.DeleteAfterUpdate:
                        addressWrapper.ChangeType = Delete;
                        break;
                    case SynchronizationStatus.Inserted:
                        addressWrapper.ChangeType = Insert;
                        break;
                    case SynchronizationStatus.Ok:
                        addressWrapper.ChangeType = Unchanged;
                        break;
                    case SynchronizationStatus.Updated:
                        addressWrapper.ChangeType = Update;
                        break;
                }

                customerRestWrapper.Address2Wrapper.Add(addressWrapper);
            }

            customerRestWrapper.ContactPersons = localContactPersons;
            return customerRestWrapper;
        }

        /// <summary>
        /// Builds the outgoing form of one customer. The address, district and region are loaded
        /// first; the Handle steps then read Id, AddressId and Address from the wrapper. The order
        /// of the last two steps matters, as noted at HandleFaxInfos.
        /// </summary>
        private async Task<CustomerRestWrapper> GetCustomerRestWrapper(string type, Models.Customers.Customer customer, SQLiteAsyncConnection connection)
        {
            var customerWrapper = customer.Copy<CustomerRestWrapper>();
            // The server receives the customer's own Id as MwCustomerNumber.
            customerWrapper.MwCustomerNumber = customerWrapper.Id;
            customerWrapper.ChangeType = type;
            // A true BillInPackage is sent as the string "X" and false as null; Migrate reverses
            // this when a customer comes back.
            customerWrapper.BillingInPackageAttribute = customerWrapper.BillInPackage ? "X" : null;

            await customerWrapper.LoadAddress(connection);
            await customerWrapper.LoadDistrict(connection);
            await customerWrapper.LoadRegion(connection);
            customerWrapper = await HandleAttributesReverse(customerWrapper, connection);
            customerWrapper = await HandlePartnerRolesReverse(customerWrapper, connection);
            customerWrapper = await HandleContactPersonsReverse(customerWrapper, connection);
            customerWrapper = await HandlePhoneInfos(customerWrapper, connection);
            customerWrapper = await HandleFaxInfos(customerWrapper, connection);
            return customerWrapper;
        }

        /// <summary>
        /// Posts the given customers one by one to /customerchanges and reports progress after
        /// each, whether it succeeded or not. An empty or null list sends nothing and returns true.
        /// Any failure makes the result false but does not stop the loop.
        /// </summary>
        private async Task<bool> SendCustomers(string message, string type, List<Models.Customers.Customer> customers,
            SQLiteAsyncConnection connection, ISynchronizationService synchronizationService)
        {
            var success = true;
            if (customers == null || !customers.Any())
            {
                return success;
            }

            var subStep = 0;
            var maxSubSteps = customers.Count;
            foreach (var newCustomer in customers)
            {
                var endpoint = $"/customerchanges";
                CustomerRestWrapper customerWrapper;
                try
                {
                    customerWrapper = await GetCustomerRestWrapper(type, newCustomer, connection);
                }
                catch (Exception e)
                {
                    success = false;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    synchronizationService.SendProgressNotification<CustomerListRestWrapper>(new SynchronizationEventArgs(message, ++subStep, maxSubSteps));
                    continue;
                }
                // Serialized before the send so the exact payload can be logged if the post fails.
                var json = JsonConvert.SerializeObject(customerWrapper);
                try
                {
                    await synchronizationService.SendSyncItem(customerWrapper, endpoint, HttpMethod.Post, true, true);

                    // A customer whose deletion was sent is hidden from the management view but
                    // not removed locally.
                    if (type == Delete)
                    {
                        customerWrapper.HideInManagementView = true;
                    }

                    // After a successful post, the customer and all its contact persons move to
                    // Pending and lose any earlier error.
                    customerWrapper.SyncStatus = SynchronizationStatus.Pending;
                    customerWrapper.SyncError = null;
                    foreach (var contactPerson in customerWrapper.ContactPersons)
                    {
                        contactPerson.SyncStatus = SynchronizationStatus.Pending;
                        contactPerson.SyncError = null;
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    customerWrapper.SyncError = e.Message;
                    foreach (var contactPerson in customerWrapper.ContactPersons)
                    {
                        contactPerson.SyncError = e.Message;
                    }

                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    Logger.Log(json, Severity.Error);
                }

                // Runs on both paths, persisting either the Pending status or the error text.
                await connection.UpdateItem(customerWrapper);
                foreach (var contactPerson in customerWrapper.ContactPersons)
                {
                    await connection.UpdateItem(contactPerson);
                }

                synchronizationService.SendProgressNotification<CustomerListRestWrapper>(new SynchronizationEventArgs(message, ++subStep, maxSubSteps));
            }

            return success;
        }

        /// <summary>
        /// Stores the received customers inside one transaction. A failure in any entry rolls back
        /// the whole batch, while a cancel request commits what was stored so far. Progress is
        /// reported only for main customers, not for their dependencies.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            var success = true;
            var watch = Stopwatch.StartNew();
            var totalWatch = Stopwatch.StartNew();
            watch.Restart();
            var step = GetFirstStep(pageNumber);
            var customers = new List<CustomerRestWrapper>();
            // Flattens the entries so that each main customer is followed by its dependencies.
            // Only the main customer is flagged with IncStep here, so dependencies do not advance
            // the progress step unless they arrive already flagged.
            foreach (var customerAndDepedenciesRestWrapper in Customers)
            {
                if (customerAndDepedenciesRestWrapper.Customer != null)
                {
                    customerAndDepedenciesRestWrapper.Customer.IncStep = true;
                    // A customer without its own Cursor inherits the one from its enclosing entry.
                    customerAndDepedenciesRestWrapper.Customer.Cursor = 
                        customerAndDepedenciesRestWrapper.Customer.Cursor 
                        ?? customerAndDepedenciesRestWrapper.Cursor;
                    customers.Add(customerAndDepedenciesRestWrapper.Customer);
                }

                if (customerAndDepedenciesRestWrapper.Dependencies != null)
                    customers.AddRange(customerAndDepedenciesRestWrapper.Dependencies);
            }

            await connection.BeginTransaction();
            foreach (var customerRestWrapper in customers)
            {
                try
                {
                    Logger.Log($"Migrate User: {customerRestWrapper.Id}");
                    // Cancelling commits the work done so far and returns at once, skipping the
                    // rollback that a failure would otherwise cause.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }

                    // A missing attribute leaves BillInPackage as received; any value other than
                    // "X" sets it to false.
                    if (customerRestWrapper.BillingInPackageAttribute != null)
                    {
                        customerRestWrapper.BillInPackage = customerRestWrapper.BillingInPackageAttribute == "X";
                    }

                    var customer = await InsertOrUpdateCustomer(customerRestWrapper, connection);
                    // A null result means the local copy has unsent changes and was left alone.
                    // This is logged but does not count as a failure.
                    if (customer == null)
                    {
                        Logger.Log($"IDOC={customerRestWrapper.DocNum}; Customer == null", Severity.Warning);
                        watch.Restart();
                        continue;
                    }
                    
                    if (customer.IncStep)
                    {
                        synchronizationService.SendProgressNotification<CustomerRestWrapper>(new SynchronizationEventArgs("Kunden", ++step, GetActResultCount()));
                    }

                    watch.Log("Sync eines Customers");
                    watch.Restart();
                }
                catch (Exception e)
                {
                    success = false;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }

            if (success)
            {
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            watch.Stop();
            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Writes one received customer and its related data to the database. It returns null,
        /// without writing the customer, when the local row has a status other than Ok or Pending.
        /// Otherwise the returned customer has syncState as its status, Ok unless the caller passes
        /// another.
        /// </summary>
        public static async Task<CustomerRestWrapper> InsertOrUpdateCustomer(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection, SynchronizationStatus syncState = SynchronizationStatus.Ok)
        {
            // Padding happens before the lookup so that short Ids from the server match the stored
            // 10-character Ids.
            customerRestWrapper.Id = customerRestWrapper.Id?.PadLeft(CustomerIdLength, '0');

            // The local row is read by the new Id before any relinking, so HandleNewCustomerId
            // does not affect which row is checked here.
            var localItem = await connection.GetItem<Models.Customers.Customer>(item => item.Id == customerRestWrapper.Id);
			// The relinking and the deletion of the row under OldId happen before the status check
			// below, so they take place even when this customer is then skipped.
			if (!string.IsNullOrWhiteSpace(customerRestWrapper.OldId) && customerRestWrapper.OldId != customerRestWrapper.Id)
            {
                await HandleNewCustomerId(customerRestWrapper, connection);
            }

            // Local unsent changes win: a customer that is Inserted, Updated or marked for
            // deletion locally is not overwritten.
            if (localItem != null && localItem.SyncStatus != SynchronizationStatus.Ok && localItem.SyncStatus != SynchronizationStatus.Pending)
            {
                Logger.Log($"Kunde mit Id={localItem.Id} hat SyncState={localItem.SyncStatus}. Wird ignoriert.", Severity.Warning);
                return null;
            }

            if (!string.IsNullOrWhiteSpace(customerRestWrapper.DeleteFlag))
            {
                // DeleteFlag "X" sets IsDeleted to value 1, and any other non-blank flag sets it
                // to 2. The customer is still written below, only hidden.
                customerRestWrapper.IsDeleted = (CustomerDeleteFlag)(customerRestWrapper.DeleteFlag == SapDeleteFlag ? 1 : 2);
                customerRestWrapper.HideInManagementView = true;
                await HandleDeleteCustomer(connection, customerRestWrapper.Id,customerRestWrapper.DeleteFlag);
            }

            var customer = customerRestWrapper;
            customerRestWrapper.SyncStatus = syncState;
            // HandleAddress runs first so the address and location are in place before the other
            // related rows are replaced.
            customer = await HandleAddress(localItem, customer, connection);
            customer = await HandlePartnerRoles(customer, connection);
            customer = await HandleAttributes(customer, connection);
            customer = await HandleCustomerTexts(customer, connection);
            customer = await HandleContactPersons(customer, connection); 
            await connection.UpdateItem(customer, false, false, false, true);
            return customer;
        }

        /// <summary>
        /// Removes data tied to a customer that the server flagged as deleted or moved. Unknown
        /// flags and blank Ids only log a warning. Article sales statistics are removed only for a
        /// moved customer, through the synchronous connection, which requires the connection to be
        /// an SQLiteAsyncConnectionExt.
        /// </summary>
        public static async Task HandleDeleteCustomer(SQLiteAsyncConnection connection, string customerId, string deleteFlag)
        {
            if (deleteFlag != CustomerMovedFlag  && deleteFlag != SapDeleteFlag)
            {
                Logger.Warning($"Unbekanntes DeleteFlag={deleteFlag}");
                return;
            }

            if (string.IsNullOrWhiteSpace(customerId))
            {
                Logger.Warning($"Customer == null");
                return;
            }

            var synchronousConnection = ((SQLiteAsyncConnectionExt)connection).SynchronousConnection;
            if (deleteFlag == CustomerMovedFlag)
            {
                synchronousConnection.Table<Models.Articles.ArticleSalesStatistic>().Delete(item => item.CustomerId == customerId);
            }

            await connection.DeleteItems<Models.Orders.Order>(item => item.CustomerId == customerId);
            await connection.DeleteItems<Models.Orders.OrderSeminar>(item => item.CustomerId == customerId);
            // Bills are read before they are deleted, because the same list is then handed to the
            // PDF service to remove the files stored for them.
            var bills = await connection.GetTable<Models.Orders.Bill>(item => item.CustomerId == customerId);
            await connection.DeleteItems(bills);
            
            var billPdfService = Mvx.IoCProvider.Resolve<IBillPdfService>();
            await billPdfService.DeletePdfs(bills);
        }

        /// <summary>
        /// Moves everything that belongs to the customer under OldId over to the new Id, then
        /// deletes the old customer row. If no row exists under OldId, nothing is changed.
        /// </summary>
        private static async Task HandleNewCustomerId(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var localCustomer = await connection.GetItem<Models.Customers.Customer>(c => c.Id == customerRestWrapper.OldId);
            if (localCustomer == null)
            {
                Logger.Log("Der Kunde mit der ID=" + customerRestWrapper.OldId + " ist lokal nicht vorhanden. Verknüpfungen werden nicht neu gesetzt");
                return;
            }

            localCustomer.Address = await localCustomer.LoadAddress(connection);
            if (localCustomer.Address != null)
            {
                // The incoming customer takes over the existing address row, merged with the
                // received address, so no second address is created for the same customer.
                customerRestWrapper.AddressId = localCustomer.AddressId;
                customerRestWrapper.Address = customerRestWrapper.Address.Merge(localCustomer.Address);
            }

            var salesStatistics = await connection.GetTable<Models.Articles.ArticleSalesStatistic>(item => item.CustomerId == localCustomer.Id);
            foreach (var articleSalesStatistic in salesStatistics)
            {
                articleSalesStatistic.CustomerId = customerRestWrapper.Id;
                articleSalesStatistic.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(salesStatistics);

            var contactPersons = await connection.GetTable<ContactPerson>(item => item.CustomerId == localCustomer.Id);
            foreach (var contactPerson in contactPersons)
            {
                contactPerson.CustomerId = customerRestWrapper.Id;
                contactPerson.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(contactPersons);

            var customerAttributes = await connection.GetTable<CustomerAttribute>(item => item.CustomerId == localCustomer.Id);
            foreach (var customerAttribute in customerAttributes)
            {
                customerAttribute.CustomerId = customerRestWrapper.Id;
                customerAttribute.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(customerAttributes);

            // Partner roles and text allocations are deleted rather than moved; HandlePartnerRoles
            // and HandleCustomerTexts rebuild them from the incoming data, but only when it
            // carries any.
            var partnerRoles = await connection.GetTable<CustomerPartnerroleAssignment>(item => item.CustomerId == localCustomer.Id);
            await connection.DeleteItems(partnerRoles);

            var textAllocations = await connection.GetTable<CustomerTextAllocation>(item => item.CustomerId == localCustomer.Id);
            await connection.DeleteItems(textAllocations);

            var orders = await connection.GetTable<Models.Orders.Order>(item => item.CustomerId == localCustomer.Id);
            foreach (var order in orders)
            {
                order.CustomerId = customerRestWrapper.Id;
                order.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(orders);

            // Bills get only the new CustomerId; unlike the other records, no Customer reference
            // is set on them.
            var bills = await connection.GetTable<Models.Orders.Bill>(item => item.CustomerId == localCustomer.Id);
            foreach (var bill in bills)
            {
                bill.CustomerId = customerRestWrapper.Id;
            }
            await connection.UpdateItems(bills);

            var seminars = await connection.GetTable<Models.Orders.OrderSeminar>(item => item.CustomerId == localCustomer.Id);
            foreach (var orderSeminar in seminars)
            {
                orderSeminar.CustomerId = customerRestWrapper.Id;
                orderSeminar.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(seminars);

            var customerContactReports = await connection.GetTable<Models.Reports.CustomerContactReport>(item => item.CustomerId == localCustomer.Id);
            foreach (var customerContactReport in customerContactReports)
            {
                customerContactReport.CustomerId = customerRestWrapper.Id;
                customerContactReport.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(customerContactReports);

            var interestReports = await connection.GetTable<Models.Reports.InterestReport>(item => item.CustomerId == localCustomer.Id);
            foreach (var interestReport in interestReports)
            {
                interestReport.CustomerId = customerRestWrapper.Id;
                interestReport.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(interestReports);

            var tourAllocations = await connection.GetTable<Models.Tours.TourAllocation>(item => item.CustomerId == localCustomer.Id);
            foreach (var tourAllocation in tourAllocations)
            {
                tourAllocation.CustomerId = customerRestWrapper.Id;
                tourAllocation.Customer = customerRestWrapper;
            }
            await connection.UpdateItems(tourAllocations);

            // The customer number and status of this record are changed and written here.
            var extendedCustomerInfo = await connection.GetItem<ExtendedCustomerInfo>(item => item.CustomerNumber == localCustomer.Id);
            if (extendedCustomerInfo != null)
            {
                extendedCustomerInfo.CustomerNumber = customerRestWrapper.Id;
                // Marking it Updated makes the new customer number part of the next upload for
                // this record.
                extendedCustomerInfo.SyncStatus = SynchronizationStatus.Updated;
                await connection.UpdateItem(extendedCustomerInfo);
            }

            // Runs last, after every reference has been moved off the old Id.
            await connection.DeleteItem(localCustomer);
        }

        /// <summary>
        /// Stores the received address and location. When a local customer exists, its address and
        /// location Ids are copied onto the incoming objects first, so the merged data keeps the
        /// existing rows' Ids. Without a local customer, or without a local address, those Ids are
        /// left null. The incoming Address and its Location must be non-null.
        /// </summary>
        private static async Task<CustomerRestWrapper> HandleAddress(Models.Customers.Customer localCustomer, CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            Models.Common.Address localAddress = null;
            if (localCustomer != null)
            {
                localAddress = await localCustomer.LoadAddress(connection);
                var location = localAddress?.Location;
                customerRestWrapper.AddressId = localAddress?.Id;
                customerRestWrapper.Address.Id = localAddress?.Id;
                customerRestWrapper.Address.LocationId = location?.Id;
                customerRestWrapper.Address.Location.Id = location?.Id;
            }

            var localLocation = localAddress?.Location;
            // The location is written before the address so that its Id can be stored on the
            // address as LocationId.
            var newLocation = customerRestWrapper.Address.Location.SetStreetAndNumber();
            customerRestWrapper.Address.Location = newLocation.Merge(localLocation);
            await connection.UpdateItem(customerRestWrapper.Address.Location);

            customerRestWrapper.Address.LocationId = customerRestWrapper.Address.Location.Id;
            customerRestWrapper.Address = customerRestWrapper.Address.Merge(localAddress);
            await connection.UpdateItem(customerRestWrapper.Address);

            // Taken from the saved address, so the customer points at the row that was just
            // written.
            customerRestWrapper.AddressId = customerRestWrapper.Address.Id;

            return customerRestWrapper;
        }

        /// <summary>
        /// Replaces all local partner role assignments with the received ones. An empty or null
        /// list keeps the local assignments unchanged.
        /// </summary>
        private static async Task<CustomerRestWrapper> HandlePartnerRoles(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            if (customerRestWrapper.PartnerRoles == null || !customerRestWrapper.PartnerRoles.Any())
            {
                return customerRestWrapper;
            }

            var localAssignments = await connection.GetTable<CustomerPartnerroleAssignment>(item => item.CustomerId == customerRestWrapper.Id);
            await connection.DeleteItems(localAssignments);

            foreach (var customerPartnerroleAssignment in customerRestWrapper.PartnerRoles)
            {
                customerPartnerroleAssignment.CustomerId = customerRestWrapper.Id;
            }

            await connection.UpdateItems(customerRestWrapper.PartnerRoles);

            return customerRestWrapper;
        }

        /// <summary>
        /// Replaces the customer's text allocations and their text lines with the received ones. An
        /// empty or null list keeps the local texts unchanged.
        /// </summary>
        private static async Task<CustomerRestWrapper> HandleCustomerTexts(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            if (customerRestWrapper.TextWrappers == null || !customerRestWrapper.TextWrappers.Any())
            {
                return customerRestWrapper;
            }

            var localTexts = await connection.GetTable<CustomerTextAllocation>(item => item.CustomerId == customerRestWrapper.Id);
            if (localTexts != null && localTexts.Any())
            {
                await connection.DeleteItems(localTexts);
                // Each text line is looked up through its allocation and deleted, so no orphaned
                // lines remain.
                foreach (var customerTextAllocation in localTexts)
                {
                    var textline = await connection.GetItem<CustomerTextLine>(item => item.Id == customerTextAllocation.CustomerTextLineId);
                    await connection.DeleteItem(textline);
                }
            }

            customerRestWrapper.Texts = new List<CustomerTextAllocation>();
            foreach (var customerTextAllocation in customerRestWrapper.TextWrappers)
            {
                // The section is looked up by the wrapper's Id; if missing, a new section object
                // with that Id is used only as the link target and is not saved here.
                var section = await connection.GetItem<CustomerTextSection>(item => item.Id == customerTextAllocation.Id) ?? new CustomerTextSection
                {
                    Id = customerTextAllocation.Id
                };

                // A section without lines is skipped and gets no allocations.
                if (customerTextAllocation.TextLineWrappers == null)
                {
                    continue;
                }

                // Line numbering restarts at 1 for each section, so three lines are numbered 1, 2
                // and 3 in the order received.
                var order = 0;
                foreach (var customerTextLineRestWrapper in customerTextAllocation.TextLineWrappers)
                {
                    var textLine = new CustomerTextLine
                    {
                        OrderNumber = ++order,
                        FormatSign = customerTextLineRestWrapper.Format,
                        Line = customerTextLineRestWrapper.Line
                    };

                    // The line is written before the allocation so that textLine.Id is available
                    // for CustomerTextLineId.
                    await connection.UpdateItem(textLine);
                    var allocation = new CustomerTextAllocation
                    {
                        CustomerId = customerRestWrapper.Id,
                        Customer = customerRestWrapper,
                        CustomerTextSectionId = section.Id,
                        CustomerTextSection = section,
                        CustomerTextLine = textLine,
                        CustomerTextLineId = textLine.Id
                    };

                    await connection.UpdateItem(allocation);
                    customerRestWrapper.Texts.Add(allocation);
                }
            }

            return customerRestWrapper;
        }

        /// <summary>
        /// Deletes all local attribute rows for the customer, then writes back only those received
        /// attribute values that appear in the catalog of allowed values for their AttributeNameId.
        /// For example, an AttributeB2b value missing from the catalog entries with AttributeNameId
        /// 2 is dropped, and no B2b attribute remains.
        /// </summary>
        private static async Task<CustomerRestWrapper> HandleAttributes(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            var localAttributes = await connection.GetTable<CustomerAttribute>(item => item.CustomerId == customerRestWrapper.Id);
            var allValues = await connection.GetTable<CustomerAttributeValue>();
            var fashionValues = allValues.Where(attribute => attribute.AttributeNameId == 1).ToList();
            var b2bValues = allValues.Where(attribute => attribute.AttributeNameId == 2).ToList();
            var myServiceValues = allValues.Where(attribute => attribute.AttributeNameId == 3).ToList();
            var myServiceAdValues = allValues.Where(attribute => attribute.AttributeNameId == 4).ToList();
            var myServiceNoteValues = allValues.Where(attribute => attribute.AttributeNameId == 5).ToList();
            var newsletterValues = allValues.Where(attribute => attribute.AttributeNameId == 6).ToList();
            var stateValues = allValues.Where(attribute => attribute.AttributeNameId == 7).ToList();

            // Deletion happens whether or not any received value is valid, so a customer with no
            // valid attributes ends up with none stored.
            await connection.DeleteItems(localAttributes);

            customerRestWrapper.Attributes = new List<CustomerAttribute>();
            var wrapper = customerRestWrapper;
            var validFashionValue = fashionValues.FindIndex(value => value.Value.Equals(wrapper.AttributeFashion)) >= 0;
            var validB2bValue = b2bValues.FindIndex(value => value.Value.Equals(wrapper.AttributeB2b)) >= 0;
            var validMyServiceValue = myServiceValues.FindIndex(value => value.Value.Equals(wrapper.AttributeMyService)) >= 0;
            var validMyServiceAdValue = myServiceAdValues.FindIndex(value => value.Value.Equals(wrapper.AttributeMyServiceAd)) >= 0;
            var validMyServiceNoteValue = myServiceNoteValues.FindIndex(value => value.Value.Equals(wrapper.AttributeMyServiceNotification)) >= 0;
            var validNewsletterValue = newsletterValues.FindIndex(value => value.Value.Equals(wrapper.AttributeNewsletter)) >= 0;
            var validStateValue = stateValues.FindIndex(value => value.Value.Equals(wrapper.AttributeState)) >= 0;
            if (customerRestWrapper.AttributeFashion != null && validFashionValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeFashion, 1, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeB2b != null && validB2bValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeB2b, 2, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeMyService != null && validMyServiceValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeMyService, 3, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeMyServiceAd != null && validMyServiceAdValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeMyServiceAd, 4, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeMyServiceNotification != null && validMyServiceNoteValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeMyServiceNotification, 5, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeNewsletter != null && validNewsletterValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeNewsletter, 6, customerRestWrapper);
            }
            if (customerRestWrapper.AttributeState != null && validStateValue)
            {
                customerRestWrapper = AddAttribute(customerRestWrapper.AttributeState, 7, customerRestWrapper);
            }
            await connection.UpdateItems(customerRestWrapper.Attributes);

            return customerRestWrapper;
        }

        /// <summary>
        /// Adds one attribute row for the customer's current Id to crw.Attributes, which must
        /// already be initialized, and returns the same wrapper.
        /// </summary>
        private static CustomerRestWrapper AddAttribute(string value, int? attributeNameId, CustomerRestWrapper crw)
        {
            var attribute = new CustomerAttribute
            {
                Value = value, 
                CustomerId = crw.Id, 
                AttributeNameId = attributeNameId
            };
            crw.Attributes.Add(attribute);
            return crw;
        }

        /// <summary>
        /// Replaces the customer's contact persons with the received ones. Unlike partner roles and
        /// texts, an empty or null list deletes every local contact person.
        /// </summary>
        private static async Task<CustomerRestWrapper> HandleContactPersons(CustomerRestWrapper customerRestWrapper, SQLiteAsyncConnection connection)
        {
            if (customerRestWrapper.ContactPersons == null || !customerRestWrapper.ContactPersons.Any())
            {
                var possibleLocalContactPersons = await connection.GetTable<ContactPerson>(item => item.CustomerId == customerRestWrapper.Id);
                if (possibleLocalContactPersons != null && possibleLocalContactPersons.Count > 0)
                    await connection.DeleteItems(possibleLocalContactPersons);

                return customerRestWrapper;
            }

            var localContactPersons = await connection.GetTable<ContactPerson>(item => item.CustomerId == customerRestWrapper.Id);
            await connection.DeleteItems(localContactPersons);

            foreach (var contactPerson in customerRestWrapper.ContactPersons)
            {
                contactPerson.CustomerId = customerRestWrapper.Id;
                contactPerson.Customer = customerRestWrapper;
                var localPerson = localContactPersons.FirstOrDefault(item => item.Id == contactPerson.Id);
                if (localPerson == null)
                    localPerson = localContactPersons.FirstOrDefault(item => item.PartnerId == contactPerson.PartnerId);

                // The stored address of the incoming person is loaded so that its Id and its
                // location's Id are reused, and the received address and location overwrite those
                // rows.
                var address = await contactPerson.LoadAddress(connection);
                var location = address?.Location;
                // Parge 1 gives "männlich"; every other value, including 0, gives "weiblich".
                contactPerson.Address.Sex = contactPerson.Parge == 1 ? "männlich" : "weiblich";

                contactPerson.AddressId = address?.Id;
                contactPerson.Address.Id = address?.Id;
                contactPerson.Address.LocationId = location?.Id;
                contactPerson.Address.Location.Id = location?.Id;

                // The location is written before the address, and the address before the person,
                // so each row can carry the Id of the one it refers to.
                contactPerson.Address.Location = contactPerson.Address.Location.SetStreetAndNumber();
                await connection.UpdateItem(contactPerson.Address.Location);

                contactPerson.Address.LocationId = contactPerson.Address.Location.Id;
                await connection.UpdateItem(contactPerson.Address);

                contactPerson.AddressId = contactPerson.Address.Id;
            }

            await connection.UpdateItems(customerRestWrapper.ContactPersons);

            return customerRestWrapper;
        }
    }
}
