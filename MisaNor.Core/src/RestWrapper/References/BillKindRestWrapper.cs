/*
 * Replaces the locally stored bill-kind references with the list received from the
 * "references/faktart" endpoint. Json.NET fills BillKinds from the "references" key. Migrate then
 * works inside one transaction: it deletes every BillTypeReferences row and passes the new list to
 * UpdateItems. It commits on success and rolls back on any exception, so the old rows survive a
 * failed write.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/faktart")]
    [Name("Fakturaart")]
    public class BillKindRestWrapper : BaseRestWrapper<BillTypeReferences>
    {
        [JsonProperty("references")]
        public List<BillTypeReferences> BillKinds { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            Stopwatch watch = Stopwatch.StartNew();
            var success = true;

            await connection.BeginTransaction();
            try
            {
                // The static CancelSync flag is read here, not a member of the passed service.
                // Returning here skips the commit below, so the open transaction is committed
                // before leaving and true is reported.
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    await connection.Commit();
                    return success;
                }
                await connection.DeleteAllAsync<BillTypeReferences>();
                await connection.UpdateItems(BillKinds);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                success = false;
            }

            if (success)
                await connection.Commit();
            else
                await connection.Rollback();
            
            watch.Stop();
            watch.Log();
            return success;
        }
    }
}
