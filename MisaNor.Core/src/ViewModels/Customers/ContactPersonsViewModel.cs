/*
 * Shows and edits the contact persons of one customer. Prepare stores the customer id, and
 * Initialize then uses it to load the customer's partner-role assortment, make its main customer
 * the service's current customer, set the title, load the contact persons and decide editability
 * from the user's write rights for that customer's district. Removing a contact person only
 * changes the in-memory list and queues the entry. The save command deletes all queued entries in
 * one call and then closes the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Customers
{
    public class ContactPersonsViewModel : BaseNavigationViewModel,
        IMvxViewModel<ContactPersonsViewModel.Parameter>
    {

        #region Datamembers

        private readonly ICustomerService _customerService;
        private readonly IPopupCreator _popupCreator;
        private readonly IContactPersonService _contactPersonService;

        /// <summary>
        /// Backing list that is replaced as a whole rather than changed in place, so every change
        /// goes through the setter and raises ContactPersons.
        /// </summary>
        private List<ContactPerson> _contactPersons;

        private MvxCommand _onUpdateContactPersonViewClickCommand;
        private MvxCommand _saveContactPersonCommand;

        #endregion

        #region Properties

        private CustomerPartnerroleAssortment Customer { get; set; }

        /// <summary>
        /// Contact persons removed since loading; nothing is deleted until the save command passes
        /// this whole list to the service.
        /// </summary>
        private List<ContactPerson> ContactPersonsToDelete { get; set; }

        public List<ContactPerson> ContactPersons
        {
            get { return _contactPersons; }
            set
            {
                _contactPersons = value;
                RaisePropertyChanged(() => ContactPersons);
            }
        }

        /// <summary>
        /// False until Initialize has set Customer; it has no backing field or setter, so
        /// Initialize raises its change notification by hand once the customer is loaded.
        /// </summary>
        public bool MarkedAsPending
        {
            get
            {
                return Customer != null && Customer.MainCustomer != null &&
                       Customer.MainCustomer.SyncStatus == Models.Synchronization.SynchronizationStatus.Pending;
            }
        }

        /// <summary>
        /// Starts as an empty Parameter, so it is never null; Prepare replaces it with the
        /// navigation argument.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        #endregion Properties

        #region Ctor

        public ContactPersonsViewModel(ICustomerService customerService, IPopupCreator popupCreator,
            IContactPersonService contactPersonService, IUserService userService,
            IMvxNavigationService mvxNavigationService) : base(popupCreator,
            userService, mvxNavigationService)
        {
            _customerService = customerService;
            _popupCreator = popupCreator;
            _contactPersonService = contactPersonService;

            ContactPersonsToDelete = new List<ContactPerson>();
            ContactPersons = new List<ContactPerson>();
        }

        #endregion Ctor

        public void Prepare(Parameter parameter)
        {
            // A null parameter throws here instead of silently keeping the default Parameter,
            // whose CustomerId would be unset.
            if (parameter == null)
                throw new InvalidOperationException(
                    "Beim Navigieren zu ContactPersonsViewModel wurde der NavigationParameter nicht gesetzt!");

            NavigationParameter = parameter;
        }

        #region Overrides / Lifecycle

        public override async Task Initialize()
        {
            await base.Initialize();

            // The following lines dereference Customer.MainCustomer without checks, so this lookup
            // is expected to return an assortment with a main customer.
            Customer = await _customerService.GetCustomerAssortmentByCustomerId(NavigationParameter.CustomerId);
            _customerService.CurrentCustomer = Customer.MainCustomer;
            Title = $"Ansprechpartner: {Customer.MainCustomer.Name}";
            ContactPersons = await _contactPersonService.GetContactPersonsForCustomerById(Customer.MainCustomer);
            IsEditable = UserService.UserCanWriteUserData(Customer.MainCustomer.DistrictId);

            // Raised only after Customer has been assigned, because MarkedAsPending is computed
            // from it.
            RaisePropertyChanged(() => MarkedAsPending);
        }


        #endregion Overrides / Lifecycle

        #region Public methods

        public void RemoveContactPerson(ContactPerson cp)
        {
            DataHasChanged = true;

            // Works on a copy so that assigning it raises ContactPersons; the main customer is
            // then pointed at the same new list. List.Remove drops only the first equal entry, and
            // cp is queued for deletion even if it was not found.
            var newCp = ContactPersons.ToList();
            newCp.Remove(cp);
            ContactPersons = newCp;
            Customer.MainCustomer.ContactPersons = ContactPersons;

            ContactPersonsToDelete.Add(cp);
        }

        public void ShowContactPersonDetailView(string id)
        {
            NavigateTo<ContactPersonDetailViewModel, ContactPersonDetailViewModel.ContactPersonIdParameter>
                (new ContactPersonDetailViewModel.ContactPersonIdParameter() {ContactPersonId = id});
        }

        #endregion Public methods

        #region Commands

        public ICommand OnUpdateContactPersonViewClickCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                _onUpdateContactPersonViewClickCommand =
                    _onUpdateContactPersonViewClickCommand ??
                    new MvxCommand(ShowUpdateContactPersonView);
                return _onUpdateContactPersonViewClickCommand;
            }
        }

        private void ShowUpdateContactPersonView()
        {
            ShowViewModel<UpdateContactPersonViewModel>();
        }

        public ICommand SaveContactPersonCommand
        {
            get
            {
                _saveContactPersonCommand = _saveContactPersonCommand ?? new MvxCommand(DoSaveContactPersonCommand);
                return _saveContactPersonCommand;
            }
        }

        private async void DoSaveContactPersonCommand()
        {
            // DataHasChanged is reset only after the queued deletions finish, and the view model
            // then closes itself.
            await _contactPersonService.DeleteContactPersons(ContactPersonsToDelete);
            DataHasChanged = false;
            Close(this);
        }

        #endregion Commands

        #region Nested Types

        public class Parameter
        {
            /// <summary>
            /// The internal setter means only code in this assembly can set the id.
            /// </summary>
            public string CustomerId { get; internal set; }
        }

        #endregion Nested Types
    }
}
