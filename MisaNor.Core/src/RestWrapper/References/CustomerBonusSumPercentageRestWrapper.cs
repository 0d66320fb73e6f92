/*
 * Replaces the stored customer bonus rows with the list read from the "bonus_references" key of
 * the "bonus-references" response. Migrate opens a transaction, checks the static cancel flag,
 * sends one progress notification, deletes every CustomerBonus row and hands CustomerBonusses to
 * UpdateItems. An exception in any of these steps makes it roll back and return false; otherwise
 * it commits and returns true.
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
    [Endpoint("bonus-references")]
    internal class CustomerBonusSumPercentageRestWrapper: BaseRestWrapper<CustomerBonus>
    {
        [JsonProperty("bonus_references")]
        public List<CustomerBonus> CustomerBonusses { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            var success = true;
            Stopwatch totalWatch = Stopwatch.StartNew();

            await connection.BeginTransaction();
            try
            {
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    await connection.Commit();
                    return success;
                }

                // Sent only after the cancel check, so a cancelled run reports no progress for
                // bonus information.
                synchronizationService.SendProgressNotification<CustomerBonusSumPercentageRestWrapper>(new SynchronizationEventArgs("Bonusinformationen", 1, 2));
                await connection.DeleteAllAsync<CustomerBonus>();
                await connection.UpdateItems(CustomerBonusses);
            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            // Choosing commit or rollback after the catch keeps the delete and the new rows
            // all-or-nothing: a failure in UpdateItems restores the deleted rows.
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
