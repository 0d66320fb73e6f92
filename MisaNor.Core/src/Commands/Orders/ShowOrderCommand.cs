/*
 * Chooses the view for an order from its concrete type and synchronization status. Orders and
 * seminar orders that are Pending or Ok open a detail view, while Inserted ones open the matching
 * edit view. Any other status, and any object that is neither Order nor OrderSeminar, including
 * null, leads to no navigation.
 */
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Seminars;
using Prinonor.Common;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;

namespace MisaNor.Core.Commands.Orders
{
    public class ShowOrderCommand : ViewDispatchingCommand<BaseOrder>
    {
        public override void Execute(BaseOrder order)
        {
            // Tested before OrderSeminar, so an object that passes both type checks takes this
            // branch.
            if (order is Order)
            {
                if (order.SyncStatus == SynchronizationStatus.Pending ||
                    order.SyncStatus == SynchronizationStatus.Ok)
                {
                    NavigateTo<OrderDetailViewModel, OrderDetailViewModel.Parameter>(new OrderDetailViewModel.Parameter()
                    {
                        OrderId = order.Id
                    });
                }

                // Inserted orders go to UpdateOrderViewModel instead; the status checks exclude
                // each other, so at most one navigation happens.
                if (order.SyncStatus == SynchronizationStatus.Inserted)
                {
                    NavigateTo<UpdateOrderViewModel, UpdateOrderViewModel.Parameter>(new UpdateOrderViewModel.Parameter()
                    {
                        OrderId = order.Id
                    });
                }
            }
            else if (order is OrderSeminar)
            {
                if (order.SyncStatus == SynchronizationStatus.Inserted)
                {
                    NavigateTo<UpdateSeminarViewModel, UpdateSeminarViewModel.Parameter>(new UpdateSeminarViewModel.Parameter()
                    {
                        OrderId = order.Id
                    });
                }
                if (order.SyncStatus == SynchronizationStatus.Pending ||
                    order.SyncStatus == SynchronizationStatus.Ok)
                {
                    NavigateTo<SeminarDetailViewModel, SeminarDetailViewModel.Parameter>(new SeminarDetailViewModel.Parameter()
                    {
                        OrderId = order.Id
                    });
                }
            }
        }
    }
}
