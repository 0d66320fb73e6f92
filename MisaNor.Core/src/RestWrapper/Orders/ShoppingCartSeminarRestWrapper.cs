/*
 * Holds one incoming seminar cart position in the same shape as ShoppingCartRestWrapper, with Base
 * constrained to BaseShoppingCartItemSeminar, plus the quantity and the article, condition and
 * payment segments mapped by IdocProperty.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Orders;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    [SynchronizableIgnore]
    public class ShoppingCartSeminarRestWrapper<T> where T : BaseShoppingCartItemSeminar
    {
        /// <summary>
        /// When SQLite maps this type, Ignore keeps Base and the segment lists out of the columns,
        /// leaving Amount as the mapped value.
        /// </summary>
        [IdocProperty(null, true)]
        [Ignore]
        public T Base { get; set; }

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
