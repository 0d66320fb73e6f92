/*
 * Edits an existing interested person or creates a new one, then saves it and can continue to a
 * new interest report. Initialize, fed by Prepare, or Init with explicit arguments, copies the
 * report context into private fields and then either loads the person by id and marks it for
 * update through the synchronization service, or builds a new record flagged as inserted. The save
 * command checks e-mail, text field and postal code validity and the minimum contact data, saves,
 * closes this view and, when navigation to the report is enabled, passes the stored report context
 * on to NewInterestReportViewModel.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Customers
{
    public class UpdateInterestedPersonViewModel : BaseNavigationViewModel, IMvxViewModel<UpdateInterestedPersonViewModel.Parameter>
    {
        /// <summary>
        /// Carries the person id plus report context; the report fields are only stored here and
        /// handed on unchanged to NewInterestReportViewModel after saving.
        /// </summary>
        public class Parameter
        {
            public string InterestedPersonId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
            public string ReportDateTime { get; internal set; }
            public string ReportFlag { get; internal set; }
            public string Notes { get; internal set; }
            public string RouteAnnotations { get; internal set; }
            /// <summary>
            /// Defaults to true, so a caller that leaves it unset continues to the report after
            /// saving.
            /// </summary>
            public bool NavigateToReport { get; internal set; } = true;
        }

        #region Data

        private InterestedPerson _interestedPerson;
        private int _reportId;
        private int _singleReportId;
        private bool _navigateToReport;
        /// <summary>
        /// These temporary fields keep the report state from loading until saving, so it can be
        /// passed back to the report view.
        /// </summary>
        private string _tmpReportDateTime;
        private string _tmpReportFlag;
        private string _tmpReportNotes;
        private string _tmpReportRouteAnnotations;

        #endregion
        
        #region Services

        private readonly IInterestedPersonService _interestedPersonService;
        private readonly ISynchronizationService _synchronizationService;

        #endregion

        #region Getter/Setter

        public InterestedPerson InterestedPerson
        {
            get => _interestedPerson;
            set
            {
                _interestedPerson = value;
                RaisePropertyChanged(() => InterestedPerson);
            }
        }

        /// <summary>
        /// True only when a postal code exists and its length is not 5; for example "1234" is
        /// flagged, while a null code or missing address is not.
        /// </summary>
        public bool PostalLengthInvalid =>
            InterestedPerson != null && InterestedPerson.Address != null && InterestedPerson.Address.Location != null && InterestedPerson.Address.Location.PostalCode != null && InterestedPerson.Address.Location.PostalCode.Length != 5;

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        #endregion

        #region Constructor

        public UpdateInterestedPersonViewModel(IPopupCreator popupCreator,
            IUserService userService,
            IInterestedPersonService interestedPersonService,
            ISynchronizationService synchronizationService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            this._interestedPersonService = interestedPersonService;
            this._synchronizationService = synchronizationService;
        }

        #endregion

        #region Functions
        
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        #endregion

        #region Initialize

        public override async Task Initialize()
        {
            await base.Initialize();
            // The values are copied into fields because the save command reads these fields, not
            // NavigationParameter.
            _reportId = NavigationParameter.ReportId;
            _singleReportId = NavigationParameter.SingleReportId;
            _navigateToReport = NavigationParameter.NavigateToReport;
            _tmpReportDateTime = NavigationParameter.ReportDateTime;
            _tmpReportFlag = NavigationParameter.ReportFlag;
            _tmpReportNotes = NavigationParameter.Notes;
            _tmpReportRouteAnnotations = NavigationParameter.RouteAnnotations;

            // A blank id means a new person is created instead of loaded.
            if (!string.IsNullOrWhiteSpace(NavigationParameter.InterestedPersonId))
            {
                InterestedPerson = await _interestedPersonService.GetInterestedPersonById(NavigationParameter.InterestedPersonId);
                Title = InterestedPerson.Name;
                _synchronizationService.MarkForUpdate(InterestedPerson);
            }
            else
            {
                Title = "Neuer Interessent";
                // CreatingUserId takes the current user's DistrictId and SyncStatus Inserted marks
                // the record as new; Address and Location are created empty so the save command
                // and PostalLengthInvalid can read address fields.
                InterestedPerson = new InterestedPerson
                {
                    CreationDate = System.DateTime.Now,
                    CreatingUser = UserService.CurrentUser,
                    CreatingUserId = UserService.CurrentUser.DistrictId,
                    Address = new Address {Location = new Location()},
                    SyncStatus = SynchronizationStatus.Inserted
                };
            }
        }
        #endregion

        /// <summary>
        /// Performs the same setup as Initialize from explicit arguments; being async void, it
        /// cannot be awaited, so for an existing id InterestedPerson is only set once the load
        /// finishes.
        /// </summary>
        public async void Init(string interestedPersonId, int reportId, int singleReportId,string tmpReportDateTime, string tmpReportFlag, string tmpNotes, string tmpRouteAnnotations,
            bool navigateToReport = true)
        {
            _reportId = reportId;
            _singleReportId = singleReportId;
            _navigateToReport = navigateToReport;
            _tmpReportDateTime = tmpReportDateTime;
            _tmpReportFlag = tmpReportFlag;
            _tmpReportNotes = tmpNotes;
            _tmpReportRouteAnnotations = tmpRouteAnnotations;

            if (!string.IsNullOrWhiteSpace(interestedPersonId))
            {
                InterestedPerson = await _interestedPersonService.GetInterestedPersonById(interestedPersonId);
                Title = InterestedPerson.Name;
                _synchronizationService.MarkForUpdate(InterestedPerson);
            }
            else
            {
                Title = "Neuer Interessent";
                InterestedPerson = new InterestedPerson
                {
                    CreationDate = System.DateTime.Now,
                    CreatingUser = UserService.CurrentUser,
                    CreatingUserId = UserService.CurrentUser.DistrictId,
                    Address = new Address {Location = new Location()},
                    SyncStatus = SynchronizationStatus.Inserted
                };
            }
        }

        private MvxCommand _clickSaveInterestedPersonCommand;
        public ICommand ClickSaveInterestedPersonCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                _clickSaveInterestedPersonCommand = _clickSaveInterestedPersonCommand ?? new MvxCommand(DoSaveInterestedPersonCommand);
                return _clickSaveInterestedPersonCommand;
            }
        }

        private async void DoSaveInterestedPersonCommand()
        {
            // The checks run in order, invalid e-mails first and then invalid text fields or
            // postal code, and each shows its own popup and stops the save.
            if (InvalidEmails > 0)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Die E-Mail Adresse ist ungültig."));
                return;
            }

            if (InvalidTextfields > 0 || PostalLengthInvalid)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Mindestens ein Textfeld ist nicht korrekt gefüllt."));
                return;
            }

            // Saving needs Name1 plus a phone number or an e-mail; for example, a name with only
            // an e-mail passes, while a phone number without a name does not.
            if (!string.IsNullOrWhiteSpace(InterestedPerson.Address.Name1) && (!string.IsNullOrWhiteSpace(InterestedPerson.Address.Phone) || !string.IsNullOrWhiteSpace(InterestedPerson.Address.EMail)))
            {
                // The cache is cleared before the save call.
                SendClearCache();

                await _interestedPersonService.SaveInterestedPerson(InterestedPerson);

                Close(this); // Close InterestedPerson View before navigating to Report View

                if (_navigateToReport)
                {
                    // The report view gets the person's id, read after saving, together with the
                    // stored report context.
                    await this.NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(
                        new NewInterestReportViewModel.Parameter
                        {
                            InterestedPersonId = InterestedPerson.Id,
                            SingleReportId = _singleReportId,
                            ReportId = _reportId,
                            ReportDateTime = _tmpReportDateTime,
                            ReportFlag = _tmpReportFlag,
                            Notes = _tmpReportNotes,
                            RouteAnnotations = _tmpReportRouteAnnotations
                        });
                }
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Interessent kann nicht gespeichert werden", "Geben Sie mindestens einen Namen und Telefon oder E-Mail-Adresse an."));
            }
        }
    }
}
