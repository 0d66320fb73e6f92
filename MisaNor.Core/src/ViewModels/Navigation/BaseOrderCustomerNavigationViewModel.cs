/*
 * Extends the customer-navigation base with access to the regular and seminar order services. A
 * page can use it to clear the current order, check whether the basket is empty, and keep the
 * current order's customer in step with the loaded customer. The navigation parameter is stored in
 * Prepare for the page to read later.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Navigation
{
    public class BaseOrderCustomerNavigationViewModel : BaseCustomerNavigationViewModel, IMvxViewModel<BaseOrderCustomerNavigationViewModel.Parameter>
    {
        protected readonly IOrderService OrderService;
        protected readonly ISeminarOrderService SeminarOrderService;

        /// <summary>
        /// Löscht den aktuellen Auftrag.
        /// </summary>
        public async Task DeleteCurrentOrder(bool isSeminar = false)
        {
            // The flag picks which service's current order is cleared; both calls pass true.
            if(!isSeminar)
            {
                await this.OrderService.ClearCurrentOrder(true);
            }
            else
            {
                await SeminarOrderService.ClearCurrentSeminarOrder(true);                
            }            
        }

        /// <summary>
        /// Prüft ob der Einkaufswagen vom Auftrag leer ist.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool IsShoppingBasketEmpty(bool isSeminar = false)
        {
            // The flag chooses the service in the same way as in DeleteCurrentOrder, and null is
            // passed to either check.
            return isSeminar ? SeminarOrderService.IsSeminarShoppingBasketEmpty(null) : OrderService.IsShoppingBasketEmpty(null);
        }

        public event EventHandler ShowChooseCustomerDialog;
        /// <summary>
        /// Starts as an empty Parameter so the field is not null before Prepare runs.
        /// </summary>
        public BaseOrderCustomerNavigationViewModel.Parameter NavigationParameter = new BaseOrderCustomerNavigationViewModel.Parameter();

        public class Parameter
        {
            /// <summary>
            /// Only CustomerId can be set from outside this assembly; the other values have
            /// internal setters.
            /// </summary>
            public string CustomerId { set; get; }
            public string OrderId { internal set; get; }
            public int ReportId { internal set; get; }
            public int SingleReportId { internal set; get; }
        }

        public BaseOrderCustomerNavigationViewModel(ICustomerService customerService, IOrderService orderService, IPopupCreator popupCreator,  IUserService userService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(customerService, popupCreator, userService, navigationService)
        {
            OrderService = orderService;
            SeminarOrderService = seminarOrderService;
        }

        protected async override Task LoadCustomer(string id)
        {
            try
            {
                await base.LoadCustomer(id);
                // Runs after the base load so MainCustomer reflects the customer just loaded. If
                // either step throws, the error is logged and swallowed, and when the base load
                // fails the order customer is not updated.
                await OrderService.ChangeCurrentOrderCustomer(id, MainCustomer);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
            }
        }

        public async Task RaiseShowCustomerDialog()
        {
            IsMandatoryLoading = true;
            IsMandatoryLoading = false;
            // Only handlers subscribed at the moment of the call receive the event; with no
            // subscribers, nothing happens.
            ShowChooseCustomerDialog?.Invoke(this, EventArgs.Empty);
        }

        public void Prepare(Parameter parameter)
        {
            // Replaces the default parameter with the one given, including null if null is passed.
            NavigationParameter = parameter;
        }
    }
}
