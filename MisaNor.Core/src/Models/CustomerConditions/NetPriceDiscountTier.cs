/*
 * A quantity tier of a net-price condition, linked to its discount by DiscountId, giving the price
 * that applies from MinItemCount items upward.
 */
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.CustomerConditions
{
    [Table("discounttiers_netprice")]
    public class NetPriceDiscountTier
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        [ForeignKey(typeof(NetPriceDiscount))]
        public string DiscountId { get; set; }
        public int MinItemCount { get; set; }
        [Ignore]
        public Money Price { get; set; }
        /// <summary>
        /// Price itself is not stored; this decimal column carries it, and reading it back always
        /// wraps the amount as euros.
        /// </summary>
        public decimal PriceValue { get { return Price.Amount; } set { Price = Money.Euro(value); } }

        public NetPriceDiscountTier() { }

        public NetPriceDiscountTier(decimal priceValue)
        {
            PriceValue = priceValue;
        }

        public NetPriceDiscountTier(int minItemCount, decimal priceValue)
        {
            MinItemCount = minItemCount;
            PriceValue = priceValue;
        }
    }
}
