/*
 * Opens the order detail view for an order id passed as the command parameter, without the type
 * and status checks that ShowOrderCommand makes.
 */
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Orders
{
    public class ShowOrderDetailFromBillViewCommand : ViewDispatchingCommand<string>
    {
        public ShowOrderDetailFromBillViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }


        public override void Execute(string orderId)
        {
            ShowViewmodelByOrderId(orderId);
        }

        /// <summary>
        /// Only wraps the id in OrderDetailViewModel.Parameter; a null or empty id is passed on as
        /// it is.
        /// </summary>
        private void ShowViewmodelByOrderId(string orderId)
        {
            NavigateTo<OrderDetailViewModel, OrderDetailViewModel.Parameter>(new OrderDetailViewModel.Parameter()
            {
                OrderId = orderId
            });
        }
    }
}
