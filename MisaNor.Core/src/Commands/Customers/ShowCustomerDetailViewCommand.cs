/*
 * Opens the customer detail view for the customer ID passed to Execute, wrapping it in the view
 * model's Parameter object.
 */
using MisaNor.Core.ViewModels.Customers;
using Prinonor.Common.MvvmCross;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Customers
{
    public class ShowCustomerDetailViewCommand : ViewDispatchingCommand<string>
    {
        public ShowCustomerDetailViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher) { }


        public override void Execute(string customerId) => ShowViewModelByCustomerId(customerId);


        /// <summary>
        /// The ID is passed on unchanged; a null or empty ID is not checked here.
        /// </summary>
        private void ShowViewModelByCustomerId(string customerId)
        {
            NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter { CustomerId = customerId });
        }
    }
}
