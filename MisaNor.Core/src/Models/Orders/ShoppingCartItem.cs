/*
 * A cart line of an order. LinkId is OrderId, so its key is OrderId and ArticleId joined by an
 * underscore. It adds nullable discount values.
 */
using SQLite;

namespace MisaNor.Core.Models.Orders
{
    [Table("shoppingcart_items")]
    public class ShoppingCartItem : BaseShoppingCartItem
    {
        [Ignore]
        public override string LinkId => OrderId;

        public decimal? PercentalDiscountValue { get; set; }
        public decimal? NetDiscountValue { get; set; }

    }
}
