/*
 * Rebuilds the payment_conditions table from the references/zterm list. Each entry's terms list is
 * copied into up to three description fields before the entry is written. All writes, along with
 * the earlier delete of every PaymentCondition row, run in one transaction. Progress is reported
 * per entry, a cancel rolls back, and any failed entry makes the whole batch roll back at the end.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/zterm")]
    [Name("Zahlungsbedingungen")]
    public class PaymentConditionsRestWrapper : BaseRestWrapper<PaymentCondition>
    {
        [JsonProperty("references")]
        public List<PaymentConditionDescriptionsWrapper> PaymentConditionWrapper { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;

            // watch times each entry and is restarted after every write; totalWatch covers the
            // whole migration.
            var watch = Stopwatch.StartNew();
            var totalWatch = Stopwatch.StartNew();
            int step = 0;
            // Count is read before the transaction, so a null list throws here before one is
            // opened. total is the denominator of the progress messages.
            int total = PaymentConditionWrapper.Count;

            await connection.BeginTransaction();
            // The delete runs outside the per-entry try, so an exception here leaves the method
            // instead of setting success to false.
            await connection.DeleteAllAsync<PaymentCondition>();
            foreach (var conditionwrapper in PaymentConditionWrapper)
            {
                // The try is per entry: a failing entry is logged and the loop goes on. But
                // success stays false, and the final rollback discards every entry, including the
                // valid ones.
                try
                {
                    // Wenn die Synchronisierung abgebrochen wird, möchten wir den Rest der Synchronisierung auch nicht mehr ausführen
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        // A cancel midway rolls back the deletion and the entries written so far,
                        // keeping the previous table.
                        await connection.Rollback();
                        return success;
                    }
                    // step++ posts the current value and then increments it, so three entries
                    // report 0, 1 and 2 of 3.
                    synchronizationService.SendProgressNotification<PaymentCondition>(new SynchronizationEventArgs("Zahlungsbedingung", step++, total, true, Severity.Debug));
                   
                    // Only indexes 0 to 2 are copied. Terms ["A", "B"] set Description to A and
                    // SecondDescription to B and leave ThirdDescription as deserialized; a fourth
                    // term is dropped. A null terms list throws and is caught below.
                    for (int i = 0; i < conditionwrapper.Descriptions.Count; i++)
                    {
                        if (i == 0)
                        {
                            conditionwrapper.Description = conditionwrapper.Descriptions[i];  
                        }

                        if (i == 1)
                        {
                            conditionwrapper.SecondDescription = conditionwrapper.Descriptions[i];
                        }
                        if (i == 2)
                        {
                            conditionwrapper.ThirdDescription = conditionwrapper.Descriptions[i];
                        }
                    }
                    await connection.UpdateItem(conditionwrapper,false,false,true);
                    watch.Log("Sync der Zahlungsbedingung");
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

    }

    /// <summary>
    /// Row type deserialized from each references/zterm entry. It inherits PaymentCondition's
    /// fields and targets payment_conditions, while SQLite ignores the terms list, which survives
    /// only through the copied description fields.
    /// </summary>
    [SynchronizableIgnore]
    [Table("payment_conditions")]
    public class PaymentConditionDescriptionsWrapper: PaymentCondition
    {
        [Ignore]
        [JsonProperty("terms")]
        public List<string> Descriptions { get; set; }
    }
}
