/*
 * Replaces the stored receipt types with the references/rkart list in a single transaction. After
 * a cancel check it reports progress, deletes all ReceiptType rows and writes the new list. It
 * commits on success or rolls back after any exception.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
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
    [Endpoint("references/rkart")]
    [Name("Belegarten")]
    public class ReceiptTypeRestWrapper : BaseRestWrapper<Receipt>
    {
        [JsonProperty("references")]
        public List<ReceiptType> ReceiptTypes { get; set; }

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
                // The commit closes the still empty transaction. Returning true lets the cancelled
                // step count as successful.
                await connection.Commit();
                return success;
            }

            try
            {
                // Progress is sent as step 1 of 2 before the delete; no second step follows.
                synchronizationService.SendProgressNotification<ReceiptTypeRestWrapper>(new SynchronizationEventArgs("BelegTyp", 1, 2, true, Severity.Debug));
                // Deleting and inserting in the same transaction means a failed insert rolls back
                // to the old rows rather than to an empty table.
                await connection.DeleteAllAsync<ReceiptType>();
                await connection.UpdateItems(ReceiptTypes);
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
