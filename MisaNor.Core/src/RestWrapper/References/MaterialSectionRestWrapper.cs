/*
 * Replaces the stored material sections with the list from the "references/matsec" endpoint, read
 * from the "references" key. Migrate opens a transaction and, unless the static CancelSync flag is
 * set, deletes every MaterialSection row and passes Sections to UpdateItems. No progress
 * notification is sent. It commits and returns true when nothing throws; otherwise it logs the
 * message and stack trace, rolls back and returns false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/matsec")]
    [Name("Materialbereiche")]
    public class MaterialSectionRestWrapper : BaseRestWrapper<MaterialSection>
    {
        [JsonProperty("references")]
        public List<MaterialSection> Sections { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            Stopwatch watch = Stopwatch.StartNew();
            var success = true;

            await connection.BeginTransaction();
            try
            {
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    // This return bypasses the commit below, so the transaction is committed here.
                    // A cancelled run counts as success.
                    await connection.Commit();
                    return success;
                }
                await connection.DeleteAllAsync<MaterialSection>();
                await connection.UpdateItems(Sections);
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
