/*
 * Recreates the fax address allocation and user settings tables. On any system type other than
 * LiveSystem it also purges data: percental discounts that carry a sync error, together with their
 * tiers, and every holiday cancellation, request and kind element row. The outcomes of the
 * deletions are not checked, so the returned flag reflects only the two table recreations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Application;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator150 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            var success = await RecreateTable<FaxAddressAllocation>(connection).ConfigureAwait(false);
            success = await RecreateTable<UserSettings>(connection) && success;

            if (GlobalConstants.SystemType == SystemType.LiveSystem)
            {
                return success;
            }

            // Only discounts with a non-null SyncError are loaded. Each one's tiers are found by
            // matching DiscountId to its ConditionNumber and are deleted before the discounts
            // themselves; an empty result skips the loop.
            var discounts = await connection.GetTable<PercentalDiscount>(item => item.SyncError != null);

            foreach (var percentalDiscount in discounts)
            {
                var tiers = await connection.GetTable<PercentalDiscountTier>(item => item.DiscountId == percentalDiscount.ConditionNumber);
                await connection.DeleteItems(tiers);
            }

            await connection.DeleteItems(discounts);

            await connection.DeleteItems<HolidayCancellation>(item => true);
            await connection.DeleteItems<HolidayRequest>(item => true);
            await connection.DeleteItems<HolidayKindElement>(item => true);
            return success;
        }

        public SchemaCreator150()
        {
            NeedsToTouchTables = new List<System.Type>
            {
                typeof(FaxAddressAllocation),
                typeof(UserSettings)
            };
        }
    }
}
