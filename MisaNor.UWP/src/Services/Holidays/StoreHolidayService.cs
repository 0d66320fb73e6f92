/*
 * Keeps holiday request PDFs in the app's local storage and moves them to and from the server.
 * Files sit under a holiday folder with one subfolder per current user's district, and GetFilename
 * names each file. GetFile finds the file for a request, creating missing folders along the way.
 * When an unsaved request gets an id, UpdatePendingRequest renames its file to match.
 * CheckNonSendedPdfs uploads through SendPdf and CheckNonDownloadedPdfs downloads through GetPdf,
 * both over synchronized requests with an external id, reporting progress as they go. A
 * single-slot semaphore makes GetPdf calls run one at a time.
 */
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Services;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using WinRTXamlToolkit.IO.Extensions;
using static MisaNor.Core.GlobalConstants;

namespace MisaNor.UWP.Services.Holidays
{
	public class StoreHolidayService : HolidayService
	{
		/// <summary>
		/// Created with one slot, so at most one GetPdf download is in progress at any time.
		/// </summary>
		private readonly SemaphoreSlim _getFileSemaphore;

		public StoreHolidayService(
			IDatabaseProvider connectionProvider,
			IUserService userService,
			ISynchronizationService synchronizationService,
			IUserIndicationService userIndicationService,
			IPdfService pdfService,
			IExceptionService exceptionService)
			: base(connectionProvider, userService, synchronizationService, userIndicationService, pdfService, exceptionService)
		{
			_getFileSemaphore = new SemaphoreSlim(1, 1);
		}

		/// <summary>
		/// GetFile runs with its default create flag, so it creates or replaces the file and
		/// folders before the permanent delete. A null request yields no file and counts as
		/// success.
		/// </summary>
		public override async Task<bool> DeleteHolidayPdf(HolidayRequest request)
		{
			var file = await GetFile(request);
			if (file is null)
			{
				return true;
			}

			var success = true;
			try
			{
				await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
			}
			catch (Exception e)
			{
				// Failures are logged and reported as false instead of being rethrown.
				success = false;
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
			}
			return success;
		}

		/// <summary>
		/// A read-only lookup: unlike GetFile it creates no folders, and returns null when either
		/// folder or the file is absent.
		/// </summary>
		public override async Task<string> GetHolidayPdfPath(HolidayRequest request)
		{
			var fileName = GetFilename(request);
			var localFolder = ApplicationData.Current.LocalFolder;
			StorageFolder? parentFolder = null;
			if (await localFolder.ContainsFolderAsync(HolidayFolderName))
			{
				parentFolder = await localFolder.GetFolderAsync(HolidayFolderName);
			}

			StorageFolder? districtFolder = null;
			if (parentFolder is not null && await parentFolder.ContainsFolderAsync(UserService.CurrentUser.DistrictId))
			{
				districtFolder = await parentFolder.GetFolderAsync(UserService.CurrentUser.DistrictId);
			}

			if (districtFolder is not null)
			{
				var filePath = Path.Combine(districtFolder.Path, fileName);

				if (await districtFolder.ContainsFileAsync(fileName))
				{
					return filePath;
				}
			}
			return null;
		}

		public override string GetFilename(HolidayRequest request)
		{
			// Example: UserId 7 and Id 42 give "7_42.pdf", while a request without Id gives
			// "7_pending.pdf". All unsaved requests of one user therefore share a single file
			// name.
			var id = request.Id.HasValue ? request.Id.ToString() : "pending";
			return $"{request.UserId}_{id}.pdf";
		}

		public override async Task CheckNonSendedPdfs()
		{
			// Selects requests that are synchronized, have a positive ExternalId and whose PDF has
			// not been uploaded yet.
			var requests = await MainConnection.GetTable<HolidayRequest>(item => !item.PdfUploaded
				&& item.SyncStatus == Core.Models.Synchronization.SynchronizationStatus.Ok && item.ExternalId > 0, false);
			var index = 0;
			foreach (var request in requests)
			{
				// The index is posted before it is incremented, so progress runs from 0 to Count-1
				// of Count.
				SynchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Sende lokale PDFs", index++, requests.Count));
				await SendPdf(request);
			}
		}

		public override async Task CheckNonDownloadedPdfs()
		{
			// Every synchronized request with an external id is checked, whether or not its PDF
			// was uploaded.
			var requests = await MainConnection.GetTable<HolidayRequest>(item => item.SyncStatus == Core.Models.Synchronization.SynchronizationStatus.Ok && item.ExternalId > 0, false);
			var index = 0;
			foreach (var request in requests)
			{
				// With create false a missing file is not created, so null means the PDF must be
				// downloaded.
				var file = await GetFile(request, false);

				SynchronizationService.SendProgressNotification<HolidayRequest>(new SynchronizationEventArgs("Überprüfe lokale PDFs", index++, requests.Count));
				if (file is null)
				{
					await GetPdf(request);
				}
			}
		}

		/// <summary>
		/// With create true a fresh empty file replaces any existing one. With false the existing
		/// file or null comes back. Missing folders are created in both cases.
		/// </summary>
		private async Task<StorageFile?> GetFile(HolidayRequest request, bool create = true)
		{
			if (request is null)
			{
				return null;
			}
			var fileName = GetFilename(request);
			var localFolder = ApplicationData.Current.LocalFolder;
			StorageFolder parentFolder;
			if (await localFolder.ContainsFolderAsync(HolidayFolderName))
			{
				parentFolder = await localFolder.GetFolderAsync(HolidayFolderName);
			}
			else
			{
				parentFolder = await localFolder.CreateFolderAsync(HolidayFolderName);
			}

			StorageFolder districtFolder;
			if (await parentFolder.ContainsFolderAsync(UserService.CurrentUser.DistrictId))
			{
				districtFolder = await parentFolder.GetFolderAsync(UserService.CurrentUser.DistrictId);
			}
			else
			{
				districtFolder = await parentFolder.CreateFolderAsync(UserService.CurrentUser.DistrictId);
			}

			if (create)
			{
				return await districtFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
			}

			if (await districtFolder.ContainsFileAsync(fileName))
			{
				return await districtFolder.GetFileAsync(fileName);
			}
			return null;
		}

		public override async Task<HolidayRequest?> UpdatePendingRequest()
		{
			if (PendingRequest is null)
			{
				return null;
			}

			// The file name depends on the id, so the file is looked up before the request is updated
			StorageFile? file = null;
			// Only a request without an id uses the "pending" name, which changes once the base
			// update assigns an id.
			if (PendingRequest.Id.HasValue == false)
			{
				file = await GetFile(PendingRequest, false);
			}

			var request = await base.UpdatePendingRequest();
			if (request is null)
			{
				return null;
			}

			if (file is not null)
			{
				var fileName = GetFilename(request);
				// ReplaceExisting overwrites any file that already has the new name.
				await file.RenameAsync(fileName, NameCollisionOption.ReplaceExisting);
			}

			return request;
		}

		public override async Task<bool> GetPdf(HolidayRequest request)
		{
			SimpleContracts.RequiresNotNull(request, nameof(request));
			SimpleContracts.Requires(request.ExternalId > 0, $"{nameof(request.ExternalId)} muss definiert sein");

			await _getFileSemaphore.WaitAsync();
			var success = true;
			try
			{
				// SendPdf uses the same endpoint, built from IndexName and the external id.
				var path = $"{IndexName}/vacations/{request.ExternalId}/pdf";
				var fileName = GetFilename(request);
				// The folder list matches the holiday and district path that GetFile walks, so
				// later lookups find the downloaded file.
				await PdfService.DownloadPdf(path, fileName, new List<string>
				{
					HolidayFolderName,
					UserService.CurrentUser.DistrictId
				});
			}
			catch (Exception e)
			{
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
				success = false;
			}
			// The catch handles every exception, so the slot is returned after failures as well.
			_getFileSemaphore.Release();
			return success;
		}

		public override async Task<bool> SendPdf(HolidayRequest request)
		{
			SimpleContracts.RequiresNotNull(request, nameof(request));
			SimpleContracts.Requires(request.ExternalId > 0, $"{nameof(request.ExternalId)} muss definiert sein");
			var success = true;
			try
			{
				var path = $"{IndexName}/vacations/{request.ExternalId}/pdf";
				var accessToken = await UserService.GetAccessToken();
				var authorization = $@"Accesstoken token=""{accessToken}""";
				var restService = RestClientCreationService.GetRestService<IRestSyncService<HolidayRequest>>(BaseUrl);
				// A missing file returns false straight from the try block, which skips the record
				// update below.
				var file = await GetFile(request, false);
				if (file is null)
				{
					return false;
				}
				using (var stream = await file.OpenStreamForReadAsync())
				{
					await restService.SendMultipartStream(path, authorization, stream);
				}
			}
			catch (Exception e)
			{
				Logger.Log(e.Message);
				Logger.Log(e.StackTrace);
				success = false;
			}
			// The status is set to Ok whatever the outcome. PdfUploaded records the result, so a
			// failed upload is picked up again by CheckNonSendedPdfs.
			request.SyncStatus = Core.Models.Synchronization.SynchronizationStatus.Ok;
			request.Id = request.Id;
			request.PdfUploaded = success;
			await MainConnection.UpdateItem(request);
			return success;
		}
	}
}
