/*
 * Opens the customer management view. A flag set with OnlyWithoutTourAllocations is passed to it
 * so the view shows only customers without a tour allocation.
 */
using Prinonor.Common.MvvmCross;
using MvvmCross.Views;
using MisaNor.Core.ViewModels.Customers;

namespace MisaNor.Core.Commands.Customers
{
    public class ShowCustomerManagementViewCommand : ViewDispatchingCommand
    {
        /// <summary>
        /// False unless set; the command never resets it, so once set it applies to every later
        /// Execute on this instance.
        /// </summary>
        public bool OnlyWithout { get; set; }

        public ShowCustomerManagementViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher) { }


        public ShowCustomerManagementViewCommand OnlyWithoutTourAllocations()
        {
            OnlyWithout = true;
            return this;
        }

        public override void Execute(object parameter)
        {
            // The Execute parameter is ignored; only the flag is sent to the view.
            NavigateTo<CustomerManagementViewModel, 
                CustomerManagementViewModel.Parameter>
                (new CustomerManagementViewModel.Parameter()
                {
                    OnlyCustomerWithoutTourAllocation = OnlyWithout
                });
        }
    }
}
