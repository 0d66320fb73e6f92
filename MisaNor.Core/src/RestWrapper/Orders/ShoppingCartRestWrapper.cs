/*
 * Holds one incoming cart position as mapped by IdocProperty attributes: the target cart item in
 * Base, the quantity, and the article, condition and payment segments that BaseShoppingCartWrapper
 * copies onto Base before saving.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Orders;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    [SynchronizableIgnore]
    public class ShoppingCartRestWrapper<T> where T : BaseShoppingCartItem
    {
        [IdocProperty(null, true)]
        [Ignore]
        public T Base { get; set; }

        /// <summary>
        /// Quantity that divides condition totals into unit prices and fills the free or fee-based
        /// amount of Base.
        /// </summary>
        [IdocProperty("MENGE")]
        [MaxLength(15)]
        public decimal Amount { get; set; }

        [Ignore]
        [IdocProperty("E1EDP19", true)]
        public List<ShoppingCartArticleRestWrapper> ArticleRestWrappers { get; set; }

        [Ignore]
        [IdocProperty("E1EDP05", true)]
        public List<ConditionWrapper> Conditions { get; set; }

        [Ignore]
        [IdocProperty("E1EDP26", true)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public List<ShoppingCartPaymentWrapper> ShoppingCartPaymentWrappers { get; set; }
    }
}
