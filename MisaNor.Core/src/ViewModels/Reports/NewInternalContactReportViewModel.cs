/*
 * Creates a new internal contact report or edits an existing one. Prepare stores the navigation
 * ids, and Initialize uses them to load the travel report and to choose between edit mode (a
 * nonzero SingleReportId) and new mode. New mode builds the report from the current user's main
 * customer address. Initialize also loads the valid dates and narrows IsEditable by the user's
 * write permission. The save command checks e-mail and annotation, saves, and reorders single
 * reports when the date changed. The delete command asks for confirmation before it deletes and
 * clears the cache.
 */
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Reports
{
    public class NewInternalContactReportViewModel : BaseNavigationViewModel, IMvxViewModel<NewInternalContactReportViewModel.Parameter>
    {
        /// <summary>
        /// The default instance means Initialize reads zero ids if Prepare never ran, and zero ids
        /// lead to the new-report branch.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public class Parameter
        {
            public string Id { get; internal set; }

            /// <summary>
            /// Read only when the travel report service has no PendingReport.
            /// </summary>
            public int ReportId { get; internal set; }

            /// <summary>
            /// A nonzero value loads that report for editing; zero creates a new report.
            /// </summary>
            public int SingleReportId { get; internal set; }
        }

        private InternalContactReport _internalContactReport;

        public InternalContactReport InternalContactReport
        {
            get => _internalContactReport;
            set
            {
                _internalContactReport = value;
                RaisePropertyChanged(() => InternalContactReport);
            }
        }

        private TravelReport _travelReport;

        /// <summary>
        /// These are bounds for the date picker. Initialize sets MaxDate to UTC now, then to local
        /// now once an existing report is loaded.
        /// </summary>
        private DateTime _minDate, _maxDate;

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

        private List<DateTime> _validDates;

        public List<DateTime> ValidDates
        {
            get => _validDates;
            set
            {
                _validDates = value;
                RaisePropertyChanged(() => ValidDates);
            }
        }

        private DateTime _date;

        /// <summary>
        /// The setter copies the date into the loaded report so picker changes reach the model that
        /// gets saved. In new mode Date is set before the report exists, so the object initializer
        /// copies it across instead.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                if (InternalContactReport != null)
                {
                    InternalContactReport.Date = value;
                }
                RaisePropertyChanged(() => Date);
            }
        }

        private bool _canDeleteReport;

        /// <summary>
        /// The getter also requires IsEditable, so the stored flag alone never enables deletion.
        /// Initialize raises the change again at its end because IsEditable is settled after this
        /// setter has already raised.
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

        /// <summary>
        /// This holds the date the report had when loaded, or MinValue for a new report.
        /// DoSaveReport compares it with the saved date to decide whether to reorder.
        /// </summary>
        private DateTime _prevDate;

        private readonly ITravelReportService _travelReportService;
        private readonly ICustomerService _customerService;
        private readonly ISingleReportService _singleReportService;

        public NewInternalContactReportViewModel(
            IPopupCreator popupCreator,
            ISingleReportService singelReportService,
            ITravelReportService travelReportService,
            IUserService userService,
            ICustomerService customerService,
            IMvxNavigationService mvxNavigationService) : base(popupCreator, userService, mvxNavigationService)
        {
            _singleReportService = singelReportService;
            _travelReportService = travelReportService;
            _customerService = customerService;
            _prevDate = DateTime.MinValue;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            IsMandatoryLoading = true;
            MaxDate = DateTime.UtcNow;
            MinDate = DateTime.MinValue;

            // A pending travel report in the service takes precedence over loading one by ReportId
            // for the current user.
            _travelReport = _travelReportService.PendingReport ??
                await _travelReportService
                        .GetTravelReportById(NavigationParameter.ReportId, UserService.CurrentUser, true);

            if (NavigationParameter.SingleReportId != 0)
            {
                Title = "Interner Kontaktbericht";
                // The result is cast with 'as', so a report of another type leaves
                // InternalContactReport null and skips the block below.
                InternalContactReport = await _singleReportService.GetReportById<InternalContactReport>(NavigationParameter.SingleReportId) as InternalContactReport;
                if (InternalContactReport != null)
                {
                    Date = InternalContactReport.Date;
                    _prevDate = Date;
                    MaxDate = DateTime.Now;
                    // Deletion is allowed only when there is no travel report or the travel
                    // report's status is still Inserted.
                    CanDeleteReport = _travelReport == null || _travelReport.SyncStatus == SynchronizationStatus.Inserted;
                }
                IsEditable = _travelReport == null || _travelReport.SyncStatus == SynchronizationStatus.Inserted;
            }
            else
            {
                CanDeleteReport = false;
                Title = "Neuer Interner Kontaktbericht";
                // A new report defaults to the travel report's date, or to UTC now when there is
                // no travel report.
                Date = (_travelReport?.Date ?? DateTime.UtcNow);

                var customer = await _customerService.GetCustomerAssortmentByCustomerId(UserService.CurrentUser.PersonalCustomerId);
                // Without the user's main customer there is no address to copy. The branch clears
                // both loading flags, shows a popup whose callback closes the view, and returns
                // before any report is created.
                if (customer?.MainCustomer == null)
                {
                    Logger.Log("Der zu dem Benutzer zugehörige Kunde konnte nicht geladen werden",
                                Prinonor.Common.Debugging.Severity.Error);
                    IsLoading = false;
                    IsMandatoryLoading = false;
                    PopupCreator.ShowSimplePopup(
                        new PopupOptions(
                            "Fehler",
                            "Der zu dem Benutzer zugehörige Kunde konnte nicht geladen werden",
                            "OK",
                            null,
                            () => Close(this)));
                    return;
                }


                // The address is built from the main customer's address, and UserId takes the
                // current user's DistrictId.
                InternalContactReport = new InternalContactReport
                {
                    Address = new Models.Common.Address(customer.MainCustomer.Address),
                    Date = Date,
                    CreationDateTime = DateTime.Now,
                    User = UserService.CurrentUser,
                    UserId = UserService.CurrentUser.DistrictId
                };
                IsEditable = true;
            }

            // Falls back to the current user's DistrictId when no report could be loaded.
            var userId = InternalContactReport != null ? InternalContactReport.UserId : UserService.CurrentUser.DistrictId;
            ValidDates = await _travelReportService.GetValidDatesForSingleReports(userId);
            // The final editability needs the earlier mode result, a loaded report and write
            // permission for the report's user. For example, an Inserted travel report with a
            // loaded report still ends read-only if UserCanWriteUserData returns false.
            IsEditable = IsEditable &&
                         InternalContactReport != null &&
                         UserService.UserCanWriteUserData(InternalContactReport.UserId, null);

            IsMandatoryLoading = false;

            RaisePropertyChanged(() => CanDeleteReport);
        }

        private IMvxCommand _saveReportCommand;

        public IMvxCommand SaveReportCommand => _saveReportCommand ?? (_saveReportCommand = new MvxCommand(DoSaveReport));

        /// <summary>
        /// Runs as an async void command handler. Exceptions from the awaited service calls are not
        /// caught here.
        /// </summary>
        private async void DoSaveReport()
        {
            IsSaving = true;

            // InvalidEmails comes from the base class. Any count above zero stops the save before
            // the report is touched.
            if (InvalidEmails > 0)
            {
                IsSaving = false;

                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Die E-Mail Adresse ist ungültig."));
                return;
            }

            // A non-blank annotation is required; a blank one only shows a popup and the view
            // stays open.
            if (!String.IsNullOrWhiteSpace(InternalContactReport.Annotation))
            {
                DataHasChanged = false;
                // A failed date check only shows an informational popup, and the save still goes
                // ahead.
                if (!(await _travelReportService.CheckDateForSingleReport(InternalContactReport.Date)))
                {
                    PopupCreator.ShowSimplePopup(
                    new PopupOptions("Achtung", 
                    "Da das Datum vor dem zuletzt synchronisierten Reisebericht liegt, wird der Besuchsbericht mit dem nächsten angelegten Reisebericht nachgereicht."));
                }
                
                await _singleReportService.SaveReport(InternalContactReport, false);
                // When the date changed, reports are reordered on both the new and the old date. A
                // new report has _prevDate equal to MinValue, so saving one dated, for example,
                // March 3 reorders March 3 and MinValue. Reports flagged IsSendInOtherTravelReport
                // are not reordered.
                if (_prevDate.CompareTo(InternalContactReport.Date) != 0)
                {
                    if (!InternalContactReport.IsSendInOtherTravelReport)
                        await _singleReportService.ReorderSingleReport(InternalContactReport.Date, InternalContactReport.User);
                    if (!InternalContactReport.IsSendInOtherTravelReport)
                        await _singleReportService.ReorderSingleReport(_prevDate, InternalContactReport.User);
                }
                IsSaving = false;
                Close(this);
            }
            else
            {
                PopupCreator.ShowSimplePopup(
                    new PopupOptions(
                        "Achtung",
                        "Sie müssen eine Kontaktnotiz angeben."));
            }

            // Resets the flag on the missing-annotation path. After a successful save it runs
            // again after Close.
            IsSaving = false;
        }

        private IMvxCommand _deleteReportCommand;

        /// <summary>
        /// Lazily creates the command on first access and exposes it as the plain ICommand
        /// interface.
        /// </summary>
        public System.Windows.Input.ICommand DeleteReportCommand
        {
            get
            {
                _deleteReportCommand = _deleteReportCommand ?? new MvxCommand(AskAndDeleteReport);
                return _deleteReportCommand;
            }
        }

        private void AskAndDeleteReport()
        {
            // Repeats the CanDeleteReport check here, so invoking the command while deletion is
            // not allowed only logs a warning.
            if (!CanDeleteReport)
            {
                Logger.Log("Report kann nicht gelöscht werden", Prinonor.Common.Debugging.Severity.Warning);
                return;
            }
            PopupCreator.ShowSimplePopup(
                new PopupOptions(
                    "Achtung",
                    "Der Bericht wird unwiderruflich gelöscht. Fortfahren?",
                    "Ja, Bericht löschen",
                    "Nein, Bericht nicht löschen",
                    DeleteReport));
        }

        /// <summary>
        /// Called only from the confirm button of the popup. It keeps the blocking loader on while
        /// the service deletes, and then clears the cache before closing.
        /// </summary>
        private async void DeleteReport()
        {
            IsMandatoryLoading = true;
            await _singleReportService.DeleteReport(InternalContactReport);
            SendClearCache();

            IsMandatoryLoading = false;
            Close(this);
        }
    }
}
