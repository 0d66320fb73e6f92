/*
 * Selects orders by their OrderType value, one filter for OrderWithoutVisit and one for
 * OrderWithVisit. The list overloads keep matching items of any BaseOrder kind.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Filter.OrderManagement.OrderType
{
    public class OrderWithoutFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Auftrag ohne Besuch";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item.OrderType == Models.Orders.OrderType.OrderWithoutVisit)
                                     .ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // Returns true only for Order instances whose type differs; any other BaseOrder
            // subtype gives false whatever its OrderType.
            return item is Order && item.OrderType != Models.Orders.OrderType.OrderWithoutVisit;
        }
    }

    public class OrderWithVisitFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Auftrag mit Besuch";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item.OrderType == Models.Orders.OrderType.OrderWithVisit).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // Same shape as the other filter: a non-Order item always yields false.
            return item is Order && item.OrderType != Models.Orders.OrderType.OrderWithVisit;
        }
    }
}
