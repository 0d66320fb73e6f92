/*
 * Opens the bill management view with a configuration object that chaining calls fill with a bill
 * id and a customer id.
 */
using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;

namespace MisaNor.Core.Commands.Orders
{
    public class ShowBillManagementViewCommand : ViewDispatchingCommand
    {
        /// <summary>
        /// One Configuration per command instance; the With calls change it and Execute passes this
        /// same object, so values set earlier remain for later executions.
        /// </summary>
        private readonly BillManagementViewModel.Configuration _config = new BillManagementViewModel.Configuration();


        public ShowBillManagementViewCommand WithBillId(string billId)
        {
            _config.BillId = billId;
            return this;
        }

        public ShowBillManagementViewCommand WithCustomerId(string customerId)
        {
            _config.CustomerId = customerId;
            return this;
        }

        public override void Execute(object parameter)
        {
            ShowViewModel<BillManagementViewModel>(_config);
        }
    }
}
