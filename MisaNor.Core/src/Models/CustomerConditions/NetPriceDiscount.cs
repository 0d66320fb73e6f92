/*
 * Net-price conditions for one article. Tiers are loaded from SQLite by condition number and
 * reduced to one tier per minimum item count in ascending order, and GetPrice then picks the price
 * for a quantity. LoadTiers must run before GetPrice, which returns null while Tiers is unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.Models.CustomerConditions
{
    [Table("discounts_netprice")]
    [Name("Konditionen")]
    public class NetPriceDiscount : BaseDiscount
    {
        [OneToMany] public List<NetPriceDiscountTier> Tiers { get; set; }

        public NetPriceDiscount() { }
        public NetPriceDiscount(DateTime validFrom, DateTime validUntil) : base(validFrom, validUntil) { }

        [Obsolete("Use ConditionNumber instead")]
        public override string Id
        {
            // Composed from both validity days as yyyyMMdd, the customer id and the article id;
            // assignments are discarded.
            get => $"{ValidFrom:yyyyMMdd}_{ValidUntil:yyyyMMdd}_{IndividualsId}_{ArticleId}";
            set { }
        }
        public string ArticleId { get; set; }
        public override string LinkId => ArticleId;

        [Ignore]
        public override DiscountKind Kind => DiscountKind.NetPrice;
    }

    internal static class NetPriceDiscountExtensions
    {
        public static NetPriceDiscount FirstWithIndividualsKind(this IEnumerable<NetPriceDiscount> list,
            CustomerTreeMemberKind individualsKind)
        {
            // Among the discounts of the given kind, this returns the one with the latest
            // ValidFrom, or null if none match. When ValidFrom values are equal, the later one in
            // input order wins because OrderBy is stable.
            return list.Where(discount => discount.IndividualsKind == individualsKind).OrderBy(discount => discount.ValidFrom).LastOrDefault();
        }

        public static async Task LoadTiers(this IEnumerable<NetPriceDiscount> list,
            SQLiteAsyncConnection connection)
        {
            foreach (var netPriceDiscount in list)
            {
                await netPriceDiscount.LoadTiers(connection);
            }
        }

        public static async Task LoadTiers(this NetPriceDiscount discount,
            SQLiteAsyncConnection connection,
            System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            var allTiers = await connection.GetTable<NetPriceDiscountTier>(item => item.DiscountId == discount.ConditionNumber, cancellationToken: cancellationToken);
            
            var filteredTiers = new List<NetPriceDiscountTier>();
            // Ordering by MinItemCount gives GetPrice the ascending order it depends on, and
            // keeping the first of each group drops duplicate thresholds.
            var grouped = allTiers.GroupBy(item => item.MinItemCount).OrderBy(group => group.Key);
            foreach (var group in grouped)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Logger.Info("cancelled");
                    // Returning here leaves Tiers as it was before the call.
                    return;
                }
                var first = group.FirstOrDefault();
                if(first != null)
                    filteredTiers.Add(first);
            }
            
            discount.Tiers = filteredTiers;
        }

        public static Money? GetPrice(this NetPriceDiscount discount, int itemCount)
        {
            if (discount.Tiers == null) return null;

            Money? lastPrice = null;
            foreach (var tier in discount.Tiers)
            {
                // Example: tiers 1→10, 10→9 and 50→8 with itemCount 20 give 9. With itemCount 0
                // the first tier already exceeds it, so null is returned.
                if (tier.MinItemCount > itemCount) return lastPrice;
                lastPrice = tier.Price;
            }

            return lastPrice;
        }
    }
}
