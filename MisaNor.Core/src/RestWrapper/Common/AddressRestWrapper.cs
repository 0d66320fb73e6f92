/*
 * Imports one page of address records from the REST feed into the local SQLite database inside a
 * single transaction. Migrate walks Addresses and keeps only customer-type records.
 * HandleCustomerAddress links each kept record to its local Customer, then HandlePhonenumbers and
 * HandleFaxnumbers fill the phone and fax fields and rebuild the allocation lists. Those lists and
 * ChangedAddresses are state shared across the loop and are written only when every address
 * succeeded; any exception rolls back the whole page. The phone handler must run before the fax
 * handler, because it adds every usage row and the fax handler then replaces the FAX ones.
 */
using MisaNor.Core.Annotations;
using Prinonor.Common.Debugging;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.CustomEventArgs;
using Prinonor.Common.Sqlite.Database;
using System.Linq;

namespace MisaNor.Core.RestWrapper.Common
{
    [Name("Adressen")]
    [Endpoint("addresses")]
    public class AddressRestWrapper : BaseRestWrapper<Address>
    {
        public const string SalutationFemaleQualifier = "0001";
        public const string SalutationMaleQualifier = "0002";

        // =====>>>>> NutzerArt Konformität
        public const string CustomerQualifier = "KNA1";
        // <<<<<=====
        // =====>>>>> Telefon-Qualifier
        public const string CommTypeTel = "TEL";

        // =====>>>>> FAX-Qualifier
        public const string CommTypeFax = "FAX";
        #region Fields

        public const string PhoneQualifier = "AD_DEFAULT";
        private const string MobilePhoneQualifier = "AD_MBDEFAU";

        /// <summary>
        /// When false, HandleCustomerAddress skips customers and addresses whose local SyncStatus
        /// is not Ok; the parameterless constructor sets it to true.
        /// </summary>
        private bool _ignoreSyncState;
        #endregion

        #region Properties

        [JsonProperty("addresses")]
        public List<RestAddressWrapper> Addresses { get; set; }

        /// <summary>
        /// Migrate recreates these on each call, so they hold only the current page, and writes
        /// them with UpdateItems only after a fully successful run.
        /// </summary>
        public List<PhoneUseAllocation> PhoneUseAllocation { get; private set; }
        public List<PhoneAddressAllocation> PhoneAddressAllocation { get; private set; }
        public List<FaxAddressAllocation> FaxAddressAllocation { get; private set; }
        public List<Address> ChangedAddresses { get; private set; }
        #endregion
        #region Constructor

        public AddressRestWrapper(bool ignoreSyncState)
        {
            _ignoreSyncState = ignoreSyncState;
        }

        public AddressRestWrapper()
        {
            _ignoreSyncState = true;
        }
        #endregion

        #region override

        /// <summary>
        /// Returns false if any address threw. The loop still goes on past a failure, but the final
        /// step then rolls back everything, including customer updates and deletes made by the
        /// handlers.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            var success = true;

            Stopwatch totalWatch = Stopwatch.StartNew();
            Stopwatch watch = Stopwatch.StartNew();

            int step = GetFirstStep(pageNumber);

            PhoneAddressAllocation = new List<PhoneAddressAllocation>();
            PhoneUseAllocation = new List<PhoneUseAllocation>();
            FaxAddressAllocation = new List<FaxAddressAllocation>();
            ChangedAddresses = new List<Address>();

            // The deletes and customer updates done inside the handlers also belong to this one
            // transaction.
            await connection.BeginTransaction();

            foreach (RestAddressWrapper addressWrapper in Addresses)
            {
                try
                {
                    // The flag is read from the static SynchronizationService, not from the
                    // parameter. On cancellation the transaction is committed as it stands, so
                    // deletes and customer updates already made persist, but the collected lists
                    // and ChangedAddresses are not written.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }

                    // This runs before the Type/ObjectId check and dereferences Address, so a
                    // wrapper without an Address throws here and the catch marks the whole page as
                    // failed.
                    addressWrapper.Address.Location = BaseAddressRestWrapper.SetStreetAndNumber(addressWrapper.Address.Location);

                    var address = addressWrapper.Address;
                    address.DocNum = addressWrapper.DocNum;
                    address.Cursor = addressWrapper.Cursor;

                    if (addressWrapper.Type == null || addressWrapper.ObjectId == null)
                    {
                        Logger.Log("address.Type=" + addressWrapper.Type + ", address.ObjectId=" + addressWrapper.ObjectId, Severity.Debug);
                        continue;
                    }

                    // Only customer-type records are imported; any other type is logged and
                    // skipped without a progress step.
                    if (addressWrapper.Type == CustomerQualifier)
                    {
                        address = await HandleCustomerAddress(address, addressWrapper.ObjectId, connection);
                        // Null means the customer or its address is not in sync state Ok. A
                        // customer that is missing locally does not give null, so its address is
                        // still processed and saved.
                        if (address == null)
                        {
                            continue;
                        }
                        // HandlePhonenumbers adds all usage rows, FAX ones included, and
                        // HandleFaxnumbers then removes and re-adds the FAX rows for this address.
                        address = await HandlePhonenumbers(addressWrapper, address, connection);
                        address = await HandleFaxnumbers(addressWrapper, address, connection);

                        ChangedAddresses.Add(address);
                    }
                    else
                    {
                        Logger.Log(addressWrapper.Type, Severity.Debug);
                        continue;
                    }

                    // Step is incremented only for imported addresses, so skipped records do not
                    // advance the progress count.
                    synchronizationService.SendProgressNotification<AddressRestWrapper>(new SynchronizationEventArgs("Adressen", ++step, GetActResultCount(), true, Severity.Info));
                    watch.Log("Sync einer Addresse");
                    watch.Restart();
                }
                catch (Exception e)
                {
                    // The error is only logged and the loop continues, but success stays false and
                    // forces the rollback below.
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    success = false;
                }
            }

            if (success)
            {
                // Nothing from the lists is persisted unless every address succeeded.
                await connection.UpdateItems(PhoneUseAllocation);
                await connection.UpdateItems(FaxAddressAllocation);
                await connection.UpdateItems(PhoneAddressAllocation);
                await connection.UpdateItems(ChangedAddresses);
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            totalWatch.Stop();
            totalWatch.Log();

            return success;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks up the local Customer by ObjectId. With no match, the incoming address is returned
        /// unchanged and no customer is linked. ChangeAddress receives the customer's AddressId,
        /// which is null when the customer has no address yet. It returns the address whose Id the
        /// phone and fax handlers key on.
        /// </summary>
        private async Task<Address> HandleCustomerAddress(Address address, string objectId, SQLiteAsyncConnection connection)
        {
            var localCustomer = await connection.GetItem<Customer>(item => item.Id == objectId);
            if (localCustomer == null)
            {
                return address;
            }
            if (!_ignoreSyncState && localCustomer.SyncStatus != Models.Synchronization.SynchronizationStatus.Ok)
            {
                    Logger.Warning($"customer [{localCustomer.Id}] has sync state = {localCustomer.SyncStatus}");
                    return null;
            }

            // This is captured before ChangeAddress, because only a customer that had no address
            // yet needs its AddressId and Address set and saved.
            var newAddress = !localCustomer.AddressId.HasValue;

            address = await BaseAddressRestWrapper.ChangeAddress(localCustomer.AddressId, address, connection);

            // The check comes after ChangeAddress, so it tests the status of the address that
            // ChangeAddress returned.
            if (!_ignoreSyncState && address.SyncStatus != Models.Synchronization.SynchronizationStatus.Ok)
            {
                Logger.Warning($"address [{address.Id}] has sync state = {address.SyncStatus}");
                return null;
            }

            if (newAddress)
            {
                localCustomer.AddressId = address.Id;
                localCustomer.Address = address;

                await connection.UpdateItem(localCustomer);
            }

            return address;
        }

        /// <summary>
        /// Faxnummer zuweisen; gilt zurzeit nur für Kundenadressen.
        /// </summary>
        /// <param name="wrapper">Addresse aus REST</param>
        /// <param name="address">Anzulegende Addresse</param>
        /// <param name="connection">SQLiteAsyncConnection</param>
        public async Task<Address> HandleFaxnumbers(
        RestAddressWrapper wrapper,
        Address address,
        SQLiteAsyncConnection connection)
        {
            // Both fax numbers and FAX usages must be present; otherwise the address and its
            // stored allocations stay untouched.
            if (wrapper?.Faxnumbers == null || !wrapper.Faxnumbers.Any())
            {
                return address;
            }

            var faxUsages = wrapper.PhoneUsages?.Where(item => item?.CommType == CommTypeFax).ToList();

            if (faxUsages == null || !faxUsages.Any())
            {
                return address;
            }

            // Old FAX allocations for this address are removed from the database and from the
            // pending lists, so an address repeated in the same page keeps only its last data.
            await connection.DeleteItems<FaxAddressAllocation>(item => item.AddressId == address.Id);
            await connection.DeleteItems<PhoneUseAllocation>(item => item.AddressId == address.Id && item.CommType == CommTypeFax);

            FaxAddressAllocation.RemoveAll(item => item.AddressId == address.Id);
            PhoneUseAllocation.RemoveAll(item => item.AddressId == address.Id && item.CommType == CommTypeFax);
            // Each FAX usage keeps its position in the full PhoneUsages list, matching
            // HandlePhonenumbers' numbering; for example, usages [TEL, FAX, TEL] give one FAX row
            // at position 1.
            PhoneUseAllocation.AddRange(wrapper.PhoneUsages
                .Select((item, position) => new { item, position })
                .Where(entry => entry.item?.CommType == CommTypeFax)
                .Select(entry => new PhoneUseAllocation(address, entry.item, entry.position)));

            var index = 0;
            // Index is incremented inside the lambda, so fax numbers get 0, 1, 2 in list order as
            // AddRange enumerates them.
            FaxAddressAllocation.AddRange(wrapper.Faxnumbers.Select(item => new FaxAddressAllocation(address, item, index++)));

            var faxConsnumber = faxUsages.FirstOrDefault(item => item.CommUsage == PhoneQualifier)?.Consnumber;

            // Prefers the fax whose Consnumber matches the AD_DEFAULT FAX usage, otherwise the
            // first fax. Without a default usage, faxConsnumber is null and a fax with a null
            // Consnumber matches first.
            var fax = wrapper.Faxnumbers?.FirstOrDefault(item => item.Consnumber == faxConsnumber) ?? wrapper.Faxnumbers?.FirstOrDefault();
            address.Fax = fax?.Fax ?? address.Fax;

            return address;
        }

        public async Task<Address> HandlePhonenumbers(
            RestAddressWrapper wrapper,
            Address address,
            SQLiteAsyncConnection connection)
        {
            // Both phone numbers and TEL usages must be present; otherwise nothing is deleted or
            // changed.
            if (wrapper?.Phonenumbers == null || !wrapper.Phonenumbers.Any())
            {
                return address;
            }

            var telUsages = wrapper.PhoneUsages?.Where(item => item?.CommType == CommTypeTel).ToList();

            if (telUsages == null || !telUsages.Any())
            {
                return address;
            }

            // Database deletion of usage rows is limited to TEL, so FAX rows are left to
            // HandleFaxnumbers.
            await connection.DeleteItems<PhoneAddressAllocation>(item => item.AddressId == address.Id);
            await connection.DeleteItems<PhoneUseAllocation>(item => item.AddressId == address.Id && item.CommType == CommTypeTel);

            PhoneUseAllocation.RemoveAll(item => item.AddressId == address.Id && item.CommType == CommTypeTel);
            PhoneAddressAllocation.RemoveAll(item => item.AddressId == address.Id);

            var index = 0;

            // Every usage is added here, FAX entries included, numbered by its position in
            // PhoneUsages.
            PhoneUseAllocation.AddRange(wrapper.PhoneUsages.Select(item => new PhoneUseAllocation(address, item, index++)));

            index = 0;

            PhoneAddressAllocation.AddRange(wrapper.Phonenumbers.Select(item => new PhoneAddressAllocation(address, item, index++)));

            TeleAddressWrapper phone = null;
            TeleAddressWrapper secondPhone = null;
            TeleAddressWrapper mobile = null;

            // Consnumber links a usage to a number. The AD_DEFAULT TEL usage marks the main phone
            // and the AD_MBDEFAU usage marks the mobile.
            var phoneConsnumber = telUsages.FirstOrDefault(item => item.CommUsage == PhoneQualifier)?.Consnumber;
            var mobilePhoneConsnumber = telUsages.FirstOrDefault(item => item.CommUsage == MobilePhoneQualifier)?.Consnumber;

            // Every other number overwrites secondPhone, so the last unmatched one wins. For
            // example, numbers 001 to 004, with 001 as default and 002 as mobile, give Phone 001,
            // MobilePhone 002 and SecondPhone 004. Without a default usage, a number with a null
            // Consnumber becomes the main phone.
            foreach (TeleAddressWrapper teleAddressWrapper in wrapper.Phonenumbers)
            {
                if (phoneConsnumber == teleAddressWrapper.Consnumber)
                {
                    phone = teleAddressWrapper;
                }
                else if (mobilePhoneConsnumber == teleAddressWrapper.Consnumber)
                {
                    mobile = teleAddressWrapper;
                }
                else
                {
                    secondPhone = teleAddressWrapper;
                }
            }

            // Fields with no matching number keep their previous values instead of being cleared.
            address.Phone = phone?.Telephone ?? address.Phone;
            address.SecondPhone = secondPhone?.Telephone ?? address.SecondPhone;
            address.MobilePhone = mobile?.Telephone ?? address.MobilePhone;

            return address;
        }

    }

    #endregion
}
