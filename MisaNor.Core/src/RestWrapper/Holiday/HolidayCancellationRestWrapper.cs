/*
 * Uploads locally stored holiday cancellations whose sync status is Inserted or Updated to the
 * REST backend, one item at a time, and reports progress for each item. SendItems loads both sets
 * and numbers them with one shared sub-step counter. It passes each item to
 * HandleAndSendCancellation, which chooses the endpoint and HTTP method from the status, sends the
 * item and, on success, marks the row Ok and writes it back to the local database. Migrate does
 * nothing and reports success.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.RestWrapper.Holiday
{
    [Name("Urlaubsanträge")]
    [Endpoint("vacations")]
    public class HolidayCancellationRestWrapper : BaseRestWrapper<HolidayCancellation>
    {
        /// <summary>
        /// Returns false only when SendSyncItem throws; the exception is logged and swallowed, so
        /// the caller can go on with the next item.
        /// </summary>
        private async Task<bool> HandleAndSendCancellation(SQLiteAsyncConnection connection, HolidayCancellation cancellation, int subStep, int maxSubSteps, ISynchronizationService synchronizationService)
        {
            SimpleContracts.RequiresNotNull(cancellation, nameof(cancellation));

            bool success = true;

            // Inserted uses POST to the cancellation path, and any other status uses PUT to its
            // status subpath; for example, ExternalId 42 with Inserted gives POST to
            // vacations/42/cancellation.
            var endpoint = cancellation.SyncStatus == SynchronizationStatus.Inserted ? $"vacations/{cancellation.ExternalId}/cancellation" : $"vacations/{cancellation.ExternalId}/cancellation/status";
            var method = cancellation.SyncStatus == SynchronizationStatus.Inserted ? HttpMethod.Post : HttpMethod.Put;
            try
            {
                await synchronizationService.SendSyncItem(cancellation, endpoint, method, false, true);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                success = false;
            }

            // Progress is reported whether or not the send succeeded, so every item moves the
            // counter forward exactly once.
            synchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Stornierung", subStep, maxSubSteps, true, Severity.Fine));
            // A failed item keeps its Inserted or Updated status, so the next SendItems run
            // queries it again and retries it.
            if (success)
            {
                cancellation.SyncStatus = SynchronizationStatus.Ok;

                // Only NotTransfered is promoted; any other request state is left unchanged.
                if (cancellation.Status == HolidayRequestState.NotTransfered)
                {
                    cancellation.Status = HolidayRequestState.Transfered;
                }

                // forceLocalUpdate adds the row to the cache if it is no longer present there.
                _ = await connection.UpdateItem(cancellation, forceLocalUpdate: true);
            }

            return success;
        }

        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            // Both sets are loaded before anything is sent, so rows that are marked Ok during the
            // loops do not change what gets processed.
            var inserted = await connection.GetTable<HolidayCancellation>(item => item.SyncStatus == SynchronizationStatus.Inserted);
            var updated = await connection.GetTable<HolidayCancellation>(item => item.SyncStatus == SynchronizationStatus.Updated);

            bool success = true;

            var subStep = 0;
            // The total spans both sets; for example, 3 inserted and 2 updated items give 5, and
            // the sub-steps passed run from 0 to 4.
            var maxSubStep = inserted.Count + updated.Count;

            foreach (var item in inserted)
            {
                // success stays false once any item fails, while every item is still sent;
                // an empty set returns true.
                success = await HandleAndSendCancellation(connection, item, subStep++, maxSubStep, synchronizationService) && success;
            }

            // Updated items follow the inserted ones and continue the same sub-step count.
            foreach (var item in updated)
            {
                success = await HandleAndSendCancellation(connection, item, subStep++, maxSubStep, synchronizationService) && success;
            }

            return success;
        }

        public override Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            // no need here
            return Task.FromResult(true);
        }
    }
}
