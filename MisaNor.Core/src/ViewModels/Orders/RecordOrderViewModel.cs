/*
 * Drives the screen for recording a new order. Initialize either loads the customer named in the
 * navigation parameter or calls InitValues, which prepares the basket and current order through
 * the order service, asks for a customer when none is set, and selects a material section. The
 * inherited Basket, CurrentOrder and CustomerChoosen state is shared between these steps.
 * LoadCustomer and InitValues call each other, so whether a customer is chosen decides where that
 * chain stops. The summary command refreshes the shopping cart before it navigates with the
 * current order id.
 */
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Materials;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Reports;
using Prinonor.Common.Debugging;
using MvvmCross.ViewModels;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using NodaMoney;
using MvvmCross.Navigation;
#pragma warning disable 1998

namespace MisaNor.Core.ViewModels.Orders
{
    public class RecordOrderViewModel : BaseRecordUpdateViewModel, IMvxViewModel<RecordOrderViewModel.Parameter>
    {
        /// <summary>
        /// Navigation data handed to Prepare; a blank CustomerId means no customer is preselected,
        /// and NewOrderFlag makes Initialize check for an unfinished basket.
        /// </summary>
        public class Parameter
        {
            public string CustomerId { get; internal set; }
            public bool NewOrderFlag { get; internal set; }
        }

        /// <summary>
        /// Starts as an empty parameter, so Initialize still runs without Prepare: a null
        /// CustomerId and a false flag lead straight to InitValues.
        /// </summary>
        public Parameter NavigationParameter { get; private set; }= new Parameter();

        private OrderType _currentOrderType;

        public OrderType CurrentOrderType
        {
            get { return _currentOrderType; }
            // Every assignment, including those in InitValues and LoadCustomer, also forwards the
            // type to the order service; ChangeOrderType is async void, so the change event is
            // raised before that call has finished.
            set
            {
                _currentOrderType = value;
                ChangeOrderType(value);
                RaisePropertyChanged(() => CurrentOrderType);
            }
        }

        private string _customerBonusSum;
        public string CustomerBonusSum
        {
            get { return _customerBonusSum; }
            set
            {
                _customerBonusSum = value;
                RaisePropertyChanged(() => CustomerBonusSum);
            }
        }

        private string _customerBonusValue;
        public string CustomerBonusValue
        {
            get { return _customerBonusValue; }
            set
            {
                _customerBonusValue = value;
                RaisePropertyChanged(() => CustomerBonusValue);
            }
        }

        private string _customerBonusPercent;
        public string CustomerBonusPercent
        {
            get { return _customerBonusPercent; }
            set
            {
                _customerBonusPercent = value;
                RaisePropertyChanged(() => CustomerBonusPercent);
            }
        }

        private MvxCommand _onRecordOrderSummaryViewClickCommand;

        public ICommand OnRecordOrderSummaryViewClickCommand
        {
            get
            {
                _onRecordOrderSummaryViewClickCommand = _onRecordOrderSummaryViewClickCommand ?? new MvxCommand(ShowRecordOrderSummaryViewCommand);
                return _onRecordOrderSummaryViewClickCommand;
            }
        }

        /// <summary>
        /// The template listener is removed before the cart is refreshed, and the order id is read
        /// only after the refresh completes; the mandatory loading flag covers the refresh but not
        /// the navigation.
        /// </summary>
        private async void ShowRecordOrderSummaryViewCommand()
        {
            IsMandatoryLoading = true;
            RemoveOrderListTemplateListener();
            await OrderService.RefreshShoppingCart(ShoppingCartList, Basket, CurrentOrder);
            string currentOrderId = OrderService.GetCurrentOrder().Id;
            IsMandatoryLoading = false;

            this.NavigateTo<RecordOrderSummaryViewModel, RecordOrderSummaryViewModel.Parameter>(new RecordOrderSummaryViewModel.Parameter{ OrderId = currentOrderId });
            
        }

        private MvxCommand _onCancelClickCommand;

        public ICommand OnCancelClickCommand
        {
            get
            {
                _onCancelClickCommand = _onCancelClickCommand ?? new MvxCommand(DoCancelClickCommand);
                return _onCancelClickCommand;
            }
        }

        private void DoCancelClickCommand()
        {
            // A yes/no warning appears only when the basket holds items; yes clears the order and
            // closes the screen, no only writes a debug line.
            if (!OrderService.IsShoppingBasketEmpty(CurrentOrder))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Warnung", "Es befinden sich Artikel im Warenkorb. Die Artikel werden aus dem Warenkorb entfernt. Fortfahren?",
                    "Ja", "Nein", DeleteOrderAndExit,
                    () => System.Diagnostics.Debug.WriteLine("Ich mache gar nichts :)")));
            }
        }
        public RecordOrderViewModel(ICustomerService customerService, IOrderService orderService, IMaterialService materialService,
            IArticleService articleService, IPopupCreator popupCreator, IUserService userService,
            ITravelReportService travelReportService, ISeminarOrderService seminarOrderService,
            IMvxNavigationService navigationService)
            : base(customerService, orderService, materialService, articleService, popupCreator, userService, travelReportService, seminarOrderService, navigationService)
        {
            SubTitle = "Auftragserfassung";
        }

        /// <summary>
        /// MvvmCross calls Prepare with the navigation parameter before Initialize, which reads
        /// NavigationParameter.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            IsEditable = true;
            // The popup does not wait for an answer, so loading continues; answering yes later
            // clears the order and runs InitValues again.
            if (NavigationParameter.NewOrderFlag && !OrderService.IsShoppingBasketEmpty(CurrentOrder))
            {
                ShowNotEmptyBasketMessage();
            }
            // Whitespace-only ids such as "  " count as missing and take the InitValues path.
            // LoadCustomer already calls InitCustomerData, so the second call rebuilds the same
            // strings.
            if (NavigationParameter.CustomerId != null && NavigationParameter.CustomerId.Trim().Length > 0)
            {
                await LoadCustomer(NavigationParameter.CustomerId);
                InitCustomerData();
            }
            else
            {
                await InitValues();
            }
        }
        public async void Init(bool newOrderFlag, string customerId)
        {
        }
        /// <summary>
        /// Missing bonus values are set to zero on the current customer itself, so each label shows
        /// a number rather than an empty text. Example: a null BonusPercentage becomes 0 and its
        /// label ends in "0%".
        /// </summary>
        private void InitCustomerData()
        {
            if (!CustomerService.CurrentCustomer.BonusTurnover.HasValue)
                CustomerService.CurrentCustomer.BonusTurnover = (Money)0;
            if (!CustomerService.CurrentCustomer.BonusSum.HasValue)
                CustomerService.CurrentCustomer.BonusSum = (Money)0;
            if (!CustomerService.CurrentCustomer.BonusPercentage.HasValue)
                CustomerService.CurrentCustomer.BonusPercentage = 0;
            CustomerBonusSum = $"Bonusumsatz: {CustomerService.CurrentCustomer.BonusTurnover.ToString()}";
            CustomerBonusValue = $"Bonussumme: {CustomerService.CurrentCustomer.BonusSum.ToString()}";
            CustomerBonusPercent = $"Bonusprozent: {CustomerService.CurrentCustomer.BonusPercentage.ToString()}%";
        }
        public async Task InitValues()
        {
            // PrepareOrder returns the basket, and the current order is then read from the
            // service, so both reflect the state the preparation left.
            Basket = await OrderService.PrepareOrder(CustomerId, MainCustomer);
            CurrentOrder = OrderService.GetCurrentOrder();
            await CheckAndShowOrderWithVisitErrorMessage();
            if (Basket != null)
            {
                // Without a chosen customer the method stops here, after loading the order's
                // customer or opening the customer dialog. LoadCustomer then runs InitValues
                // again, and that pass reaches the section setup once CustomerChoosen is true. The
                // order-lock popup below is skipped on this path.
                if (!CustomerChoosen)
                {
                    if (OrderService.GetCurrentOrder().Customer != null)
                    {
                        await LoadCustomer(OrderService.GetCurrentOrder().Customer.Id);
                    }
                    else
                    {
                        await RaiseShowCustomerDialog();
                    }
                    return;
                }
                else
                {
                    CurrentOrderType = CurrentOrder.OrderType;
                    MaterialSections = await MaterialService.GetAllMaterialSectionWrappers();
                    // When no sections arrive, an error is shown and logged, and LoadArticles is
                    // called instead of setting SelectedSection.
                    if (MaterialSections == null || MaterialSections.Count == 0)
                    {
                        ShowErrorMessage("Fehler", "Die Materialbereiche konnten nicht geladen werden!");
                        Logger.Log("MaterialSections == null || MaterialSections.Count == 0");
                        await LoadArticles();
                    }
                    else
                    {
                        // Restores the remembered section index and falls back to the first
                        // section when the index is out of range. Example: with 3 sections,
                        // _lcSelectedSection 1 selects the second, while -1 or 5 selects the
                        // first.
                        SelectedSection = _lcSelectedSection < 0 || _lcSelectedSection >= MaterialSections.Count
                            ? MaterialSections[0]
                            : MaterialSections[_lcSelectedSection];
                    }
                }
            }
            else
            {
                ShowErrorMessage("Fehler", "Die Bestellung konnte nicht erstellt werden!");
                Logger.Log("Basket == null");
            }
            // Reached on the chosen-customer path and when the basket is null; the lock only warns
            // and does not stop recording.
            if (MainCustomer != null && MainCustomer.HasOrderLock)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Für den ausgewählten Kunden " + MainCustomer.Name + " liegt eine Auftragssperre vor."));
            }
        }

        public async void ShowCustomerContactReportView()
        {
            // The current order is deleted before leaving for the contact report, whichever
            // navigation follows.
            await DeleteCurrentOrder(false);
            if (CustomerChoosen && CustomerId != null)
            {
                await this.NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(new NewCustomerContactReportViewModel.Parameter{ CustomerId = CustomerId});
            }
            else
            {
                this.ShowViewModel<NewCustomerContactReportViewModel>();
            }
        }

        private void ShowNotEmptyBasketMessage()
        {
            PopupCreator.ShowSimplePopup(new PopupOptions("Warnung", "Es befindet sich noch eine offene Bestellung in Bearbeitung. Soll diese verworfen werden?",
                "Ja", "Nein", ClearCurrentOrder,
                () => System.Diagnostics.Debug.WriteLine("Ich behalte die aktuelle Bestellung")));
        }

        private void DeleteOrderAndExit()
        {
            // The clear call is not awaited, so closing does not wait for it.
            OrderService.ClearCurrentOrder(true);
            Close(this);
        }

        private async void ClearCurrentOrder()
        {
            await OrderService.ClearCurrentOrder(true);
            // The cart list is dropped, so InitValues starts from the cleared order.
            ShoppingCartList = null;
            //Init Values for empty basket
            await InitValues();
        }

        private async void ChangeOrderType(OrderType value)
        {
            await OrderService.ChangeOrderType(value);
        }

        protected override void DoGoBackCommand()
        {
            // Resetting the flag first means the inherited go-back handling sees no unsaved
            // changes on this screen.
            DataHasChanged = false;
            base.DoGoBackCommand();
        }

        /// <summary>
        /// After the inherited loading, this refreshes the bonus texts, reruns InitValues for the
        /// loaded customer and then takes CurrentOrder and CurrentOrderType from the service;
        /// assigning the type passes it back to ChangeOrderType.
        /// </summary>
        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);
            InitCustomerData();
            await InitValues();
            CurrentOrder = OrderService.GetCurrentOrder();
            if (CurrentOrder != null)
            {
                CurrentOrderType = CurrentOrder.OrderType;
            }
        }

        public async void ShowRecordOrderSummaryAfterCustomerChoosen(Customer customer)
        {
            if (customer == null) return;
            IsLoading = true;
            await LoadCustomer(customer.Id);
            InitCustomerData();
            IsLoading = false;
            // The summary step is async void, so this method returns before the navigation
            // happens.
            ShowRecordOrderSummaryViewCommand();
        }
    }
}
