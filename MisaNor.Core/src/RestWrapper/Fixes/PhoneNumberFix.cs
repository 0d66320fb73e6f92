/*
 * Reloads address data from the backend as a one-off fix. It resolves the synchronization service,
 * then fetches through a new AddressRestWrapper using the given step counters. If the service
 * cannot be resolved or the fetch throws, it logs the error and returns false; otherwise it
 * returns true.
 */
using MisaNor.Core.Models.Database.Fixes;
using MvvmCross;
using SQLite;

using System;
using System.Threading.Tasks;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Fixes
{
	public class PhoneNumberFix : IFixingClass
	{
		public const string Key = "phone_number_fix";
		public const string Description = "Telefonnummern";

		public async Task<bool> Fix(int step, int maxSteps, SQLiteAsyncConnection asyncConnection = null, SQLiteConnectionWithLock connectionWithLock = null)
		{
			if (!Mvx.TryResolve<ISynchronizationService>(out var synchronizationService))
			{
				Logger.Error("Cannot Resolve SynchronizationService");
				return false;
			}

			var success = true;
			try
			{
				// A new wrapper is created on each run and handed to the service as the target of
				// the fetch.
				var restWrapper = new AddressRestWrapper(false);
				await synchronizationService.GetItemsFromBackend<AddressRestWrapper>(step, maxSteps, true, false, restWrapper);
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
