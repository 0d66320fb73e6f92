/*
 * Drives the delivery-details step of an order for a chosen customer. Initialize loads the
 * customer, the user's payment and valuta term lists and the assortment, then seeds the order's
 * shipping address and date modes. The target-date and valuta-date setters keep the two modes
 * mutually exclusive and clear the unused date on the Order to DateTime.MinValue.
 * FinishOrderEnabled is computed from both date modes, loading and saving state, editability and a
 * stored flag. It is re-raised whenever the bound Order changes any property. ContractDateChanged
 * shows warnings for past dates and for dates the travel report service rejects.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Orders
{
    public class BaseOrderDeliveryInfoViewModel : BaseOrderCustomerNavigationViewModel  
    {
        public readonly IPopupCreator PopupCreator;
        public readonly ISingleReportService ReportService;
        public readonly IOrderService _orderService;
        protected readonly ITravelReportService TravelReportService;
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Only one input to FinishOrderEnabled; the getter combines it with date validity,
        /// loading, saving and editability.
        /// </summary>
        private bool _finishOrderEnabled;
        private string _filteredOrderText;
        private Order _order;
        private bool _valutaDateSelected;
        private bool _targetDateSelected;
        private bool _seperateShippingAddressEnabled;
        private bool _seperateShippingAddressSelected;
        private bool _isEditable;
        private List<PaymentConditionEndDate> _targetDates;
        private List<ValutaEndDate> _valutaDates;
        private bool _cashOnDeliveryEnabled;
        public string OrderId = "";

        public string Title { get => "Auftrag: " + OrderId; }

       
        /// <summary>
        /// Raised from Initialize after the customer data is loaded and before base.Initialize
        /// runs.
        /// </summary>
        public event EventHandler FireLoadedEvent;
        public bool FinishOrderEnabled
        {
            get
            {
                // A date is checked only while its mode is selected, so an unused
                // DateTime.MinValue date does not block finishing.
                var validTargetDate = !TargetDateSelected || Order.TargetDate.IsValid();
                var validValutaDate = !ValutaDateSelected || Order.ValutaDate.IsValid();

                return validTargetDate && validValutaDate && !IsLoading && !IsSaving && IsEditable && _finishOrderEnabled;
            }
            set
            {
                _finishOrderEnabled = value;
                RaisePropertyChanged(() => FinishOrderEnabled);
            }
        }
        public string FilteredOrderText
        {
            get { return _filteredOrderText; }
            set
            {
                _filteredOrderText = value;

                RaisePropertyChanged(() => FilteredOrderText);
            }
        }

        public Order Order
        {
            get { return _order; }
            set
            {
                // Detaching from the previous order keeps a replaced Order from still re-raising
                // FinishOrderEnabled on this view model.
                if (_order != null)
                {
                    _order.PropertyChanged -= OrderOnPropertyChanged;
                }

                _order = value;

                if (_order != null)
                {
                    _order.PropertyChanged += OrderOnPropertyChanged;
                }

                RaisePropertyChanged(() => Order);
            }
        }

        /// <summary>
        /// Any order change can affect TargetDate or ValutaDate, which the FinishOrderEnabled
        /// getter reads, so the binding is refreshed on every change.
        /// </summary>
        private void OrderOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            RaisePropertyChanged(() => FinishOrderEnabled);
        }

        public bool ValutaDateSelected
        {
            get { return _valutaDateSelected; }
            set
            {
                _valutaDateSelected = value;
                // Turning valuta on runs the TargetDateSelected setter with false, whose else
                // branch clears TargetDate. That setter does not call back here, so there is no
                // loop.
                if (value)
                {
                    TargetDateSelected = false;
                    Order.TargetDate = DateTime.MinValue;

                    // A missing valuta date defaults to midnight of the delivery day; a delivery
                    // at 14:30 yields 00:00 of the same day.
                    if (Order.ValutaDate.Date == DateTime.MinValue.Date)
                    {
                        Order.ValutaDate = new DateTime(Order.DateOfDelivery.Year, Order.DateOfDelivery.Month,
                            Order.DateOfDelivery.Day);
                    }
                }
                else
                {
                    // DateTime.MinValue serves as the "no date" value that IsValid and the
                    // date-mode checks test against.
                    Order.ValutaDate = DateTime.MinValue;
                }

                RaisePropertyChanged(() => FinishOrderEnabled);
                RaisePropertyChanged(() => ValutaDateSelected);
            }
        }

        public bool TargetDateSelected
        {
            get { return _targetDateSelected; }
            set
            {
                _targetDateSelected = value;
                if (value)
                {
                    // Mirror of the valuta setter: its false branch clears ValutaDate and does not
                    // set this property back.
                    ValutaDateSelected = false;
                    Order.ValutaDate = DateTime.MinValue;
                }
                else
                {
                    Order.TargetDate = DateTime.MinValue;
                }

                RaisePropertyChanged(() => FinishOrderEnabled);
                RaisePropertyChanged(() => TargetDateSelected);
            }
        }

        public bool SeperateShippingAddressEnabled
        {
            get { return IsEditable && _seperateShippingAddressEnabled; }
            set
            {
                _seperateShippingAddressEnabled = value;
                RaisePropertyChanged(() => SeperateShippingAddressEnabled);
            }
        }

        public bool SeperateShippingAddressSelected
        {
            get { return _seperateShippingAddressSelected; }
            set
            {
                _seperateShippingAddressSelected = value;
                RaisePropertyChanged(() => SeperateShippingAddressSelected);

                // Switching on restores the address stashed when it was last switched off.
                // Switching off stashes a copy and resets the order to the main customer's
                // address. Both branches need Order set, and the off branch also needs
                // CustomerAssortment.
                if (value)
                {
                    if (PendingSeperateShippingAddress != null)
                    {
                        Order.SeparateShippingAddress = PendingSeperateShippingAddress;
                    }
                }
                else
                {
                    PendingSeperateShippingAddress = new Address(Order.SeparateShippingAddress);
                    Order.SeparateShippingAddress = new Address(CustomerAssortment.MainCustomer.Address);
                }

                RaisePropertyChanged(() => SeperateShippingAddressContentEnabled);
                
            }
        }

        /// <summary>
        /// Holds the user's custom shipping address while the separate-address option is off so it
        /// can be restored when the option is switched back on.
        /// </summary>
        protected Address PendingSeperateShippingAddress { get; set; }
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);

                // Both properties below are computed from IsEditable, so their bindings must be
                // refreshed here.
                RaisePropertyChanged(() => SeperateShippingAddressContentEnabled);
                RaisePropertyChanged(() => SeperateShippingAddressEnabled);
            }
        }

        public bool SeperateShippingAddressContentEnabled
        {
            get { return IsEditable && SeperateShippingAddressSelected; }
        }

        public List<PaymentConditionEndDate> TargetDates
        {
            get => _targetDates;
            set
            {
                _targetDates = value;
                RaisePropertyChanged(() => TargetDates);
            }
        }

        public List<ValutaEndDate> ValutaDates
        {
            get => _valutaDates;
            set
            {
                _valutaDates = value;
                RaisePropertyChanged(() => ValutaDates);
            }
        }
        /// <summary>
        /// The TargetDates and ValutaDates setters do not raise these, so Initialize raises them
        /// explicitly after assigning the lists.
        /// </summary>
        public bool ShowTargetDate =>
            TargetDates != null && TargetDates.Any();
        public bool ShowValutaDate =>
            ValutaDates != null && ValutaDates.Any();

        public bool CashOnDeliveryEnabled
        {
            get => IsEditable && _cashOnDeliveryEnabled;
            set
            {
                _cashOnDeliveryEnabled = value;
                RaisePropertyChanged(() => CashOnDeliveryEnabled);
            }
        }

        public BaseOrderDeliveryInfoViewModel(IOrderService orderService, ICustomerService customerService, IPopupCreator popupCreator, ISingleReportService reportService, IUserService userService, ITravelReportService travelReportService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(
            customerService, orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            PopupCreator = popupCreator;
            ReportService = reportService;
            TravelReportService = travelReportService;
            FinishOrderEnabled = CustomerChoosen;
            _orderService = orderService;
            CashOnDeliveryEnabled = false;
            _customerService = customerService;
        }

        /// <summary>
        /// The order of steps matters. The customer is loaded before the order fields are read, and
        /// IsLoading is cleared before FinishOrderEnabled is re-raised, because the getter returns
        /// false while loading.
        /// </summary>
        public override async Task Initialize()
        {
            IsLoading = true;

            // Without a customer id, no customer data, term lists or address defaults are loaded.
            if (NavigationParameter.CustomerId != null)
            {
                await LoadCustomer(NavigationParameter.CustomerId);

                UserSettings localSettings = await UserService.LoadSettings();

                TargetDates = localSettings.PaymentConditions;
                ValutaDates = localSettings.ValutaConditions;

                // The shipping address defaults to a copy of the consignee's address, with
                // LocationId set explicitly from it.
                if (CustomerAssortment != null && Order.SeparateShippingAddress == null) {
                        Order.SeparateShippingAddress =
                            new Address (CustomerAssortment.Consignee.Address) {LocationId = CustomerAssortment.Consignee.Address.LocationId};
                }

                // Fallback load when LoadCustomer left the assortment empty; the address default
                // above has already been skipped in that case.
                if (CustomerAssortment == null) CustomerAssortment = await _customerService.GetCustomerAssortmentByCustomerId(NavigationParameter.CustomerId);

                SeperateShippingAddressEnabled = AreAllAssortmentsSame;

                // An order that already carries a valid target date reopens in target-date mode,
                // which also clears its valuta date.
                if (Order.TargetDate.Date.IsValid())
                {
                    TargetDateSelected = true;
                }

                await RaisePropertyChanged(() => ShowTargetDate);
                await RaisePropertyChanged(() => ShowValutaDate);
            }

            FinishOrderEnabled = CustomerChoosen;

            FireLoadedEvent?.Invoke(this, EventArgs.Empty);

            await base.Initialize();

            IsLoading = false;

            if (MainCustomer != null)
            {
                // The cash-on-delivery switch is offered only when the main customer is not
                // already flagged for cash on delivery.
                CashOnDeliveryEnabled = !MainCustomer.CashOnDelivery;
            }

            await RaisePropertyChanged(() => FinishOrderEnabled);
        }

        /// <summary>
        /// Moves the date forward one day at a time until IsWeekendOrHolidays is false. A Saturday
        /// becomes Monday, or Tuesday if that Monday is a holiday.
        /// </summary>
        public DateTime SetDeliveryDate(DateTime dt)
        {
            if (dt.IsWeekendOrHolidays())
            {
                dt = dt.AddDays(1);
                return SetDeliveryDate(dt);
            } else return dt;
        }

        /// <summary>
        /// Returns true for update view models whatever the service answers; false means the
        /// warning in ContractDateChanged is shown.
        /// </summary>
        protected async Task<bool> CheckAndShowOrderWithVisitErrorMessage(DateTime date)
        {
            var showOrderWithVisit = await TravelReportService.CheckDateForSingleReport(date);
            // Bei Updates wird der Bericht sowieso nicht mehr angelegt
            return this is UpdateOrderDeliveryInfoViewModel || showOrderWithVisit;
        }
        
        /// <summary>
        /// Fire-and-forget handler that raises two independent warnings; both can appear for the
        /// same date.
        /// </summary>
        public async void ContractDateChanged(DateTime date)
        {
            var showOrderWithVisit = await CheckAndShowOrderWithVisitErrorMessage(date);

            if (!showOrderWithVisit)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                    "Da das Auftragsdatum vor dem zuletzt synchronisierten Reisebericht liegt, wird der zugehörige Besuchsbericht mit dem nächsten angelegten Reisebericht nachgereicht."), false);
            }
            
            // Counts whole days from the chosen date to today. A future date gives a negative
            // count and no warning; five days back gives 5 and shows the warning, four days back
            // returns early.
            var spanDays = DateTime.Now.Date.Subtract(date.Date).Days;

            if (spanDays < 5) return;

            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Das gewählte Datum liegt fünf oder mehr Tage in der Vergangenheit."), false);
        }
    }
}
