/*
 * Shows the conditions of customer groups on top of the shared conditions base class. Init loads
 * the customers and then the conditions. A click on a customer item switches the selection at
 * once, or first asks to discard the changes when unsaved data exists. ChangeCustomer toggles the
 * selection. ToggleOpenCloseCustomer flips a header, updates visibility and scrolls after a short
 * wait.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.CustomerConditions
{
    public class CustomerGroupConditionsViewModel : BaseConditionsViewModel
    {
        #region Constructor 

        public CustomerGroupConditionsViewModel(
            IPopupCreator popupCreator,
            IUserService userService,
            ICustomerConditionService customerConditionService,
            ICustomerService customerService,
            ISynchronizationService synchronizationService,
            IProductService productService,
            IMvxNavigationService navigationService) :
            base(popupCreator, userService, customerConditionService, customerService, synchronizationService, productService, navigationService)
        {
            CustomerGroupsLoading = true;
        }

        /// <summary>
        /// Declared with new, so it hides the base Init; a call through a base-typed reference runs
        /// the base method instead.
        /// </summary>
        public new async void Init(Configuration config)
        {
            base.Init(config);
            ConditionsLoading = true;
            await LoadCustomers();
            await ReloadConditions();
        }

        #endregion

        #region Methods

        public void CustomerItemClicked(ConditionWrapper<ICustomerTreeMember> item)
        {
            if (item == null) return;
            // With unsaved changes, ChangeCustomer runs only through the popup callback.
            if (DataHasChanged)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Es liegen ungespeicherte Änderungen vor. Durch den Wechsel werden die Änderungen verworfen. Fortfahren?", "Ja, Änderungen verwerfen", "Nein, Änderungen nicht verwerfen", () => ChangeCustomer(item)));
            }
            else
            {
                ChangeCustomer(item);
            }
        }
        public override void ChangeCustomer(ConditionWrapper<ICustomerTreeMember> item)
        {
            // Clears the flag because the pending changes are discarded.
            DataHasChanged = false;
            SelectItem(item, SelectedCustomer);

            // _reloadConditions is true only for the duration of this assignment. Clicking the
            // item that is already selected deselects it by setting null.
            _reloadConditions = true;
            SelectedCustomer = (SelectedCustomer == item) ? null : item;
            _reloadConditions = false;
        }

        public override async void ToggleOpenCloseCustomer(ConditionHeader<ICustomerTreeMember> customer)
        {
            if (customer == null)
            {
                Logger.Log("customer == null");
                return;
            }

            // Flips the header's state before the visibility of the customers is recomputed.
            customer.IsOpen = !customer.IsOpen;

            ChangeCustomerVisibility();
            // Waits 300 ms after the visibility change before calling CustomerScroll.
            await Task.Delay(300);

            CustomerScroll();
        }

        #endregion

    }
}
