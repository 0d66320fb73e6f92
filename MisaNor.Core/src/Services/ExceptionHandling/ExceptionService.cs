/*
 * Stores handled exceptions in the local database and writes their details to the log. When the
 * exception carries no district id, the current user's district id is filled in.
 */
using System;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.Common.Sqlite.Services;

namespace MisaNor.Core.Services.ExceptionHandling {
	internal class ExceptionService: DatabaseAware, IExceptionService {
		private readonly IUserService _userService;

		public ExceptionService(IDatabaseConnectionService connectionService, IUserService userService) : base(connectionService) {
			_userService = userService;
		}

		/// <summary>
		/// A null argument only logs a warning. Any exception thrown while storing or logging is
		/// caught and logged, so the method does not throw from that block.
		/// </summary>
		public async Task HandleException(HandledException handledException) {
			if(handledException == null) {
				Logger.Log("Exception == null", Severity.Warning, function:"HandleException");
				return;
			}
			try {
				var user = _userService.CurrentUser?.DistrictId;
				// The current user's district is used only when it is non-blank and the
				// exception's own district id is blank, so an existing value is kept.
				if(!string.IsNullOrWhiteSpace(user) && string.IsNullOrWhiteSpace(handledException.DistrictId)) {
					handledException.DistrictId = user;
				}
				await MainConnection.UpdateItem(handledException,false);
				
				$"---------------------- Exception [id={handledException.Id}] ----------------------".ForAll();
				Logger.Log($"Message={handledException.Message}");
				Logger.Log($"Stacktrace={handledException.Stacktrace}");
				Logger.Log($"Source={handledException.Source}");
				Logger.Log($"Type={handledException.Type}");
			} catch(Exception e) {			
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
			}
		}
	}
}
