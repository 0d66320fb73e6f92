/*
 * Backs the customer detail screen. Navigation hands in a customer id, and Initialize then loads
 * the customer assortment, the actual bonus and turnover years, the text allocations and the
 * contact persons. From these it derives the flags that gate editing, deletion and which contact
 * report button shows. Most display values are computed on read from MainCustomer and the two year
 * numbers, so they are refreshed by raising change notifications rather than by storing them.
 * Commands are created lazily and mostly navigate to other view models with the main customer's
 * id; the deletion, recant and new-order flows also clear caches and refresh the deletion flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Windows.Input;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Commands.Customers;
using MisaNor.Core.Commands.CustomerConditions;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Extensions;
using MisaNor.Core.Extensions.Models.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.BonusAgreement;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.ViewModels.Statistics;
using MisaNor.Core.ViewModels.Tours;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.Common.MvvmCross;
using Command = MisaNor.Core.Commands.Command;

namespace MisaNor.Core.ViewModels.Customers
{
    /// <summary>
    /// Receives its Parameter through Prepare before Initialize runs, following the MvvmCross
    /// IMvxViewModel&lt;T&gt; lifecycle; MainCustomer, Consignee and CustomerAssortment are not
    /// declared here and come from the base class.
    /// </summary>
    public class CustomerDetailViewModel :
        CustomerAssortmentAwareViewModel,
        IMvxViewModel<CustomerDetailViewModel.Parameter>
    {
        #region Fields

        /// <summary>
        /// Shown in a turnover or bonus column that has no figure once the columns are shifted by
        /// the year comparison in the properties below.
        /// </summary>
        private const string Placeholder = "---";
        /// <summary>
        /// Inserted unchanged as the subject of the mailto link built by GetMailToUri.
        /// </summary>
        private const string Subject = "Abholauftrag";

        private bool _sameYear;
        private bool _isCustomerEditable;
        private bool _initializing;
        private ObservableCollection<FilteredCustomerText> _filteredCustomerTexts;
        private List<ContactPersonInfoWrapper> _contactPersonInfos;
        private bool _canMarkAsDeleted;
        /// <summary>
        /// Actual turnover and bonus years from the user service; comparing them decides how the
        /// yearly figures are spread across the columns.
        /// </summary>
        private int _actTurnoverYear;
        private int _actBonusYear;
        private bool _showInternalContactReportBtn;
        private bool _showContactReportBtn;

        /// <summary>
        /// Raised only at the end of a successful Initialize; the early return for a missing
        /// assortment skips it.
        /// </summary>
        public EventHandler FireInitComplete;
        public EventHandler FireShowNewsletterDialog;

        private readonly ICustomerService _customerService;
        private readonly IOrderService _orderService;
        private readonly IContactPersonService _contactPersonService;
        private readonly ISynchronizationService _synchronizationService;

        /// <summary>
        /// Each command field is filled on the first read of its property and reused on every later
        /// read.
        /// </summary>
        private IMvxCommand _addDifferentConsigneeCommand;
        private MvxCommand<string> _deleteCustomerCommand;
        private MvxCommand _onTourManagementViewClickCommand;
        private MvxCommand _onCustomerConditionsViewClickCommand;
        private MvxCommand _onOrderManagementViewClickCommand;
        private MvxCommand _onArticleHistoryViewClickCommand;
        private MvxCommand _onContactPersonsViewClickCommand;
        private MvxCommand _showUpdateCustomerView;
        private MvxCommand _showUpdateCustomerWithAddAttribute;
        private IMvxCommand _recantCustomerCommand;
        private MvxCommand _showNewInternalContactReportViewCommand;
        private MvxCommand _showNewContactReportViewCommand;
        private IMvxCommand _showBillManagementViewCommand;
        private MvxCommand _onStatisticsViewClickCommand;
        private MvxCommand _showNewOrderCommand;
        private bool _showChangeConsigneeButton;
        private MvxCommand _showBonusagreementOverview;
        #endregion

        #region Properties
        public bool SameYear
        {
            get => _sameYear;
            set
            {
                // All properties are re-raised because Year01 to Year03 read SameYear, and the
                // other year labels are derived from them.
                _sameYear = value;
                RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Set only in Initialize, and only when ContactPersons is non-null; it raises no change
        /// notification of its own.
        /// </summary>
        public bool ContactPersonsExist { get; set; }

        public bool IsCustomerEditable
        {
            get { return _isCustomerEditable; }
            set
            {
                _isCustomerEditable = value;
                RaisePropertyChanged(() => IsCustomerEditable);
                // MarkedAsPending reads the same synchronization status that Initialize uses to
                // set this flag, so it is refreshed together with it.
                RaisePropertyChanged(() => MarkedAsPending);
            }
        }

        public bool Initializing
        {
            get { return _initializing; }
            set
            {
                _initializing = value;
                RaisePropertyChanged(() => Initializing);
            }
        }

        public string Title
        {
            get
            {
                var mainCustomer = this.GetMainCustomer();
                // Returns an empty string when no main customer is available, so a binding never
                // receives null.
                return mainCustomer == null ? string.Empty : mainCustomer.Name;
            }
        }

        public bool ArePurchaserAndConsigneeSame
        {
            get
            {
                // False while no assortment is loaded; otherwise purchaser and consignee are
                // compared with ==.
                return CustomerAssortment != null && CustomerAssortment.Purchaser == CustomerAssortment.Consignee;
            }
        }

        public ObservableCollection<FilteredCustomerText> FilteredCustomerTexts
        {
            get { return _filteredCustomerTexts; }
            set
            {
                _filteredCustomerTexts = value;
                RaisePropertyChanged(() => FilteredCustomerTexts);
            }
        }

        public List<ContactPersonInfoWrapper> ContactPersonInfos
        {
            get { return _contactPersonInfos; }
            set
            {
                _contactPersonInfos = value;
                RaisePropertyChanged(() => ContactPersonInfos);
            }
        }

        /// <summary>
        /// Computed by the synchronization service on every read, so code that changes the deletion
        /// mark has to raise this notification itself, as DoDeleteCustomer, RecantCustomer and
        /// DeletionChanged do.
        /// </summary>
        public bool MarkedAsDeleted => MainCustomer != null && _synchronizationService.CheckIfDeleted(MainCustomer);

        /// <summary>
        /// True only for a main customer whose sync status is Pending; Initialize makes such a
        /// customer non-editable.
        /// </summary>
        public bool MarkedAsPending => MainCustomer != null && MainCustomer.SyncStatus == SynchronizationStatus.Pending;

        public bool CanMarkAsDeleted
        {
            get { return _canMarkAsDeleted; }
            set
            {
                _canMarkAsDeleted = value;
                RaisePropertyChanged(() => CanMarkAsDeleted);
            }
        }

        public int ActTurnoverYear
        {
            get { return _actTurnoverYear; }
            set
            {
                _actTurnoverYear = value;
                RaisePropertyChanged(() => ActTurnoverYear);
            }
        }

        public int ActBonusYear
        {
            get { return _actBonusYear; }
            set
            {
                _actBonusYear = value;
                RaisePropertyChanged(() => ActBonusYear);
            }
        }

        public bool ShowInternalContactReportBtn
        {
            get { return _showInternalContactReportBtn; }
            set
            {
                // The equality check skips the notification when the value does not change;
                // ShowContactReportBtn below follows the same pattern.
                if (_showInternalContactReportBtn == value) return;
                _showInternalContactReportBtn = value;
                RaisePropertyChanged(() => ShowInternalContactReportBtn);
            }
        }

        public bool ShowContactReportBtn
        {
            get { return _showContactReportBtn; }
            set
            {
                if (_showContactReportBtn == value) return;
                _showContactReportBtn = value; RaisePropertyChanged(() => ShowContactReportBtn);
            }
        }

        public bool ShowChangeConsigneeButton
        {
            get { return _showChangeConsigneeButton; }
            set
            {
                // Initialize sets this to true only when the main customer is also its own
                // consignee.
                _showChangeConsigneeButton = value;
                RaisePropertyChanged(() => ShowChangeConsigneeButton);
            }
        }

        /// <summary>
        /// Year labels: Year01 is MaxYear when both years match and one below it otherwise, and
        /// Year02 and Year03 each step back one more. For example, bonus year 5 and turnover year 6
        /// give MaxYear 6 with SameYear false, so Year01 is 5, Year02 is 4 and Year03 is 3; with
        /// both years at 6 the labels are 6, 5 and 4.
        /// </summary>
        public int MaxYear => Math.Max(ActBonusYear, ActTurnoverYear);
        public int Year01 => SameYear ? MaxYear : MaxYear - 1;
        public int Year02 => Year01 - 1;
        public int Year03 => Year02 - 1;
        /// <summary>
        /// When the bonus year is behind the turnover year, the turnover columns shift right by
        /// one. With bonus 5 and turnover 6, BeforeTurnover shows Turnover, Turnover shows
        /// PreviousYearTurnover, PreviousYearTurnover shows BeforeLastTurnover and
        /// BeforeLastTurnover shows Placeholder. With equal years, or with the bonus year ahead,
        /// BeforeTurnover is Placeholder and every column shows its own figure. A null figure
        /// yields null through ?. rather than Placeholder.
        /// </summary>
        public string BeforeTurnover => ActBonusYear < ActTurnoverYear ? MainCustomer?.Turnover?.ToString() : Placeholder;
        public string Turnover => ActBonusYear >= ActTurnoverYear ? MainCustomer?.Turnover?.ToString() : MainCustomer?.PreviousYearTurnover?.ToString();
        public string PreviousYearTurnover => ActBonusYear >= ActTurnoverYear ? MainCustomer?.PreviousYearTurnover?.ToString() : MainCustomer?.BeforeLastTurnover?.ToString();
        public string BeforeLastTurnover => ActBonusYear < ActTurnoverYear ? Placeholder : MainCustomer?.BeforeLastTurnover?.ToString();
        /// <summary>
        /// The bonus turnover columns use the same ActBonusYear &lt; ActTurnoverYear shift as the
        /// turnover columns above.
        /// </summary>
        public string BeforeBonusTurnover => ActBonusYear < ActTurnoverYear ? MainCustomer?.BonusTurnover?.ToString() : Placeholder;
        public string BonusTurnover => ActBonusYear >= ActTurnoverYear ? MainCustomer?.BonusTurnover?.ToString() : MainCustomer?.PreviousYearBonusTurnover?.ToString();
        public string PreviousYearBonusTurnover => ActBonusYear >= ActTurnoverYear ? MainCustomer?.PreviousYearBonusTurnover?.ToString() : MainCustomer?.BeforeLastBonusTurnover?.ToString();
        public string BeforeLastBonusTurnover => ActBonusYear < ActTurnoverYear ? Placeholder : MainCustomer?.BeforeLastBonusTurnover?.ToString();
        /// <summary>
        /// The bonus sum columns shift only when the bonus year is strictly ahead of the turnover
        /// year. With bonus 6 and turnover 5, BeforeBonusSum shows BonusSum, BonusSum shows
        /// BonusSumPreviousYear, BonusSumPreviousYear shows BonusSumBeforeLastYear and
        /// BonusSumBeforeLastYear is Placeholder. Equal years leave every column unshifted.
        /// </summary>
        public string BeforeBonusSum => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusSum?.ToString() : Placeholder;
        public string BonusSum => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusSumPreviousYear?.ToString() : MainCustomer?.BonusSum?.ToString();
        public string BonusSumPreviousYear => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusSumBeforeLastYear?.ToString() : MainCustomer?.BonusSumPreviousYear?.ToString();
        public string BonusSumBeforeLastYear => ActBonusYear > ActTurnoverYear ? Placeholder : MainCustomer?.BonusSumBeforeLastYear?.ToString();
        /// <summary>
        /// The percentages follow the same shift as the bonus sum columns, using ActBonusYear &gt;
        /// ActTurnoverYear.
        /// </summary>
        public string BeforeBonusSumPercentage => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusPercentage?.ToString() : Placeholder;
        public string BonusPercentage => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusPercentagePreviousYear?.ToString() : MainCustomer?.BonusPercentage?.ToString();
        public string BonusPercentagePreviousYear => ActBonusYear > ActTurnoverYear ? MainCustomer?.BonusPercentageBeforeLast?.ToString() : MainCustomer?.BonusPercentagePreviousYear?.ToString();
        public string BonusPercentageBeforeLast => ActBonusYear > ActTurnoverYear ? Placeholder : MainCustomer?.BonusPercentageBeforeLast?.ToString();

        /// <summary>
        /// Starts as a Parameter with an empty CustomerId, so Initialize can read it even when
        /// Prepare was not called; Prepare replaces it.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// The popup creator, user service and navigation service go to the base class; the other
        /// services are kept for loading data and running the commands.
        /// </summary>
        public CustomerDetailViewModel(
            ICustomerService customerService, IOrderService orderService, IPopupCreator popupCreator, IUserService userService,
            IContactPersonService contactPersonService, ISynchronizationService synchronizationService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _customerService = customerService;
            _orderService = orderService;
            _contactPersonService = contactPersonService;
            _synchronizationService = synchronizationService;
        }

        #endregion

        #region Methods

        public void Prepare(Parameter parameter)
        {
            // MvvmCross calls this before Initialize; the stored CustomerId selects which
            // assortment Initialize loads.
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Stays true while the data loads and is cleared only after the texts are built; the
            // early return below leaves it set.
            Initializing = true;

            // Both actual years are loaded first, and the SameYear setter then re-raises every
            // property, which refreshes the year labels and the shifted columns.
            ActBonusYear = await UserService.GetActualYear(ActYearType.Bonus);
            ActTurnoverYear = await UserService.GetActualYear(ActYearType.Turnover);
            SameYear = ActBonusYear == ActTurnoverYear;

            CustomerAssortment = await _customerService.GetCustomerAssortmentByCustomerId(NavigationParameter.CustomerId);


            // Without an assortment there is no main customer to show. The error popup closes the
            // view through CloseView, and the rest of the setup, including FireInitComplete, is
            // skipped.
            if (CustomerAssortment == null)
            {
                var popupOptions = new PopupOptions("Fehler",
                    "Zum ausgewählten Kunden liegt kein Kundendatensatz vor.",
                    "OK",
                    null, CloseView);
                PopupCreator.ShowSimplePopup(popupOptions, false);
                return;
            }

            // The texts have to be in place before CreateFilteredCustomerTexts, which sorts and
            // groups them.
            MainCustomer.Texts = await _customerService.GetCustomerTextAllocationsForCustomer(MainCustomer.Id); 
            // Wrappers are built only when the customer carries a contact person list; otherwise
            // ContactPersonsExist stays false and ContactPersonInfos stays null.
            if (MainCustomer.ContactPersons != null)
            {
                ContactPersonsExist = MainCustomer.ContactPersons.Count > 0;
                await CreateContactPersonWrappers();
            }

            CreateFilteredCustomerTexts();

            Initializing = false;
            
            // Write access depends on the user's rights for the customer's district.
            IsEditable = MainCustomer != null && UserService.UserCanWriteUserData(MainCustomer.DistrictId);
            RaisePropertyChanged(() => MarkedAsDeleted);
            RaisePropertyChanged(() => CanMarkAsDeleted);
            // Pending customers are not editable. CanMarkAsDeleted is assigned after this line
            // because it reads IsCustomerEditable, so swapping the two would use a stale value.
            IsCustomerEditable = !(MainCustomer.SyncStatus == SynchronizationStatus.Pending);
            CanMarkAsDeleted = IsEditable && !MarkedAsDeleted && IsCustomerEditable;

            ShowChangeConsigneeButton = MainCustomer.Id == Consignee.Id;
            var user = UserService.GetCorrectUser();
            // Exactly one of the two contact report buttons is visible: the internal one when the
            // current user's personal customer is this customer, the normal one otherwise.
            ShowInternalContactReportBtn = user.PersonalCustomerId == MainCustomer.Id;
            ShowContactReportBtn = !ShowInternalContactReportBtn;
            FireInitComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fetches the assortment again by the current main customer's id and replaces
        /// CustomerAssortment; because it is async void, callers cannot await it.
        /// </summary>
        public async void ReloadAttributes()
        {
            CustomerAssortment = await _customerService.GetCustomerAssortmentByCustomerId(MainCustomer.Id);
        }

        /// <summary>
        /// Wraps each contact person returned for the main customer; a null result returns early
        /// and leaves ContactPersonInfos as it was.
        /// </summary>
        private async Task CreateContactPersonWrappers()
        {
            var cps = await _contactPersonService.GetContactPersonsForCustomerById(MainCustomer);
            if (cps == null) return;
            ContactPersonInfos = new List<ContactPersonInfoWrapper>();
            foreach (var cp in cps)
            {
                ContactPersonInfos.Add(new ContactPersonInfoWrapper(cp));
            }
        }

        /// <summary>
        /// Merges the customer's text allocations into one FilteredCustomerText per section.
        /// Allocations are sorted by section id and then by line order number. A new entry starts
        /// at the first allocation and whenever the section id changes, and the finished entry is
        /// stored at that point. Within a section, a line without a format sign is appended after a
        /// space, a line with "*" after a newline, and a line with any other sign is dropped. For
        /// example, section 1 lines A, B, *C and section 2 line D give "A B\nC" and "D".
        /// </summary>
        private void CreateFilteredCustomerTexts()
        {
            FilteredCustomerTexts = null;
            var txts = new List<FilteredCustomerText>();

            var oList = MainCustomer.Texts;
            oList = oList.OrderBy(alloc => alloc.CustomerTextSectionId).ThenBy(alloc => alloc.CustomerTextLine.OrderNumber).ToList();

            FilteredCustomerText txt = null;
            for (var i = 0; i < oList.Count; i++)
            {
                if (i == 0)
                {
                    // Opens the first entry; a missing section yields an empty description.
                    txt = new FilteredCustomerText
                    {
                        Description = (oList[i].CustomerTextSection != null ? oList[i].CustomerTextSection.Value : ""),
                        LongText = oList[i].CustomerTextLine.Line
                    };

                }
                else if (oList[i].CustomerTextSectionId != oList[i - 1].CustomerTextSectionId)
                {
                    // The section changed, so the finished entry is stored before the next one
                    // starts.
                    txts.Add(txt);

                    txt = new FilteredCustomerText
                    {
                        Description = (oList[i].CustomerTextSection != null ? oList[i].CustomerTextSection.Value : ""),
                        LongText = oList[i].CustomerTextLine.Line
                    };
                }
                else
                {
                    if (i > 0 && oList[i].CustomerTextSectionId == oList[i - 1].CustomerTextSectionId)
                    {
                        if (string.IsNullOrEmpty(oList[i].CustomerTextLine.FormatSign))
                        {
                            if (txt != null) txt.LongText += " " + oList[i].CustomerTextLine.Line;
                        }

                        if (oList[i].CustomerTextLine.FormatSign != null && oList[i].CustomerTextLine.FormatSign.Equals("*"))
                        {
                            if (txt != null) txt.LongText += "\n" + oList[i].CustomerTextLine.Line;
                        }
                    }
                }

            }

            // Stores the last open entry; with no allocations txt is still null and the result is
            // an empty collection.
            if (txt != null) txts.Add(txt);
            FilteredCustomerTexts = txts.ToObservableCollection();
        }

        #endregion

        #region AddDifferentConsigneeCommand

        /// <summary>
        /// Gets the AddDifferentConsigneeCommand command.
        /// </summary>
        public IMvxCommand AddDifferentConsigneeCommand => _addDifferentConsigneeCommand ?? (_addDifferentConsigneeCommand = new MvxCommand(AddDifferentConsignee));

        /// <summary>
        /// Opens customer creation with the main customer's id and the Consignee partner role.
        /// </summary>
        private void AddDifferentConsignee()
        {
            var configuration = new CreateNewCustomerViewModel.Configuration
            {
                CustomerId = MainCustomer.Id,
                PartnerRole = CustomerPartnerrole.Consignee
            };
            this.NavigateTo<CreateNewCustomerViewModel, CreateNewCustomerViewModel.Configuration>(configuration);
        }
        #endregion

        #region DeleteCustomerCommand

        /// <summary>
        /// CustomerId defaults to an empty string and can only be set from inside this assembly.
        /// </summary>
        public class Parameter
        {
            public string CustomerId { get; internal set; } = string.Empty;
        }

        /// <summary>
        /// Gets the DeleteCustomerCommand command.
        /// </summary>
        public ICommand DeleteCustomerCommand
        {
            // The command parameter is passed on as the deletion reason.
            get { _deleteCustomerCommand = (_deleteCustomerCommand ?? new MvxCommand<string>(DoDeleteCustomer)); return _deleteCustomerCommand; }
        }

        private void DoDeleteCustomer(string reason)
        {
            // Only editable, non-pending customers can be marked for deletion; any other customer
            // gets a warning popup instead.
            if (IsCustomerEditable)
            {
                // The deletion command asks for confirmation and reports its outcome to
                // DeletionChanged. The flags are raised right after Execute because
                // MarkedAsDeleted is computed on every read.
                Command.Create<MarkCustomerForDeletion>().SetReason(reason).AskForConfirmation().SetCallback(DeletionChanged)
                    .Execute(this.GetMainCustomer());

                RaisePropertyChanged(() => MarkedAsDeleted);
                RaisePropertyChanged(() => CanMarkAsDeleted);
            }
            else
            {
                var popupOptions = new PopupOptions("Achtung",
                    "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden.");
                PopupCreator.ShowSimplePopup(popupOptions, false);
            }
        }

        #endregion

        #region OnTourManagementViewClickCommand

        /// <summary>
        /// Gets the OnTourManagementViewClickCommand command.
        /// </summary>
        public ICommand OnTourManagementViewClickCommand
        {
            get
            {
                _onTourManagementViewClickCommand = _onTourManagementViewClickCommand ?? new MvxCommand(ShowTourManagementView);
                return _onTourManagementViewClickCommand;
            }
        }

        /// <summary>
        /// Reads CustomerAssortment.MainCustomer directly, so the assortment has to be loaded.
        /// </summary>
        private void ShowTourManagementView()
        {
            var configuration = new TourManagementViewModel.CustomerIdParameter
            {
                CustomerId = CustomerAssortment.MainCustomer.Id
            };
            this.NavigateTo<TourManagementViewModel, TourManagementViewModel.CustomerIdParameter>(configuration);
        }
        #endregion

        #region OnCustomerConditionsViewClickCommand

        /// <summary>
        /// Gets the OnCustomerConditionsViewClickCommand command.
        /// </summary>
        public ICommand OnCustomerConditionsViewClickCommand
        {
            get
            {
                _onCustomerConditionsViewClickCommand = _onCustomerConditionsViewClickCommand ?? new MvxCommand(ShowCustomerConditionsView);
                return _onCustomerConditionsViewClickCommand;
            }
        }

        private void ShowCustomerConditionsView()
        {
            // Delegates to ShowCustomerConditionsViewCommand and passes it the main customer.
            Command.Create<ShowCustomerConditionsViewCommand>().ForCustomer(this.GetMainCustomer()).Execute();
        }
        #endregion

        #region OnOrderManagementViewClickCommand

        /// <summary>
        /// Gets the OnOrderManagementViewClickCommand command.
        /// </summary>
        public ICommand OnOrderManagementViewClickCommand
        {
            get
            {
                _onOrderManagementViewClickCommand = _onOrderManagementViewClickCommand ?? new MvxCommand(ShowOrderManagementView);
                return _onOrderManagementViewClickCommand;
            }
        }

        private void ShowOrderManagementView()
        {
            var configuration = new OrderManagementViewModel.Parameter { CustomerId = CustomerAssortment.MainCustomer.Id };
            this.NavigateTo<OrderManagementViewModel, OrderManagementViewModel.Parameter>(configuration);
        }

        #endregion

        #region OnArticleHistoryViewClickCommand

        /// <summary>
        /// Gets the OnArticleHistoryViewClickCommand command.
        /// </summary>
        public ICommand OnArticleHistoryViewClickCommand
        {
            get
            {
                _onArticleHistoryViewClickCommand = _onArticleHistoryViewClickCommand ?? new MvxCommand(ShowArticleHistoryView);
                return _onArticleHistoryViewClickCommand;
            }
        }

        private void ShowArticleHistoryView()
        {
            // This command is built through the IoC container, which supplies its constructor
            // dependencies, rather than through Command.Create.
            Mvx.IoCProvider.IoCConstruct<ShowArticleHistoryCommand>().WithCustomerId(MainCustomer.Id).Execute();
        }

        #endregion

        #region OnContactPersonsViewClickCommand

        /// <summary>
        /// Gets the OnContactPersonsViewClickCommand command.
        /// </summary>
        public ICommand OnContactPersonsViewClickCommand
        {
            get
            {
                _onContactPersonsViewClickCommand = _onContactPersonsViewClickCommand ?? new MvxCommand(ShowContactPersonsView);
                return _onContactPersonsViewClickCommand;
            }
        }

        private void ShowContactPersonsView()
        {
            var configuration = new ContactPersonsViewModel.Parameter { CustomerId = MainCustomer.Id };
            this.NavigateTo<ContactPersonsViewModel, ContactPersonsViewModel.Parameter>(configuration);
        }

        #endregion

        #region Show Edit Customer Data View Command

        /// <summary>
        /// Command for showing the edit data view.
        /// </summary>
        public IMvxCommand ShowUpdateCustomerView
        {
            get
            {
                return (_showUpdateCustomerView ?? (_showUpdateCustomerView =
                    new MvxCommand(DoShowUpdateCustomerView)));
            }
        }

        private void DoShowUpdateCustomerView()
        {
            // Uses the same editability guard as deletion: a pending customer gets the warning
            // popup instead of the edit view.
            if (IsCustomerEditable)
            {
                this.NavigateTo<UpdateCustomerViewModel, UpdateCustomerViewModel.Parameter>(
                    new UpdateCustomerViewModel.Parameter { CustomerId = MainCustomer.Id });
            }
            else
            {
                var popupOptions = new PopupOptions("Achtung",
                    "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden.");
                PopupCreator.ShowSimplePopup(popupOptions, false);
            }
        }

        public IMvxCommand ShowUpdateCustomerWithAddAttribute
        {
            get
            {
                return (_showUpdateCustomerWithAddAttribute ?? (_showUpdateCustomerWithAddAttribute =
                    new MvxCommand(DoShowUpdateCustomerWithAddAttribute)));
            }
        }

        private void DoShowUpdateCustomerWithAddAttribute()
        {
            // Opens the same edit view as DoShowUpdateCustomerView, with AddAttribute set.
            if (IsCustomerEditable)
            {
                this.NavigateTo<UpdateCustomerViewModel, UpdateCustomerViewModel.Parameter>(
                    new UpdateCustomerViewModel.Parameter
                    {
                        CustomerId = MainCustomer.Id,
                        AddAttribute = true
                    });
            }
            else
            {
                var popupOptions = new PopupOptions("Achtung",
                    "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden.");
                PopupCreator.ShowSimplePopup(popupOptions, false);
            }
        }

        #endregion

        #region Recant Customer Command

        /// <summary>
        /// Command for recanting the customer.
        /// </summary>

        public IMvxCommand RecantCustomerCommand
        {
            get
            {
                return _recantCustomerCommand ??
                       (_recantCustomerCommand = new MvxCommand(RecantCustomer));
            }
        }

        /// <summary>
        /// Removes the deletion mark through the customer service. The cache is cleared whatever
        /// the result, and a false result shows an error popup. The deletion flags are raised in
        /// both cases because MarkedAsDeleted is read from the synchronization service.
        /// </summary>
        private async void RecantCustomer()
        {
            var res = await _customerService.RecantCustomer(this.GetMainCustomer());

            SendClearCache();

            if (!res)
            {
                var popupOptions = new PopupOptions("Fehler", "Das Lösch-Kennzeichen konnte nicht entfernt werden.");
                PopupCreator.ShowSimplePopup(popupOptions, false);
            }
            RaisePropertyChanged(() => MarkedAsDeleted);
            RaisePropertyChanged(() => CanMarkAsDeleted);
        }

        #endregion

        #region Show internal contact report command

        public IMvxCommand ShowNewInternalContactReportViewCommand
        {
            get { return _showNewInternalContactReportViewCommand ?? (_showNewInternalContactReportViewCommand = new MvxCommand(ShowNewInternalContactReport)); }
        }

        /// <summary>
        /// Navigates with the main customer's id; Initialize shows the button for this command only
        /// when the customer is the user's personal customer.
        /// </summary>
        private void ShowNewInternalContactReport()
        {
            var parameter = new NewInternalContactReportViewModel.Parameter
            {
                Id = MainCustomer.Id
            };

            this.NavigateTo<NewInternalContactReportViewModel, NewInternalContactReportViewModel.Parameter>(parameter);
        }

        #endregion

        #region Show contact report command

        public IMvxCommand ShowNewContactReportViewCommand
        {
            get { return _showNewContactReportViewCommand ?? (_showNewContactReportViewCommand = new MvxCommand(ShowNewContactReport)); }
        }

        private void ShowNewContactReport()
        {
            this.NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(new NewCustomerContactReportViewModel.Parameter
            {
                CustomerId = MainCustomer.Id
            });
        }

        #endregion

        #region Show Bill Managment View command

        public IMvxCommand ShowBillManagementViewCommand
        {
            get { return _showBillManagementViewCommand ?? (_showBillManagementViewCommand = new MvxCommand(ShowBillManagementView)); }
        }

        private void ShowBillManagementView()
        {
            // Delegates to ShowBillManagementViewCommand with the main customer's id.
            Command.Create<ShowBillManagementViewCommand>().WithCustomerId(MainCustomer.Id).Execute();
        }

        #endregion

        #region Show StatisticsView Command

        /// <summary>
        /// Gets the OnStatisticsClickCommand command.
        /// </summary>
        public ICommand OnStatisticsClickCommand
        {
            get
            {
                _onStatisticsViewClickCommand = _onStatisticsViewClickCommand ?? new MvxCommand(ShowSalesStatisticsView);
                return _onStatisticsViewClickCommand;
            }
        }

        private void ShowSalesStatisticsView()
        {
            this.NavigateTo<SalesStatisticsViewModel, SalesStatisticsViewModel.Parameter>(new SalesStatisticsViewModel.Parameter
            {
                CustomerId = CustomerAssortment.MainCustomer.Id
            });
        }

        #endregion

        #region Show new Order Command

        /// <summary>
        /// Gets the ShowNewOrderCommand command.
        /// </summary>
        public ICommand ShowNewOrderCommand
        {
            get { _showNewOrderCommand = _showNewOrderCommand ?? new MvxCommand(DoShowNewOrderCommand); return _showNewOrderCommand; }
        }

        /// <summary>
        /// Stops with a log entry when no main customer id is available. If the order service
        /// reports a pending order, the warning is given two actions: the first clears the current
        /// order and opens a new order for this customer, and the second opens the order view
        /// without a customer id. Otherwise a new order for this customer opens directly.
        /// </summary>
        private async void DoShowNewOrderCommand()
        {
            if (MainCustomer?.Id == null)
            {
                Prinonor.Common.Debugging.Logger.Log("MainCustomer?.Id == null");
                return;
            }
            if (await _orderService.IsOrderPending())
            {
                ShowPendingOrderWarning(
                    () => ShowNewOrder(MainCustomer.Id, true), 
                    () => ShowNewOrder());
            }
            else
            {
                ShowNewOrder(MainCustomer.Id);
            }
        }

        #endregion

        #region Show Bonusagreement Overview

        public ICommand ShowBonusagreementOverview
        {
            get { return _showBonusagreementOverview ?? (_showBonusagreementOverview = new MvxCommand(DoShowBonusagreementOverview)); }
        }

        private void DoShowBonusagreementOverview()
        {
            this.NavigateTo<BonusAgreementViewModel, BonusAgreementViewModel.Parameter>(new BonusAgreementViewModel.Parameter
            {
                CustomerId = CustomerAssortment.MainCustomer.Id
            });
        }
        #endregion

        #region Methods

        /// <summary>
        /// With clearOrder set, the cache is cleared and the current order is cleared and awaited
        /// before navigating. A null id passes no customer to the order view.
        /// </summary>
        public async void ShowNewOrder(string id = null, bool clearOrder = false)
        {
            if (clearOrder)
            {
                SendClearCache();
                await _orderService.ClearCurrentOrder(true);
            }
            this.NavigateTo<RecordOrderViewModel, RecordOrderViewModel.Parameter>(new RecordOrderViewModel.Parameter
            {
                CustomerId = id
            });
        }

        /// <summary>
        /// Takes any customer id for the edit view, but the guard still uses this view model's
        /// IsCustomerEditable.
        /// </summary>
        public void ShowUpdateCustomerViewCommand(string customerId)
        {
            if (IsCustomerEditable)
            {
                this.NavigateTo<UpdateCustomerViewModel, UpdateCustomerViewModel.Parameter>(
                    new UpdateCustomerViewModel.Parameter { CustomerId = customerId });
            }
            else
            {
                var popupOptions = new PopupOptions("Achtung",
                    "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden.");
                PopupCreator.ShowSimplePopup(popupOptions, false);
            }
        }
        #endregion

        #region Helper

        /// <summary>
        /// Callback of the deletion command. A null outcome returns without clearing the cache. Any
        /// other outcome clears the cache; true then closes this view, while false refreshes the
        /// deletion flags.
        /// </summary>
        private void DeletionChanged(bool? deleted)
        {
            if (deleted == null)
                return;

            SendClearCache();
            if (deleted.Value)
            {
                Close(this);
            }
            else
            {
                RaisePropertyChanged(() => MarkedAsDeleted);
                RaisePropertyChanged(() => CanMarkAsDeleted);
            }
        }

        #endregion

        protected override void RaiseCustomerAssortmentChanged()
        {
            base.RaiseCustomerAssortmentChanged();
            // Title, the year columns and the flags all read the assortment, so every property is
            // re-raised after the base notification.
            RaiseAllPropertiesChanged();
        }
        
        /// <summary>
        /// Builds a mailto link to the address returned by the customer service. The body lists the
        /// name, customer number, address, contact data, group, district and, when one is present,
        /// the sales region.
        /// </summary>
        public async Task<Uri> GetMailToUri()
        {
            var mail = await _customerService.GetCurrentCollectionOrderMail();
            var customer = CustomerAssortment.MainCustomer;
            var lineBreak = "\n";
            var line1 = "Sehr geehrte Damen und Herren,";
            var line2 = "für den Kunden " + customer.Name + " muss eine Abholung von Waren organisiert werden.";
            // The customer number is padded with zeros to ten characters, so "123" becomes
            // "0000000123".
            var line3 = "Kundennummer: " + customer.Id.PadLeft(10, '0');
            // Address.Location, Group and District are read without null checks, so they have to
            // be loaded; only SalesRegion is optional.
            var line4 = "Adresse: " + customer.Address.Location.StreetWithNumber + ", " + customer.Address.Location.PostalCode + " " + customer.Address.Location.City;
            var line5 = "Kontakt: " + customer.Address.Phone + ", " + customer.Address.EMail;
            var line6 = "Kundengruppe: " + customer.GroupId + " " + customer.Group.Name;
            var line7 = "Bezirk: " + customer.DistrictId + " " + customer.District.Name;
            var line8 = "";
            // Without a sales region line8 stays empty, which leaves an extra blank line in the
            // body.
            if (customer.SalesRegion != null)
            {
                line8 = "Verkaufsgruppe: " + customer.SalesRegionId + " " + customer.SalesRegion.Name;
            }
            // The closing line takes the current user's name from a service resolved through the
            // IoC container.
            var line9 = "Mit freundlichen Grüßen," + Mvx.IoCProvider.Resolve<IUserService>().CurrentUser.Name;

            var body = line1 + lineBreak + line2 + lineBreak + lineBreak + line3 + lineBreak + line4 + lineBreak + line5 + lineBreak + line6 + lineBreak + line7 + lineBreak + line8 + lineBreak + lineBreak + line9;
            // Ampersands become %26 so they cannot end the body parameter, and line breaks become
            // %0A so they are kept in the link.
            body = body.Replace("&", Uri.EscapeDataString("&"));
            body = body.Replace("\n", Uri.EscapeDataString("\n"));

            // The address and the subject are inserted without escaping.
            return new Uri("mailto:" + mail + "?subject=" + Subject + "&body=" + body);
        }
    }
}
