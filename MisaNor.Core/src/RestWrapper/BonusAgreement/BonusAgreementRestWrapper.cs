/*
 * Synchronizes bonus agreement requests between a local SQLite store and a remote service. Migrate
 * copies the in-memory Requests list into the local table inside one transaction, adding only rows
 * whose customer and agreement date are not stored yet. SendItems reads the locally inserted and
 * updated rows and pushes each one through SendBonusAgreementRequest. That method reports progress
 * to the synchronization service and hands the request to the bonus agreement service resolved
 * from the MvvmCross container. Migrate logs a failure and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using Refit;
using Prinonor.Common.Debugging;
using MisaNor.Core.Services;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.CustomEventArgs;

namespace MisaNor.Core.RestWrapper.BonusAgreement
{
    [Endpoint("bonusagreements")]
    [Name("Bonusvereinbarungen")]
    public class BonusAgreementRestWrapper
        : BaseRestWrapper<Models.BonusAgreements.BonusAgreementRequest>
    {
        /// <summary>
        /// Rows that Migrate writes into the local table. This must be set before Migrate runs,
        /// because its Count supplies the progress maximum and each entry is checked against the
        /// stored rows.
        /// </summary>
        public List<Models.BonusAgreements.BonusAgreementRequest> Requests { get; set; }

        async Task<bool> SendBonusAgreementRequest(SQLiteAsyncConnection connection,
                                                   Models.BonusAgreements.BonusAgreementRequest request,
                                                   HttpMethod method,
                                                   int subStep,
                                                   int maxSubSteps,
                                                   ISynchronizationService synchronizationService)
        {
            synchronizationService.SendProgressNotification<Models.BonusAgreements.BonusAgreementRequest>(new SynchronizationEventArgs("Bonusvereinbarungen",
                                                                                                                                       subStep,
                                                                                                                                       maxSubSteps));

            var bonusService = MvvmCross.Mvx.IoCProvider.Resolve<IBonusAgreementService>();
            // The method's result is whatever SendPdf reports for this request, and SendItems
            // folds it into its overall success flag.
            return await bonusService.SendPdf(request);
        }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection,
                                                 ISynchronizationService synchronizationService,
                                                 int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");

            var success = true;
            try
            {
                var step = 0;
                var maxSteps = this.Requests.Count;
                // All inserts made by the loop share one transaction, so a failure on any request
                // rolls back the rows already inserted in this call.
                await connection.BeginTransaction();
                foreach (var request in this.Requests)
                {
                    // A cancel request ends the loop early but still commits what has been
                    // inserted so far. success is still true at this point, so cancellation is not
                    // reported as a failure.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }
                    // step++ passes the value before incrementing, so three requests produce the
                    // notifications 0/3, 1/3 and 2/3.
                    synchronizationService.SendProgressNotification<BonusAgreementRestWrapper>(new SynchronizationEventArgs("Bonusvereinbarung",
                                                                                                                            step++,
                                                                                                                            maxSteps));
                    // Customer id plus agreement date act as the duplicate key. When a stored row
                    // matches, it is left unchanged and the incoming request is dropped.
                    var localItem = await connection.GetItem<Models.BonusAgreements.BonusAgreementRequest>(item => item.CustomerId == request.CustomerId && item.AgreementDate == request.AgreementDate);
                    if (localItem == null)
                    {
                        await connection.InsertAsync(request);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the lookup or the insert, marks the run as
                // failed. The error is logged instead of rethrown, and the transaction is rolled
                // back below.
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

            return success;
        }
        public override async Task<bool> SendItems(SQLiteAsyncConnection connection,
                                                   ISynchronizationService synchronizationService,
                                                   int step,
                                                   int maxSteps)
        {
            var inserted = await connection.GetTable<Models.BonusAgreements.BonusAgreementRequest>(item => item.SyncStatus == SynchronizationStatus.Inserted,
                                                                      recursive: true);
            var updated  = await connection.GetTable<Models.BonusAgreements.BonusAgreementRequest>(item => item.SyncStatus == SynchronizationStatus.Updated,
                                                                      recursive: true);

            // Inserted rows are sent first, then updated ones, on one shared counter. With 2
            // inserted rows and 1 updated row the notifications read 0/3, 1/3 and 2/3.
            var maxSubSteps = inserted.Count + updated.Count;
            var subStep     = 0;
            var success     = true;

            foreach (var req in inserted)
            {
                // The bool &= does not short-circuit, so every later send is still awaited after a
                // failure. A single false result makes the whole call return false.
                success &= await SendBonusAgreementRequest(connection,
                                                         req,
                                                         HttpMethod.Post,
                                                         subStep++,
                                                         maxSubSteps,
                                                         synchronizationService);
            }
            foreach (var req in updated)
            {
                success &= await SendBonusAgreementRequest(connection,
                                                         req,
                                                         HttpMethod.Put,
                                                         subStep++,
                                                         maxSubSteps,
                                                         synchronizationService);
            }

            return success;
        }
    }
}
