/*
 * Pulls the indications sent by the server into the local database. Migrate walks the deserialized
 * Indications list, reuses the local row id when a stored item has the same positive ExternalId,
 * writes each item and reports progress after it. SendItems does nothing and reports success. A
 * failing item is logged and makes the result false, but the loop goes on; a cancel flag stops it
 * early.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Users
{
    [Endpoint("indications")]
    [Name("Benachrichtigungen")]
    public class IndicationListRestWrapper : BaseRestWrapper<Indication>
    {
        [JsonProperty("indications")]
        public List<Indication> Indications { get; set; }

        public override Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            return Task.FromResult(true);
        }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt", Severity.VERBOSE);
            var success = true;

            var totalWatch = Stopwatch.StartNew();

			// Progress counter start from the paging state: for page 3 with no PageCount this is
			// page size × 2; with no usable page it is -1, so the first ++step reports 0.
			var step = GetFirstStep(pageNumber);
            foreach (var indication in Indications)
			{
				try
				{
                    // Items written before the cancel stay in the database, and the result so far
                    // is returned.
                    if (SynchronizationService.CancelSync)
					{
						Logger.Log("CancelSync == true; Migrate wird abgebrochen", Severity.VERBOSE);

						return success;
					}

                    // Both ExternalIds must be positive, so an item without one never matches and
                    // is stored as a new row.
                    var localIndication = await connection.GetItem<Indication>(item => item.ExternalId > 0 && indication.ExternalId > 0 && item.ExternalId == indication.ExternalId);

                    if (localIndication != null)
					{
                        indication.Id = localIndication.Id;
                    }

                    await connection.UpdateItem(indication);

                    synchronizationService.SendProgressNotification<IndicationListRestWrapper>(new SynchronizationEventArgs("Hinweismeldungen", ++step, GetActResultCount(), true, Severity.VERBOSE));
				}
				catch (Exception e)
				{
					Logger.Log(e.Message, Severity.ERROR);
					Logger.Log(e.StackTrace, Severity.ERROR);

					// Later items are still processed.
					success = false;
				}
			}

			totalWatch.Stop();
			totalWatch.Log();

			return success;
		}
    }
}
