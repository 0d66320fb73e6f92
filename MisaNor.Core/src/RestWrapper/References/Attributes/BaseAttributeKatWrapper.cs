/*
 * Base for reference-attribute wrappers, where each subclass supplies a fixed AttributeNameId and
 * a display Name. Migrate replaces every stored CustomerAttributeValue with that AttributeNameId
 * by the items in Attributes. It deletes first and then inserts each item, all inside one
 * transaction. If any single item fails, the whole transaction is rolled back after the loop,
 * which also undoes the delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.References.Attributes
{
    public abstract class BaseAttributeKatWrapper<T> : BaseRestWrapper<CustomerAttributeValue> where T : BaseCustomerAttributeValue
    {
        /// <summary>
        /// Selects which stored values the delete removes, and is written onto every incoming item,
        /// so each subclass replaces only its own values.
        /// </summary>
        public abstract int AttributeNameId { get; }

        public abstract string Name { get; }
        public Type ItemType => typeof(T);

        [JsonProperty("references")]
        public List<T> Attributes { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt", Severity.Trace);
            var success = true;
            var watch = Stopwatch.StartNew();
            var totalWatch = Stopwatch.StartNew();
            var step = 0;
            // Attributes is dereferenced here without a null check, so a missing list throws
            // before the transaction begins.
            var total = Attributes.Count;

            Logger.Info($"Got {Attributes.Count} Items of type {ItemType}");

            await connection.BeginTransaction();

            // All existing values for this attribute are removed up front, which makes the sync a
            // full replacement rather than a merge.
            await connection.DeleteItems<CustomerAttributeValue>(item => item.AttributeNameId == AttributeNameId);

            foreach (var attribute in Attributes)
                try
                {
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log($"CancelSync == true; Migrate wird abgebrochen", Severity.Trace);
                        // Cancelling rolls back the transaction opened above, so the deleted values
                        // are restored.
                        await connection.Rollback();
                        return false;
                    }

                    // The payload value is copied into Value before saving, so the stored row
                    // carries it in that property.
                    attribute.Value = attribute.AttributeValue;
                    attribute.AttributeNameId = AttributeNameId;

                    await connection.InsertOrReplaceAsync(attribute);

                    if (GlobalConstants.LogStopWatches) Logger.Log($"Sync eines Attributes hat {watch.Elapsed} gebraucht.");
                    watch.Restart();
                    // Progress advances only for items that were saved, so after a failure step
                    // stays below total.
                    synchronizationService.SendProgressNotification<T>(new SynchronizationEventArgs(Name, ++step, total));
                }
                catch (Exception e)
                {
                    // The loop keeps going after a failed item; the single rollback after the loop
                    // discards the successful inserts and the delete together.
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

            watch.Stop();
            totalWatch.Stop();
            if (GlobalConstants.LogStopWatches) Logger.Log($"{Name}: Migrate hat {totalWatch.Elapsed} gebraucht.");
            return success;
        }
    }
}
