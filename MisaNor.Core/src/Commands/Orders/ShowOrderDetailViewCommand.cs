/*
 * Opens the edit view for an order id, choosing between the order editor and the seminar editor by
 * an indication flavor set beforehand with a chaining call.
 */
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Seminars;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Orders
{
    public class ShowOrderDetailViewCommand : ViewDispatchingCommand<string>
    {
        /// <summary>
        /// Defaults to OpenOrder, so without ForIndicationFlavor the order edit view is used.
        /// </summary>
        IndicationFlavor _indicationFlavor = IndicationFlavor.OpenOrder;

        public ShowOrderDetailViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }

        public ShowOrderDetailViewCommand ForIndicationFlavor(IndicationFlavor flavor)
        {
            _indicationFlavor = flavor;
            return this;
        }

        public override void Execute(string orderId)
        {
            ShowViewmodelByOrderId(orderId);
        }

        private void ShowViewmodelByOrderId(string orderId)
        {
            // Any other flavor, such as OpenSeminarOrder, goes to the seminar editor; the order
            // editor receives the bare id string through ShowViewModel rather than a typed
            // parameter.
            if (_indicationFlavor == IndicationFlavor.OpenOrder)
            {
                ShowViewModel<UpdateOrderViewModel>(orderId);
            }
            else
            {
                NavigateTo<UpdateSeminarViewModel, UpdateSeminarViewModel.Parameter>(new UpdateSeminarViewModel.Parameter()
                {
                    OrderId = orderId
                });
            }

        }
    }
}
