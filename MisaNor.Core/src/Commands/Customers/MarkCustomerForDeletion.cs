/*
 * Marks a customer for deletion, or deletes it outright, after optional confirmation. A reason is
 * required unless the customer's sync status is Inserted; without one an error popup is shown and
 * nothing else happens. With confirmation turned on, the popup wording and button text depend on
 * the same status check, and only the confirm button starts the deletion. The service result is
 * passed to the callback, with an error popup first when it is null.
 */
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;

namespace MisaNor.Core.Commands.Customers
{
    public class MarkCustomerForDeletion : Command<Customer>
    {
        public MarkCustomerForDeletion(IPopupCreator popupCreator, ICustomerService customerService)
        {
            _popupCreator = popupCreator;
            _customerService = customerService;
        }

        /// <summary>
        /// Calling without an argument turns confirmation on; it is off until this is called.
        /// </summary>
        public MarkCustomerForDeletion AskForConfirmation(bool ask = true)
        {
            _askForConfirmation = ask;
            return this;
        }

        public MarkCustomerForDeletion SetReason(string reason)
        {
            _reason = reason;
            return this;
        }

        public MarkCustomerForDeletion SetCallback(Action<bool?> deletionChanged)
        {
            _deletionChanged = deletionChanged;
            return this;
        }

        public override void Execute(Customer customer)
        {
            // Inserted customers skip this check, so they can be removed with an empty reason.
            if (string.IsNullOrWhiteSpace(_reason) && customer.SyncStatus != Models.Synchronization.SynchronizationStatus.Inserted)
            {
                var msg = $"Um den Kunden \"{customer.Name}\" löschen zu können, muss eine Begründung angegeben werden.";
                _popupCreator.ShowSimplePopup(new PopupOptions("Fehler", msg));
                return;
            }

            if (_askForConfirmation)
            {
                string message;
                string confirmationTitle;

                // Customers not in Inserted status get a marking message that repeats the reason;
                // Inserted customers get a warning that linked records are deleted permanently.
                if (customer.SyncStatus != Models.Synchronization.SynchronizationStatus.Inserted)
                {
                    message = $"Möchten Sie den Kunden \"{customer.Name}\" mit der Kundennummer {customer.Id} zur Löschung markieren?\n\nBegründnug: {_reason}\n";
                    confirmationTitle = "Kundendatensatz löschen";
                }
                else
                {
                    message = $"Möchten Sie den Kunden \"{customer.Name}\" mit der Kundennummer {customer.Id} wirklich löschen? Alle verknüpften Datensätze werden ebenfalls unwiderruflich gelöscht.";
                    confirmationTitle = "Kundendatensatz löschen";
                }

                string confirmText = customer.SyncStatus != Models.Synchronization.SynchronizationStatus.Inserted ? "Ja, markieren" : "Ja, unwiderruflich löschen";

                // The confirm action runs the deletion; the cancel action is null, so declining
                // does nothing and the callback is not invoked.
                _popupCreator.ShowSimplePopup(
                    new PopupOptions(
                        confirmationTitle,
                        message,
                        confirmText,
                        "Nein, abbrechen",
                        () => DoMarkCustomerForDeletion(customer),
                        null));
            }
            else
            {
                DoMarkCustomerForDeletion(customer);
            }
        }


        /// <summary>
        /// Runs as async void from a popup action or from Execute, so the caller does not wait for
        /// it. A null result from the service is treated as failure and shows an error popup. The
        /// callback still receives the result afterwards, whether it is null, true or false.
        /// </summary>
        private async void DoMarkCustomerForDeletion(Customer customer)
        {
            bool? deleted = await _customerService.DeleteCustomer(customer, _reason);

            if (deleted == null)
            {
                var msg = $"Der Kunde \"{customer.Name}\" konnte nicht gelöscht werden.";
                _popupCreator.ShowSimplePopup(new PopupOptions("Fehler", msg));
            }
            _deletionChanged?.Invoke(deleted);
        }

        private readonly IPopupCreator _popupCreator;
        private readonly ICustomerService _customerService;

        private bool _askForConfirmation;
        private string _reason;
        private Action<bool?> _deletionChanged;
    }
}
