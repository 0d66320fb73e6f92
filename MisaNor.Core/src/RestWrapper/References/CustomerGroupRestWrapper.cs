/*
 * Replaces the stored customer groups with the list from the "references/kdgrp" endpoint, read
 * from the "references" key. Migrate opens a transaction and reports progress. Unless the static
 * CancelSync flag is set, it then deletes all CustomerGroup rows and passes CustomerGroups to
 * UpdateItems. It commits and returns true when no exception occurs, and rolls back and returns
 * false otherwise.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/kdgrp")]
    [Name("Kundengruppen")]
    public class CustomerGroupRestWrapper : BaseRestWrapper<CustomerGroup>
    {
        [JsonProperty("references")]
        public List<CustomerGroup> CustomerGroups { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            bool success = true;
            Stopwatch totalWatch = Stopwatch.StartNew();

            await connection.BeginTransaction();
            // This notification comes before both the try block and the cancel check, so it is
            // sent even when the run is cancelled.
            synchronizationService.SendProgressNotification<CustomerGroupRestWrapper>(new SynchronizationEventArgs("Kundengruppe", 1, 2));
            try
            {
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    await connection.Commit();
                    // This return bypasses the commit further down, so the explicit commit here
                    // closes the transaction opened above. A cancelled run counts as success.
                    return true;
                }

                await connection.DeleteAllAsync<CustomerGroup>();
                await connection.UpdateItems(CustomerGroups);

            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }


            if (success)
                await connection.Commit();
            else
                await connection.Rollback();

            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }
    }
}
