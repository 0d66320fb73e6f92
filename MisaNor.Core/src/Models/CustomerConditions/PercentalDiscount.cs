/*
 * Percentage conditions for a product hierarchy node, which are also sent to the backend as
 * customerconditions records through the Idoc converter. Tiers are loaded from SQLite per
 * condition number and deduplicated by minimum total. GetDiscount then walks them in ascending
 * order to pick the percentage for an order total. The serialized discount and type fields are
 * derived from the first tier and from SyncStatus.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.Models.CustomerConditions
{
    [Table("discounts_percental")]
    [Endpoint(HttpMethod.Post, "customerconditions")]
    [JsonConverter(typeof(IdocJsonConverter))]
    [IdocSendRoot("", true)]
    [Name("Konditionen")]
    public class PercentalDiscount : BaseDiscount
    {
        private string _productLocatorValue;
        private ProductLocator _productLocator;

        [OneToMany] public List<PercentalDiscountTier> Tiers { get; set; }

        public PercentalDiscount() { }
        public PercentalDiscount(DateTime validFrom, DateTime validUntil) : base(validFrom, validUntil) { }

        [Obsolete("Use ConditionNumber instead")]
        public override string Id
        {
            // Built from both validity days as yyyyMMdd, the customer id and the raw hierarchy
            // value; assignments are ignored.
            get => $"{ValidFrom:yyyyMMdd}_{ValidUntil:yyyyMMdd}_{IndividualsId}_{ProductLocatorValue}";
            set { }
        }
        [IdocProperty("product_hierarchy")]
        public string ProductLocatorValue
        {
            get => _productLocatorValue;
            // Clearing the cached locator makes the next ProductLocator read rebuild it from the
            // new value.
            set { _productLocatorValue = value; _productLocator = null; }
        }

        /// <summary>
        /// Excluded from the table and from data-contract serialization, so only
        /// ProductLocatorValue is persisted.
        /// </summary>
        [Ignore, IgnoreDataMember]
        public ProductLocator ProductLocator
        {
            get
            {
                if (_productLocator == null)
                {
                    _productLocator = new ProductLocator(_productLocatorValue);
                }
                return _productLocator;
            }
        }
        public override string LinkId => ProductLocatorValue;
        [Ignore]
        [IdocProperty("discount")]
        public string BackendDiscountValue => Tiers != null && Tiers.Any()
            ? Tiers.FirstOrDefault().Discount.ToString("N2", CultureInfo.CurrentCulture)
            : string.Empty;
        [IdocProperty("type")]
        public string Type
        {
            get
            {
                // Both delete statuses map to "delete", and any other status yields null.
                switch (SyncStatus)
                {
                    case SynchronizationStatus.Inserted:
                        return "insert";
                    case SynchronizationStatus.Updated:
                        return "update";
                    case SynchronizationStatus.DeleteAfterOk:
                        return "delete";
                    case SynchronizationStatus.DeleteAfterUpdate:
                        return "delete";
                    default:
                        return null;
                }
            }
        }
        [Ignore]
        public override DiscountKind Kind => DiscountKind.Percental;
    }

    internal static class PercentalDiscountExtensions
    {
        public static PercentalDiscount FirstWithKinds(this IEnumerable<PercentalDiscount> list, CustomerTreeMemberKind individualsKind,
            ProductTreeMemberKind productKind)
        {
            // Reads ProductLocator on each candidate, which builds and caches it. Of the discounts
            // matching both kinds, the one with the latest ValidFrom is returned, or null if none
            // match.
            return list.Where(discount => discount.IndividualsKind == individualsKind && discount.ProductLocator.Kind == productKind).OrderBy(discount => discount.ValidFrom).LastOrDefault();
        }

        public static async System.Threading.Tasks.Task LoadTiers(this IEnumerable<PercentalDiscount> list,
            Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection connection,
            System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            foreach (var discount in list)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    // Breaking stops before the remaining discounts, whose Tiers stay as they
                    // were.
                    break;
                }
                await discount.LoadTiers(connection, cancellationToken);
            }
        }

        public static async System.Threading.Tasks.Task LoadTiers(this PercentalDiscount discount,
            Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection connection,
            System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            var allTiers = await connection.GetTable<PercentalDiscountTier>(item => item.DiscountId == discount.ConditionNumber, cancellationToken: cancellationToken);

            var filteredTiers = new List<PercentalDiscountTier>();
            // Groups keep the order in which values first appear, so tiers are not sorted here and
            // GetDiscount sorts them itself. Taking the first of each group drops duplicate
            // thresholds, and tiers with a null minimum share one group.
            var grouped = allTiers.GroupBy(item => item.MinSummedPriceValue);
            foreach (var group in grouped)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    // Returning here leaves Tiers unchanged for this discount.
                    return;
                }
                var first = group.FirstOrDefault();
                if (first != null)
                    filteredTiers.Add(first);
            }
            
            discount.Tiers = filteredTiers;
        }

        /// <summary>
        /// Walks Tiers in ascending order of minimum total; the last tier whose minimum is not
        /// above total wins. Example: tiers 0→2, 500→5, 1000→8 with total 700 give 5. A null
        /// minimum never compares greater, so such a tier always matches. Returns null on
        /// cancellation, null Tiers or no matching tier.
        /// </summary>
        public static decimal? GetDiscount(this PercentalDiscount discount, Money total, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            if (discount.Tiers == null) return null;

            decimal? lastDiscount = null;
            // Sorting is needed here because LoadTiers stores tiers unsorted; null minimums sort
            // first.
            foreach (var tier in discount.Tiers.OrderBy(item => item.MinSummedPriceValue))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    Prinonor.Common.Debugging.Logger.Info("cancelled");
                    return null;
                }
                var minTotal = tier.MinSummedPriceValue;
                var currentTotal = total.Amount;
                if (minTotal > currentTotal) return lastDiscount;
                lastDiscount = tier.Discount;
            }

            return lastDiscount;
        }
    }
}
