/*
 * Shows one contact person. Prepare stores the id passed in at navigation; Initialize loads the
 * person by that id, builds the title from the first two name fields and loads visit times. Two
 * lazily created commands either open the edit screen for the same id or, after a yes/no
 * confirmation popup, delete the person and navigate back.
 */
using System.Threading.Tasks;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Windows.Input;

namespace MisaNor.Core.ViewModels.Customers
{
    public class ContactPersonDetailViewModel : BaseContactPersonViewModel, IMvxViewModel<ContactPersonDetailViewModel.ContactPersonIdParameter>
    {
        /// <summary>
        /// Computed from the sync status of the contact person's customer and has no setter that
        /// notifies, so Initialize raises its change itself after ContactPerson is loaded.
        /// </summary>
        public bool MarkedAsPending => ContactPerson != null && ContactPerson.Customer.SyncStatus == SynchronizationStatus.Pending;

        private readonly IContactPersonService _contactPersonService;

        /// <summary>
        /// Starts empty. Prepare must run before Initialize, because int.Parse throws on an empty
        /// or non-numeric string.
        /// </summary>
        private string _contactPersonId = string.Empty;

        public ContactPersonDetailViewModel(IContactPersonService contactPersonService, IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            _contactPersonService = contactPersonService;
        }

        public void Prepare(ContactPersonIdParameter parameter)
        {
            _contactPersonId = parameter.ContactPersonId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            ContactPerson = await _contactPersonService.GetContactPersonById(int.Parse(_contactPersonId));
            Title = ContactPerson.Address.Name1 + " " + ContactPerson.Address.Name2;

            LoadVisitTimes();

            RaisePropertyChanged(() => MarkedAsPending);

        }

        private MvxCommand _onUpdateContactPersonViewClickCommand;

        public ICommand OnUpdateContactPersonViewClickCommand
        {
            get
            {
                // Created on first access and reused after that.
                _onUpdateContactPersonViewClickCommand = _onUpdateContactPersonViewClickCommand ?? new MvxCommand(ShowUpdateContactPersonView);
                return _onUpdateContactPersonViewClickCommand;
            }
        }

        private void ShowUpdateContactPersonView()
        {
            NavigateTo<UpdateContactPersonViewModel, UpdateContactPersonViewModel.ContactPersonIdParameter>(
                new UpdateContactPersonViewModel.ContactPersonIdParameter
                {
                    ContactPersonId = ContactPerson.Id.ToString()
                });
        }

        private MvxCommand _deleteContactPersonCommand;

        public ICommand DeleteContactPersonCommand
        {
            get
            {
                _deleteContactPersonCommand = _deleteContactPersonCommand ??
                                                    new MvxCommand(DoDeleteContactPersonCommand);
                return _deleteContactPersonCommand;
            }
        }

        private void DoDeleteContactPersonCommand()
        {
            // Only the Yes choice is given a handler; the name in the question is Name1 alone.
            PopupCreator.ShowSimplePopup(new PopupOptions("Vorsicht", "Möchten Sie die Kontaktperson " +
                                                                      ContactPerson.Address.Name1 + " wirklich löschen", "Ja",
                "Nein", YesButtonDelegate));
        }



        /// <summary>
        /// Deletes through the list-based service call using a one-element list, and navigates back
        /// only after the deletion has completed.
        /// </summary>
        private async void YesButtonDelegate()
        {
            var contactPersonsToDelete = new List<Models.Customers.ContactPerson>{ContactPerson};
            await _contactPersonService.DeleteContactPersons(contactPersonsToDelete);
            GoBackCommand.Execute(null);
        }

        /// <summary>
        /// Navigation parameter that carries the id as a string. It defaults to empty, which
        /// Initialize cannot parse.
        /// </summary>
        public class ContactPersonIdParameter
        {
            public ContactPersonIdParameter()
            {
                ContactPersonId = string.Empty;
            }

            public string ContactPersonId { get; set; }
        }

    }
}
