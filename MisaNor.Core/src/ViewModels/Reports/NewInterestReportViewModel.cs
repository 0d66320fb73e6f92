/*
 * Drives a screen for creating or editing an interest report that belongs to an interested person
 * or a customer. The state of the related travel report decides whether the report can be edited
 * or deleted. Navigation passes a Parameter to Prepare. Initialize then either loads a saved
 * report by its single-report id or builds a new one with an empty interested person, lays any
 * pending form values over it through ApplyStateValues, and narrows IsEditable step by step. The
 * four _tmp fields carry unsaved form values between screens and saved state:
 * CopyAttributesToLocal fills them from the report, and ReloadFromBundle or a returning Parameter
 * feeds them back in. The save and delete commands persist through the single-report service,
 * clear caches and close the view.
 */
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common.Debugging;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Reports
{
    public class NewInterestReportViewModel : BaseNavigationViewModel, IMvxViewModel<NewInterestReportViewModel.Parameter>
    {
        public event EventHandler FireShowInterestedPersonsEvent;

        /// <summary>
        /// Carries ids and form values across navigation. The setters are internal, so only this
        /// assembly fills it. The string members default to empty rather than null, and
        /// ApplyStateValues treats an empty value as "nothing to restore".
        /// </summary>
        public class Parameter
        {
            public bool HideChooseCustomer { get; internal set; }
            /// <summary>
            /// Id of the travel report to look up when the travel report service has no pending
            /// report.
            /// </summary>
            public int ReportId { get; internal set; }
            /// <summary>
            /// Zero means a new report; any other value is loaded as an existing interest report in
            /// Initialize.
            /// </summary>
            public int SingleReportId { get; internal set; }
            /// <summary>
            /// When not blank, Initialize replaces the report's interested person with the person
            /// loaded by this id, after either load path has run.
            /// </summary>
            public string InterestedPersonId { get; internal set; } = string.Empty;

            /// <summary>
            /// Holds the text of a DateTime and a bool as written by CopyAttributesToLocal;
            /// ApplyStateValues parses them back with TryParse.
            /// </summary>
            public string ReportDateTime { get; internal set; } = string.Empty;
            public string ReportFlag { get; internal set; } = string.Empty;
            public string Notes { get; internal set; } = string.Empty;
            public string RouteAnnotations { get; internal set; } = string.Empty;
        }

        private TravelReport _travelReport;
        private int _reportId;
        private int _singleReportId;
        /// <summary>
        /// The same four keys are written in SaveStateToBundle and read in ReloadFromBundle, so the
        /// two must stay in step.
        /// </summary>
        private const string InterestDateReportKey = "interestreportdatekey";
        private const string InterestFlagReportKey = "interestreportflagkey";
        private const string InterestNoteReportKey = "interestreportnotekey";
        private const string InterestRouteInfoReportKey = "interestreportrouteinfokey";
        /// <summary>
        /// These stay null until filled. Initialize copies the Parameter values in only while a
        /// field is still null, so values already restored, for example by ReloadFromBundle, take
        /// precedence.
        /// </summary>
        private string _tmpreportDateTime;
        private string _tmpReportFlag;
        private string _tmpNotes;
        private string _tmpRouteAnnotations;
        /// <summary>
        /// Set when a saved report has neither an interested person nor a customer. After that,
        /// ApplyStateValues, CopyAttributesToLocal and both bundle methods do nothing.
        /// </summary>
        private bool _cancelInit;

        public bool EditText
        {
            get
            {
                // True only while the report is editable and has no CustomerId. This is a computed
                // property that raises no change of its own, so Initialize raises it explicitly at
                // the end.
                return IsEditable && InterestReport != null && InterestReport.CustomerId == null;
            }
        }

        private InterestReport _interestReport;
        public InterestReport InterestReport
        {
            get
            {
                return _interestReport;
            }
            set
            {
                _interestReport = value;
                RaisePropertyChanged(() => InterestReport);
            }
        }

        private bool _hideChooseCustomerButton;
        public bool HideChooseCustomerButton
        {
            get { return _hideChooseCustomerButton; }
            set { _hideChooseCustomerButton = value; RaisePropertyChanged(() => HideChooseCustomerButton);  }
        }

        private IEnumerable<InterestedPerson> _interestedPersonsForUser;

        public IEnumerable<InterestedPerson> InterestedPersonsForUser
        {
            get { return _interestedPersonsForUser; }
            set
            {
                _interestedPersonsForUser = value;
                RaisePropertyChanged(() => InterestedPersonsForUser);
            }
        }

        private DateTime _minDate;

        public DateTime MinDate
        {
            get { return _minDate; }
            set { _minDate = value; RaisePropertyChanged(() => MinDate);}
        }

        private DateTime _maxDate;

        public DateTime MaxDate
        {
            get { return _maxDate; }
            set { _maxDate = value; RaisePropertyChanged(() => MaxDate); }
        }

        private List<DateTime> _validDates;

        public List<DateTime> ValidDates
        {
            get { return _validDates; }
            set { _validDates = value; RaisePropertyChanged(() => ValidDates); }
        }

        private DateTime _date;

        public DateTime Date
        {
            get { return _date; }
            // Also writes the value into InterestReport.Date when a report exists. Because of
            // this, ApplyStateValues assigning Date changes the report's date as well.
            set
            {
                _date = value;
                if(InterestReport != null)
                    InterestReport.Date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        /// <summary>
        /// The date of the saved report as loaded, or DateTime.MinValue for a new report. Saving
        /// compares against it to decide whether single reports need reordering.
        /// </summary>
        private DateTime _prevDate;

        private bool _canDeleteReport;

        public bool CanDeleteReport
        {
            // Combined with IsEditable, so any later narrowing of IsEditable also blocks deletion
            // even when the stored flag is true.
            get { return IsEditable && _canDeleteReport; }
            set
            {
                _canDeleteReport = value; RaisePropertyChanged(() => CanDeleteReport);
            }
        }

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        private readonly ISingleReportService _singleReportService;
        private readonly ITravelReportService _travelReportService;
        private readonly IInterestedPersonService _interestedPersonService;

        private MvxCommand<InterestedPerson> _chooseInterestedPersonCommand;
        private MvxCommand<InterestedPerson> _createNewInterestedPersonCommand;
        private MvxCommand<InterestedPerson> _saveInterestReportCommand;
        private MvxCommand _deleteReportCommand;

        public NewInterestReportViewModel(
            IPopupCreator popupCreator,
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            IInterestedPersonService interestedPersonService,
            IUserService userService,
            IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _interestedPersonService = interestedPersonService;
            _cancelInit = false;
            _prevDate = DateTime.MinValue;
        }

        public bool ShowChooseCustomerButton
        {
            // Computed on each read and not raised when its inputs change, which is why Initialize
            // raises it once loading is finished. Archived reports and the HideChooseCustomer
            // parameter both hide the button.
            get
            {
                if (InterestReport != null && InterestReport.IsArchivedReport)
                {
                    return false;
                }

                if (HideChooseCustomerButton)
                    return false;

                return true;
            }
        }

        public void Prepare(Parameter parameter)
        {
            // Only stores the parameter; Initialize reads it afterwards.
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Set back to false on both exits: the early return for a report without a person or
            // customer, and the normal end.
            IsMandatoryLoading = true;

            _tmpreportDateTime = _tmpreportDateTime ?? NavigationParameter.ReportDateTime;
            _tmpReportFlag = _tmpReportFlag ?? NavigationParameter.ReportFlag;
            _tmpNotes = _tmpNotes ?? NavigationParameter.Notes;
            _tmpRouteAnnotations = _tmpRouteAnnotations ?? NavigationParameter.RouteAnnotations;
            HideChooseCustomerButton = NavigationParameter.HideChooseCustomer;

            // Starts as true and is afterwards only narrowed, by archiving, by the travel report's
            // sync status and by write permission on the report's owner.
            IsEditable = true;
            MaxDate = DateTime.UtcNow;
            MinDate = DateTime.MinValue;

            _reportId = NavigationParameter.ReportId;
            _singleReportId = NavigationParameter.SingleReportId;

            // The travel report is taken from the service's pending report first, then looked up
            // by ReportId, and for a saved report finally by the report's date and user.
            _travelReport = _travelReportService.PendingReport;

            if (_travelReport == null)
                _travelReport =
                    await _travelReportService.GetTravelReportById(_reportId, UserService.CurrentUser);

            if (_singleReportId != 0) //report wurde bereits gespeichert
            {
                // The result is cast with as, so a report of another type yields null. In that
                // case the block below is skipped, but the IsEditable narrowing still runs.
                InterestReport =
                    await _singleReportService.GetReportById<InterestReport>(_singleReportId) as InterestReport;
                if (InterestReport != null)
                {
                    if (_travelReport == null)
                        _travelReport =
                            await _travelReportService.GetTravelReportByDate(InterestReport.Date, InterestReport.User);
                    // Recorded before Date is assigned. The Date setter writes the same value back
                    // into the report, so the report itself is unchanged.
                    _prevDate = InterestReport.Date;
                    Date = InterestReport.Date;
                    MaxDate = DateTime.Now;

                    // The popup closes the view when confirmed. Returning here skips
                    // ApplyStateValues, the permission check and the valid-date loading, and
                    // _cancelInit turns the state methods into no-ops.
                    if (InterestReport.InterestedPerson == null && InterestReport.Customer == null)
                    {
                        PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",  "Der Interessent zu diesem Bericht konnte nicht geladen werden.","OK", null,
                            () => Close(this)), false);

                        Logger.Log("InterestReport.InterestedPerson == null", Severity.Error);

                        _cancelInit = true;
                        IsMandatoryLoading = false;
                        return;
                    }

                    // The interested person's name is preferred; the customer's name is used only
                    // when there is no person.
                    string name = InterestReport.InterestedPerson != null 
                        ? InterestReport.InterestedPerson.Name
                        : InterestReport.Customer.Name;

                    if (!InterestReport.IsArchivedReport)
                    {
                        Title = "Interessentenbericht für: " + name;
                        // Candidates are loaded for the report's owner with false as the second
                        // argument, while a new report loads them for the current user's
                        // DistrictId with true.
                        InterestedPersonsForUser =
                            await _interestedPersonService.GetInterestedPersonsForUser(InterestReport.UserId, false);

                    }
                    else
                    {
                        Title = "Archivierter Interessentenbericht für: " + name;
                        IsEditable = false;
                    }

                    // Deletion is allowed while the travel report is still Inserted or there is
                    // none. For example, a travel report with any other status gives false here,
                    // and the narrowing below also makes the report read-only.
                    CanDeleteReport = ((_travelReport != null &&
                                        _travelReport.SyncStatus == SynchronizationStatus.Inserted) ||
                                       _travelReport == null);

                }

                // An archived report stays read-only; any other report is editable only while its
                // travel report is still only Inserted or there is none. The
                // ShowChooseCustomerButton check and later narrowing still apply.
                IsEditable = IsEditable && ((_travelReport != null &&
                                   _travelReport.SyncStatus == SynchronizationStatus.Inserted)
                              || _travelReport == null);

            }
            else
            {
                CanDeleteReport = false;
                Title = "Neuer Interessentenbericht";
                // The date comes from the travel report when one exists, otherwise from UtcNow.
                // The report below stores only its Date part, so time is dropped.
                Date = _travelReport != null ? _travelReport.Date : DateTime.UtcNow;
                // The person is created with an empty Address and Location and Inserted status.
                // Because of this, CheckInterestReport finds an address and only Name1 decides
                // whether saving can go ahead.
                InterestReport = new InterestReport()
                {
                    Date = Date.Date,
                    CreationDateTime = DateTime.Now,
                    User = UserService.CurrentUser,
                    UserId = UserService.CurrentUser.DistrictId,
                    InterestedPerson = new InterestedPerson()
                    {
                        Address = new Address()
                            {Location = new Location()},
                        CreatingUserId = UserService.CurrentUser.DistrictId,
                        CreatingUser = UserService.CurrentUser,
                        SyncStatus = SynchronizationStatus.Inserted
                    },
                    ReportWithVisit = true
                };
                InterestedPersonsForUser =
                    await _interestedPersonService.GetInterestedPersonsForUser(UserService.CurrentUser.DistrictId, true);
                IsEditable = true;
            }

            // Runs after both load paths, including for archived reports, and rewrites the title
            // with the loaded person's name. RaisePropertyChanged is needed because changing
            // members of the report does not notify on its own.
            if (!string.IsNullOrWhiteSpace(NavigationParameter.InterestedPersonId) && InterestReport != null)
            {
                InterestReport.InterestedPersonId = NavigationParameter.InterestedPersonId;
                InterestReport.InterestedPerson = await _interestedPersonService.GetInterestedPersonById(NavigationParameter.InterestedPersonId);
                Title = "Interessentenbericht für: " + InterestReport.InterestedPerson.Name;
                RaisePropertyChanged(() => InterestReport);
            }

            // Runs after loading so that restored form values override the values just loaded.
            ApplyStateValues();

            // Write permission is checked against the report's owner id; without a report, nothing
            // is editable.
            IsEditable = IsEditable &&
                         InterestReport != null 
                         && UserService.UserCanWriteUserData(InterestReport.UserId);

                         

            if (IsEditable)
            {
                var userId = InterestReport != null ? InterestReport.UserId : UserService.CurrentUser.DistrictId;
                // Valid dates are only fetched when the report stays editable, so read-only
                // screens skip this service call.
                ValidDates = await _travelReportService.GetValidDatesForSingleReports(userId);
            }

            // These three properties are computed from state set above and do not notify by
            // themselves.
            RaisePropertyChanged(() => EditText);
            RaisePropertyChanged(() => ShowChooseCustomerButton);
            RaisePropertyChanged(() => CanDeleteReport);

            IsMandatoryLoading = false;
        }

        public async void Init(int reportId, int singleReportId, string interestedPersonId, string tmpReportDateTime,
            string tmpReportFlag,
            string tmpNotes, string tmpRouteAnnotations, bool hideChooseCustomer)
        {
        }


        #region Commands


        public ICommand ChooseInterestedPersonCommand
        {
            get
            {
                // Each command is created on first access and the same instance is returned
                // afterwards.
                _chooseInterestedPersonCommand = _chooseInterestedPersonCommand ??
                                                 new MvxCommand<InterestedPerson>(DoChooseInterestedPersonCommand);
                return _chooseInterestedPersonCommand;
            }
        }

        private void DoChooseInterestedPersonCommand(InterestedPerson ip)
        {
            // Both the object and its id are set so that they agree when saved. Raising
            // InterestReport refreshes bindings to the person's fields.
            InterestReport.InterestedPerson = ip;
            InterestReport.InterestedPersonId = ip.Id;
            RaisePropertyChanged(() => InterestReport);
            Title = "Interessentenbericht für: " + InterestReport.InterestedPerson.Name;
        }


        public ICommand CreateNewInterestedPersonCommand
        {
            get
            {
                _createNewInterestedPersonCommand = _createNewInterestedPersonCommand ??
                                                    new MvxCommand<InterestedPerson>(
                                                        DoCreateNewInterestedPersonCommand);
                return _createNewInterestedPersonCommand;
            }
        }

        private void DoCreateNewInterestedPersonCommand(InterestedPerson obj)
        {

          // Moves the current date, visit flag and notes into the _tmp fields first, so they are
          // handed to the person editor together with the report ids.
          CopyAttributesToLocal();

            NavigateTo<UpdateInterestedPersonViewModel, UpdateInterestedPersonViewModel.Parameter>(
                    new UpdateInterestedPersonViewModel.Parameter
                    {
                        ReportId = _reportId,
                        SingleReportId = _singleReportId,
                        ReportDateTime = _tmpreportDateTime,
                        ReportFlag = _tmpReportFlag,   
                        Notes = _tmpNotes, 
                        RouteAnnotations = _tmpRouteAnnotations
                    });
        }

        public ICommand SaveInterestReportCommand
        {
            get
            {
                _saveInterestReportCommand = _saveInterestReportCommand ??
                                             new MvxCommand<InterestedPerson>(DoSaveInterestReportCommand);
                return _saveInterestReportCommand;
            }
        }

        /// <summary>
        /// Order of steps: validate, warn if the date check fails (the save still goes ahead),
        /// save, reorder by date, clear caches, close. IsSaving is only reset on this path after
        /// the save and reordering have finished.
        /// </summary>
        private async void DoSaveInterestReportCommand(InterestedPerson obj)
        {
            if (!CheckInterestReport())
                return;

            IsSaving = true;

            if (!await _travelReportService.CheckDateForSingleReport(InterestReport.Date))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                    "Da das Datum vor dem zuletzt synchronisierten Reisebericht liegt, wird der Besuchsbericht mit dem nächsten angelegten Reisebericht nachgereicht."),
                    false);
            }

            await _singleReportService.SaveReport(InterestReport, false);

            // When the date changed, single reports on both the new and the previous date are
            // reordered, unless IsSendInOtherTravelReport is set. For example, a report loaded on
            // the 3rd and moved to the 5th reorders the 5th, then the 3rd.
            if (_prevDate.CompareTo(InterestReport.Date) != 0)
            {
                if (!InterestReport.IsSendInOtherTravelReport)
                    await _singleReportService.ReorderSingleReport(InterestReport.Date,
                        InterestReport.User);
                if (!InterestReport.IsSendInOtherTravelReport)
                    await _singleReportService.ReorderSingleReport(_prevDate,
                        InterestReport.User);
            }

            SendClearCache();

            IsSaving = false;

            Close(this);
        }

        private bool CheckInterestReport()
        {
            // Saving requires an interested person with an address and a non-empty Name1. Any
            // other case shows a message and returns false, so no save runs.
            if (InterestReport.InterestedPerson != null && InterestReport.InterestedPerson.Address != null)
            {
                if (string.IsNullOrEmpty(InterestReport.InterestedPerson.Address.Name1))
                {
                    ShowErrorMessage("Vorsicht", "Bitte geben Sie einen Namen ein.");
                    return false;
                }

                return true;
            }
            else
            {
                ShowErrorMessage("Vorsicht", "Es ist kein Interessent ausgewählt");
                return false;
                
            }
        }

        public ICommand DeleteReportCommand
        {
            get
            {
                _deleteReportCommand = _deleteReportCommand ?? new MvxCommand(AskAndDeleteReport);
                return _deleteReportCommand;
            }
        }

        private void AskAndDeleteReport()
        {
            // Checks CanDeleteReport again, which includes IsEditable, so a command fired on a
            // read-only report only logs a warning.
            if (!CanDeleteReport)
            {
                Logger.Log("Report kann nicht gelöscht werden", Severity.Warning);
                return;
            }

            // DeleteReport is passed as the confirm action and runs only when the user accepts;
            // declining does nothing.
            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
                    "Der Bericht wird unwiderruflich gelöscht. Fortfahren?",
                    "Ja, Bericht löschen", "Nein, Bericht nicht löschen",
                    DeleteReport), false);
        }

        private async void DeleteReport()
        {
            // Shows the loading state while deleting, clears caches, then closes the view.
            IsMandatoryLoading = true;
            await _singleReportService.DeleteReport(InterestReport, null);
            SendClearCache();
            IsMandatoryLoading = false;
            Close(this);
        }

        private void ApplyStateValues()
        {
            // Does nothing after a cancelled init or before a report exists. Values stored while
            // the report is missing stay in the _tmp fields until a later call applies them.
            if (_cancelInit)
                return;

            if (InterestReport == null)
                return;

            if (!string.IsNullOrEmpty(_tmpreportDateTime))
            {
                // An unparsable date is ignored. A parsed date keeps its time part and goes
                // through the Date setter, so the report's date changes too.
                if (DateTime.TryParse(_tmpreportDateTime, out DateTime dto))
                {
                    Date = dto;
                }
            }

            if (!string.IsNullOrEmpty(_tmpReportFlag))
            {
                // For example, "True" sets ReportWithVisit to true, while text that does not parse
                // leaves the report's flag as it is.
                if (bool.TryParse(_tmpReportFlag, out bool b))
                    InterestReport.ReportWithVisit = b;
            }

            // An empty or null note keeps the report's existing annotation, so a note cleared by
            // the user is not restored as empty.
            if (!string.IsNullOrEmpty(_tmpNotes))
            {
                InterestReport.Annotation = _tmpNotes;
            }

            if (!string.IsNullOrEmpty(_tmpRouteAnnotations))
            {
                InterestReport.RouteAnnotation = _tmpRouteAnnotations;
            }

            RaisePropertyChanged(() => InterestReport);
        }

        private void CopyAttributesToLocal()
        {
            if (_cancelInit)
                return;

            // Written with the current culture's ToString and read back with TryParse in
            // ApplyStateValues, so the round trip relies on the same culture being used for both.
            _tmpreportDateTime = InterestReport.Date.ToString();
            _tmpReportFlag = InterestReport.ReportWithVisit.ToString();
            _tmpNotes = InterestReport.Annotation;
            _tmpRouteAnnotations = InterestReport.RouteAnnotation;
        }

        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            if (_cancelInit)
                return;

            // Refreshes the _tmp fields from the report so the bundle holds the values currently
            // on screen rather than older ones.
            CopyAttributesToLocal(); 

            bundle.Data.Add(InterestDateReportKey, _tmpreportDateTime);
            bundle.Data.Add(InterestFlagReportKey, _tmpReportFlag);
            bundle.Data.Add(InterestNoteReportKey, _tmpNotes);
            bundle.Data.Add(InterestRouteInfoReportKey, _tmpRouteAnnotations);

            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            if (_cancelInit)
                return;

            // Keys missing from the bundle leave the matching _tmp field as it is.
            // ApplyStateValues then pushes the values into the report, if one is loaded.
            base.ReloadFromBundle(state);

            if (state.Data.TryGetValue(InterestDateReportKey, out string date))
            {
                _tmpreportDateTime = date;
            }

            if (state.Data.TryGetValue(InterestFlagReportKey, out string flag))
            {
                _tmpReportFlag = flag;
            }

            if (state.Data.TryGetValue(InterestNoteReportKey, out string notes))
            {
                _tmpNotes = notes;
            }

            if (state.Data.TryGetValue(InterestRouteInfoReportKey, out string infos))
            {
                _tmpRouteAnnotations = infos;
            }

            ApplyStateValues();
        }

        #endregion
    }
}
