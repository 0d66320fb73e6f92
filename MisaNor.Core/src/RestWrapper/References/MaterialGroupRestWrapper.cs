/*
 * Replaces the stored material groups with the list from the "references/mvgr4" endpoint, read
 * from the "references" key. Migrate does not consult the cancel flag. Inside one transaction it
 * reports progress, deletes all MaterialGroup rows and passes MaterialGroups to UpdateItems. It
 * then commits if nothing threw and rolls back otherwise, returning whether it committed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/mvgr4")]
    [Name("Materialgruppen")]
    public class MaterialGroupRestWrapper : BaseRestWrapper<MaterialGroup>
    {
        [JsonProperty("references")]
        public List<MaterialGroup> MaterialGroups { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            var success = true;
            Stopwatch totalWatch = Stopwatch.StartNew();

            await connection.BeginTransaction();
            try
            {
                // The notification sits inside the try, so an exception from it also leads to a
                // rollback and false, before any row is deleted.
                synchronizationService.SendProgressNotification<MaterialGroupRestWrapper>(new SynchronizationEventArgs("Materialgruppe", 1, 2));
                await connection.DeleteAllAsync<MaterialGroup>();
                await connection.UpdateItems(MaterialGroups);
            }
            catch (Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            // Because the delete and the write share this transaction, a failed write leaves the
            // previous groups in place.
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
