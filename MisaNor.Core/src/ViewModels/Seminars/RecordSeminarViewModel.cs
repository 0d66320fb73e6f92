/*
 * Records a new seminar order. Init may first offer to discard an unfinished seminar basket, loads
 * a customer when an id is given, then InitValues asks the seminar order service to prepare the
 * order and basket and reads the current seminar order back. Setting CurrentOrderType passes the
 * type on to the order service each time. The summary command refreshes the shopping cart before
 * navigating to the summary with the current order id. Cancelling with a non-empty basket asks
 * before clearing the order and closing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class RecordSeminarViewModel : BaseRecordUpdateSeminarViewModel
    {
        public RecordSeminarViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, IArticleService articleService,
            ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, articleService, seminarService, seminarOrderService, navigationService)
        {
            Title = "Seminare";
        }

        #region Not Empty Shopping Cart, Init new Order


        private OrderType _currentOrderType;
        /// <summary>
        /// The setter calls ChangeOrderType before raising the change; that method is async void,
        /// so the service call is not awaited here.
        /// </summary>
        public OrderType CurrentOrderType
        {
            get
            {
                return _currentOrderType;
            }
            set
            {
                _currentOrderType = value;
                ChangeOrderType(value);
                RaisePropertyChanged(() => CurrentOrderType);
            }
        }

        List<Seminar> _seminarList = null;

        public List<Seminar> SeminarList
        {
            get
            {
                return _seminarList;
            }
            set
            {
                _seminarList = value;
                RaisePropertyChanged(() => SeminarList);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this or see its exceptions.
        /// </summary>
        public async void Init(bool newOrderFlag, string customerId)
        {
            // ask, if order should be erased, if articles are already in the order and the user calls a new article order
            if (newOrderFlag && !SeminarOrderService.IsSeminarShoppingBasketEmpty(CurrentOrder))
                ShowNotEmptyBasketMessage();

            // A null, empty or whitespace-only id skips customer loading and goes straight to
            // InitValues.
            if (customerId != null && customerId.Trim().Length > 0)
                await LoadCustomer(customerId);

            await InitValues();
        }

        public async Task InitValues()
        {
            // Both the basket and CurrentOrder come from the seminar order service, so they
            // describe the order that service currently holds.
            Basket = await SeminarOrderService.PrepareOrder(CustomerId, MainCustomer);
            CurrentOrder = SeminarOrderService.GetCurrentOrderSeminar();

            if (Basket != null)
            {
                // If no customer was chosen yet but the stored order already has one, that
                // customer is loaded; otherwise only the articles are loaded.
                if (!CustomerChoosen && SeminarOrderService.GetCurrentOrderSeminar().Customer != null)
                    await LoadCustomer(SeminarOrderService.GetCurrentOrderSeminar().Customer.Id);
                else
                    await LoadArticles();

                // Goes through the setter, so the order service is also told the order's own type.
                CurrentOrderType = CurrentOrder.OrderType;
            }
            else
            {
                // With no basket nothing else is set; an error popup is shown and the failure is
                // logged.
                ShowErrorMessage("Fehler", "Die Bestellung konnte nicht erstellt werden!");
                Prinonor.Common.Debugging.Logger.Log("Basket == null", Prinonor.Common.Debugging.Severity.Error);
            }
        }

        protected override OrderSeminar CurrentOrder { get; set; }

        private void ShowNotEmptyBasketMessage()
        {
            // "Ja" discards the open order and starts a fresh one; "Nein" only writes a debug line
            // and keeps the order.
            PopupCreator.ShowSimplePopup(new PopupOptions("Warnung",
                "Es befindet sich noch eine offene Bestellung in Bearbeitung. Soll diese verworfen werden?", "Ja",
                "Nein", () => ClearCurrentOrder(),
                () => System.Diagnostics.Debug.WriteLine("Ich behalte die aktuelle Bestellung")), true);
        }

        private async void ChangeOrderType(OrderType value)
        {
            await OrderService.ChangeOrderType(value);
        }

        /// <summary>
        /// Clears the service's order and the local cart list, then runs InitValues again to
        /// prepare a new order.
        /// </summary>
        private async void ClearCurrentOrder()
        {
            await SeminarOrderService.ClearCurrentSeminarOrder();
            ShoppingCartList = null;
            await InitValues();
        }

        #endregion

        #region Commands

        #region Summary View with confirmed quantities

        MvxCommand _onRecordOrderSeminarSummaryViewClickCommand;

        public ICommand OnRecordOrderSeminarSummaryViewClickCommand
        {
            get
            {
                _onRecordOrderSeminarSummaryViewClickCommand = _onRecordOrderSeminarSummaryViewClickCommand ??
                                                               new MvxCommand(ShowRecordOrderSeminarSummaryViewCommand);
                return _onRecordOrderSeminarSummaryViewClickCommand;
            }
        }

        async void ShowRecordOrderSeminarSummaryViewCommand()
        {
            // The refresh is awaited before the order id is read and the summary is opened.
            await SeminarOrderService.RefreshSeminarShoppingCart(ShoppingCartList, Basket, CurrentOrder);

            var currentOrderId = SeminarOrderService.GetCurrentOrderSeminar().Id;

            await NavigateTo<RecordSeminarSummaryViewModel, RecordSeminarSummaryViewModel.Parameter>(new RecordSeminarSummaryViewModel.Parameter() { OrderId = currentOrderId });
        }

        #endregion

        #region DoCancelClickCommand
        MvxCommand _onCancelClickCommand;

        public ICommand OnCancelClickCommand
        {
            get
            {
                _onCancelClickCommand = _onCancelClickCommand ?? new MvxCommand(DoCancelClickCommand);
                return _onCancelClickCommand;
            }
        }

        /// <summary>
        /// With an empty basket the view is closed directly.
        /// </summary>
        void DoCancelClickCommand()
        {
            // With items in the basket the user must confirm that the order is removed before
            // closing.
            if (!SeminarOrderService.IsSeminarShoppingBasketEmpty(CurrentOrder))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Warnung",
                    "Es befinden sich Artikel im Warenkorb. Die Artikel werden aus dem Warenkorb entfernt. Fortfahren?",
                    "Ja", "Nein", DeleteOrderAndExit,
                    () => System.Diagnostics.Debug.WriteLine("Ich mache gar nichts :)")), true);
            }
            else
                Close(this);
        }

        /// <summary>
        /// Clears the current seminar order, then closes this view.
        /// </summary>
        private void DeleteOrderAndExit()
        {
            SeminarOrderService.ClearCurrentSeminarOrder();
            Close(this);
        }
        #endregion

    /// <summary>
    /// Loads the chosen customer with the loading indicator shown, then runs the same summary flow
    /// as the summary button.
    /// </summary>
    public async void ShowRecordOrderSummaryAfterCustomerChoosen(Models.Customers.Customer customer)
    {
        IsLoading = true;
        await LoadCustomer(customer.Id);
        IsLoading = false;

        // Called without awaiting, so this method returns before the navigation finishes.
        ShowRecordOrderSeminarSummaryViewCommand();
    }

    #endregion
}
}
