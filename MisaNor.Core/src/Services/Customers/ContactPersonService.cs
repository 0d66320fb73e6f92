/*
 * Stores, loads and deletes contact persons in the local database, keeping both their sync status
 * and that of their owning customer current. Saving writes the location, the address and the
 * contact person inside one transaction, copying each stored row's Id into the row that refers to
 * it, and then marks the customer as updated. A contact person without a partner id gets one built
 * from the current user's district and a counter kept in the user settings. The constructor
 * subscribes to customer-deleted messages, and each one removes that customer's contact persons
 * that are still in Inserted status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;
using MvvmCross.Plugin.Messenger;
using MisaNor.Core.Models.Customers;
using Customer = MisaNor.Core.Models.Customers.Customer;

namespace MisaNor.Core.Services.Customers {
	public class ContactPersonService: DatabaseAware, IContactPersonService {
		private readonly ISynchronizationService _synchronizationService;
		private readonly IUserService _userService;
		private MvxSubscriptionToken _token;

		/// <summary>
		/// Returns false and rolls back when any write inside the transaction throws; the exception
		/// is only logged, not rethrown. The partner id is created before the transaction begins.
		/// </summary>
		public async Task<bool> SaveContactPerson(ContactPerson contactPerson) {
			var success = true;
			if(contactPerson.PartnerId == null)
				contactPerson.PartnerId = await CreatePartnerId();

			await MainConnection.BeginTransaction();
			try {
				// The location is written first so its Id exists when it is copied into the
				// address, and the address in turn is written before the contact person that
				// refers to it.
				await MainConnection.UpdateItem(contactPerson.Address.Location, false);
				contactPerson.Address.LocationId = contactPerson.Address.Location.Id;

				await MainConnection.UpdateItem(contactPerson.Address,false);
				contactPerson.AddressId = contactPerson.Address.Id;

				// The sync status is set before the update so that it is stored with the written
				// row.
				_synchronizationService.MarkForUpdate(contactPerson);
				await MainConnection.UpdateItem(contactPerson,false);

				// The customer is marked as updated inside the same transaction, so a failure
				// there also rolls back the contact person.
				await MarkCustomerAsUpdated(contactPerson);
			} catch(Exception e) {
				success = false;
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
			}

			if(success)
				await MainConnection.Commit();
			else
				await MainConnection.Rollback();

			return success;
		}

		/// <summary>
		/// Skips rows that are pending deletion and attaches each row's address and the given
		/// customer instance. On cancellation it returns the list as loaded so far. When no rows
		/// match, it returns null rather than an empty list.
		/// </summary>
		public async Task<List<ContactPerson>> GetContactPersonsForCustomerById(Customer customer, CancellationToken cancellationToken = default(CancellationToken)) {
			var contactPersons = await MainConnection.GetTable<ContactPerson>(item => item.CustomerId.Equals(customer.Id) &&
	                                                                                         item.SyncStatus !=
	                                                                                         SynchronizationStatus.DeleteAfterOk &&
	                                                                                         item.SyncStatus !=
	                                                                                         SynchronizationStatus.DeleteAfterUpdate, cancellationToken: cancellationToken);
			
			foreach(var contactPerson in contactPersons) {
				if(cancellationToken.IsCancellationRequested) {
					Logger.Info("cancelled");
					return contactPersons;
				}

				await contactPerson.LoadAddress(MainConnection, cancellationToken);
				contactPerson.Customer = customer;
			}

			return contactPersons.Any() ? contactPersons : null;
		}

		/// <summary>
		/// MarkForDelete decides the outcome for each contact person. When it returns true, the row
		/// is removed at once. Otherwise the row is kept with its changed sync status, and its
		/// customer is marked as updated.
		/// </summary>
		public async Task DeleteContactPersons(List<ContactPerson> contactPersonsToDelete) {
			foreach(var contactPerson in contactPersonsToDelete) {
				if(_synchronizationService.MarkForDelete(contactPerson))
					await MainConnection.DeleteItem(contactPerson);
				else {
					await MainConnection.UpdateItem(contactPerson,false);
					await MarkCustomerAsUpdated(contactPerson);
				}
			}
		}

		/// <summary>
		/// Returns null when no row has that id. Otherwise it fills in the address and the customer
		/// from the database.
		/// </summary>
		public async Task<ContactPerson> GetContactPersonById(int? id, CancellationToken cancellationToken = default(CancellationToken)) {
			var contactPerson = await MainConnection.GetItem<ContactPerson>(item => item.Id == id, cancellationToken:cancellationToken);
			if(contactPerson == null)
				return null;

			contactPerson.Address = await contactPerson.LoadAddress(MainConnection, cancellationToken);
			contactPerson.Customer = await MainConnection.GetItem<Customer>(item => item.Id == contactPerson.CustomerId, cancellationToken: cancellationToken);
			return contactPerson;
		}

		public async Task<List<ContactPersonFunction>> GetAllContactPersonFunctions(CancellationToken cancellationToken = default(CancellationToken)) {
			return await MainConnection.GetTable<ContactPersonFunction>(cancellationToken: cancellationToken);
		}
		
		/// <summary>
		/// Increments the stored counter and prefixes it with the district id, zero-padded to seven
		/// digits. For example, district "12" with stored "41" gives "120000042", and "42" is
		/// saved. A null counter starts from 0, so the first id ends in 0000001. A non-numeric
		/// counter throws.
		/// </summary>
		public async Task<string> CreatePartnerId() {
			var settings = await _userService.LoadSettings();

			var parsed = 0;
			if(settings.ContactPersonNumber != null && !int.TryParse(settings.ContactPersonNumber, out parsed))
				throw new Exception($"Die Ansprechpartnernummer {settings.ContactPersonNumber} für Bezirk {_userService.CurrentUser.DistrictId} konnte nicht geparsed werden");
			
			var result = string.Format("{0}{1:D7}", _userService.CurrentUser.DistrictId, ++parsed);
			settings.ContactPersonNumber = parsed.ToString();
			await _userService.SaveSettings (settings);
			return result;
		}

		public async Task<ContactPersonFunction> GetFunctionForFunctionstring(string function, CancellationToken cancellationToken = default(CancellationToken)) {
			return await MainConnection.GetItem<ContactPersonFunction>(cpf => cpf.Function == function, cancellationToken:cancellationToken);
		}

		/// <summary>
		/// The token is kept in a field because an MvvmCross subscription ends once its token is
		/// collected.
		/// </summary>
		public ContactPersonService(IDatabaseConnectionService connectionService, ISynchronizationService synchronizationService, IMvxMessenger messenger, IUserService userService) : base(connectionService) {
			_synchronizationService = synchronizationService;
			_userService = userService;
			_token = messenger.Subscribe<ItemDeleted<Customer>>(OnCustomerDeleted);
		}

		private void OnCustomerDeleted(ItemDeleted<Customer> obj) {
			// The messenger callback is synchronous, so the deletion runs in the background and is
			// not awaited.
			OnCustomerDeletedAsync(obj).FireAndForget();
		}
		/// <summary>
		/// Only contact persons in Inserted status are removed. Those in other states stay in the
		/// table.
		/// </summary>
		private async Task OnCustomerDeletedAsync(ItemDeleted<Customer> obj) {
			var customer = obj.Item;
			if(customer == null)
				return;

			var contactPersons =
					await MainConnection.GetTable<ContactPerson>(item => item.CustomerId == customer.Id && item.SyncStatus == SynchronizationStatus.Inserted);

			await MainConnection.DeleteItems(contactPersons, true, true);
		}

		/// <summary>
		/// When no Customer object is attached, the customer is loaded by CustomerId. Otherwise the
		/// attached instance is marked and written.
		/// </summary>
		private async Task MarkCustomerAsUpdated(ContactPerson contactPerson) {
			if(contactPerson.Customer == null) {
				var customer = await MainConnection.GetItem<Customer>(c => c.Id.Equals(contactPerson.CustomerId));
				_synchronizationService.MarkForUpdate(customer);
				await MainConnection.UpdateItem(customer,false);
			} else {
				_synchronizationService.MarkForUpdate(contactPerson.Customer);
				await MainConnection.UpdateItem(contactPerson.Customer,false);
			}
		}
	}
}
