/*
 * Base for seminar-related cart lines stored with sqlite-net, keyed by an auto-increment id and
 * linked to an OrderSeminar and a Seminar article. Money values are left out of the table and
 * persisted through decimal twins that always rebuild them in euros. TotalMoney and
 * ShowDiscountInfos derive display values from the IgnoreConditions flag.
 */
using MisaNor.Core.Models.CustomerConditions;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    public abstract class BaseShoppingCartItemSeminar:IIdentifiable<int?>
    {
        /// <summary>
        /// This stays null until sqlite-net inserts the row and assigns the generated key.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }
        

        public int Amount { get; set; }
        public bool Booked { get; set; }

        [Ignore]
        public IDiscount Discount { get; set; }

        [Ignore]
        public decimal PercentalDiscount { get; set; }

        public decimal? ManualPercentalDiscount { get; set; }

        [Ignore]
        public Money NetPrice { get; set; }

        [Ignore]
        public Money ManualNetPrice { get; set; }
        public decimal ManualNetPriceValue
        {
            get => ManualNetPrice.Amount;
            set => ManualNetPrice = Money.Euro(value);
        }

        [Ignore]
        public Money GrossPrice { get; set; }
        public decimal GrossPriceValue
        {
            get => GrossPrice.Amount;
            set => GrossPrice = Money.Euro(value);
        }


        [ForeignKey(typeof(OrderSeminar))]
        public string OrderId { set; get; }

        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public OrderSeminar Order { set; get; }

        [ForeignKey(typeof(Articles.Seminar))]
        public string SeminarId { set; get; }

        [OneToOne]
        public Articles.Seminar Seminar { set; get; }

        public bool IgnoreConditions { get; set; }

        /// <summary>
        /// True only when conditions are bypassed and a manual percentage is set to a value other
        /// than zero.
        /// </summary>
        [Ignore]
        public bool ShowDiscountInfos => (IgnoreConditions && ManualPercentalDiscount.HasValue && ManualPercentalDiscount.Value != 0);

        /// <summary>
        /// When conditions are bypassed, the manual net price is the whole total and Amount is not
        /// applied. Otherwise, a gross price of 50 EUR with Amount 3 gives 150 EUR.
        /// </summary>
        [Ignore]
        public Money TotalMoney => IgnoreConditions ? ManualNetPrice : Money.Multiply(GrossPrice, Amount);
    }
}
