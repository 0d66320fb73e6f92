/*
 * Rewrites the tiers of net-price and percentage discounts so that each tier's DiscountId holds
 * its discount's ConditionNumber instead of its Id. It then rebuilds both discount tables and
 * reinserts the discounts it read at the start. Finally it recreates SynchronizationFix and stores
 * a netpricediscount_fix record for NetPriceDiscountFix. The step is mandatory, reports progress
 * through SendEvent against a scaled total, and returns true without doing any work when
 * EffectiveTables is null.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Database.Fixes;
using Prinonor.Common.Sqlite.Database;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator147 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null)
            {
                return true;
            }

            // Both discount lists stay in memory until they are written back at stepInsert.
            // Between the drop and the reinsert, these lists are the only copy of the discount
            // rows.
            var netDiscounts = await connection.GetTable<NetPriceDiscount>();
            var percentDiscounts = await connection.GetTable<PercentalDiscount>();
            // Example: 50 net and 70 percentage discounts give count 130, onePercent 2 and
            // realCount 200. The loops then report steps 0 to 119, and the fixed milestones are
            // 150, 170 and 190. With fewer than 50 discounts, count is below 60, integer division
            // makes onePercent 0, and every total and milestone is 0.
            var count = (uint)(netDiscounts.Count + percentDiscounts.Count + 10);

            var changedNetTiers = new List<NetPriceDiscountTier>();
            var changedPercentalTiers = new List<PercentalDiscountTier>();

            uint step = 0;
            var onePercent = count / 60;
            var realCount = onePercent * 100; // for internal calculation
            var stepRecreate = onePercent * 75;
            var stepInsert = onePercent * 85;
            var stepFix = onePercent * 95;

            foreach (var netPriceDiscount in netDiscounts)
            {
                var tiers = await connection.GetTable<NetPriceDiscountTier>(item => item.DiscountId == netPriceDiscount.Id);
                foreach (var tier in tiers)
                {
                    tier.DiscountId = netPriceDiscount.ConditionNumber;
                    changedNetTiers.Add(tier);
                }
                SendEvent(step++, realCount);
            }

            foreach (var percentalDiscount in percentDiscounts)
            {
                var tiers = await connection.GetTable<PercentalDiscountTier>(item => item.DiscountId == percentalDiscount.Id);
                foreach (var tier in tiers)
                {
                    tier.DiscountId = percentalDiscount.ConditionNumber;
                    changedPercentalTiers.Add(tier);
                }
                SendEvent(step++, realCount);
            }

            // Tier updates wait until both loops have finished, so every lookup above still
            // matches the original DiscountId. Writing inside the loop could let a later discount
            // whose Id equals an earlier ConditionNumber pick up tiers that were already remapped.
            await connection.UpdateItems(changedNetTiers);
            await connection.UpdateItems(changedPercentalTiers);

            SendEvent(stepRecreate, realCount);
            await DropTable<NetPriceDiscount>(connection, true);
            await DropTable<PercentalDiscount>(connection, true);
            await CreateTable<NetPriceDiscount>(connection);
            await CreateTable<PercentalDiscount>(connection);

            SendEvent(stepInsert, realCount);
            await connection.UpdateItems(netDiscounts);
            await connection.UpdateItems(percentDiscounts);

            SendEvent(stepFix, realCount);
            await RecreateTable<SynchronizationFix>(connection);
            var netPriceFix = new SynchronizationFix("netpricediscount_fix", typeof(NetPriceDiscountFix));
            await connection.UpdateItem(netPriceFix);
            SendEvent(realCount, realCount);
            return true;
        }

        public SchemaCreator147() : base()
        {
            IsMandatory = true;
            NeedsToTouchTables = new System.Collections.Generic.List<Type>()
            {
                typeof(NetPriceDiscountFix),
                typeof(NetPriceDiscount),
                typeof(PercentalDiscount),
                typeof(NetPriceDiscountTier),
                typeof(PercentalDiscountTier)
            };
        }
    }
}
