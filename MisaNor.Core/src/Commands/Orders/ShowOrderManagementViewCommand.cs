using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Orders
{
    /// <summary>
    /// Opens the order list. Calling OnlyOpenOrders sets the ShowOnlyOpenOrders property and
    /// returns the command for chaining; the list then shows only the open orders.
    /// </summary>
    public class ShowOrderManagementViewCommand : ViewDispatchingCommand
    {
        public bool ShowOnlyOpenOrders { get; set; }

        public ShowOrderManagementViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }

        public ShowOrderManagementViewCommand OnlyOpenOrders()
        {
            ShowOnlyOpenOrders = true;
            return this;
        }

        public override void Execute(object parameter)
        {
            NavigateTo<OrderManagementViewModel, OrderManagementViewModel.Parameter>(new OrderManagementViewModel.Parameter { OnlyOpenOrders = ShowOnlyOpenOrders });
        }
    }
}
