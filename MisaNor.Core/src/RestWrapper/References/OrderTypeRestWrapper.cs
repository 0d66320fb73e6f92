/*
 * Replaces the stored order type descriptions with the references/auftr list in one transaction.
 * It stops early when the sync is cancelled and reports progress. It then deletes every
 * OrderTypeDescription row, writes the new ones, and commits or rolls back depending on whether an
 * exception occurred.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/auftr")]
    [Name("Auftragsarten")]
    public class OrderTypeRestWrapper : BaseRestWrapper<OrderTypeDescription>
    {
        [JsonProperty("references")]
        public List<OrderTypeDescription> OrderTypes { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;

            Stopwatch watch = Stopwatch.StartNew();
            await connection.BeginTransaction();

            // Wenn die Synchronisierung abgebrochen wird, möchten wir den Rest der Synchronisierung auch nicht mehr ausführen
            if (SynchronizationService.CancelSync)
            {
                Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                // The commit only ends the transaction opened above, which holds no changes. The
                // returned true marks the cancelled step as successful.
                await connection.Commit();
                return success;
            }

            // Reports a single step, 0 of 1, before the write; no later progress is sent.
            synchronizationService.SendProgressNotification<CustomerGroupRestWrapper>(new SynchronizationEventArgs("Auftragsart", 0, 1, true, Severity.Debug));

            try
            {
                await connection.DeleteAllAsync<OrderTypeDescription>();
                await connection.UpdateItems(OrderTypes);
            }
            catch (Exception e)
            {
                // Errors are logged at Info severity here. Setting success to false leads to the
                // rollback below, which keeps the old rows.
                success = false;
                Logger.Log(e.Message, Severity.Info);
                Logger.Log(e.StackTrace, Severity.Info);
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
            watch.Log();

            return success;
        }

    }
}
