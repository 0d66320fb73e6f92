/*
 * Edits an existing contact person or creates a new one for the current customer, depending on the
 * id passed in. Prepare stores the id. Initialize then either builds a fresh contact person or
 * loads the stored one and marks it for update, and fills the pick lists and the visit times. The
 * save command checks emails, visit times and the name, in that order, before calling the contact
 * person service. It closes the page only when the save succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Customers
{
    public class UpdateContactPersonViewModel : BaseContactPersonViewModel, IMvxViewModel<UpdateContactPersonViewModel.ContactPersonIdParameter>
    {
        /// <summary>
        /// Navigation parameter. Its default empty id makes Initialize create a new contact person.
        /// </summary>
        public class ContactPersonIdParameter
        {
            public string ContactPersonId { get; set; } = string.Empty;
        }

        private readonly ICustomerService _customerService;
        private readonly IPopupCreator _popupCreator;
        private readonly IContactPersonService _contactPersonService;
        private readonly ISynchronizationService _synchronizationService;

        private List<ContactPersonFunction> _contactPersonFunctions;
        private List<string> _functions;
        private List<string> _salutaions;
        private List<string> _sexes;

        #region Properties
        public List<ContactPersonFunction> ContactPersonFunctions
        {
            get => _contactPersonFunctions;
            set
            {
                _contactPersonFunctions = value;
                RaisePropertyChanged(() => ContactPersonFunctions);
            }
        }

        public List<string> Functions
        {
            get => _functions;
            set
            {
                _functions = value;
                RaisePropertyChanged(() => Functions);
            }
        }

        public List<string> Salutaions
        {
            get => _salutaions;
            set
            {
                _salutaions = value;
                RaisePropertyChanged(() => Salutaions);
            }
        }

        public List<string> Sexes
        {
            get => _sexes;
            set
            {
                _sexes = value;
                RaisePropertyChanged(() => Sexes);
            }
        }

        /// <summary>
        /// Evaluated on each read, so it returns the current local date and time.
        /// </summary>
        public DateTime LastBirthdayDate => DateTime.Now;
        #endregion

        public UpdateContactPersonViewModel(
            ICustomerService customerService,
            IPopupCreator popupCreator,
            IContactPersonService contactPersonService,
            ISynchronizationService synchronizationService,
            IUserService userService,
            IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            _customerService = customerService;
            _popupCreator = popupCreator;
            _contactPersonService = contactPersonService;
            _synchronizationService = synchronizationService;
        }

        /// <summary>
        /// Set by Prepare, which MvvmCross calls before Initialize. A blank or whitespace value
        /// means create mode.
        /// </summary>
        private string _contactPersonId;

        public override async Task Initialize()
        {
            await base.Initialize();

            var createPersonIsNullOrWhiteSpace = string.IsNullOrWhiteSpace(_contactPersonId);
            Title = createPersonIsNullOrWhiteSpace ? "Ansprechpartner erstellen" : "Ansprechpartner bearbeiten";

            if (createPersonIsNullOrWhiteSpace)
            {
                CreateNewCustomer();
            }
            else
            {
                // The id must be an integer string, because int.Parse throws otherwise. The loaded
                // record is then passed to MarkForUpdate.
                ContactPerson = await _contactPersonService.GetContactPersonById(int.Parse(_contactPersonId));
                _synchronizationService.MarkForUpdate(ContactPerson);
            }

            // These lists are filled in both modes, after ContactPerson has been set.
            await LoadContactPersonFuntions();
            Salutaions = new List<string> { "Herr", "Frau" };
            Sexes = new List<string> { "männlich", "weiblich" };
            LoadVisitTimes();
        }


        #region Button Save Contact Person
        private MvxCommand _saveContactPersonCommand;
        public ICommand SaveContactPersonCommand => _saveContactPersonCommand ?? (_saveContactPersonCommand = new MvxCommand(DoSaveContactPersonCommand));

        /// <summary>
        /// Each check shows a popup and returns when it fails: first invalid emails, then
        /// SaveTimes, then a blank Name1. SaveTimes is therefore called even when a blank name
        /// later stops the save. If the service save fails, the page stays open and a retry message
        /// is shown.
        /// </summary>
        private async void DoSaveContactPersonCommand()
        {
            if (InvalidEmails > 0)
            {
                _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Die E-Mail Adresse ist ungültig."));
                return;
            }
            if (!SaveTimes())
            {
                _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Die Besuchszeiten konnten nicht gespeichert werden."));
                return;
            }

            if (!string.IsNullOrWhiteSpace(ContactPerson.Address.Name1))
            {
                var success = await _contactPersonService.SaveContactPerson(ContactPerson);
                if (success)
                {
                    Close(this);
                }
                else
                {
                    _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Der Ansprechpartner konnte nicht gespeichert werden. Bitte versuchen Sie es später erneut."));
                }
            }
            else
            {
                _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Bitte geben Sie einen Namen ein"));
            }
        }
        #endregion

        public async Task LoadContactPersonFuntions()
        {
            ContactPersonFunctions = await _contactPersonService.GetAllContactPersonFunctions();
            // Names are projected in the same order as ContactPersonFunctions, so an index into
            // Functions matches the same entry there.
            Functions = ContactPersonFunctions.Select(contactPersonFunction => contactPersonFunction.Function).ToList();
        }

        /// <summary>
        /// Builds a new contact person for CurrentCustomer, which must be set because its Id is
        /// read directly. The address and location are created empty, so Address.Name1, which the
        /// save command reads, and the location fields can be reached without null checks.
        /// PartnerId is null and SyncStatus is Inserted.
        /// </summary>
        public void CreateNewCustomer()
        {
            var customer = _customerService.CurrentCustomer;

            var contactPerson = new ContactPerson
            {
                PartnerId = null,
                Customer = customer,
                CustomerId = customer.Id,
                Address = new Models.Common.Address
                {
                    Location = new Models.Common.Location()
                },
                SyncStatus = SynchronizationStatus.Inserted
            };

            ContactPerson = contactPerson;
        }

        public void Prepare(ContactPersonIdParameter parameter)
        {
            _contactPersonId = parameter.ContactPersonId;
        }
    }
}
