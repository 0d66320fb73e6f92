/*
 * Exchanges interested-person records between the local SQLite store and a REST service. SendItems
 * uploads each local record whose sync status is not Ok, sending it to every endpoint declared on
 * the InterestedPerson type that applies to it, and posts one progress step per record. Migrate
 * takes the records deserialized into Wrappers from the server response and replaces any local
 * copy with the same Id, together with its address and location. It writes all accepted records in
 * one bulk save at the end, and puts a deleted local copy back into that batch when replacing it
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Marks the list download as a GET on this path; the endpoints used for uploading come from
    /// attributes on InterestedPerson instead.
    /// </summary>
    [Endpoint(HttpMethod.Get, "interestedpersons")]
    public class InterestedPersonsRestListWrapper : BaseRestWrapper<InterestedPerson>
    {
        /// <summary>
        /// Filled from the response's interested_persons array; it stays null when the key is
        /// absent, which Migrate treats as nothing to do.
        /// </summary>
        [JsonProperty("interested_persons")]
        public List<InterestedPerson> Wrappers { get; set; }

        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService,
            int step, int maxSteps)
        {
            // Only records not yet confirmed by the server are fetched; a null or empty result
            // ends the method with true.
            var persons = await connection.GetTable<InterestedPerson>(item => item.SyncStatus != SynchronizationStatus.Ok);
            var success = true;

            if (persons == null || !persons.Any())
                return success;

            var subStep = 0;
            var maxSubSteps = persons.Count;

            foreach (var interestedPerson in persons)
            {
                // Loads the address onto the record before it is sent.
                await interestedPerson.LoadAddress(connection);

                var type = typeof(InterestedPerson);
                var endpointAttributes = type.GetTypeInfo().GetCustomAttributes<EndpointAttribute>()?.ToArray();

                if (endpointAttributes == null)
                    continue;

                foreach (var endpointAttribute in endpointAttributes)
                {
                    // A type can declare several endpoints and UseEndpoint picks the ones that
                    // apply to this record, so a record may be sent zero, one or several times.
                    if (!endpointAttribute.UseEndpoint(interestedPerson))
                        continue;

                    var endpointString = endpointAttribute.Endpoint.GetEndpoint(type, interestedPerson);

                    await synchronizationService.SendSyncItem(interestedPerson, endpointString, endpointAttribute.Method);
                }

                // Counts records, not sends: with 4 pending records the notifications run from 1/4
                // to 4/4, whatever the number of endpoints.
                synchronizationService.SendProgressNotification<CustomerListRestWrapper>(
                    new SynchronizationEventArgs("Interessenten", ++subStep, maxSubSteps, true));
            }

            return success;
        }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");

            var watch = Stopwatch.StartNew();
            var success = true;

            var newInterestedPersons = new List<InterestedPerson>();

            // A response without the array is treated as success, and nothing is stored.
            if (this.Wrappers == null)
            {
                Logger.Log("Wrappers == null", Severity.Warning);
                return true;
            }

            foreach (var interestedPerson in this.Wrappers)
            {
                InterestedPerson localInterestedPerson = null;
                var localDeleted = false;

                try
                {
                    // When a cancel is requested, the loop stops at once. The records already
                    // handled in earlier iterations are still written by the bulk save below.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        break;
                    }

                    // Server records are matched to local ones by Id alone.
                    localInterestedPerson =
                        await connection.GetItem<InterestedPerson>(item => item.Id == interestedPerson.Id);

                    // A deletion mark is only logged; the record is still stored below like any
                    // other.
                    if (!string.IsNullOrWhiteSpace(interestedPerson.DeletedAt))
                    {
                        Logger.Log($"Interessent {interestedPerson.Id} hat Löschkennzeichen.");
                    }

                    if (localInterestedPerson != null)
                    {
                        await localInterestedPerson.LoadAddress(localInterestedPerson.AddressId, connection);

                        // Set before the first delete, so that if any delete or later step throws,
                        // the catch block restores the whole local record.
                        localDeleted = true;

                        // Children are deleted first: the location, then the address, then the
                        // person.
                        if (localInterestedPerson.Address != null)
                        {
                            if (localInterestedPerson.Address.Location != null)
                                await connection.DeleteItem(localInterestedPerson.Address.Location);

                            await connection.DeleteItem(localInterestedPerson.Address);
                        }

                        await connection.DeleteItem(localInterestedPerson);
                    }

                    // The location is written before the address and the address before the
                    // person, so each parent takes the Id of the child that was just written.
                    if (interestedPerson.Address != null)
                    {
                        if (interestedPerson.Address.Location != null)
                        {
                            await connection.UpdateItem(interestedPerson.Address.Location, false, false, true);
                            interestedPerson.Address.LocationId = interestedPerson.Address.Location.Id;
                        }

                        await connection.UpdateItem(interestedPerson.Address, false, false, true);
                        interestedPerson.AddressId = interestedPerson.Address.Id;
                    }

                    newInterestedPersons.Add(interestedPerson);
                }
                catch (Exception e)
                {
                    success = false;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);

                    // The local copy was removed above, so its address and location are written
                    // back and the person joins the bulk save, and a failed record keeps its old
                    // data. If the lookup itself threw, there is nothing to restore and the record
                    // is skipped.
                    if (localDeleted)
                    {
                        try
                        {
                            if (localInterestedPerson.Address != null)
                            {
                                if (localInterestedPerson.Address.Location != null)
                                    await connection.UpdateItem(localInterestedPerson.Address.Location, false, false, true);

                                await connection.UpdateItem(localInterestedPerson.Address, false, false, true);
                            }

                            newInterestedPersons.Add(localInterestedPerson);
                        }
                        catch (Exception restoreException)
                        {
                            Logger.Log(restoreException.Message, Severity.Error);
                        }
                    }

                    continue;
                }
            }

            // One bulk write covers all accepted and restored persons. It also runs after a
            // cancel, and an exception here is not caught, so it leaves the method.
            await connection.UpdateItems(newInterestedPersons, false, false, true);

            watch.Stop();
            watch.Log(message: "Migrate");

            // False when at least one record failed; the other records are saved regardless.
            return success;
        }
    }
}
