/*
 * Opens the tour management view, optionally narrowed to one customer whose id is set by a
 * chaining call before Execute.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Tours;
using Prinonor.Common.MvvmCross;

namespace MisaNor.Core.Commands.Synchronization
{
    public class ShowTourManagementViewCommand : ViewDispatchingCommand
    {
        private string _customerId;

        public ShowTourManagementViewCommand WithCustomer(Customer customer)
        {
            // A null customer clears the id, as does calling neither setter; the view then gets a
            // null CustomerId.
            _customerId = customer?.Id;
            return this;
        }

        public ShowTourManagementViewCommand WithCustomerId(string customerId)
        {
            _customerId = customerId;
            return this;
        }

        public override void Execute(object parameter)
        {
            NavigateTo<TourManagementViewModel, TourManagementViewModel.CustomerIdParameter>(new TourManagementViewModel.CustomerIdParameter() { CustomerId = _customerId });
        }
    }
}
