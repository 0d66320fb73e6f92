/*
 * Three filters select orders by SyncStatus: Ok for one, Inserted or Updated for another, Pending
 * for the third. Each list overload returns a new list of matching items. Each per-item overload
 * returns the exact negation of that match, so true means the item is excluded.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;

namespace MisaNor.Core.Filter.OrderManagement.OrderStatus
{
    public class DeliveredOrderFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Abgeschlossen, Rechnung gestellt";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item.SyncStatus == SynchronizationStatus.Ok).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            return item.SyncStatus != SynchronizationStatus.Ok;
        }
    }

    public class OpenOrderFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Auftrag angelegt, noch änderbar";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            // Both Inserted and Updated count as matches; any other status, including Ok and
            // Pending, is excluded.
            return orderlist.Where(item => item.SyncStatus == SynchronizationStatus.Inserted ||
                                                    item.SyncStatus == SynchronizationStatus.Updated).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            // True only when the status is neither Inserted nor Updated, the negation of the list
            // predicate.
            return item.SyncStatus != SynchronizationStatus.Inserted &&
                   item.SyncStatus != SynchronizationStatus.Updated;
        }
    }

    public class PendingOrderFilter : BaseFilter<BaseOrder>
    {
        public override string Name => "Auftrag übermittelt, nicht änderbar";

        public override List<BaseOrder> Filter(List<BaseOrder> orderlist)
        {
            return orderlist.Where(item => item.SyncStatus == SynchronizationStatus.Pending).ToList();
        }

        public override bool Filter(BaseOrder item)
        {
            return item.SyncStatus != SynchronizationStatus.Pending;
        }
    }
}
