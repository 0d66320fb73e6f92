/*
 * Loads one customer for editing, lets the view pick a customer group, works out which fields
 * changed and saves the edited record with an optional change reason. Prepare stores the
 * navigation parameter, and Initialize reads it to fetch groups, attribute values and the
 * customer, then selects the matching group index and raises FireViewReactionAfterInit.
 * ShowReasonDialog runs before DoUpdateCustomer: it fills Changes and ChangeReasons and reports
 * whether there is anything to save. On going back, the stored customer is fetched again and
 * compared with the edited one to set DataHasChanged.
 */
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Bonusvereinbarung;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Customers
{
    public class UpdateCustomerViewModel : BaseUpdateCreateCustomerViewModel, IMvxViewModel<UpdateCustomerViewModel.Parameter>
    {
        public class Parameter
        {
            public string CustomerId { get; internal set; } = string.Empty;
            public bool AddAttribute { get; internal set; }
        }

        #region Events

        /// <summary>
        /// Raised once Initialize has loaded the data; Invoke is called without a null check, so a
        /// handler must be attached before initialization completes.
        /// </summary>
        public EventHandler FireViewReactionAfterInit;

        #endregion

        #region Services

        protected readonly IBonusAgreementService BonusAgreementService;

        #endregion

        #region Data

        private List<CustomerGroup> _customerGroups;

        #endregion

        #region Navigation

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        #endregion

        #region Getter/Setter

        public List<CustomerReason> ChangeReasons { get; private set; }
        public List<string> Changes { get; private set; }

        /// <summary>
        /// Index into CustomerGroups, or -1 when the customer has no group id;
        /// SetCustomerGroupIndex sets it after loading.
        /// </summary>
        public int SelectedCustomerGroupIndex { get; set; }

        public List<CustomerGroup> CustomerGroups
        {
            get => _customerGroups;
            set
            {
                _customerGroups = value;
                RaisePropertyChanged(() => CustomerGroups);
            }
        }

        /// <summary>
        /// True only when the main customer's attribute with AttributeNameId 6 has the value "02";
        /// any missing link in the chain yields null and therefore false.
        /// </summary>
        public bool IgnoreEmailChanged
        {
            get
            {
                var value = Customer?.MainCustomer?.Attributes?.FirstOrDefault(
                    item => item.AttributeNameId is 6)?.Value;
                return value == "02";
            }
        }

        #endregion

        #region Constructor

        public UpdateCustomerViewModel(ICustomerService customerService,
            IPopupCreator popupCreator, IUserService userService, IUserIndicationService userIndicationService, IBonusAgreementService bonusAgreementService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, customerService, userIndicationService, navigationService)
        {
            Title = "Kunde bearbeiten";
            this.BonusAgreementService = bonusAgreementService;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Navigation calls this before Initialize, and the given parameter replaces the default
        /// empty one.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        #endregion

        #region Initialize

        public override async Task Initialize()
        {
            await base.Initialize();
            AddAttribute = NavigationParameter.AddAttribute;
            Initializing = true;

            // A blank customer id ends initialization early, leaving groups and customer unloaded
            // and the after-init event unraised.
            if (string.IsNullOrWhiteSpace(NavigationParameter?.CustomerId))
            {
                Logger.Log("customerId == null", Severity.Warning);
                return;
            }

            Title = $"Kunde bearbeiten: {NavigationParameter.CustomerId}";
            CustomerGroups = await CustomerService.GetAllCustomerGroups();
            AttributeValues = await CustomerService.GetAllCustomerAttributeValues();

            CustomerAssortment = await CustomerService.GetCustomerAssortmentByCustomerId(NavigationParameter.CustomerId);
            // The customer is fetched a second time into Customer, which is the object the view
            // edits and that is later compared and saved; CustomerAssortment keeps the first
            // result.
            Customer = await CustomerService.GetCustomerAssortmentByCustomerId(NavigationParameter.CustomerId);

            // Must run after both CustomerGroups and Customer are set, because it reads each of
            // them.
            SetCustomerGroupIndex();
            Initializing = false;
            FireViewReactionAfterInit.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Die View aufrufen, wenn sich die Kundendaten geändert habe.
        /// Wird verwendet, um die Startseite neu zu laden, wenn zurück navigiert wird.
        /// Die Kundendaten müssen dafür erneut geladen werden, bevor sie mit den original Werten verglichen werden.
        /// </summary>
        protected async override void DoGoBackCommand()
        {
            if (MainCustomer != null)
            {
                var oldCustomer = await CustomerService.GetCustomerAssortmentByCustomerId(MainCustomer.Id);
                // A false result means the edited main customer differs from the stored one.
                if (!CustomerService.CompareCustomers(Customer.MainCustomer, oldCustomer.MainCustomer))
                    DataHasChanged = true;
            }
            else
            {
                DataHasChanged = true;
            }

            // Because this async void method awaits the reload first, the base back navigation
            // only runs after DataHasChanged has been decided.
            base.DoGoBackCommand();
        }

        public void SetCustomerGroup(int index)
        {
            // ElementAtOrDefault yields null for an out-of-range index such as -1, so an invalid
            // selection leaves the customer unchanged.
            var selectedGroup = CustomerGroups.ElementAtOrDefault(index);

            if (selectedGroup != null && !string.IsNullOrEmpty(selectedGroup.Id) && Customer != null)
            {
                // Both the group object and its id are set so the two stay consistent.
                Customer.MainCustomer.Group = selectedGroup;
                Customer.MainCustomer.GroupId = selectedGroup.Id;
            }
        }

        public void UserSaved()
        {
            Close(this);
        }

        public async Task<bool> ShowReasonDialog()
        {
            // Changes lists the differences between the edited main customer and MainCustomer.
            Changes = CustomerService.ValidateChanges(Customer.MainCustomer, MainCustomer);
            ChangeReasons = await CustomerService.GetAllCustomerReasons<CustomerChangeReason>();
            // True only when the mandatory values pass and there is at least one change; a null or
            // empty change list returns false.
            return ValidateMandatoryValues(false) && Changes is not null && Changes.Any();
        }

        public async Task<bool> DoUpdateCustomer(string reason, string optionalReasonText)
        {
            // Unlike the check in ShowReasonDialog, validation is called with true here; a failure
            // returns false before IsSaving is set.
            if(!ValidateMandatoryValues(true)) return false;
            
            IsSaving = true;
            var success = false;

            if (Customer.MainCustomer.Id != null)
            {
                // A blank reason or text leaves any value already set on the customer in place.
                if (!string.IsNullOrWhiteSpace(reason))
                {
                    Customer.MainCustomer.ChangeReason = reason;
                }

                if (!string.IsNullOrWhiteSpace(optionalReasonText))
                {
                    Customer.MainCustomer.OptionalChangeReasonText = optionalReasonText;
                }

                await CustomerService.UpdateCustomer(Customer.MainCustomer);
                success = true;
                // The cache is cleared only after the update call has returned.
                SendClearCache();
            }
            else
            {
                Logger.Log("CustomerId == null", Severity.Error);
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Kunde konnte nicht geändert werden."));
                success = false;
            }
            
            IsSaving = false;
            return success;
        }

        public async Task DoUpdateBonusAgreement()
        {
            // The PDF is created first, so that its path can be shown afterwards and the service's
            // file name can be sent with the agreement.
            var path = await BonusAgreementService.CreateBonusAgreementPdf(Customer.MainCustomer);
            var filename = BonusAgreementService.GetFileName();

            // BonusSumValue and BonusPercentage are read with .Value, so both must be set before
            // this runs; the percentage is cast to decimal for the request.
            var bonus = BonusAgreementRequest.CreateNewRequest(
                Customer.MainCustomer.Id,
                Customer.MainCustomer.BonusSumValue.Value,
                (decimal)Customer.MainCustomer.BonusPercentage.Value,
                filename);
            
            await BonusAgreementService.UpdateBonusAgreement(bonus);

            // Opens the PDF with save and sign buttons and no back button, and requires a
            // signature.
            Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()
                .WithSaveButton(true)
                .WithSignButton(true)
                .HasToSign(true)
                .WithTitle(Title)
                .WithCustomerId(Customer.MainCustomer.Id)
                .WithPdfViewType(PdfViewType.BonusAgreement)
                .WithBackButton(false)
                .Execute(path);

            // The global flag is reset only after the agreement update and the PDF view call have
            // run.
            GlobalConstants.DoUpdateBonusAgreement = false;
        }
        
        private void SetCustomerGroupIndex()
        {
            if (string.IsNullOrEmpty(Customer.MainCustomer.GroupId))
            {
                SelectedCustomerGroupIndex = -1;
            }
            else
            {
                // Every group is scanned without a break, so with duplicate ids the last match
                // wins, and if none matches the index keeps its previous value. Example: ids A and
                // B with GroupId B give index 1.
                for (var i = 0; i < CustomerGroups.Count; i++)
                {
                    if (CustomerGroups[i].Id.Equals(Customer.MainCustomer.GroupId))
                    {
                        SelectedCustomerGroupIndex = i;
                    }
                }
            }
        }
    }
}
