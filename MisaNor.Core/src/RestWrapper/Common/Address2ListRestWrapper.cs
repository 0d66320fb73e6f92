/*
 * Imports a page of contact-person addresses into the local SQLite store. Migrate runs over the
 * deserialized Addresses list inside one transaction. For each entry it normalizes the location,
 * passes the entry to InsertOrUpdateAddress2 and reports progress. The transaction is committed
 * only if no entry threw; otherwise it is rolled back. InsertOrUpdateAddress2 finds the contact
 * person by partner id, merges the incoming address with the stored one and writes the result back
 * to that person.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Extensions;
using Newtonsoft.Json;
using AddressWrapper = MisaNor.Core.Models.Common.Address;

namespace MisaNor.Core.RestWrapper.Common
{
    [Endpoint("addresses2")]
    [Name("Adressen")]
    public class Address2ListRestWrapper : BaseRestWrapper<ContactPerson>
    {
        /// <summary>
        /// Only entries whose Type equals this value are applied; InsertOrUpdateAddress2 logs every
        /// other type and returns null.
        /// </summary>
        const string CustomerQualifier = "BUS1006001";
        
        [JsonProperty("addresses2")]
        public List<RestAddress2Wrapper> Addresses { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log(string.Format("Migrate von Type: {0} wird ausgeführt", Type));
            bool success = true;
            var totalWatch = Stopwatch.StartNew();
            // The progress counter starts at the page-dependent value from GetFirstStep and is
            // pre-incremented per entry, so with a first step of 0 the first notification reports
            // 1.
            int step = GetFirstStep(pageNumber);
            var watch = Stopwatch.StartNew();

            // All writes of the page share one transaction, so a single failing entry can discard
            // the whole page at the end.
            await connection.BeginTransaction();
			
            foreach(RestAddress2Wrapper wrapper in Addresses)
            {
                try
                {
                    // On cancellation, everything written so far is committed and the current
                    // success flag is returned, even if an earlier entry already failed.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }
                    
                    wrapper.Address.Location =  BaseAddressRestWrapper.SetStreetAndNumber(wrapper.Address.Location);
                    await InsertOrUpdateAddress2(wrapper, connection);

                    // Skipped entries still reach this line because InsertOrUpdateAddress2 returns
                    // null without throwing; an entry that throws never advances step.
                    synchronizationService.SendProgressNotification<Address2ListRestWrapper>(new SynchronizationEventArgs("Addressen2", ++step, GetActResultCount()));
                    watch.Log("Sync einer Addresse2");
                    watch.Restart();
                }
                catch (Exception e)
                {
                    // A failing entry does not stop the loop; it only clears success, which later
                    // rolls back the whole page.
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    success = false;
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

            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Aktualisiert eine Addresse im Sync
        /// </summary>
        /// <returns>The address2.</returns>
        /// <param name="wrapper">Wrapper.</param>
        /// <param name="connection">Connection.</param>
        public static async Task<ContactPerson> InsertOrUpdateAddress2(RestAddress2Wrapper wrapper, SQLiteAsyncConnection connection)
        {
            // The lookup runs before the type check; a missing contact person yields null here and
            // is handled after the type filter.
            ContactPerson localPerson = await connection.GetItem<ContactPerson>(item => item.PartnerId == wrapper.ObjectId);

            if (wrapper.Type != CustomerQualifier)
            {
                Logger.Log($"Address2 vom Typen {wrapper.Type} wird übersprungen.");
                return null;
            }

            if (localPerson == null)
            {
                Logger.Log($"Ansprechpartner mit ID={wrapper.ObjectId} nicht gefunden. Wird übersprungen.", Severity.Warn);
                return null;
            }
            
            // The document number and cursor of the incoming record are kept on the contact person
            // itself.
            localPerson.DocNum = wrapper.DocNum;
            localPerson.Cursor = wrapper.Cursor;
            
            // The stored address and its location are loaded so the incoming values can be merged
            // with them; without a stored address no location lookup is made and the location
            // merge is skipped.
            AddressWrapper localAddress = await connection.GetItem<AddressWrapper>(item => item.Id == localPerson.AddressId);
            var localLocation = localAddress != null ? await connection.GetItem<Location>(item => item.Id == localAddress.LocationId) : null;
            wrapper.Address = wrapper.Address.Merge(localAddress);

            if (localLocation != null)
            {
                wrapper.Address.Location = wrapper.Address.Location.Merge(localLocation);
            }

            // ChangeAddress gets the person's current address id together with the merged address;
            // the returned address's id is written back so the person points at the record it
            // produced.
            var address = await BaseAddressRestWrapper.ChangeAddress(localPerson.AddressId, wrapper.Address, connection);

            localPerson.AddressId = address.Id;
            localPerson.Address = address;
			
            // Only an update is issued, since this path is reached only for a person that already
            // exists locally.
            await connection.UpdateItem(localPerson);
            return localPerson;
        }
    }
}
