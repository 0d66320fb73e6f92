/*
 * Edits an existing seminar order. Initialize loads the order by its id, sets the subtitle, builds
 * the basket from the order through the seminar order service and loads the order's customer;
 * without an id only an error popup is shown. The summary command refreshes the shopping cart and
 * opens the update summary with the order id. The delete command asks for confirmation, deletes
 * the order through the service and closes the view only on success.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class UpdateSeminarViewModel : BaseRecordUpdateSeminarViewModel, IMvxViewModel<UpdateSeminarViewModel.Parameter>
    {
        public UpdateSeminarViewModel(ICustomerService customerService, IOrderService orderService, IPopupCreator popupCreator, IUserService userService, IArticleService articleService, ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, articleService, seminarService, seminarOrderService, navigationService)
        {
        }

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        /// <summary>
        /// Only stores the parameter; the order is loaded in Initialize.
        /// </summary>
        public void Prepare(Parameter parameter) => NavigationParameter = parameter;

        public override async Task Initialize()
        {
            await base.Initialize();

            // A null or whitespace-only id skips all loading and shows an error instead.
            if (NavigationParameter.OrderId != null && NavigationParameter.OrderId.Trim().Length > 0)
            {
                CurrentOrder = await SeminarOrderService.GetSeminarOrderByType<OrderSeminar>(NavigationParameter.OrderId);

                SubTitle = "Auftrag: " + CurrentOrder.Id;

                // The basket is built from the loaded order, so it reflects what the order already
                // contains.
                Basket = await SeminarOrderService.GenerateOrderSeminarTemplateList(CurrentOrder);

                // The customer comes from the order itself.
                await LoadCustomer(CurrentOrder.CustomerId);
            }
            else
            {
                ShowErrorMessage("Fehler", "Es wurde keine Auftragsid übergeben.");
            }
        }

        #region View OrderSummary

        MvxCommand _onUpdateOrderSeminarSummaryViewClickCommand;

        public ICommand OnUpdateOrderSeminarSummaryViewClickCommand
        {
            get
            {
                _onUpdateOrderSeminarSummaryViewClickCommand = _onUpdateOrderSeminarSummaryViewClickCommand ?? new MvxCommand(ShowUpdateOrderSeminarSummaryView);
                return _onUpdateOrderSeminarSummaryViewClickCommand;
            }
        }

        async void ShowUpdateOrderSeminarSummaryView()
        {
            // The refresh is awaited before navigating, and only the order id is passed on, so the
            // summary's ReportId and SingleReportId stay 0.
            await SeminarOrderService.RefreshSeminarShoppingCart(ShoppingCartList, Basket, CurrentOrder);

            await NavigateTo<UpdateSeminarSummaryViewModel, UpdateSeminarSummaryViewModel.Parameter>(new UpdateSeminarSummaryViewModel.Parameter() { OrderId = CurrentOrder.Id});
        }

        #endregion

        /// <summary>
        /// Set in Initialize from the loaded order and read by the summary and delete commands.
        /// </summary>
        protected override OrderSeminar CurrentOrder { get; set; }

        #region Delete Order
        MvxCommand _deleteOrderCommand;

        public ICommand DeleteOrderCommand
        {
            get
            {
                _deleteOrderCommand = _deleteOrderCommand ?? new MvxCommand(AskAndDeleteOrder);
                return _deleteOrderCommand;
            }
        }

        private void AskAndDeleteOrder()
        {
            // Without a loaded order the command only logs a warning and shows nothing.
            if (CurrentOrder == null)
                Prinonor.Common.Debugging.Logger.Log($"IsEditiable=false", Prinonor.Common.Debugging.Severity.Warning);
            else
            {
                string notificationText = string.Format("Soll der Auftrag \"{0}\" wirklich gelöscht werden?", CurrentOrder.Id);

                // "Nein" has no action, so the popup just closes and the order is kept.
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", notificationText, "Ja, löschen", "Nein, nicht löschen", () => DeleteOrder(), null), false);
            }
        }

        private async Task DeleteOrder()
        {
            // The view closes only when the service reports success; otherwise an error popup is
            // shown and the screen stays open.
            if (await SeminarOrderService.DeleteSeminarOrder(CurrentOrder.Id))
            {
                Close(this);
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Auftrag konnte nicht gelöscht werden."), false);
            }
        }
        #endregion

        public class Parameter
        {
            public string OrderId { get; internal set; }
        }
    }
}
