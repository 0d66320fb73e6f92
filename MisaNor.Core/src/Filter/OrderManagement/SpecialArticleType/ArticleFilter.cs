/*
 * Separates order items by runtime type. The article filter keeps items that are not Order, and
 * its per-item overload returns true for those same items. The seminar filter keeps OrderSeminar
 * items, and its per-item overload returns true for everything else.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Filter.OrderManagement.SpecialArticleType
{
    public class ArticleFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Artikel";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            // The "is" test also matches subclasses of Order, so any Order-derived item is
            // dropped.
            return orderlist.Where(item => !(item is Order)).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            return !(item is Order);
        }
    }

    /// <summary>
    /// The list overload keeps only OrderSeminar items.
    /// </summary>
    public class SeminarFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Seminar";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item is OrderSeminar).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            return !(item is OrderSeminar);
        }
    }
}
