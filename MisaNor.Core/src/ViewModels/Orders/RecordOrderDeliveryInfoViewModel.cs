/*
 * Final step of recording an order: shows and checks the delivery details of a pending order and
 * finishes it. Initialize loads the pending order named in the navigation parameter and hands its
 * customer to the base class. The LoadCustomer override, which nothing in this class calls
 * directly, takes the order service's current order and prefills the separate shipping address.
 * DoSaveOrder validates the input, saves a contact report for orders with visit, finishes the
 * order through the order service and closes the view.
 */
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Customers;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using System;
using System.Threading.Tasks;
using MisaNor.Core.Services;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Common;
using MisaNor.Core.ViewModels.Reports;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Orders
{
    public class RecordOrderDeliveryInfoViewModel : BaseOrderDeliveryInfoViewModel,
        IMvxViewModel<RecordOrderDeliveryInfoViewModel.Parameter>
    {
        private readonly IOrderService _orderService;
        private readonly ITravelReportService _travelReportService;

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public RecordOrderDeliveryInfoViewModel(IOrderService orderService, ICustomerService customerService,
            IPopupCreator popupCreator, ISingleReportService reportService, IUserService userService,
            ITravelReportService travelReportService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(orderService, customerService, popupCreator, reportService, userService, travelReportService, seminarOrderService, navigationService)
        {
            _orderService = orderService;
            _travelReportService = travelReportService;
            IsEditable = true;
        }

        /// <summary>
        /// This override does nothing. Initialize calls base.Init, which runs the base class
        /// implementation instead.
        /// </summary>
        public override async void Init(string orderId, int reportId, int singleReportId)
        {
        }

        public void Prepare(Parameter parameter)
        {
            // No null check here: with a null parameter, Initialize throws when it reads OrderId.
            NavigationParameter = parameter;
        }

        // Init the vm
        public override async Task Initialize()
        {
            // basis logic first...
            await base.Initialize();
            
            // Without an order id, or when no pending order with that id is found, initialization
            // stops after the base step and Order stays as the lookup left it.
            if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId)) return;
            Order = await _orderService.GetOrderByType<PendingOrder>(NavigationParameter.OrderId) as PendingOrder;
            
            if (Order == null) return;
            OrderId = NavigationParameter.OrderId;
            RaisePropertyChanged(() => Title);

            // The customer id comes from the loaded order, and the report ids come from the
            // navigation parameter.
            base.Init(Order.CustomerId, NavigationParameter.ReportId, NavigationParameter.SingleReportID);
        }

        /// <summary>
        /// Uses the order service's current order, not the one loaded in Initialize, and takes its
        /// Id as OrderId. Title is raised after OrderId changes.
        /// </summary>
        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);

            Order = _orderService.GetCurrentOrder();

            OrderId = Order.Id;
            RaisePropertyChanged(() => Title);

            // Only when an assortment is loaded are the consignee's address copied in as the
            // separate shipping address, with LocationId set from the same address, and finishing
            // enabled.
            if (CustomerAssortment != null)
            {
                // CR 3134 - default Rechnungsadresse = Lieferadresse
                Order.SeparateShippingAddress = new Address(CustomerAssortment.Consignee.Address) { LocationId = CustomerAssortment.Consignee.Address.LocationId };

                FinishOrderEnabled = true;
            }
        }

        private MvxCommand _onSaveOrderClickCommand;
        public ICommand OnSaveOrderClickCommand
        {
            get
            {
                _onSaveOrderClickCommand = _onSaveOrderClickCommand ?? new MvxCommand(DoSaveOrder);
                return _onSaveOrderClickCommand;
            }
        }
        /// <summary>
        /// The checks run in this order, and the first one that fails shows a popup and returns
        /// without saving: order lock, missing required fields and a postal code that is not
        /// exactly five characters (both only with a separate address), no customer chosen, and a
        /// target date that is switched on but not valid.
        /// </summary>
        public async void DoSaveOrder()
        {
            if (Order.Customer.HasOrderLock)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                        "Für den ausgewählten Kunden " + Order.Customer.Name + " liegt eine Auftragssperre vor."));
                return;
            }
            if (SeperateShippingAddressSelected && InvalidTextfields > 0)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                        "Mindestens eines der mit \"*\" markierten Pflichtenfelder wurde nicht ausgefüllt."));
                return;
            }
            if (SeperateShippingAddressSelected && Order.SeparateShippingAddress.Location.PostalCode.Length != 5)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Die Postleitzahl muss fünf Stellen haben."));
                return;
            }
            if (!CustomerChoosen)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Es ist kein Kunde ausgewählt. Auftrag wird nicht gespeichert."));
                return;
            }
            // Without a separate address, both the address and its id are cleared, so the address
            // prefilled in LoadCustomer is not kept on the order.
            if (!SeperateShippingAddressSelected)
            {
                Order.SeparateShippingAddress = null;
                Order.SeparateShippingAddressId = null;
            }

            if (TargetDateSelected && !Order.TargetDate.IsValid())
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Das Zieldatum wurde aktiviert, ist aber nicht gültig. Auftrag wird nicht gespeichert."));
                return;
            }

            IsLoading = true;
            
            try
            {
                // save contact report if it is an order with visit and there is none
                if (Order is PendingOrder pendingOrder && Order != null && pendingOrder.OrderType == OrderType.OrderWithVisit)
                {
                    // The Id of a report already linked to this order, or null if there is none,
                    // goes into the report built below.
                    var existingReport = await ReportService.GetContactReportForOrder(Order.Id);
                    var report = new CustomerContactReport
                    {
                        Id = existingReport?.Id,
                        Order = pendingOrder,
                        OrderId = pendingOrder.Id,
                        Address = CustomerAssortment.MainCustomer.Address,
                        AddressId = CustomerAssortment.MainCustomer.AddressId,
                        Customer = CustomerAssortment.MainCustomer,
                        CustomerId = CustomerAssortment.MainCustomer.Id,
                        User = UserService.CurrentUser,
                        UserId = UserService.CurrentUser.DistrictId,
                        Date = Order.ContractDate,
                        CreationDateTime = DateTime.UtcNow,
                    };

                    // The report is saved before FinishOrder, so an exception from the report save
                    // skips finishing and goes to the catch below.
                    await ReportService.SaveReport(report, false);
                }

                await _orderService.FinishOrder(Order);
            }
            catch (Exception e)
            {
                // Message and stack trace are logged, loading is reset and an error popup is
                // shown. The view stays open.
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                IsLoading = false;
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Der Auftrag konnte nicht gespeichert werden."));
                return;
            }

            IsLoading = false;

            // The close happens only after FinishOrder completes. On an exception IsLoading is
            // reset and the view stays open.
            Close(this);
        }

        /// <summary>
        /// Passed to Prepare. The setters are internal, so only code in this assembly fills it.
        /// </summary>
        public class Parameter
        {
            public string OrderId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportID { get; internal set; }
        }
    }
}
