/*
 * Edits a single customer contact report that lives in the single report service as its current
 * report, so most properties read and write through that shared object instead of a local copy.
 * Navigation hands over a Parameter through Prepare, and Initialize then runs InitAsync. InitAsync
 * loads the owning travel report and sets editability and deletability from it. It then either
 * shows a blank, read-only address form and asks for a customer, or loads an existing report by
 * id. The LoadCustomer override, also used when an order is chosen, creates a new report for the
 * purchaser when none was loaded and rebuilds the address rows, whose change events write back
 * into the report's address. Saving validates the rows, warns about dates before the last
 * synchronized travel report, saves through the service and reorders reports when the date moved;
 * deleting and going back clear the service's current report.
 */
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Command = MisaNor.Core.Commands.Command;

namespace MisaNor.Core.ViewModels.Reports
{
    public class NewCustomerContactReportViewModel : BaseCustomerNavigationViewModel, IMvxViewModel<NewCustomerContactReportViewModel.Parameter>
    {
        /// <summary>
        /// Travel report the single report belongs to, loaded in InitAsync only when the
        /// parameter's ReportId is non-zero; InitCurrentReport checks it.
        /// </summary>
        private TravelReport _report;
        /// <summary>
        /// Holds a copy of the loaded report's order and order id, and is filled only when the
        /// loaded report has an order.
        /// </summary>
        private CustomerContactReport _originalReport;
        /// <summary>
        /// Existing report loaded by single report id; it stays null for new reports, which is what
        /// InitCurrentReport and the ownership check in InitAsync test.
        /// </summary>
        private CustomerContactReport _customerContactReport;
        /// <summary>
        /// Raised by RaiseShowCustomerDialog, which InitAsync calls when no customer id was passed.
        /// </summary>
        public event EventHandler ShowChooseCustomerDialog;
        /// <summary>
        /// Invoked by InitAsync right after an existing single report has been loaded.
        /// </summary>
        public EventHandler FireCurrentReportSet;
        private List<CustomerDetailsWrapper> _customerDetails;
        private DateTime _minDate;
        private DateTime _maxDate;
        private List<DateTime> _validDates;
        private DateTime _date;
        private bool _showOrderInformation;
        private bool _canDeleteReport;
        private bool _hideChooseCustomer;
        
        private readonly ISingleReportService _singleReportService;
        private readonly ISynchronizationService _synchronizationService;
        private readonly ITravelReportService _travelReportService;
        private readonly IOrderService _orderService;
        /// <summary>
        /// Date of the travel report at load time, or DateTime.MinValue when there is none; on save
        /// it is compared with the report date to decide whether reports need reordering.
        /// </summary>
        private DateTime _prevDate;

        public OrderType OrderType { get; set; }

        public string OrderTypeString => OrderType == OrderType.OrderWithVisit ? "Auftrag mit Besuch" : "Besuch ohne Auftrag";

        /// <summary>
        /// Reads and writes the current report's annotation; without a current report the getter
        /// returns an empty string and the setter drops the value, and the change is announced for
        /// CurrentReport.
        /// </summary>
        public string Annotation { get => CurrentReport != null ? CurrentReport.Annotation : "";
            set
            {
                if (CurrentReport != null) CurrentReport.Annotation = value;
                RaisePropertyChanged(() => CurrentReport);
            }
        }
        public string RouteAnnotation
        {
            get => CurrentReport != null ? CurrentReport.RouteAnnotation : "";
            set
            {
                if (CurrentReport != null) CurrentReport.RouteAnnotation = value;
                RaisePropertyChanged(() => CurrentReport);
            }
        }

        public List<CustomerDetailsWrapper> CustomerDetails
        {
            get => _customerDetails;
            set
            {
                _customerDetails = value;
                RaisePropertyChanged(() => CustomerDetails);
            }
        }

        /// <summary>
        /// Not stored here: the cast yields null when the service holds no report or another report
        /// type, which is why the methods below check CurrentReport for null.
        /// </summary>
        public CustomerContactReport CurrentReport
        {
            get => _singleReportService.CurrentReport as CustomerContactReport;
            set
            {
                _singleReportService.CurrentReport = value;
                RaisePropertyChanged(() => CurrentReport);
            }
        }

        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                RaisePropertyChanged(() => MinDate);
            }
        }

        public DateTime MaxDate
        {
            get => _maxDate;
            set
            {
                _maxDate = value;
                RaisePropertyChanged(() => MaxDate);
            }
        }

        public List<DateTime> ValidDates
        {
            get => _validDates;
            set
            {
                _validDates = value;
                RaisePropertyChanged(() => ValidDates);
            }
        }

        /// <summary>
        /// Also copies the date into the service's current report and assigns it back, so a date
        /// picked in the view reaches the report; _date is set first because cur.Date is filled
        /// from the Date getter.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                var cur = _singleReportService.CurrentReport as CustomerContactReport;
                if (cur != null)
                {
                    cur.Date = Date;
                    _singleReportService.CurrentReport = cur;
                }
                RaisePropertyChanged(() => Date);
            }
        }
        
        public bool ShowOrderInformation
        {
            get => _showOrderInformation;
            set
            {
                _showOrderInformation = value;
                RaisePropertyChanged(() => ShowOrderInformation);
            }
        }

        /// <summary>
        /// Combines the stored flag with IsEditable, so a report that InitAsync makes read-only
        /// cannot be deleted even if the flag is true; InitAsync raises the change at its end
        /// because setting IsEditable does not.
        /// </summary>
        public bool CanDeleteReport
        {
            get => IsEditable && _canDeleteReport;
            set
            {
                _canDeleteReport = value;
                RaisePropertyChanged(() => CanDeleteReport);
            }
        }

        public bool HideChooseCustomer
        {
            get => _hideChooseCustomer;
            set
            {
                _hideChooseCustomer = value;
                RaisePropertyChanged(() => HideChooseCustomer);
            }
        }

        private MvxCommand _saveReportCommand;

        public ICommand SaveReportCommand
        {
            get
            {
                _saveReportCommand = _saveReportCommand ?? new MvxCommand(DoSaveReportCommand);
                return _saveReportCommand;
            }
        }

        /// <summary>
        /// Always null; binding to it gives no command.
        /// </summary>
        public IMvxCommand DeselectMinorUserCommand => null;

        
        /// <summary>
        /// Without a current report only a choose-a-customer popup appears; with field errors an
        /// error popup appears and the method returns before IsSaving is set; a failed date check
        /// only warns and saving goes on.
        /// </summary>
        private async void DoSaveReportCommand()
        {
            if (CurrentReport != null)
            {
                
                if (HasErrors())
                {
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                        "Der Bericht konnte nicht angelegt werden, da mindestens ein Feld fehlerhaft gefüllt wurde."), false);
                    return;
                }

                IsSaving = true;
                var report = _singleReportService.CurrentReport as CustomerContactReport;

                // CheckDateForSingleReport returning false only triggers the notice that the
                // report is sent with the next travel report; it does not stop the save.
                if (report != null && !await _travelReportService.CheckDateForSingleReport(report.Date))
                {
                    PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", 
                        "Da das Datum vor dem zuletzt synchronisierten Reisebericht liegt, wird der Besuchsbericht mit dem nächsten angelegten Reisebericht nachgereicht."), false);
                }

                if (await _singleReportService.SaveCustomerContactDateAndAdjustOrder<CustomerContactReport>())
                {
                    // Runs only when the date differs from the travel report's date: the new
                    // date's reports are reordered first, then those of _prevDate. For example, a
                    // report loaded on 3 March and moved to 5 March reorders both days. For a new
                    // report without a travel report, _prevDate is MinValue, so any date counts as
                    // changed; reports sent in another travel report are not reordered.
                    if (report!=null && _prevDate.CompareTo(report.Date) != 0)
                    {
                        if (!report.IsSendInOtherTravelReport)
                            await _singleReportService.ReorderSingleReport(report.Date, report.User);
                        if (!report.IsSendInOtherTravelReport)
                            await _singleReportService.ReorderSingleReport(_prevDate, report.User);
                    }
                    // The data is marked unchanged before the view model closes itself.
                    DataHasChanged = false;
                    Close(this);
                }
                else
                {
                    PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", 
                        "Beim Speichern des Berichtes \"" + CurrentReport.Id + "\" ist ein Fehler aufgetreten. Bitte versuchen Sie es später erneut."), false);
                }
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Kein Kunde ausgewählt", "Bitte wählen Sie einen Kunden aus um fortfahren zu können."), false);
            }
            // Reached on every path except the early return for field errors.
            IsSaving = false;
        }

        private MvxCommand _deleteReportCommand;

        public ICommand DeleteReportCommand
        {
            get
            {
                _deleteReportCommand = _deleteReportCommand ?? new MvxCommand(AskAndDeleteReport);
                return _deleteReportCommand;
            }
        }

        /// <summary>
        /// Checks CanDeleteReport again because the command itself is not disabled; when deletion
        /// is not allowed it only logs. Otherwise the confirmation popup calls DeleteReport on yes
        /// and does nothing on no.
        /// </summary>
        private void AskAndDeleteReport()
        {
            if (!CanDeleteReport)
            {
                Logger.Log("Report kann nicht gelöscht werden", Severity.Message);
                return;
            }
            
            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", 
                "Der Bericht wird unwiderruflich gelöscht. Fortfahren?", 
                "Ja, Bericht löschen",
                "Nein, Bericht nicht löschen", DeleteReport, null), false);
        }
        
        /// <summary>
        /// Deletes the current report through the service, clears caches and closes, keeping the
        /// mandatory loading flag set while the delete is awaited.
        /// </summary>
        private async void DeleteReport()
        {
            IsMandatoryLoading = true;
            await _singleReportService.DeleteReport(CurrentReport, null);
            SendClearCache();
            IsMandatoryLoading = false;
            Close(this);
        }
        
        /// <summary>
        /// A missing current report counts as an error; otherwise the result is true as soon as one
        /// address row reports HasError.
        /// </summary>
        private bool HasErrors()
        {
            if (CurrentReport == null) return true;
            foreach (var customerDetailsWrapper in CustomerDetails)
            {
                if (customerDetailsWrapper.HasError) return true;
            }
            return false;
        }

        private MvxCommand<Order> _chooseOrderCommand;

        public ICommand ChooseOrderCommand
        {
            get
            {
                _chooseOrderCommand = _chooseOrderCommand ??
                                      new MvxCommand<Order>(DoChooseOrderCommand);
                return _chooseOrderCommand;
            }
        }

        /// <summary>
        /// Loads the order's customer first, which may build a new current report through
        /// InitCurrentReport, and only then links the order to that report and shows the order
        /// block.
        /// </summary>
        private async void DoChooseOrderCommand(Order order)
        {
            await LoadCustomer(order.CustomerId);

            if (CurrentReport != null)
            {
                CurrentReport.OrderId = order.Id;
                CurrentReport.Order = order;
                OrderType = order.OrderType;
                ShowOrderInformation = true;

                RaisePropertyChanged(() => CurrentReport);
                RaisePropertyChanged(() => OrderTypeString);
            }
        }

        private MvxCommand _showOrderSummary;

        public IMvxCommand ShowOrderSummary => _showOrderSummary ?? (_showOrderSummary = new MvxCommand(DoShowOrder)); 

        private void DoShowOrder()
        {
            // Opens the order linked to the current report through ShowOrderCommand.
            Command.Create<ShowOrderCommand>().Execute(CurrentReport.Order);
        }

        private MvxCommand _deleteOrderLink;
        public IMvxCommand DeleteOrderLink => _deleteOrderLink ?? (_deleteOrderLink = new MvxCommand(DoDeleteOrderLink));
        
        private bool _isOrderEditable;

        public bool IsOrderEditable
        {
            get => _isOrderEditable;
            set
            {
                _isOrderEditable = value;
                RaisePropertyChanged(() => IsOrderEditable);
            }
        }

        private string _orderTypeDescription;

        public string OrderTypeDescription
        {
            get => _orderTypeDescription;
            set
            {
                _orderTypeDescription = value;
                RaisePropertyChanged(() => OrderTypeDescription);
            }
        }

        /// <summary>
        /// Unlinks the order, resets the type to OrderWithoutVisit and hides the order block;
        /// RaiseAllPropertiesChanged refreshes every binding, including OrderTypeString.
        /// </summary>
        private void DoDeleteOrderLink()
        {
            CurrentReport.OrderId = null;
            CurrentReport.Order = null;
            OrderType = OrderType.OrderWithoutVisit;
            ShowOrderInformation = false;
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Defaults to an empty Parameter when Prepare is not called: CustomerId is then an empty
        /// string, not null, so InitAsync takes the customer branch with report ids 0.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public NewCustomerContactReportViewModel(ICustomerService customerService,
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            IPopupCreator popupCreator,
            IOrderService orderService,
            IUserService userService,
            ISynchronizationService synchronizationService,
            IMvxNavigationService navigationService) :
            base(customerService, popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _orderService = orderService;
            _synchronizationService = synchronizationService;
            // MinValue stands for no known travel report date.
            _prevDate = DateTime.MinValue;
        }

        /// <summary>
        /// After the base class has loaded the customer, shows order details if the current report
        /// already has an order id, makes sure a report exists and rebuilds the address rows as
        /// editable with change handlers.
        /// </summary>
        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);

            if (CurrentReport != null && !string.IsNullOrWhiteSpace(CurrentReport.OrderId))
            {
                ShowOrderInformation = true;
            }

            InitCurrentReport();
            SetCustomerDetails(CurrentReport, true);
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// Uses the parameter stored by Prepare, so Prepare has to run before Initialize.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            await InitAsync(NavigationParameter.CustomerId, NavigationParameter.ReportId, NavigationParameter.SingleReportId);
        }

        /// <summary>
        /// Order matters: defaults come first (now in UTC, editable), the travel report may then
        /// override date and editability, the customer and single report branches follow, and last
        /// editing is limited to the report's owner.
        /// </summary>
        private async Task InitAsync(string customerId, int reportId, int singleReportId)
        {
            IsMandatoryLoading = true;
            MaxDate = DateTime.UtcNow;
            MinDate = DateTime.MinValue;
            Date = MaxDate;
            IsEditable = true;


            if (reportId != 0)
            {
                // A pending report, when the service has one, is used as is; only otherwise is the
                // report fetched by id.
                _report = _travelReportService.PendingReport ?? 
                          await _travelReportService.GetTravelReportById(reportId, UserService.CurrentUser, true);
                
                if (_report != null)
                {
                    Date = _report.Date;
                    _prevDate = Date;
                    // A report in status Ok is read-only; deletion is allowed only for Inserted or
                    // Updated. Any other status leaves the report editable but not deletable.
                    IsEditable = _report.SyncStatus != SynchronizationStatus.Ok;
                    CanDeleteReport = _report.SyncStatus == SynchronizationStatus.Inserted ||
                                      _report.SyncStatus == SynchronizationStatus.Updated;
                }
            }
            else
            {
                // Without a travel report the delete flag is set, though CanDeleteReport still
                // needs IsEditable.
                CanDeleteReport = true;
            }

            // With no customer a blank report only feeds read-only rows and is not made current;
            // the user picks a customer through the dialog, and the early return skips loading
            // valid dates and the base Init.
            if (customerId == null)
            {
                var ccr = new CustomerContactReport
                {
                    Address = new Address
                    {
                        Location = new Location()
                    }
                };

                SetCustomerDetails(ccr, false);
                RaiseShowCustomerDialog();

                Title = "Neuer Kundenkontaktbericht";

                IsMandatoryLoading = false;
                return;
            }

            if (singleReportId != 0)
            {
                // If the lookup fails, CurrentReport becomes null and the title, date and order
                // setup below are skipped.
                _customerContactReport =
                    await _singleReportService.GetReportById<CustomerContactReport>(singleReportId) as
                        CustomerContactReport;

                CurrentReport = _customerContactReport;
                RaisePropertyChanged(() => Annotation);
                RaisePropertyChanged(() => RouteAnnotation);
                
                if (_customerContactReport != null)
                {
                    Title = "Kontaktbericht " + _customerContactReport.Id;
                    Date = _customerContactReport.Date;
                    // Here the upper date limit switches to local time, while the default set
                    // above is UTC.
                    MaxDate = DateTime.Now;
                    if (_customerContactReport.Order != null)
                    {
                        // The order is copied through Order's copy constructor, so later edits to
                        // the report's order do not change this snapshot.
                        _originalReport = new CustomerContactReport
                        {
                            Order = new Order(_customerContactReport.Order),
                            OrderId = _customerContactReport.OrderId
                        };
                    }

                    if (!string.IsNullOrWhiteSpace(_customerContactReport.OrderId))
                    {
                        ShowOrderInformation = true;
                        // The description is only fetched when the report has an order id.
                        OrderTypeDescription = await _orderService.GetOrderTypeDescription(_customerContactReport.Order, "Auftrag");
                    }
                }

                FireCurrentReportSet.Invoke(this, EventArgs.Empty);
            }
            else
            {
                Title = "Neuer Kundenkontaktbericht";
            }

            // An existing report stays editable only when its UserId equals the current user's
            // DistrictId; new reports pass this check. The customer chooser is hidden whenever the
            // report is read-only.
            IsEditable = IsEditable &&
                         (_customerContactReport == null || _customerContactReport.UserId.Equals(UserService.CurrentUser.DistrictId)); 
            HideChooseCustomer = !IsEditable;

            if (IsEditable)
            {
                // Valid dates are loaded for the report owner's id, or the current user's
                // DistrictId for new reports, and only when editable.
                var userId = _customerContactReport != null ? _customerContactReport.UserId : UserService.CurrentUser.DistrictId;
                ValidDates = await _travelReportService.GetValidDatesForSingleReports(userId);
            } 
            
            Init(customerId, reportId, singleReportId);
            IsMandatoryLoading = false;
            RaisePropertyChanged(() => CanDeleteReport);
        }

        public void RaiseShowCustomerDialog()
        {
            ShowChooseCustomerDialog?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Needs a purchaser and never replaces a report loaded by id. The new report copies the
        /// purchaser's address, takes the current Date and the current user with their DistrictId
        /// as UserId, and starts as a visit without order.
        /// </summary>
        private void InitCurrentReport()
        {
            var c = Purchaser;
            if (c == null) return;
            if (_customerContactReport != null) return;

            if (_report != null)
            {
                Date = Date;
            }
            _singleReportService.CurrentReport = new CustomerContactReport
            {
                Address = new Address(c.Address),
                Customer = c,
                CustomerId = c.Id,
                Date = Date,
                CreationDateTime = DateTime.Now,
                User = UserService.CurrentUser,
                UserId = UserService.CurrentUser.DistrictId,
                CustomerContactReportType = CustomerContactReportType.VisitWithoutOrder
            };
            RaisePropertyChanged(() => CurrentReport);
        }

        /// <summary>
        /// Maps a changed row back to the address by its label in lower case, so the labels in
        /// SetCustomerDetails must match these cases, e.g. "Plz:" becomes "plz:"; "hausnummer" has
        /// no colon because its label has none. Unknown labels are ignored, and a missing Location
        /// is created first.
        /// </summary>
        private void customerDetails_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var detail = sender as CustomerDetailsWrapper;
            if (detail == null) return;

            if (CurrentReport.Address.Location == null) CurrentReport.Address.Location = new Location();

            switch (detail.Label.ToLower())
            {
                case "name 1:":
                    CurrentReport.Address.Name1 = detail.Content;
                    break;
                case "name 2:":
                    CurrentReport.Address.Name2 = detail.Content;
                    break;
                case "name 3:":
                    CurrentReport.Address.Name3 = detail.Content;
                    break;
                case "name 4:":
                    CurrentReport.Address.Name4 = detail.Content;
                    break;
                case "straße:":
                    CurrentReport.Address.Location.Street = detail.Content;
                    break;
                case "hausnummer":
                        CurrentReport.Address.Location.Number = detail.Content;
                    break;
                case "plz:":
                    CurrentReport.Address.Location.PostalCode = detail.Content;
                    break;
                case "ort:":
                    CurrentReport.Address.Location.City = detail.Content;
                    break;
            }
        }

        /// <summary>
        /// Detaches the handler from the old rows only in editable mode, then builds eight rows in
        /// a fixed order from the address, using empty strings for missing parts.
        /// </summary>
        private void SetCustomerDetails(CustomerContactReport ccr, bool editable)
        {
            if (CustomerDetails != null)
            {
                if (editable)
                {
                    foreach (var detail in CustomerDetails)
                    {
                        detail.PropertyChanged -= customerDetails_PropertyChanged;
                    }
                }
            }

            var name1 = ccr.Address != null ? ccr.Address.Name1 : string.Empty;
            var name2 = ccr.Address != null ? ccr.Address.Name2 : string.Empty;
            var name3 = ccr.Address != null ? ccr.Address.Name3 : string.Empty;
            var name4 = ccr.Address != null ? ccr.Address.Name4 : string.Empty;
            var street = ccr.Address?.Location?.Street ?? string.Empty;
            var hs = ccr.Address?.Location?.Number ?? string.Empty;
            var postalCode = ccr.Address?.Location?.PostalCode ?? string.Empty;
            var city = ccr.Address?.Location?.City ?? string.Empty;

            CustomerDetails = new List<CustomerDetailsWrapper>
            {
                new CustomerDetailsWrapper("Name 1:", name1, editable),
                new CustomerDetailsWrapper("Name 2:", name2, editable),
                new CustomerDetailsWrapper("Name 3:", name3, editable),
                new CustomerDetailsWrapper("Name 4:", name4, editable),
                new CustomerDetailsWrapper("Straße:", street, editable),
                new CustomerDetailsWrapper("Hausnummer", hs, editable),
                new CustomerDetailsWrapper("Plz:", postalCode, editable, 5, 5),
                new CustomerDetailsWrapper("Ort:", city, editable)
            };

            // Handlers are attached only to editable rows, so the read-only rows of the
            // no-customer path never write into a report.
            if (editable)
            {
                foreach (var detail in CustomerDetails)
                {
                    detail.PropertyChanged += customerDetails_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Clears the service's current report before the base class discards its changes, so the
        /// shared service no longer holds this report.
        /// </summary>
        protected override void DeleteChanges()
        {
            _singleReportService.CurrentReport = null;
            base.DeleteChanges();
        }

        /// <summary>
        /// Going back always discards unsaved changes first.
        /// </summary>
        protected override  void DoGoBackCommand()
        {
            DeleteChanges();

            base.DoGoBackCommand();
        }

        /// <summary>
        /// Setters are internal, so only this assembly fills the values; the ids default to 0,
        /// which InitAsync reads as no travel report and no existing single report.
        /// </summary>
        public class Parameter
        {
            public string CustomerId { get; internal set; } = string.Empty;
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }
    }
}
