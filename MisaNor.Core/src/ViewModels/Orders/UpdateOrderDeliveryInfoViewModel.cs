/*
 * Edits the delivery details of an existing order and saves it. Initialize loads the order and
 * replaces it with the in-progress copy kept by the order service. It then derives editability and
 * the title and remembers the separate shipping address it started with, so the checkbox can
 * restore that address. The save command validates, marks the order for synchronization, brings
 * the order's customer contact report in line with its order type, updates the order and closes.
 * An exception during the report or order update leaves the screen open for another try.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;

#pragma warning disable 1998

namespace MisaNor.Core.ViewModels.Orders
{
    public class UpdateOrderDeliveryInfoViewModel : BaseOrderDeliveryInfoViewModel
    {
        /// <summary>
        /// Used only to mark the order for update before saving.
        /// </summary>
        private readonly ISynchronizationService _synchronizationService;
        public bool HideChooseCustomer => true;

        private bool _seperateShippingAddressSelected;
        /// <summary>
        /// Copy taken in Initialize; unticking the checkbox resets the order's address to a fresh
        /// copy of it.
        /// </summary>
        private Address InitialSeparateShippingAddress { get; set; }

        public bool SeperateShippingAddressSelected
        {
            get { return _seperateShippingAddressSelected; }
            set
            {
                _seperateShippingAddressSelected = value;

                RaisePropertyChanged(() => SeperateShippingAddressSelected);
                // Ticking puts back the address set aside by the last untick, but only while the
                // order still has an address. Unticking stores a copy of the current address
                // before resetting to the initial copy, so edits survive an off-and-on toggle.
                if(value)
                {
                    if (PendingSeperateShippingAddress != null && Order.SeparateShippingAddress != null) Order.SeparateShippingAddress = PendingSeperateShippingAddress;
                }
                else
                {
                    PendingSeperateShippingAddress = new Address(Order.SeparateShippingAddress);
                    if (Order.SeparateShippingAddress != null) Order.SeparateShippingAddress = new Address(InitialSeparateShippingAddress);
                }
                RaisePropertyChanged(() => SeperateShippingAddressContentEnabled);
            }
        }

        /// <summary>
        /// True only when the order is editable and a separate address is chosen; the selection
        /// setter raises this property because it depends on it.
        /// </summary>
        public bool SeperateShippingAddressContentEnabled => IsEditable && SeperateShippingAddressSelected;

        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }


        public UpdateOrderDeliveryInfoViewModel(IOrderService orderService, ICustomerService customerService,
            IPopupCreator popupCreator, ISingleReportService reportService, ISynchronizationService synchronizationService, IUserService userService,
            ITravelReportService travelReportService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(orderService, customerService, popupCreator, reportService, userService, travelReportService, seminarOrderService, navigationService)
        {
            _synchronizationService = synchronizationService;
        }

        public override async Task Initialize()
        {
            var orderId = NavigationParameter.OrderId;
            var reportId = NavigationParameter.ReportId;
            var singleReportId = NavigationParameter.SingleReportId;

            // Finishing is disabled from the start; in this class only a failed save enables it
            // again.
            FinishOrderEnabled = false;
            if (string.IsNullOrWhiteSpace(orderId)) return;
            Order = await _orderService.GetOrderByType<Models.Orders.Order>(orderId);
            // The updating order comes from the earlier edit steps. When its id matches, its
            // unsaved state and DataHasChanged replace the stored order, and a mismatch is only
            // logged. When there is none, the method throws, because this step needs the earlier
            // ones.
            var updatingOrder = _orderService.GetUpdatingOrder(orderId);
            if (updatingOrder != null)
            {
                if (orderId == updatingOrder.Order.Id)
                {
                    Order = updatingOrder.Order;
                    DataHasChanged = updatingOrder.DataHasChanged;
                }
                else
                {
                    Logger.Log($"orderId={orderId}; updatingOrder.Id={updatingOrder.Order.Id}");
                }
            }
            else
            {
                throw new ArgumentException($"Order={orderId}; Seite 3 aufgerufen ohne vorher auf Seite 1 und Seite 2 gewesen zu sein.");
            }
            // Only inserted or updated orders are editable; a null order counts as editable but
            // returns on the next line.
            IsEditable = Order == null || Order.SyncStatus == Models.Synchronization.SynchronizationStatus.Inserted || Order.SyncStatus == Models.Synchronization.SynchronizationStatus.Updated;
            if (Order == null) return;
            OrderId = orderId;
            await RaisePropertyChanged(() => Title);
            if (Order.SeparateShippingAddress != null)
            {
                // The initial copy is stored before the flag is set because the setter's untick
                // branch copies from it; ticking here with no pending address leaves the order's
                // address unchanged.
                InitialSeparateShippingAddress = new Address(Order.SeparateShippingAddress);
                SeperateShippingAddressSelected = true;
            }
            var description = await _orderService.GetOrderTypeDescription(Order);
            // Example: a description "Sample" and id "42" give "Sample: 42", and an empty
            // description gives "Auftrag: 42".
            Title = string.IsNullOrWhiteSpace(description)
                ? "Auftrag: " + Order.Id
                : description  + ": " + Order.Id;

            // The order's customer id is copied into the parameter before the base initialization
            // runs.
            NavigationParameter.CustomerId = Order.CustomerId;
            await base.Initialize();
        }

        private MvxCommand _onUpdateOrderViewClickCommand;

        public ICommand OnUpdateOrderViewClickCommand
        {
            get
            {
                _onUpdateOrderViewClickCommand =
                    _onUpdateOrderViewClickCommand ?? new MvxCommand(ShowUpdateOrderView);
                return _onUpdateOrderViewClickCommand;
            }
        }

        public async void ShowUpdateOrderView()
        {
            // The checks run in this order, and each one stops at its popup: a customer order
            // lock, then unfilled required fields and a postal code that is not five characters
            // (both only with a separate address), then a chosen customer, then a valid target
            // date when one is enabled. Example: "1234" has length 4 and is rejected.
            if (Order.Customer.HasOrderLock)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Für den ausgewählten Kunden " + Order.Customer.Name + " liegt eine Auftragssperre vor."));
                return;
            }
            if (SeperateShippingAddressSelected && InvalidTextfields > 0)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Mindestens eines der mit \"*\" markierten Pflichtenfelder wurde nicht ausgefüllt."));
                return;
            }
            if (SeperateShippingAddressSelected && Order.SeparateShippingAddress.Location.PostalCode.Length != 5)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Postleitzahl muss fünf Stellen haben."));
                return;
            }
            if (!CustomerChoosen)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Es ist kein Kunde ausgewählt. Auftrag wird nicht gespeichert."));
                return;
            }
            if (TargetDateSelected && !Order.TargetDate.IsValid())
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Das Zieldatum wurde aktiviert, ist aber nicht gültig. Auftrag wird nicht gespeichert."));
                return;
            }
            FinishOrderEnabled = false;
            IsSaving = true;
            IsLoading = true;

            // Marking happens before any saving and outside the try block.
            _synchronizationService.MarkForUpdate(Order);

            // Without the option, both the address and its id are removed before saving.
            if (!SeperateShippingAddressSelected)
            {
                Order.SeparateShippingAddress = null;
                Order.SeparateShippingAddressId = null;
            }

            try
            {
                // The existing report is looked up for every order type: visit orders reuse its id
                // and travel report index, and any other type deletes it.
                var existingReport = await ReportService.GetContactReportForOrder(Order.Id);

                if (Order.OrderType == Models.Orders.OrderType.OrderWithVisit)
                { 
                    // The old date is captured before the report is rebuilt, so a moved date can
                    // be detected.
                    var prevDate = existingReport?.Date ?? Order.ContractDate;
                    // Reusing the existing id lets the save overwrite that report; a new report
                    // gets index -1.
                    var report = new CustomerContactReport
                    {
                        Id = existingReport?.Id,
                        Order = Order,
                        OrderId = Order.Id,
                        Address = CustomerAssortment.MainCustomer.Address,
                        AddressId = CustomerAssortment.MainCustomer.AddressId,
                        Customer = CustomerAssortment.MainCustomer,
                        CustomerId = CustomerAssortment.MainCustomer.Id,
                        User = UserService.CurrentUser,
                        UserId = UserService.CurrentUser.DistrictId,
                        Date = Order.ContractDate,
                        CreationDateTime = DateTime.UtcNow,
                        IndexInTravelReport = existingReport?.IndexInTravelReport ?? -1
                    };
                    Logger.Log($"Kontaktbericht für den {report.Date} wird mit Order={Order.Id} überschrieben.");
                    await ReportService.SaveReport(report);
                    // When the date has moved, the previous date's reports are reordered as well
                    // as the new date's; both calls are skipped for a report sent in another
                    // travel report. Example: a report on one day with a contract date two days
                    // later gives two reorder calls, and an unchanged date gives one.
                    if (prevDate.CompareTo(report.Date) != 0)
                    {
                        if (!report.IsSendInOtherTravelReport)
                            await ReportService.ReorderSingleReport(prevDate, report.User);
                    }
                
                    if (!report.IsSendInOtherTravelReport)
                        await ReportService.ReorderSingleReport(report.Date, report.User);
                }
                else if (existingReport != null)
                {
                    Logger.Log($"CustomerContactReport für {existingReport.Date} und Order={Order.Id} wird gelöscht.");
                    await ReportService.DeleteReport(existingReport);
                }

                // The order is updated only after the report work has succeeded.
                await _orderService.UpdateOrder(Order);
            }
            catch (Exception e)
            {
                // On failure the flags are reset and finishing is enabled again, so the user can
                // retry while the screen stays open.
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
                IsLoading = false;
                IsSaving = false;
                FinishOrderEnabled = true;
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Der Auftrag konnte nicht gespeichert werden."));
                return;
            }

            IsLoading = false;
            IsSaving = false;
            // After a successful save, finishing stays disabled and the screen closes.
            FinishOrderEnabled = false;
            Close(this);
        }
    }
}
