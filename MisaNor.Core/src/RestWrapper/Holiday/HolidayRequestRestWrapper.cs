/*
 * Synchronizes holiday requests between the local SQLite store and the backend's "vacations"
 * endpoint in both directions. SendItems collects locally inserted and updated requests and passes
 * each to SendHolidayRequest. That method posts or puts the request, writes the backend's reply
 * over the local row and asks the holiday service to send the PDF. Migrate merges the deserialized
 * Requests list into the database inside one transaction, storing cancellations and kind elements.
 * HandleUserIndications, helped by CancellationChanged, compares the stored and incoming versions
 * of a request to update user indications.
 */
namespace MisaNor.Core.RestWrapper.Holiday
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Annotations;
    using CustomEventArgs;
    using Extensions;
    using Extensions.Models.Holidays;
    using Prinonor.Common.Debugging;
    using Prinonor.Common.Sqlite.Database;
    using Models.Holidays;
    using Models.Rest;
    using Models.Synchronization;
    using Models.Users;
    using Newtonsoft.Json;
    using Services.Holidays;
    using Services.Persistence;
    using Services.Synchronization;
    using Services.Users;
    using static MvvmCross.Mvx;

    [Endpoint("vacations")]
    [Name("Urlaubsanträge")]
    public class HolidayRequestRestWrapper : BaseRestWrapper<HolidayRequest>
    {
        /// <summary>
        /// Filled from the "vacations" array of the payload. If it is null, Requests.Count throws
        /// inside Migrate's try block, so Migrate rolls back and returns false.
        /// </summary>
        [JsonProperty("vacations")]
        public List<HolidayRequest> Requests { get; set; }

        /// <summary>
        /// Reports progress after every send, whether it succeeded or not. Returns true only when
        /// the backend answered with an item.
        /// </summary>
        private async Task<bool> SendHolidayRequest(SQLiteAsyncConnection connection, HolidayRequest request, HttpMethod method, int subStep, int maxSubSteps, ISynchronizationService synchronizationService)
        {
            // A Post goes to "vacations"; any other method, for example a Put for ExternalId 42,
            // goes to "vacations/42/status".
            var endpoint = method == HttpMethod.Post ? "vacations" : $"vacations/{request.ExternalId}/status";

            var response = await synchronizationService.SendSyncItem(request, endpoint, method, false).ConfigureAwait(false);

            synchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Urlaubsanträge", subStep, maxSubSteps));

            if (response != null)
            {
                // The backend reply takes the local Id so it is written against the existing local
                // row. It is marked Ok with its error cleared, so later SendItems runs, which only
                // load Inserted and Updated rows, skip it.
                response.Id = request.Id;
                response.SyncError = string.Empty;
                response.SyncStatus = SynchronizationStatus.Ok;

                // The in-memory request receives the backend id before it is handed to SendPdf
                // below.
                request.ExternalId = response.ExternalId;

                await connection.UpdateItem(response, false, false, true, false).ConfigureAwait(false);
            }

            var holidayService = IoCProvider.Resolve<IHolidayService>();

            // Runs even when the send failed and response is null.
            await holidayService.SendPdf(request).ConfigureAwait(false);

            return response != null;
        }

        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            // Both lists are loaded before anything is sent, so requests that are marked Ok during
            // the loop do not change the sub step count. They are loaded with their periods, which
            // the request carries to the backend.
            var inserted = await connection.GetTable<HolidayRequest>(item => item.SyncStatus == SynchronizationStatus.Inserted, true).ConfigureAwait(false);
            var updated = await connection.GetTable<HolidayRequest>(item => item.SyncStatus == SynchronizationStatus.Updated, true).ConfigureAwait(false);

            var maxSubSteps = inserted.Count + updated.Count;
            var subStep = 0;
            var success = true;

            foreach (var holidayRequest in inserted)
                success = await SendHolidayRequest(connection, holidayRequest, HttpMethod.Post, subStep++, maxSubSteps, synchronizationService).ConfigureAwait(false) && success;

            foreach (var holidayRequest in updated)
                success = await SendHolidayRequest(connection, holidayRequest, HttpMethod.Put, subStep++, maxSubSteps, synchronizationService).ConfigureAwait(false) && success;

            return success;
        }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            var result = true;

            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");

            try
            {
                // All requests of this call share one transaction, which is committed or rolled
                // back once the loop ends.
                await connection.BeginTransaction().ConfigureAwait(false);

                var step = 0;
                var maxSteps = Requests.Count;

                foreach (var holidayRequest in Requests)
                {
                    // On cancellation the work merged so far is committed and true is returned,
                    // but ClearData below is not reached.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");

                        await connection.Commit().ConfigureAwait(false);

                        return result;
                    }

                    synchronizationService.SendProgressNotification<HolidayRequestRestWrapper>(new SynchronizationEventArgs("Urlaubsanträge", step++, maxSteps));

                    // Nested user objects are reduced to their DistrictId before storing.
                    if (holidayRequest.User != null)
                        holidayRequest.UserId = holidayRequest.User.DistrictId;

                    if (holidayRequest.Decider != null)
                        holidayRequest.DeciderId = holidayRequest.Decider.DistrictId;

                    var localItem = await connection.GetItem<HolidayRequest>(item => item.ExternalId == holidayRequest.ExternalId, false).ConfigureAwait(false);

                    // A local copy with unsent changes wins: the incoming version is dropped for
                    // this run, and its cancellation and kind elements are not stored either.
                    if (localItem != null && localItem.SyncStatus != SynchronizationStatus.Ok)
                    {
                        Logger.Log($"Urlaubsantrag mit Id={localItem.Id} hat SyncState={localItem.SyncStatus}. Wird ignoriert", Severity.Warning);

                        continue;
                    }

                    if (holidayRequest.Cancellation != null)
                    {
                        holidayRequest.Cancellation.DeciderId = holidayRequest.Cancellation.Decider?.DistrictId;
                        holidayRequest.Cancellation.ExternalId = holidayRequest.ExternalId;

                        // An existing cancellation keeps its local Id, so it is written over the
                        // stored one. The old cancellation is loaded onto localItem so that
                        // CancellationChanged can later compare its Status with the incoming one.
                        if (localItem?.CancellationId != null)
                        {
                            holidayRequest.Cancellation.Id = localItem.CancellationId;
                            holidayRequest.CancellationId = localItem.CancellationId;

                            localItem.Cancellation = await connection.GetItem<HolidayCancellation>(item => item.Id == localItem.CancellationId, false).ConfigureAwait(false);

                            await connection.UpdateItem(holidayRequest.Cancellation, false, false, true, false).ConfigureAwait(false);
                        }
                        else
                        {
                            await connection.UpdateItem(holidayRequest.Cancellation, false, false, true, false).ConfigureAwait(false);

                            // A new cancellation is stored first so the request can reference its
                            // Id.
                            holidayRequest.CancellationId = holidayRequest.Cancellation.Id;
                        }
                    }

                    if (localItem != null)
                        holidayRequest.Id = localItem.Id;

                    holidayRequest.PdfUploaded = localItem == null || localItem.PdfUploaded; //PdfUploaded auf true setzen wenn Element noch nicht vorhanden ist, da PDF erst beim anlegen im Backend erstellt wird

                    await connection.UpdateItem(holidayRequest, false, false, true, false).ConfigureAwait(false);

                    // The cancellation is written a second time, now that the request's Id is
                    // known, to link it back to the request.
                    if (holidayRequest.Cancellation != null)
                    {
                        holidayRequest.Cancellation.RequestId = holidayRequest.Id;
                        holidayRequest.Cancellation.Request = holidayRequest;

                        await connection.UpdateItem(holidayRequest.Cancellation, false, false, true, false).ConfigureAwait(false);
                    }

                    // Kind elements are replaced rather than merged. Deleting all rows for this
                    // request first removes elements the backend no longer sends.
                    await connection.DeleteItems<HolidayKindElement>(item => item.RequestId == holidayRequest.Id, false, true).ConfigureAwait(false);

                    foreach (var element in holidayRequest.KindElements)
                    {
                        element.Request = holidayRequest;
                        element.RequestId = holidayRequest.Id;

                        await connection.UpdateItem(element, false, false, true, false).ConfigureAwait(false);
                    }

                    // Must run while localItem still holds the previous state and cancellation,
                    // because the comparison depends on them.
                    await HandleUserIndications(localItem, holidayRequest).ConfigureAwait(false);

                    // The PDF is fetched only when the request state differs from the stored one,
                    // which includes requests with no local copy.
                    if (localItem?.RequestState == holidayRequest.RequestState)
                        Logger.Log("Keine Veränderung. PDF wird nicht gesetzt.");
                    else
                    {
                        var holidayService = IoCProvider.Resolve<IHolidayService>();

                        await holidayService.GetPdf(holidayRequest).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                result = false;

                Logger.Log(exception.Message, Severity.Error);
                Logger.Log(exception.StackTrace, Severity.Error);
            }

            if (result)
            {
                await connection.Commit().ConfigureAwait(false);

                // Persistence data is cleared only after a successful commit, never after a
                // rollback or a cancelled run.
                if (IoCProvider.TryResolve(out IPersistenceService persistenceService))
                    persistenceService.ClearData();
            }
            else
                await connection.Rollback().ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Returns true when there is no local copy and false when neither side has a cancellation.
        /// Otherwise it compares the cancellation ids and statuses; for example, the same
        /// CancellationId with a different Status gives true.
        /// </summary>
        private bool CancellationChanged(HolidayRequest localItem, HolidayRequest responseItem)
        {
            if (localItem == null)
                return true;

            if (localItem.Cancellation == null && responseItem.Cancellation == null)
                return false;

            return localItem.CancellationId != responseItem.CancellationId || localItem.Cancellation?.Status != responseItem.Cancellation?.Status;
        }

        private async Task HandleUserIndications(HolidayRequest localItem, HolidayRequest responseItem)
        {
            // An existing request whose state and cancellation are unchanged leaves the
            // indications untouched.
            if (localItem != null && (localItem.RequestState == responseItem.RequestState && !CancellationChanged(localItem, responseItem)))
            {
                Logger.Log("Keine Veränderung. Indication wird nicht gesetzt.");

                return;
            }

            if (!IoCProvider.TryResolve(out IUserIndicationService indicationsService))
            {
                Logger.Log("Kann IndicationService nicht resolven. Setze keine Indication.", Severity.Warning);

                return;
            }

            if (!IoCProvider.TryResolve(out IUserService userService))
            {
                Logger.Log("Kann UserService nicht resolven. Setze keine Indication.", Severity.Warning);

                return;
            }

            if (responseItem == null)
            {
                Logger.Log("responseItem == null", Severity.Warning);

                return;
            }

            var flavor = responseItem.GetFlavor(userService.CurrentUser);

            // The new flavor's indication is set unless the current user is the request's decider.
            // A changed cancellation sets it even for the decider.
            if (flavor != null && (userService.CurrentUser.DistrictId != responseItem.DeciderId || CancellationChanged(localItem, responseItem)))
            {
                await indicationsService.UpdateIndication((IndicationFlavor)flavor, $"{responseItem.Id}", false, responseItem.Title, responseItem.Title).ConfigureAwait(false);
            }

            if (localItem != null)
            {
                var prevFlavor = localItem.GetFlavor(userService.CurrentUser);

                // When the flavor changed, the old flavor's indication is updated with true as the
                // third argument, whereas the new one above uses false.
                if (prevFlavor != flavor && prevFlavor != null)
                    await indicationsService.UpdateIndication((IndicationFlavor)prevFlavor, $"{localItem.Id}", true, localItem.Title, localItem.Title).ConfigureAwait(false);
            }
        }
    }
}
