/*
 * Opens a conditions view for a customer and optionally a product. Execute picks the view from the
 * customer ID: without one it shows the customer group conditions view, with one the customer
 * conditions view; both receive the same configuration.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.CustomerConditions;
using Prinonor.Common.MvvmCross;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.CustomerConditions
{
    public class ShowCustomerConditionsViewCommand : ViewDispatchingCommand
    {
        public ShowCustomerConditionsViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher) { }


        /// <summary>
        /// Only the customer's Id is kept, through the string overload.
        /// </summary>
        public ShowCustomerConditionsViewCommand ForCustomer(Customer customer) => ForCustomer(customer.Id);

        public ShowCustomerConditionsViewCommand ForCustomer(string customerId)
        {
            _config.CustomerId = customerId;
            return this;
        }

        public ShowCustomerConditionsViewCommand ForProduct(string productId)
        {
            _config.ProductId = productId;
            return this;
        }

        public override void Execute(object parameter)
        {
            // Whitespace counts as no customer, so a blank ID also leads to the group conditions
            // view.
            if (string.IsNullOrWhiteSpace(_config.CustomerId))
                ShowViewModel<CustomerGroupConditionsViewModel>(_config);
            else ShowViewModel<CustomerConditionsViewModel>(_config);
        }


        private readonly BaseConditionsViewModel.Configuration _config = new BaseConditionsViewModel.Configuration();
    }
}
