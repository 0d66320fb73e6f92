/*
 * Repairs stored net price discounts. It first deletes every discount kept for customer group
 * "14", together with its tiers. It then takes the discounts that the fixing database service
 * loads for a fixed schema number and finds stored discounts with the same article, individuals id
 * and end date. Any of these that end after endDate are capped to it, and all of them are saved in
 * one batch at the end. Progress goes out through the synchronization service resolved in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Database;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;

namespace MisaNor.Core.Models.Database.Fixes
{
    public class NetPriceDiscountFix : IFixingClass
    {
        #region ctors

        /// <summary>
        /// If the synchronization service cannot be resolved, only an error is logged. The field
        /// then stays null, and SendEvent tolerates that through its null-conditional call.
        /// </summary>
        public NetPriceDiscountFix()
        {
            if (!Mvx.IoCProvider.TryResolve(out ISynchronizationService service))
            {
                Logger.Error("Cannot Resolve SynchronizationService");
            }

            _synchronizationService = service;
        }

        #endregion

        #region fields

        private readonly ISynchronizationService _synchronizationService;

        #endregion

        #region 'IFixingClass' implementation

        public const string Key = "netpricediscount_fix";

        public const string Description = "fehlerhafte Nettopreise";

        /// <inheritdoc/>
        public async Task<bool> Fix(int step, int maxSteps, SQLiteAsyncConnection asyncConnection = null, SQLite.SQLiteConnectionWithLock connectionWithLock = null)
        {
            // Without the fixing database service the fix returns false before any data is
            // touched.
            if (!Mvx.IoCProvider.TryResolve(out IFixingDatabaseService databaseService))
            {
                Logger.Error($"Cannot Resolve {nameof(IFixingDatabaseService)}");
                return false;
            }

            // Reports 1 of 1 before the real total is known, because SendEvent adds one to the
            // step it receives.
            SendEvent(0, 1);

            var group14Discounts = await
                             asyncConnection.GetTable<NetPriceDiscount>(item => item.IndividualsKind == CustomerTreeMemberKind.Group
                                                                                && item.IndividualsId == "14");

            // The values in this result are checked by type further down. Only values that are
            // List<NetPriceDiscount> add to the count below, e.g. 3 group discounts plus lists of
            // 2 and 4 give a count of 9.
            var data = await databaseService.LoadDataForSchema(147);

            // find number of items in database
            var count = group14Discounts.Count + data
                            .Select(key => key.Value)
                            .OfType<List<NetPriceDiscount>>()
                            .Sum(casted => casted.Count);

            var endDate = new DateTime(2016, 12, 31, 0, 0, 0, DateTimeKind.Local);

            // Clean up items from database with Gruppe14
            foreach (var discount in group14Discounts)
            {
                // Tiers are matched to their parent by DiscountId against its ConditionNumber and
                // are removed before the parent discount.
                await asyncConnection.DeleteItems<NetPriceDiscountTier>(item => item.DiscountId == discount.ConditionNumber);
                await asyncConnection.DeleteItem(discount);

                SendEvent(++step, count);
            }

            var changedItems = new List<NetPriceDiscount>();
            foreach (var key in data.ToList())
            {
                // An entry whose value is not a discount list only advances the progress step.
                if (!(key.Value is List<NetPriceDiscount> casted))
                {
                    SendEvent(++step, count);
                    continue;
                }

                // load discounts with same ArticleId and IndividualsId
                foreach (var netPriceDiscount in casted)
                {
                    // The query matches ArticleId, IndividualsId and ValidUntil but not
                    // IndividualsKind, so it may return several stored rows.
                    var tmpDiscounts = await
                                           asyncConnection.GetTable<NetPriceDiscount>(item => item.ArticleId == netPriceDiscount.ArticleId
                                                                                              && item.IndividualsId == netPriceDiscount.IndividualsId
                                                                                              && item.ValidUntil == netPriceDiscount.ValidUntil);

                    if (tmpDiscounts == null)
                    {
                        SendEvent(++step, count);
                        continue;
                    }

                    foreach (var priceDiscount in tmpDiscounts)
                    {
                        // Only discounts ending after endDate change. ValidFrom is pulled back to
                        // endDate as well when it starts later, so the range never starts after it
                        // ends. A range with both ends past endDate collapses to a single day at
                        // endDate.
                        if (priceDiscount.ValidUntil > endDate)
                        {
                            priceDiscount.ValidUntil = endDate;

                            if (priceDiscount.ValidFrom > endDate)
                            {
                                priceDiscount.ValidFrom = endDate;
                            }

                            changedItems.Add(priceDiscount);
                        }
                    }

                    SendEvent(++step, count);
                }
            }

            // All changed discounts are written together after both loops.
            await asyncConnection.UpdateItems(changedItems);

            return true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// The step is shown as step + 1, so a step of 0 appears as 1 of maxSteps.
        /// </summary>
        private void SendEvent(int step, int maxSteps)
        {
            _synchronizationService?.SendProgressNotification<NetPriceDiscountFix>(new SynchronizationEventArgs(Description, ++step, maxSteps));
        }

        #endregion
    }
}
