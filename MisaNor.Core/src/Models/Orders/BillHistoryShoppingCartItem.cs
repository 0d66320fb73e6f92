/*
 * Stores a line of a past bill in the article_history table. It reuses the base cart item and adds
 * euro totals that are persisted as decimals.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using Prinonor.Common.ObjectModel;
using NodaMoney;
using MisaNor.Core.Models.Articles;

namespace MisaNor.Core.Models.Orders
{
    [Table("article_history")]
    public class BillHistoryShoppingCartItem : BaseShoppingCartItem
    {
        [ForeignKey(typeof(Bill))]
        public string BillId { get; set; }
        [ManyToOne]
        public Bill Bill { set; get; }

        [Ignore]
        public Money Total { get; set; }
        public decimal TotalValue
        {
            get => Total.Amount;
            set => Total = Money.Euro(value);
        }

        [Ignore]
        public Money NetTotal { get; set; }
        public decimal NetTotalValue
        {
            get => NetTotal.Amount;
            set => NetTotal = Money.Euro(value);
        }

        
        /// <summary>
        /// Keys each row by its bill, so Id becomes BillId and ArticleId joined by an underscore,
        /// for example "B7_X9".
        /// </summary>
        [Ignore]
        public override string LinkId => BillId;
    }
}
