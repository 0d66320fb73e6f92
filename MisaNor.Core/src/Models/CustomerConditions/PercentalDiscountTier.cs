/*
 * A total-value tier of a percentage condition, linked by DiscountId, giving the discount that
 * applies once the summed price reaches MinSummedPrice. A null minimum sets no threshold.
 */
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.CustomerConditions
{
    [Table("discounttiers_percental")]
    public class PercentalDiscountTier
    {
        public PercentalDiscountTier() { }

        public PercentalDiscountTier(decimal discount)
        {
            Discount = discount;
        }

        public PercentalDiscountTier(Money minSummedPrice, decimal discount)
        {
            MinSummedPrice = minSummedPrice;
            Discount = discount;
        }

        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        [ForeignKey(typeof(PercentalDiscount))]
        public string DiscountId { get; set; }
        [Ignore]
        public Money? MinSummedPrice { get; set; }
        public decimal? MinSummedPriceValue
        {
            get => MinSummedPrice?.Amount;
            // Only this nullable decimal is stored. A null value round-trips as a null Money, and
            // any other value is read back as euros.
            set { MinSummedPrice = !value.HasValue ? (Money?)null : Money.Euro(value.Value); }
        }
        public decimal Discount { get; set; }
    }
}
