/*
 * Base view model for a navigation menu that shows the current customer, held through the
 * inherited CustomerAssortment and MainCustomer. A customer id reaches LoadCustomer from Init,
 * from the choose-customer command or from the saved state bundle, and LoadCustomer fetches the
 * assortment from CustomerService. The override of RaiseCustomerAssortmentChanged re-announces the
 * derived CustomerChoosen, CustomerId and CustomerName so bound views refresh them together.
 * SaveStateToBundle stores the id that ReloadFromBundle later loads again, but only while
 * ReloadCustomer is true. The remaining commands open details, order history or conditions for
 * MainCustomer.Id.
 */
using System.Windows.Input;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MisaNor.Core.Commands.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.CustomerConditions;

using MisaNor.Core.ViewModels.Customers;
using MvvmCross.Navigation;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.CustomerConditions;
using Prinonor.Common.MvvmCross;

namespace MisaNor.Core.ViewModels.Navigation
{
    /// <summary>
    /// ViewModel für das Navigationsmenü, mit Anzeige von Kundeninformationen.
    /// </summary>
    public class BaseCustomerNavigationViewModel : CustomerAssortmentAwareViewModel
    {
        /// <summary>
        /// Bundle key shared by SaveStateToBundle and ReloadFromBundle; both must use the same
        /// string, or the restored state finds no customer.
        /// </summary>
        private const string KeyCustomerId = "customerId";

        protected readonly ICustomerService CustomerService;

        /// <summary>
        /// Calls the base first, then notifies the three properties derived from the assortment and
        /// MainCustomer so bindings re-read them.
        /// </summary>
        protected override void RaiseCustomerAssortmentChanged()
        {
            base.RaiseCustomerAssortmentChanged();
            RaisePropertyChanged(() => CustomerChoosen);
            RaisePropertyChanged(() => CustomerId);
            RaisePropertyChanged(() => CustomerName);
        }

        public bool CustomerChoosen
        {
            // False after LoadCustomer received a null or empty id, because that path sets the
            // assortment to null.
            get { return CustomerAssortment != null; }
        }

        /// <summary>
        /// Gibt die Kundennummer des Kunden zurück
        /// </summary>
        public string CustomerId
        {
            // Returns null rather than throwing while no main customer is set, so a bound label
            // simply shows nothing.
            get { return MainCustomer == null ? null : MainCustomer.Id; }
        }

        /// <summary>
        /// Gibt den Kundennamen zurück
        /// </summary>

        public string CustomerName        
        {
            get { return MainCustomer == null ? null : MainCustomer.Name; }
        }

        /// <summary>
        /// Zeigt die Seite mit den Kundendetails an
        /// </summary>
        private MvxCommand _showCustomerDetailsCommand;

        public ICommand ShowCustomerDetailsCommand
        {
            // Creates the command on first access and caches it in the field, so every binding
            // gets the same instance.
            get { return _showCustomerDetailsCommand = _showCustomerDetailsCommand ?? new MvxCommand(ShowCustomerDetails); }
        }

        private void ShowCustomerDetails()
        {
            // The command is built through the IoC container so its constructor dependencies are
            // injected, then executed with the customer number.
            Mvx.IoCProvider.IoCConstruct<ShowCustomerDetailViewCommand>().Execute(MainCustomer.Id);
        }

        /// <summary>
        /// Zeigt die Historie des Kunden an
        /// </summary>
        private MvxCommand _showCustomerHistoryCommand;

        public ICommand ShowCustomerHistoryCommand
        {
            get { return _showCustomerHistoryCommand = _showCustomerHistoryCommand ?? new MvxCommand(DoShowCustomerHistoryCommand); }
        }

        private void DoShowCustomerHistoryCommand()
        {
            // Opens order management filtered to this customer's id.
            NavigateTo<OrderManagementViewModel, OrderManagementViewModel.Parameter>(new OrderManagementViewModel.Parameter
            {
                CustomerId = MainCustomer.Id,
            });
        }

        /// <summary>
        /// Zeigt die Seite mit den Kundenkonditionen an
        /// </summary>
        private MvxCommand _showCustomerConditionsCommand;

        public ICommand ShowCustomerConditionsCommand
        {
            get { return _showCustomerConditionsCommand = _showCustomerConditionsCommand ?? new MvxCommand(DoShowCustomerConditionsCommand); }
        }

        private void DoShowCustomerConditionsCommand()
        {
            // The fluent builder needs the customer set through ForCustomer before Execute is
            // called.
            MisaNor.Core.Commands.Command.Create<ShowCustomerConditionsViewCommand>().ForCustomer(MainCustomer.Id).Execute();
        }

        /// <summary>
        /// Comamnd zum zuordnen der Kundennummer.
        /// </summary>
        private MvxCommand<string> _chooseCustomerCommand;

        /// <param name="customerId">Die Kundennummer vom aufrufenden Control</param>
        public ICommand CustomerChoosenCommand
        {
            get { return _chooseCustomerCommand = _chooseCustomerCommand ?? new MvxCommand<string>(DoCustomerChoosenCommand); }
        }

        private async void DoCustomerChoosenCommand(string customerId)
        {
            // LoadCustomer catches and logs exceptions thrown inside its try block, so this async
            // void handler does not surface service failures.
            await LoadCustomer(customerId);
        }

        /// <summary>
        /// ICommand event when customer button pressed
        /// </summary>
        private MvxCommand _customerButtonClickedCommand;

        public ICommand CustomerButtonClickedCommand
        {
            get { return _customerButtonClickedCommand = _customerButtonClickedCommand ?? new MvxCommand(DoCustomerButtonClickedCommand); }
        }

        private void DoCustomerButtonClickedCommand()
        {
            if (CustomerChoosen == false)
            {
            }
        }

        /// <summary>
        /// Lets subclasses stop ReloadFromBundle from restoring the customer; the constructor sets
        /// it to true.
        /// </summary>
        protected bool ReloadCustomer { get; set; }

        public BaseCustomerNavigationViewModel(ICustomerService customerService, IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            CustomerService = customerService;
            ReloadCustomer = true;
        }

        /// <summary>
        /// Only customerId is read here; a null or empty id skips loading and keeps whatever
        /// customer is already set.
        /// </summary>
        public virtual async void Init(string customerId, int reportId, int singleReportId)
        {
            if (!string.IsNullOrEmpty(customerId))
                await LoadCustomer(customerId);
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            // Writes null when no customer is loaded; the base state is saved after this entry.
            bundle.Data.Add(KeyCustomerId, CustomerId);
            base.SaveStateToBundle(bundle);
        }

        protected override async void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            // The initial value is replaced by TryGetValue whether or not the key exists.
            string customerId = "";

            if (ReloadCustomer)
            {
                // A missing key leaves the customer untouched, while a stored null or empty id
                // reaches LoadCustomer and clears the assortment.
                if (state.Data.TryGetValue(KeyCustomerId, out customerId))
                {
                    await LoadCustomer(customerId);
                }
            }
        }

        /// <param name="id">Die Kundennummer</param>
        protected virtual async Task LoadCustomer(string id)
        {
            try
            {
                // A null or empty id clears the assortment without calling the service; otherwise
                // the awaited service result is assigned.
                CustomerAssortment = string.IsNullOrEmpty(id) ? null : await CustomerService.GetCustomerAssortmentByCustomerId(id);
            }
            catch (Exception e)
            {
                // Only the message is logged, and the previous assortment stays in place.
                Logger.Log(e.Message);
            }
        }
    }
}
