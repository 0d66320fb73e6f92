/*
 * Replaces the stored shipping conditions with the references/vsart list. Inside one transaction
 * it deletes all ShippingCondition rows and writes the new list, committing on success and rolling
 * back after any exception, and logs the total time at the end.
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
    [Endpoint("references/vsart")]
    [Name("Versandbedingungen")]
    public class ShippingConditionsRestWrapper : BaseRestWrapper<ShippingCondition>
    {
        [JsonProperty("references")]
        public List<ShippingCondition> ShippingConditions { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;

            Stopwatch totalWatch = Stopwatch.StartNew();

            // Transaktion starten
            await connection.BeginTransaction();

            try
            {
                // Wenn die Synchronisierung abgebrochen wird, möchten wir den Rest der Synchronisierung auch nicht mehr ausführen
                if (SynchronizationService.CancelSync)
                {
                    // Here the cancel check sits inside the try. It commits the empty transaction
                    // and returns true, and the return skips the timing log below.
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    await connection.Commit();
                    return success;
                }
                // Reports step 1 of 2 before writing. The catch also covers this call, so a
                // failing notification rolls back as well.
                synchronizationService.SendProgressNotification<ShippingConditionsRestWrapper>(new SynchronizationEventArgs("Versandbedingung", 1, 2, true, Severity.Debug));
                await connection.DeleteAllAsync<ShippingCondition>();
                await connection.UpdateItems(ShippingConditions);

            }
            catch (Exception e)
            {
                // With success false, the rollback below restores the deleted rows, and the method
                // returns false to its caller.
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
