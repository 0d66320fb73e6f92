/*
 * Replaces the locally stored customer order locks with the list deserialized from the
 * references/aufsd response, inside one SQLite transaction. Migrate opens the transaction and
 * stops early if the sync was cancelled. Otherwise it deletes all CustomerOrderLock rows and
 * writes the new list, then commits on success or rolls back after any exception.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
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
    [Endpoint("references/aufsd")]
    public class OrderLockRestWrapper : BaseRestWrapper<CustomerOrderLock>
    {
        [JsonProperty("references")]
        public List<CustomerOrderLock> CustomerOrderLocks { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;

            Stopwatch totalWatch = Stopwatch.StartNew();

            // Transaktion starten
            await connection.BeginTransaction();

            // Wenn die Synchronisierung abgebrochen wird, möchten wir den Rest der Synchronisierung auch nicht mehr ausführen
            if (SynchronizationService.CancelSync)
            {
                Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                // Committing closes the still empty transaction. The method returns true, so a
                // cancel counts as success and leaves the table untouched.
                await connection.Commit();
                return success;
            }

            try
            {
                // Delete and insert share the transaction, so if the write fails, the rollback
                // restores the deleted rows instead of leaving the table empty.
                await connection.DeleteAllAsync<CustomerOrderLock>();
                await connection.UpdateItems(CustomerOrderLocks);
            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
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

    }
}
