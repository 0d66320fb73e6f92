/*
 * Re-synchronizes customers that the backend reports as deleted or moved. Fix resolves the
 * synchronization service and fetches from the deletedcustomers endpoint, passing this instance as
 * the wrapper; Migrate applies the customers it receives. Existing local customers get their
 * district and delete state updated, and unknown customers are inserted with status Ok.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Database.Fixes;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Fixes
{
	[Endpoint("deletedcustomers")]
	[Name("gelöschte Kunden")]
	public class DeletedCustomerFix : BaseRestWrapper<Customer>, IFixingClass
	{
		public const string Key = "deleted_customer_fix";
		public const string Description = "gelöschte Kunden";

		[JsonProperty("customers")]
		public List<CustomerAndDepedenciesRestWrapper> Customers { get; set; }

		public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
		{
			Logger.Log($"Migrate von Type: {Type} wird ausgeführt");

			// Districts are loaded once, so each customer's District is looked up in memory.
			var districts = await connection.GetTable<District>();

			var success = true;
			var step = GetFirstStep(pageNumber);
			// One try covers the whole loop, so the first failure stops all later customers and
			// the method returns false.
			try
			{
				foreach (var remoteCustomer in Customers)
				{
					// Progress is reported before each customer is processed.
					synchronizationService.SendProgressNotification<CustomerListRestWrapper>(new SynchronizationEventArgs(Description, ++step, GetActResultCount()));
					var localCustomer = await connection.GetItem<Customer>(item => item.Id == remoteCustomer.Customer.Id);

					if (localCustomer != null)
					{
						localCustomer.DistrictId = remoteCustomer.Customer.DistrictId;
						localCustomer.District = districts.FirstOrDefault(item => item.Id == localCustomer.DistrictId);

						// A null, empty or whitespace flag means the customer is active again and
						// is shown.
						if (string.IsNullOrWhiteSpace(remoteCustomer.Customer.DeleteFlag))
						{

							localCustomer.HideInManagementView = false;
							localCustomer.IsDeleted = CustomerDeleteFlag.None;
						}
						else
						{
							localCustomer.HideInManagementView = true;
							// "X" maps to Deleted; any other non-blank flag value (blocked) is
							// treated as Moved, so the customer stays hidden.
							localCustomer.IsDeleted = remoteCustomer.Customer.DeleteFlag == "X" ? CustomerDeleteFlag.Deleted : CustomerDeleteFlag.Moved;
						}
						await connection.UpdateItem(localCustomer);
					}
					else
					{
						// A customer missing locally is inserted exactly as received, with status
						// Ok.
						await CustomerListRestWrapper.InsertOrUpdateCustomer(remoteCustomer.Customer, connection, SynchronizationStatus.Ok);
					}
				}
			}
			catch (Exception e)
			{
				success = false;
				Logger.Error(e.Message);
				Logger.Error(e.StackTrace);
			}

			return success;
		}

		public async Task<bool> Fix(int step, int maxSteps, SQLiteAsyncConnection asyncConnection = null, SQLiteConnectionWithLock connectionWithLock = null)
		{
			// Without a resolvable synchronization service nothing is fetched and the fix reports
			// failure.
			if (!Mvx.TryResolve<ISynchronizationService>(out var synchronizationService))
			{
				Logger.Error("Cannot Resolve SynchronizationService");
				return false;
			}

			var success = true;


			try
			{
				await synchronizationService.GetItemsFromBackend<DeletedCustomerFix>(step, maxSteps, true, false, this);
			}
			catch (Exception e)
			{
				success = false;
				Logger.Error(e.Message);
				Logger.Error(e.StackTrace);
			}

			return success;
		}
	}
}
