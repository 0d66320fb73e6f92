using MisaNor.Core.Annotations;
using MisaNor.Core.Application;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Extensions;
using MisaNor.Core.MessengerEvents;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Database.Fixes;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper;
using MisaNor.Core.RestWrapper.Articles;
using MisaNor.Core.RestWrapper.BonusAgreement;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.RestWrapper.CustomerConditions;
using MisaNor.Core.RestWrapper.Customers;
using MisaNor.Core.RestWrapper.Holiday;
using MisaNor.Core.RestWrapper.Orders;
using MisaNor.Core.RestWrapper.Products;
using MisaNor.Core.RestWrapper.References;
using MisaNor.Core.RestWrapper.References.Attributes;
using MisaNor.Core.RestWrapper.Reports;
using MisaNor.Core.RestWrapper.Seminars;
using MisaNor.Core.RestWrapper.Tours;
using MisaNor.Core.RestWrapper.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Synchronizable;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Sqlite.Utils;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Refit;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using HttpMethod = MisaNor.Core.Models.Rest.HttpMethod;
using Stopwatch = Prinonor.Common.Debugging.Stopwatch;

namespace MisaNor.Core.Services.Synchronization
{
	public class SynchronizationService : DatabaseAware, ISynchronizationService
	{
		#region ServiceDependencies

		private readonly IPersistenceService _persistenceService;
		private readonly INetworkConnection _networkConnection;
		private readonly IDeviceInfoProvider _deviceInfoProvider;
		private readonly ISystemService _systemService;
		private readonly IArticleMediaService _articleMediaService;

		#endregion

		#region Fields

		private const int WebExceptionStatusNameResolutionFailure = 1;
		private const int WebExceptionStatusTimeout = 14;
		
		#endregion

		#region Properties

		public static bool CancelSync { get; set; }
		public static bool SyncRunning;
		public List<Type> SyncErrors { get; set; }

		#endregion

		#region Constructors

		public SynchronizationService(IDatabaseConnectionService connectionService, IPersistenceService persistenceService,
			INetworkConnection networkConnection, IDeviceInfoProvider deviceInfoProvider, ISystemService systemService,
			IArticleMediaService articleMediaService) : base(connectionService)
		{
			_persistenceService = persistenceService;
			_networkConnection = networkConnection;
			_deviceInfoProvider = deviceInfoProvider;
			_systemService = systemService;
			_articleMediaService = articleMediaService;
		}

		#endregion

		#region Events

		public event SynchronizationEventHandler SyncProgress;
		public event SynchronizationEventHandler BillPdfProgress;

		#endregion

		/// <summary>
		/// Will return [true] if the item can be deleted from database
		/// otherwise [false] and call must delete item from list
		/// If item is deleted from database and synced then item cannot be found anymore an so not be deleted
		/// </summary>
		/// <param name="synchronizable"></param>
		/// <returns></returns>
		public bool MarkForDelete(ISynchronizable synchronizable)
		{
			SynchronizationStatus status = synchronizable.SyncStatus;
			switch (status)
			{
				case SynchronizationStatus.Ok:
					synchronizable.SyncStatus = SynchronizationStatus.DeleteAfterOk;
					return false;
				case SynchronizationStatus.Inserted:
					return true;
				case SynchronizationStatus.Updated:
					synchronizable.SyncStatus = SynchronizationStatus.DeleteAfterUpdate;
					return false;
				case SynchronizationStatus.DeleteAfterOk:
				case SynchronizationStatus.DeleteAfterUpdate:
				{
					Logger.Log("Cannot mark an entity already marked for deletion with DeleteState", Severity.Error);
					break;
				}
				default:
				{
					Logger.Log(
						"Illogical combination of SyncStates. Pending cannot be marked with DeleteState", Severity.Error);
					break;
				}
			}

			return false;
		}

		public bool MarkForUpdate(ISynchronizable synchronizable)
		{
			SynchronizationStatus status = synchronizable.SyncStatus;
			switch (status)
			{
				case SynchronizationStatus.Ok:
					synchronizable.SyncStatus = SynchronizationStatus.Updated;
					break;
				case SynchronizationStatus.Inserted:
					synchronizable.SyncStatus = SynchronizationStatus.Inserted;
					break;
				case SynchronizationStatus.DeleteAfterOk:
				case SynchronizationStatus.DeleteAfterUpdate:
				{
					Logger.Log("Cannot mark an entity already marked for deletion with UpdateState", Severity.Error);
					return false;
				}
				case SynchronizationStatus.Pending:
				{
					Logger.Log("Illogical combination of SyncStates. Pending cannot be marked with UpdateState", Severity.Error);
					return false;
				}
			}

			return true;
		}

		public bool RecantDelete(ISynchronizable synchronizable)
		{
			SynchronizationStatus status = synchronizable.SyncStatus;
			bool isDeleted = CheckIfDeleted(synchronizable);
			if (!isDeleted)
			{
				Logger.Log("Only entities marked for deletion can be recanted", Severity.Error);
				return false;
			}

			if (status == SynchronizationStatus.DeleteAfterOk)
			{
				synchronizable.SyncStatus = SynchronizationStatus.Ok;
			}

			if (status == SynchronizationStatus.DeleteAfterUpdate)
			{
				synchronizable.SyncStatus = SynchronizationStatus.Updated;
			}

			return true;
		}

		public bool CheckIfDeleted(ISynchronizable synchronizable)
		{
			return synchronizable.SyncStatus == SynchronizationStatus.DeleteAfterOk ||
				   synchronizable.SyncStatus == SynchronizationStatus.DeleteAfterUpdate;
		}

		/// <summary>
		/// Returns a list of all syncable types implementing ISynchronizable interface
		/// </summary>
		/// <returns></returns>
		public Task<List<Type>> GetAllSyncronizableTypes()
		{
			return Task.Run(() =>
			{
				IEnumerable<Type> models = ModelsDiscovery.Discover(Core.Assembly);
				List<Type> list = models as List<Type> ?? models.ToList();
				if (list == null) return new List<Type>();
				List<Type> types = new List<Type>();
				foreach (Type item in list)
				{
					Object[] ignoreAttributes =
						item.GetCustomAttributes(typeof(SynchronizableIgnoreAttribute), false);
					if (ignoreAttributes != null && ignoreAttributes.Any())
					{
						continue;
					}

					// Check if Model implements ISynchronizable
					Type[] interfaces = item.GetInterfaces();
					if (interfaces != null && interfaces.Contains(typeof(ISynchronizable)))
						types.Add(item);
				}

				return types;
			});
		}

		public Task<List<SynchronizableWrapper>> GetAllSynchronizablesOfStatus(SynchronizationStatus status)
		{
			return Task.Run(async () =>
			{
				List<SynchronizableWrapper> all = await GetAllSynchronizables();
				return all.Where(item => item.Synchronizable.SyncStatus == status).ToList();
			});
		}

		public Task<List<SynchronizableWrapper>> GetAllChangedSynchronizables(string msg = null)
		{
			return Task.Run(async () =>
			{
				msg = msg ?? "Durchsuche Tabelle nach geänderten Daten";
				List<SynchronizableWrapper> all = await GetAllSynchronizables(msg);
				List<SynchronizableWrapper> res = all.Where(item =>
						item.Synchronizable.SyncStatus != SynchronizationStatus.Ok &&
						item.Synchronizable.SyncStatus != SynchronizationStatus.Pending)
					.ToList();
				foreach (SynchronizableWrapper wrapper in res)
				{
					Logger.Log($"{wrapper.ModelType.FullName} {wrapper.Synchronizable.SyncStatus}", Severity.Debug);
				}

				return res;
			});
		}

		public async Task<List<SynchronizableWrapper>> GetAllSynchronizables(string msg=null)
		{
			List<Type> types = await GetAllSyncronizableTypes();
			List<SynchronizableWrapper> res = new List<SynchronizableWrapper>();
			int step = 0;
			int maxSteps = types.Count;
			msg = msg ?? "Überprüfe Tabelle";
			foreach (Type type in types)
			{
				TableMapping map = SynchronousMainConnection.GetMapping(type);
				string sql = "SELECT * FROM " + map.TableName +
				             " WHERE SyncStatus!=0 AND SyncStatus!=5";
				List<object> objects = SynchronousMainConnection.Query(map, sql);
				if (objects != null && objects.Any())
				{
					res.AddRange(objects.Where(item => item is ISynchronizable).Select(o => new SynchronizableWrapper(type,o)).ToList());
				}
                        
				if(SyncProgress!=null && !string.IsNullOrWhiteSpace(msg))
					SyncProgress(Activator.CreateInstance(type),
						new SynchronizationEventArgs(msg, ++step, maxSteps, false, Severity.Debug));
			}
			
			return res;
		}

		public Task<List<SynchronizableWrapper>> GetAllSynchronizablesWithError()
		{
			return Task.Run(async () =>
			{
				List<SynchronizableWrapper> all = await GetAllSynchronizables("Durchsuche Tabelle nach fehlerhaften Objekten");
				return all.Where(item => !string.IsNullOrWhiteSpace(item.Synchronizable.SyncError)).ToList();
			});
		}

		#region PdfCode
		/// <summary>
        /// Gets the command for updating the progress bar for the pdf download
        /// </summary>
        public ICommand PdfDownloadProgressCommand => new MvxCommand<SynchronizationEventArgs>(PdfDownloadProgress);

        private void PdfDownloadProgress(SynchronizationEventArgs args)
        {
            this.BillPdfProgress?.Invoke(this, args);
        }
        #endregion

        private async Task<string> GetLastDocNum<T>() where T : class, new()
		{
			IBaseRestWrapper<object> customContext = new T() as IBaseRestWrapper<object>;
			if (customContext != null)
			{
				return await customContext.GetLastDocNum(MainConnection, SynchronousMainConnection);
			}

			string result = "0";
			try
			{
				TableMapping map = SynchronousMainConnection.GetMapping(typeof(T));
				string sql = $"SELECT * FROM {map.TableName} " +
				             $"WHERE DocNum=" +
				             $"(SELECT MAX(DocNum) FROM {map.TableName})";
				List<T> syncs = await MainConnection.QueryAsync<T>(string.Format(sql));
				ISynchronizable lastSync = syncs.LastOrDefault() as ISynchronizable;
				result = lastSync?.DocNum;
			}
			catch{}

			return result ?? "0";
		}

		private async Task<string> GetLastCursor<T>() where T : class, new()
		{
			IBaseRestWrapper<object> customContext = new T() as IBaseRestWrapper<object>;
			if (customContext != null)
			{
				return await customContext.GetLastCursor(MainConnection, SynchronousMainConnection);
			}

			string result = "0";
			try
			{
				TableMapping map = SynchronousMainConnection.GetMapping(typeof(T));
				string sql = $"SELECT * FROM {map.TableName} " +
				             $"WHERE Cursor=" +
				             $"(SELECT MAX(Cursor) FROM {map.TableName})";
				List<T> syncs = await MainConnection.QueryAsync<T>(string.Format(sql));
				ISynchronizable lastSync = syncs.LastOrDefault() as ISynchronizable;
				result = lastSync?.Cursor;
			}
			catch
			{
			}

			return result;
		}

		private async Task SendItems()
		{
			int step = 0;

			if (GlobalConstants.DoNotSendData)
			{
				LoggerExtensions.ForAll("ACHTUNG!!! GlobalConstants.DoNotSendData = true. Es werden keine Daten gesendet.");
				return;
			}

#if DEBUG
			if (GlobalConstants.SystemType == SystemType.LiveSystem ||
			    GlobalConstants.BaseUrl == GlobalConstants.LiveSystemUrL)
			{
				LoggerExtensions.ForAll("Wir sind im Debug-Modus. Es ist aber das LiveSystem eingestellt. Es wird nichts ans Backend gesendet!");
				return;
			}
#endif

			await CheckNonSendedPdfs();

			await SendRestWrapperToBackend<HolidayRequestRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<HolidayCancellationRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<OrderListRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<CustomerListRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<UserSettingsRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<InterestedPersonsRestListWrapper>(++step, 12);
			await SendRestWrapperToBackend<ReportListRestWrapper>(++step, 12);
			await SendSingleItemsToBackend<PercentalDiscount>(++step, 12);
			await SendRestWrapperToBackend<ExtendedCustomerInfoListRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<SeminarListRestWrapper>(++step, 12);
			await SendRestWrapperToBackend<TourAllocationRestListWrapper>(++step, 12);
			await SendRestWrapperToBackend<BonusAgreementRestWrapper>(++step, 12);
		}

		private async Task GetItems()
		{
			int step = 0;
			int maxSteps = 54;
			try
			{
				HttpClient client = new HttpClient
				{
					BaseAddress = new Uri(GlobalConstants.BaseUrl),
					Timeout = GlobalConstants.TimeoutValue
				};
				string appVersion = _deviceInfoProvider.Version.ToString();
				client.DefaultRequestHeaders.Add("X-App-Version", appVersion);
				IRestSyncService<UserSettings> service = RestClientCreationService.GetRestService<IRestSyncService<UserSettings>>(client);
				IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
				string token = await userService.GetAccessToken();
				string accessToken = $"Accesstoken token=\"{token}\"";
				_articleMediaService.Clear();

				await GetItemsFromBackend<UserSettingsRestWrapper>(++step, maxSteps,moved:false);
				// Falls im letzten Sync ForceImport gesetzt wurde,
				// Tabellen löschen und neu anlegen
				List<UserSettings> userSettings = await MainConnection.GetTable<UserSettings>();
				UserSettings setting = userSettings.FirstOrDefault();
				if (setting.ForceImport)
				{
					await RecreateTables();
					setting.ForceImport = false;
					await Mvx.IoCProvider.Resolve<IUserService>().SaveSettings(setting);
				}
				else if (setting.ResetCustomers)
				{
					await ResetCustomers();
					await SetUnknownCustomerAsDeleted();
					setting.ResetCustomers = false;
					await Mvx.IoCProvider.Resolve<IUserService>().SaveSettings(setting);
					await service.SendPutRequest($"index.php/usersettings/customers_resettet", accessToken, setting);
				}
				
				// GetCheckableTables
				await GetItemsFromBackend<CustomerDeleteReasonRestListWrapper>(++step, maxSteps);
				await GetItemsFromBackend<CustomerChangeReasonRestListWrapper>(++step, maxSteps);
				await GetItemsFromBackend<OrderLockRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat1Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat2Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat3Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat6Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat7Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat8Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<AttributeKat10Wrapper>(++step, maxSteps);
				await GetItemsFromBackend<CustomerGroupRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<ShippingConditionsRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<OrderTypeRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<PaymentConditionsRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<MaterialGroupRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<MaterialSectionRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<DeliveryCostsRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<ReceiptTypeRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<BillKindRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<CustomerBonusSumPercentageRestWrapper>(++step, maxSteps);
      
				// Hauptelemente
                await GetItemsFromBackend<CustomerChangesRestListWrapper>(++step, maxSteps);
				await GetItemsFromBackend<CustomerListRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<UserListRestWrapper>(++step, maxSteps,true);
				await GetItemsFromBackend<ProductHierarchyRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<AddressRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<Address2ListRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<Address3ListRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<HolidayRequestRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<HolidayCancellationRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<ArticleListRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<ProductListRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<CustomerConditionListRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<OrderListRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<BillsRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<IndicationListRestWrapper>(++step, maxSteps);
                await GetItemsFromBackend<InterestedPersonsRestListWrapper>(++step, maxSteps);
                await GetItemsFromBackend<ReportListRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<TourAllocationRestListWrapper>(++step, maxSteps);
				await GetItemsFromBackend<ExtendedCustomerInfoListRestWrapper>(++step, maxSteps);
				await GetItemsFromBackend<ArticleSalesStatisticRestWrapper>(++step, maxSteps);

				//ReGet: Spezielle Items nachladen
				await GetItemsFromBackend<AddressRestWrapper>(++step, maxSteps,false,true);
				await GetItemsFromBackend<Address2ListRestWrapper>(++step, maxSteps,false,true);
				await GetItemsFromBackend<Address3ListRestWrapper>(++step, maxSteps,false,true);
                await GetItemsFromBackend<CustomerConditionListRestWrapper>(++step, maxSteps,false,true);
                await GetItemsFromBackend<OrderListRestWrapper>(++step, maxSteps,false,true);
                await GetItemsFromBackend<BillsRestWrapper>(++step, maxSteps,false,true);
				await GetItemsFromBackend<ArticleSalesStatisticRestWrapper>(++step, maxSteps,false,true);
				
				// SynchronizationFix
				await DoSynchronizationFix(++step,maxSteps);
				
				// WICHTIG SYNCHRONISATION KANN GANZ AM ENDE AUCH DURCH DOSYNCHRONIZATION FIX ABGEBROCHEN WERDEN
				// DESHALB NICHT ENTFERNEN
				if (CancelSync) return;
                // Pdf-Überprüfung
				await CheckNonDownloadedPdfs();
				// Medien sichern
				SendProgressNotification<ArticleMedia>(
					new SynchronizationEventArgs(
						"Medien werden runtergeladen...", ++step, maxSteps));
				await _articleMediaService.DownloadMissingMediae(this);
				SendProgressNotification<ArticleMedia>(
					new SynchronizationEventArgs(
						"Ungenutzte Medien werden gelöscht...", ++step, maxSteps));
				await _articleMediaService.DeleteUnreferencedMedia(this);
				SendProgressNotification<ArticleMedia>(
					new SynchronizationEventArgs(
						"Medien werden geprüft...", ++step, maxSteps));
				await _articleMediaService.CheckNonExistingMedia(this);
				if (GlobalConstants.DownloadPdfsInSync)
				{
					await Mvx.IoCProvider.Resolve<IBillPdfService>()
						.DownloadAllBills(PdfDownloadProgressCommand);
				}
				//Import erfolgreich
				await service.SendPutRequest($"index.php/usersettings/import_done", accessToken, setting);
			} catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
				throw;
			}
		}
		
		private async Task DoSynchronizationFix(int step, int maxSteps)
		{
			List<SynchronizationFix> fixes =
				await MainConnection.GetTable<SynchronizationFix>(item => !item.Done);
			if (fixes == null) return;
			
			SendProgressNotification<SynchronizationFix>(
				new SynchronizationEventArgs(
					"Datenbereinigung", step, maxSteps));

			foreach (SynchronizationFix fix in fixes)
			{
				try
				{
					int nextStep = step++;
					if (fix.FixingClass == null)
					{
						Logger.Warning($"{fix.Key} not done and FixingClass == null");
						continue;
					}

					if (!(Activator.CreateInstance(fix.FixingClass) is IFixingClass fixingClass))
					{
						Logger.Error($"{fix.Key}->{fix.FixingClassname} does not implement IFixingClass");
						continue;
					}
					
					Logger.Info($"{fix.Key}->fixing");
					fix.Done = await fixingClass.Fix(nextStep, maxSteps, MainConnection, SynchronousMainConnection);
					if (fix.Done)
					{
						Logger.Info($"{fix.Key}->fixed");
						await MainConnection.UpdateItem(fix);
					}
					else
					{
						LoggerExtensions.ForAll(fix.Key+"->not fixed!");
					}
				}
				catch (Exception e)
				{
					Logger.Error(e.Message);
					Logger.Error(e.StackTrace);
					if (Mvx.IoCProvider.TryResolve(out IUserService userService))
					{
						HandledException handledException =
							new HandledException(userService.CurrentUser.DistrictId, e);
						await MainConnection.UpdateItem(handledException);
					}
				}
			}
		}

		private async Task<Models.Rest.Synchronization> HandleException(Exception e, Models.Rest.Synchronization sync)
		{
			ApiException refitException = e as ApiException;
			HttpRequestException httpRequestException = e as HttpRequestException;
			OperationCanceledException canceledException = e as OperationCanceledException;
			WebException webException = e as WebException;
			
			if (refitException != null)
			{
				sync.ErrorCode = SynchronizationError.ApiError;
				sync.ErrorMessage = refitException.ReasonPhrase;
			}
			else if (httpRequestException != null)
			{
				sync.ErrorCode = SynchronizationError.NoConnection;
				sync.ErrorMessage = httpRequestException.Message;
			}
			else if (canceledException != null)
			{
				
				sync.ErrorCode = SynchronizationError.Timeout;
				sync.ErrorMessage = canceledException.Message;
			}
			else if (webException != null)
			{
				WebExceptionStatus status = webException.Status;
				int statusInt = (int) status;
				if ( status == WebExceptionStatus.ConnectFailure ||
				     statusInt == WebExceptionStatusNameResolutionFailure)
				{
					sync.ErrorCode = SynchronizationError.NoConnection;
					sync.ErrorMessage = webException.Message;
				}
				else if (statusInt == WebExceptionStatusTimeout)
				{
					sync.ErrorCode = SynchronizationError.Timeout;
					sync.ErrorMessage = webException.Message;
				}
			}
			else
			{
				sync.ErrorCode = SynchronizationError.Unkown;
				sync.ErrorMessage = e.Message;
			}

			sync.State = SynchronizationState.Failed;
			Logger.Log(
				$"HandleException mit Exception: {e.GetType()} Nachricht: {e.Message} Stacktrace: {e.StackTrace}", Severity.Error);
			await MainConnection.AbortTransaction();
			return sync;
		}

		public async Task<bool> StartSync(bool onlySend = false, bool doSendData=true)
		{
			if (SyncRunning)
			{
				throw new AlreadySyncException();
			}

			SyncRunning = true;
			bool success = true;
			try
			{
				success = await DoStartSync(onlySend, doSendData);
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				Logger.Error(e.StackTrace);
				success = false;
			}

			SyncRunning = false;
			return success;
		}

		private async Task<bool> DoStartSync(bool onlySend = false, bool doSendData=true)
		{
			if (onlySend)
			{
				Logger.Log("OnlySend == true. Es wird nur gesendet.");
			}

			SyncErrors = new List<Type>();

			Models.Rest.Synchronization sync = new Models.Rest.Synchronization
			{
				StartDate = DateTime.Now, State = SynchronizationState.Processing
			};
			await MainConnection.UpdateItem(sync);
			
			CancelSync = false;

			_persistenceService.ClearData();
			Stopwatch watch = Stopwatch.StartNew();
			bool success = true;

			await MainConnection.AbortTransaction();
			
			try
			{
				if (doSendData)
				{
					await SendItems();
				}
			}
			catch (Exception e)
			{
				success = false;
				sync = await HandleException(e, sync);
			}

			await MainConnection.AbortTransaction();
			try
			{
				if (success && !onlySend)
				{
					await GetItems();
				}
			}
			catch (Exception e)
			{	
				success = false;
				sync = await HandleException(e, sync);
			}
			
			if( MainConnection.IsTransactionOpen())
				await MainConnection.AbortTransaction();
			
			if (!success)
			{
				try
				{
					await MainConnection.Rollback();
				}
				catch (Exception exc)
				{
					Logger.Log(exc.Message, Severity.Error);
					Logger.Log(exc.StackTrace, Severity.Error);
				}
			}

			sync.EndDate = DateTime.Now;
			if (sync.State == SynchronizationState.Processing)
			{
				sync.State = CancelSync
					? SynchronizationState.Cancelled
					: SynchronizationState.Finished;
			}

			await MainConnection.UpdateItem(sync);
			watch.Stop();
			Logger.Log($"Sync hat {watch.Elapsed} gebraucht");
			
			_persistenceService.ClearData();
			return sync.State == SynchronizationState.Finished ||
			       sync.State == SynchronizationState.Cancelled;
		}

		public void SendProgressNotification<T>(SynchronizationEventArgs args) where T : class
		{
			SyncProgress?.Invoke(Activator.CreateInstance(typeof(T)), args);
		}

		public async Task<List<Mileage>> CheckMileage()
		{
			if (!_networkConnection.IsConnectedToNetwork())
			{
				Logger.Log("Offline");
				return null;
			}

			if (!Mvx.IoCProvider.TryResolve(out IUserService userService))
			{
				Logger.Log("Kann UserService nicht auflösen", Severity.Warn);
				return null;
			}

			if (userService.CurrentUser == null)
			{
				Logger.Log("CurrentUser == null", Severity.Warn);
				return null;
			}

			UserSettings settings = await GetSyncItem<UserSettings>(1,"usersettings", string.Empty, string.Empty, null, true);
			if (settings?.Mileages == null || !settings.Mileages.Any()) return null;
			List<Mileage> mileages = settings.Mileages;

			List<Mileage> localItems = await MainConnection.GetTable<Mileage>(null, false, false);
			List<Mileage> result = new List<Mileage>();
			foreach (Mileage mileage in mileages)
			{
				Mileage localItem = localItems.FirstOrDefault(item => item.License == mileage.License);

				if (localItem == null)
				{
					result.Add(mileage);
					continue;
				}

				if (localItem.ChangedBy != mileage.ChangedBy || localItem.ChangedAt.CompareTo(mileage.ChangedAt) < 0)
				{
					result.Add(mileage);
				}
			}

			await MainConnection.UpdateItems(result);
			return result.Any() ? result : null;
		}
		
		public async Task<RestLocation> GetLocation(string location)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(location))
				{
					throw new ArgumentException("location == null");
				}
                
				IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
				string token = await userService.GetAccessToken();
				if (string.IsNullOrWhiteSpace(token)) throw new UnauthorizedAccessException("Der AccessToken ist nicht definiert.");
				string accessToken = $"Accesstoken token=\"{token}\"";

				return await SendRequest<RestLocation>($"locations?location=" + location, accessToken, null, null, true);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public async Task<List<RestLocation>> GetLocations(List<string> locations)
		{
			if (locations == null)
			{
				throw new ArgumentException("locations == null");
			}

			HttpClient client = new HttpClient
			{
				BaseAddress = new Uri($"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}"),
				Timeout = GlobalConstants.TimeoutValue
			};
			string appVersion = _deviceInfoProvider.Version.ToString();
			client.DefaultRequestHeaders.Add("X-App-Version", appVersion);
			client.DefaultRequestHeaders.Add("X-Internal-Synch", "true");
			IRestSyncService<RestLocation> service = RestClientCreationService.GetRestService<IRestSyncService<RestLocation>>(client);
			IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
			string token = await userService.GetAccessToken();
			if (string.IsNullOrWhiteSpace(token)) throw new Exception("Der AccessToken ist nicht definiert.");
			string accessToken = $"Accesstoken token=\"{token}\"";

			try
			{
				return await service.CalculateLocations(accessToken, locations);
			}
			catch (ApiException e)
			{
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
				Logger.Log(e.Content, Severity.Error);
				try
				{
					BackendErrorResponse error = JsonConvert.DeserializeObject<BackendErrorResponse>(e.Content);
					Logger.Log($"ErrorMessage=" + error.ErrorMessage, Severity.Error);
					Logger.Log($"ErrorCode=" + error.ErrorCode, Severity.Error);
					if (error.ErrorFields != null)
					{
						foreach (string errorField in error.ErrorFields)
						{
							Logger.Log($"Errorfield " + errorField, Severity.Error);
						}
					}
				}
				catch
				{
					
				}
				
				return null;
			}
			catch (Exception e)
			{
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
				return null;
			}
		}

		private async Task<bool> Migrate<T>(T item, int pageNumber) where T : class
		{
			IBaseRestWrapper<object> wrapper = item as IBaseRestWrapper<object>;
			Logger.Log("Start Migration; Type=" + typeof(T).Name + ".");
			return wrapper != null 
				? await wrapper.Migrate(MainConnection, this, pageNumber)
				: await MainConnection.UpdateItem(item) > 0;
		}

		public async Task GetItemsFromBackend<T>(int step, int maxSteps,bool ignoreVersion = false, bool moved = false, T item=null) where T : class, new()
		{
			if (CancelSync)
			{
				Logger.Log("CancelSync == true; Type=" + typeof(T).Name + " wird nicht synchronisiert.");
				return;
			}

			Stopwatch watch = Stopwatch.StartNew();
			
			_persistenceService.ClearData();
			// Alle Endpoints ermitteln
			Type type = typeof(T);
			IEnumerable<EndpointAttribute> endpoint = type.GetTypeInfo().GetCustomAttributes<EndpointAttribute>();
			EndpointAttribute[] endpointAttributes = endpoint as EndpointAttribute[] ?? endpoint?.ToArray();
			if (endpoint == null) return;

			SyncProgress?.Invoke(Activator.CreateInstance(typeof(T)),
				new SynchronizationEventArgs("Empfange Daten", step, maxSteps));
			string version = await GetLastDocNum<T>();
			string cursor = await GetLastCursor<T>();
			Type itemType = typeof(T);
			if (string.IsNullOrEmpty(version) && string.IsNullOrEmpty(cursor))
			{
				version = "0";
			}

			if (version == "0" && endpointAttributes[0].Endpoint == "orders")
			{
				version = "0000000028305299";
			}
			else if (version == "0" && endpointAttributes[0].Endpoint == "keyfigures")
			{
				version = "0000000029668401";
			}

			IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
			PagingHelper.ResetActResultCount(itemType);
			PagingHelper.ResetCurrentElements(itemType);
			Dictionary<string, int> nextPages = new Dictionary<string, int>();
			UserSettings settings = await userService.LoadSettings();
			Logger.Log(
				$"Endpoint {endpointAttributes[0].Endpoint} Version: {version} Cursor: {cursor}");
			foreach (EndpointAttribute endpointAttribute in endpointAttributes)
			{
				bool ready = false;

				if (endpointAttribute.Method != HttpMethod.Get ||
				    !endpointAttribute.UseEndpoint(Activator.CreateInstance(type)))
				{
					continue;
				}
				
				string nextPage = null;
				int page = 1;
				while (!ready && !CancelSync)
				{
					
					T response = await GetSyncItem<T>(page,endpointAttribute.Endpoint, version, cursor,nextPage, ignoreVersion, moved);
					if (response != null)
					{
						Logger.Log("Response erhalten " + response);
					}
					if (response != null && !await Migrate(response, page))
					{
						PagingHelper.ResetActResultCount(itemType);
						PagingHelper.ResetCurrentElements(itemType);
						throw new Exception("Response [" + response.GetType().Name +
						                    "] vom Typen [" +
						                    typeof(T).Name + "] konnte nicht migriert werden.");
					}

					IPaginable pagenable = response as IPaginable;
					if (pagenable == null)
					{
						Logger.Log(endpointAttribute.Endpoint + "::Seite vollständig abgerufen");
						ready = true;
					}
					else
					{
						Logger.Log(endpointAttribute.Endpoint + "::Weiterer Seitenaufruf");
						nextPage = pagenable.NextPage ?? string.Empty;
						ready = string.IsNullOrWhiteSpace(nextPage);
						int count = 0;
						if (nextPages.ContainsKey(nextPage))
						{
							count = nextPages[nextPage];
						}

						nextPages[nextPage] = ++count;
						if (count > 5 && settings.DetectEndlessLoop == true)
						{
							IExceptionService exceptionService = Mvx.IoCProvider.Resolve<IExceptionService>();
							await exceptionService.HandleException(new HandledException(userService.CurrentUser.DistrictId,
								"endlessLoop", typeof(T).FullName ?? "", "nextPage=" + nextPage+" wurde schon aufgerufen",
								string.Empty));
							ready = true;
						}

						page++;
					}
				}

				nextPage = null;
			}

			PagingHelper.ResetActResultCount(itemType);
			PagingHelper.ResetCurrentElements(itemType);
			watch.Stop();
			Logger.Log($"Sync von {type.FullName} hat {watch.Elapsed} gebraucht.");
		}

		public async Task<bool> SendRestWrapperToBackend<T>(int step, int maxSteps) where T : class
		{
			if (CancelSync)
			{
				Logger.Log("CancelSync == true; Type=" + typeof(T).Name + " wird nicht synchronisiert.");
				return true;
			}
			
			bool success = true;
			try
			{
				IBaseRestWrapper<object> item = Activator.CreateInstance<T>() as IBaseRestWrapper<object>;
				SyncProgress?.Invoke(Activator.CreateInstance(typeof(T)),
					new SynchronizationEventArgs("Sende Daten", step, maxSteps));
				if (item == null)
				{
					Logger.Log("item == null", Severity.Error);
					return false;
				}

				success = await item.SendItems(MainConnection, this, step, maxSteps);
			}
			catch (Exception e)
			{
				success = false;
				Logger.Log("type=" + typeof(T).Name, Severity.Debug);
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
			}

			return success;
		}

		private async Task<bool> SendSingleItemsToBackend<T>(int step, int maxSteps)
			where T : class, ISynchronizable, new()
		{
			if (CancelSync)
			{
				Logger.Log("CancelSync == true; Type=" + typeof(T).Name + " wird nicht synchronisiert.");
				return true;
			}
			
			SyncProgress?.Invoke(Activator.CreateInstance(typeof(T)),
				new SynchronizationEventArgs("Sende Daten", step, maxSteps));
			
			List<T> items = await MainConnection.GetAllWithChildrenAsync<T>(item =>
				item.SyncStatus !=
				SynchronizationStatus.Ok, recursive: true);
			if (items == null || !items.Any()) return true;

			foreach (T item in items)
			{
				Type type = item.GetType();
				IEnumerable<EndpointAttribute> endpoint = type.GetTypeInfo().GetCustomAttributes<EndpointAttribute>();
				EndpointAttribute[] endpointAttributes = endpoint as EndpointAttribute[] ?? endpoint?.ToArray();
				if (endpoint == null) continue;

				foreach (EndpointAttribute endpointAttribute in endpointAttributes)
				{
					if (!endpointAttribute.UseEndpoint(item))
					{
						continue;
					}

					string endpointString = endpointAttribute.Endpoint.GetEndpoint(type, item);
					T response = await SendSyncItem(item, endpointString,
						endpointAttribute.Method);
					HandleResponse(response, item, endpointAttribute.Method);
				}
			}

			return true;
		}

		public void HandleResponse<T>(T response, T sendItem, HttpMethod method) where T : class
		{
			if (response == null || sendItem == null)
			{
				Logger.Log($"response={response}, sendItem={sendItem}");
				return;
			}

			HandleResponse<T> responseItem = new HandleResponse<T>(this, response, sendItem, method);
			if (Mvx.IoCProvider.TryResolve(out IMvxMessenger messenger))
			{
				messenger.Publish(responseItem);
			}
		}

		private async Task<T> GetSyncItem<T>(int page, string endpoint,string version, string cursor,string url=null, bool ignoreVersion = false, bool moved = false) where T : class
		{
			int calls = 0;
			Stopwatch watch = Stopwatch.StartNew();
			TypeInfo type = typeof(T).GetTypeInfo();
			T response = null;
			bool retry = true;
			while (retry && calls <= GlobalConstants.RetryAfterTimeoutCount)
			{
				try
				{
					if (calls == 0)
					{
						endpoint = GlobalConstants.IndexName + "/" + endpoint;
					}
					IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
					string token = await userService.GetAccessToken();
					if (string.IsNullOrWhiteSpace(token)) throw new UnauthorizedAccessException("Der AccessToken ist nicht definiert.");
					string accessToken = $"Accesstoken token=\"{token}\"";

					calls++;
					endpoint = Uri.UnescapeDataString(endpoint);
					if (!type.ImplementedInterfaces.Contains(typeof(IPaginable)))
					{
						response = await SendRequest<T>(endpoint, accessToken, version, cursor, ignoreVersion, moved);
					}
					else if(!string.IsNullOrWhiteSpace(url) && !(url.ToLower().Contains("http")))
					{
							url = url.Substring(1, url.Length - 1);
							response = await SendRequest<T>(url, accessToken, version, cursor, ignoreVersion, moved);
					}
					else
					{
						response = await SendRequest<T>(endpoint, accessToken,version, cursor, ignoreVersion, moved);
					}

					retry = false;
				}
				catch (ApiException e)
				{
					switch (e.StatusCode)
					{
						case HttpStatusCode.NotModified:
							Logger.Log("Model [" + type.Name + "] NotModified");
							retry = false;
							break;
						case HttpStatusCode.GatewayTimeout:
							retry = calls <= GlobalConstants.RetryAfterTimeoutCount;
							Logger.Log(
								$"GatewayTimeout::endpoint={endpoint}; maxTimeouts={GlobalConstants.RetryAfterTimeoutCount}; TimeoutCount={calls}; retry={retry}",
								Severity.Warn);
							if (!retry) throw;
							break;
						default:
						{
							if (e.Message != null && e.Message.Contains("An error occurred while sending the request."))
							{
								retry = calls <= GlobalConstants.RetryAfterTimeoutCount;
								Logger.Log(
									$"{e.Message}::endpoint={endpoint}; maxTimeouts={GlobalConstants.RetryAfterTimeoutCount}; TimeoutCount={calls}; retry={retry}",
									Severity.Warn);
								if (retry)
								{
									continue;
								}

								throw;
							}

							retry = false;
							SyncErrors?.Add(typeof(T));
							Logger.Log("SyncError mit Model [" + type.Name + "]: Enpunkt=" + endpoint,
								Severity.Error);
							Logger.Log(e.Message, Severity.Error);
							Logger.Log(e.StackTrace, Severity.Error);
							throw;
						}
					}
				}
				catch (TaskCanceledException e)
				{
					retry = calls <= GlobalConstants.RetryAfterTimeoutCount;
					Logger.Log(
						$"Timeout: {e.Message}::endpoint={endpoint}; maxTimeouts={GlobalConstants.RetryAfterTimeoutCount}; TimeoutCount={calls}; retry={retry}",
						Severity.Warn);
					if (!retry) throw;
				}
				catch (Exception e)
				{
					if (e.Message != null && e.Message.Contains("An error occurred while sending the request."))
					{
						retry = calls <= GlobalConstants.RetryAfterTimeoutCount;
						Logger.Log(
							$"{e.Message}::endpoint={endpoint}; maxTimeouts={GlobalConstants.RetryAfterTimeoutCount}; TimeoutCount={calls}; retry={retry}",
							Severity.Warn);
						if (!retry) throw;
					}
					else
					{
						retry = false;
						SyncErrors?.Add(typeof(T));
						Logger.Log("SyncError mit Model [" + type.Name + "]: Enpunkt=" + endpoint,
							Severity.Error);
						Logger.Log(e.Message, Severity.Error);
						Logger.Log(e.StackTrace, Severity.Error);
						Logger.Log($"Internet={_networkConnection.IsConnectedToNetwork()}; WIFI/LAN={_networkConnection.IsConnectedViaWifi()}; CELLULAR={_networkConnection.IsConnectedViaCellular()}", Severity.Error);
						throw;
					}
				}
			}

			watch.Stop();
			watch.Log("GetSyncItem [" + type.Name + "]", "GetSyncItem");
			return response;
		}

		public async Task<T> SendRequest<T>(string endpoint, string accessToken, string version, string cursor, bool ignoreVersion, bool moved = false) where T : class
		{
			if (string.IsNullOrWhiteSpace(endpoint))
			{
				throw new ArgumentException("endpoint == null");
			}

			if (string.IsNullOrWhiteSpace(accessToken))
			{
				throw new ArgumentException("accessToken == null");
			}
			
			if (!_networkConnection.IsConnectedToNetwork())
			{
				Logger.Log("Endpunkt ["+endpoint+"] kann nicht aufgerufen werden. App ist offline.");
				return null;
			}
			HttpClientHandler handler = new HttpClientHandler()
			{
				AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip
			};
			HttpClient client = new HttpClient(handler)
			{
				BaseAddress = new Uri(GlobalConstants.BaseUrl),
				Timeout = GlobalConstants.TimeoutValue
			};

			string appVersion = _deviceInfoProvider.Version.ToString();
			client.DefaultRequestHeaders.Add("X-App-Version", appVersion);
			client.DefaultRequestHeaders.Add("X-Internal-Synch", "true");
			IRestSyncService<T> service = RestClientCreationService.GetRestService<IRestSyncService<T>>(client);

			if (!endpoint.Contains(GlobalConstants.IndexName))
			{
				endpoint = GlobalConstants.IndexName + "/" + endpoint;
			}

			if (!accessToken.Contains("Accesstoken token"))
			{
				accessToken = $"Accesstoken token=\"{accessToken}\"";
			}

			if (GlobalConstants.SystemType == SystemType.QsSystem ||
				GlobalConstants.SystemType == SystemType.TestSystem)
			{
				Logger.Log(
					$"Sende Get-Request mit: url={GlobalConstants.BaseUrl}; endpoint={endpoint}; version={version}; cursor={cursor}; ignoreVersion={ignoreVersion}; moved={moved}");
			}
			else
			{
				Logger.Log(
					$"Sende Get-Request endpoint={endpoint}; version={version}; cursor={cursor}; ignoreVersion={ignoreVersion}; moved={moved}");

			}
			if (moved && !endpoint.Contains("moved=1"))
			{
				return await service.SendGetRequestWithMovedFlag(endpoint, accessToken,"1","0");
			}
			if (!ignoreVersion && (!string.IsNullOrWhiteSpace(version) || !string.IsNullOrWhiteSpace(cursor)) && !endpoint.Contains("version=") && !endpoint.Contains("cursor="))
			{
				if (!string.IsNullOrWhiteSpace(cursor))
				{
					return await service.SendNextPageGetRequestWithCursor(endpoint, accessToken, cursor);
				}
				return await service.SendNextPageGetRequestWithVersion(endpoint, accessToken, version);
			}
			return await service.SendGetRequest(endpoint, accessToken);
		}

		public async Task<T> SendSyncItem<T>(T item, string endpoint, HttpMethod method,
			bool ignoreResult = false, bool throwException = false) where T : class
		{
			Type type = typeof(T);
			if (string.IsNullOrWhiteSpace(endpoint))
			{
				Logger.Log("[Model=" + type.Name + "] Kein Endpoint angegeben", Severity.Warn);
				return null;
			}

			if (method == HttpMethod.Get)
			{
				Logger.Log("[Model=" + type.Name + "] Über Get-Request kann nicht gesendet werden.", Severity.Warn);
				return null;
			}

			if (item == null && method != HttpMethod.Delete)
			{
				Logger.Log($"[Model={type.Name}] Item == null und Method={method}", Severity.Warn);
				return null;
			}

			ISynchronizable synchronizable = item as ISynchronizable;

			T response = null;
			bool success = true;
            try
            {
				HttpClient client = new HttpClient
				{
					BaseAddress = new Uri(GlobalConstants.BaseUrl),
					Timeout = GlobalConstants.TimeoutValue
				};
				string appVersion = _deviceInfoProvider.Version.ToString();
				client.DefaultRequestHeaders.Add("X-App-Version", appVersion);
				client.DefaultRequestHeaders.Add("X-Internal-Synch", "true");
				IRestSyncService<T> service = RestClientCreationService.GetRestService<IRestSyncService<T>>(client);
				IUserService userService = Mvx.IoCProvider.Resolve<IUserService>();
				string token = await userService.GetAccessToken();
				if (!endpoint.Contains(GlobalConstants.IndexName))
				{
					if (endpoint.StartsWith("/"))
						endpoint = GlobalConstants.IndexName + endpoint;
					else
						endpoint = GlobalConstants.IndexName + "/" + endpoint;
				}

				if (string.IsNullOrWhiteSpace(token)) throw new Exception("Der AccessToken ist nicht definiert.");
				string accessToken = $"Accesstoken token=\"{token}\"";

				string json = item != null ? JsonConvert.SerializeObject(item) : string.Empty;
				Logger.Log(json);
				switch (method)
				{
					case HttpMethod.Post:
					{
						if (ignoreResult)
						{
							await service.SendPostRequest(endpoint, accessToken, item);
						}
						else
						{
							response = await service.SendPostRequesWithAuthorization(endpoint, accessToken, item);
						}

						break;
					}
					case HttpMethod.Put:
					{
						if (ignoreResult)
						{
							await service.SendPutRequest(endpoint, accessToken, item);
						}
						else
						{
							response = await service.SendPutRequesWithAuthorization(endpoint, accessToken, item);
						}

						break;
					}
					case HttpMethod.Delete:
					{
						if (ignoreResult)
						{
							await service.SendDeleteRequestWithoutResult(endpoint, accessToken);
						}
						else
						{
							response = await service.SendDeleteRequest(endpoint, accessToken);
						}

						break;
					}
					default:
						response = null;
						break;
				}
			}
			catch (ApiException e)
			{
				SyncErrors?.Add(typeof(T));
				success = false;
				Logger.Log(
					$"Error bei {type.Name} -- Method={method} -- Endpunkt={endpoint}",
					Severity.Error);
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
				Logger.Log(e.Content, Severity.Error);
				try
				{
					LoggerExtensions.ForAll($"SendSyncItem::Internetverbindung={_networkConnection.IsConnectedToNetwork()}; WLAN={_networkConnection.IsConnectedViaWifi()}; CELLULAR={_networkConnection.IsConnectedViaCellular()}");
					BackendErrorResponse error = JsonConvert.DeserializeObject<BackendErrorResponse>(e.Content);
					if(synchronizable!=null)
						synchronizable.SyncError = e.Message;
					Logger.Log($"ErrorMessage=" + error.ErrorMessage, Severity.Error);
					Logger.Log($"ErrorCode=" + error.ErrorCode, Severity.Error);
					if (error.ErrorFields != null)
					{
						foreach (string errorField in error.ErrorFields)
						{
							Logger.Log($"Errorfield " + errorField, Severity.Error);
						}
					}

					HandleResponse<T> responseItem = new HandleResponse<T>(this,item,null,method,error);
					if (Mvx.IoCProvider.TryResolve(out IMvxMessenger messenger))
					{
						messenger.Publish(responseItem);
					}
				}
				catch (Exception exc)
				{
					Logger.Log(exc.Message,Severity.Error);
					Logger.Log(exc.StackTrace,Severity.Error);
				}

				if (throwException) throw e;
			}
			catch (WebException webException)
			{
				success = false;
				Logger.Log(
					$"Error bei {type.Name} -- Method={method} -- Endpunkt={endpoint}",
					Severity.Error);
				LoggerExtensions.ForAll($"SendSyncItem::Internetverbindung={_networkConnection.IsConnectedToNetwork()}; WLAN={_networkConnection.IsConnectedViaWifi()}; CELLULAR={_networkConnection.IsConnectedViaCellular()}");
				LoggerExtensions.ForAll($"Error bei {type.Name} -- Method={method} -- Endpunkt={endpoint}");
				Logger.Log(webException.Message, Severity.Error);
				Logger.Log(webException.StackTrace, Severity.Error);
				Logger.Log(webException.Status.ToString(),Severity.Error);
				if (throwException) throw webException;
            }
            catch (Exception e)
            {
	            success = false;
				Logger.Log(
					$"Error bei {type.Name} -- Method={method} -- Endpunkt={endpoint}",
					Severity.Error);
				LoggerExtensions.ForAll($"SendSyncItem::Internetverbindung={_networkConnection.IsConnectedToNetwork()}; WLAN={_networkConnection.IsConnectedViaWifi()}; CELLULAR={_networkConnection.IsConnectedViaCellular()}");
				if (throwException) throw e;
			}
			
			if (synchronizable != null)
			{
				if (success)
				{
					synchronizable.SyncError=string.Empty;
					synchronizable.SyncStatus = SynchronizationStatus.Ok;
				}
				await MainConnection.UpdateItem(item);
			}

			return response;
		}
		
		private async Task CheckNonSendedPdfs()
		{
			if (!Mvx.IoCProvider.TryResolve(out IHolidayService holidayService))
			{
				Logger.Log("Konnte holidayService nicht resolven", Severity.Warn);
				return;
			}
			SyncProgress?.Invoke(Activator.CreateInstance(typeof(HolidayRequest)),
				new SynchronizationEventArgs("Sende lokale PDFs", 0, 1));

			await holidayService.CheckNonSendedPdfs();
		}

		private async Task CheckNonDownloadedPdfs()
		{
			if (!Mvx.IoCProvider.TryResolve(out IHolidayService holidayService))
			{
				Logger.Log("Konnte holidayService nicht resolven", Severity.Warn);
				return;
			}
			SyncProgress?.Invoke(Activator.CreateInstance(typeof(HolidayRequest)),
				new SynchronizationEventArgs("Überprüfe lokale PDFs", 0, 1));
			
			await holidayService.CheckNonDownloadedPdfs();
		}

		private async Task RecreateTables()
		{
			await MainConnection.DropTableAsync<Customer>();
			await MainConnection.DropTableAsync<Article>();
			await MainConnection.DropTableAsync<Address>();
			await MainConnection.DropTableAsync<ContactPersonFunction>();
			await MainConnection.DropTableAsync<ContactPerson>();
			await MainConnection.DropTableAsync<CurrentTour>();
			await MainConnection.DropTableAsync<CustomerAttributeName>();
			await MainConnection.DropTableAsync<CustomerAttribute>();
			await MainConnection.DropTableAsync<CustomerAttributeValue>();
			await MainConnection.DropTableAsync<CustomerBonus>();
			await MainConnection.DropTableAsync<CustomerChangeReason>();
			await MainConnection.DropTableAsync<CustomerChanges>();
			await MainConnection.DropTableAsync<CustomerDeleteReason>();
			await MainConnection.DropTableAsync<CustomerGroup>();
			await MainConnection.DropTableAsync<CustomerOrderLock>();
			await MainConnection.DropTableAsync<CustomerPartnerroleAssignment>();
			await MainConnection.DropTableAsync<CustomerSubGroup>();
			await MainConnection.DropTableAsync<CustomerTextAllocation>();
			await MainConnection.DropTableAsync<CustomerTextLine>();
			await MainConnection.DropTableAsync<CustomerTextSection>();
			await MainConnection.DropTableAsync<CustomerContactReport>();
			await MainConnection.DropTableAsync<FaxAddressAllocation>();
			await MainConnection.DropTableAsync<InterestReport>();
			await MainConnection.DropTableAsync<InterestedPerson>();
			await MainConnection.DropTableAsync<InternalContactReport>();
			await MainConnection.DropTableAsync<LocationConnection>();
			await MainConnection.DropTableAsync<Location>();
			await MainConnection.DropTableAsync<MonthlyReport>();
			await MainConnection.DropTableAsync<PhoneAddressAllocation>();
			await MainConnection.DropTableAsync<PhoneUseAllocation>();
			await MainConnection.DropTableAsync<Seminar>();
			await MainConnection.DropTableAsync<TravelReport>();
			await MainConnection.DropTableAsync<User>();
			await MainConnection.CreateTableAsync<Customer>();
			await MainConnection.CreateTableAsync<Article>();
			await MainConnection.CreateTableAsync<Address>();
			await MainConnection.CreateTableAsync<ContactPersonFunction>();
			await MainConnection.CreateTableAsync<ContactPerson>();
			await MainConnection.CreateTableAsync<CurrentTour>();
			await MainConnection.CreateTableAsync<CustomerAttributeName>();
			await MainConnection.CreateTableAsync<CustomerAttribute>();
			await MainConnection.CreateTableAsync<CustomerAttributeValue>();
			await MainConnection.CreateTableAsync<CustomerBonus>();
			await MainConnection.CreateTableAsync<CustomerChangeReason>();
			await MainConnection.CreateTableAsync<CustomerChanges>();
			await MainConnection.CreateTableAsync<CustomerDeleteReason>();
			await MainConnection.CreateTableAsync<CustomerGroup>();
			await MainConnection.CreateTableAsync<CustomerOrderLock>();
			await MainConnection.CreateTableAsync<CustomerPartnerroleAssignment>();
			await MainConnection.CreateTableAsync<CustomerSubGroup>();
			await MainConnection.CreateTableAsync<CustomerTextAllocation>();
			await MainConnection.CreateTableAsync<CustomerTextLine>();
			await MainConnection.CreateTableAsync<CustomerTextSection>();
			await MainConnection.CreateTableAsync<CustomerContactReport>();
			await MainConnection.CreateTableAsync<FaxAddressAllocation>();
			await MainConnection.CreateTableAsync<InterestReport>();
			await MainConnection.CreateTableAsync<InterestedPerson>();
			await MainConnection.CreateTableAsync<InternalContactReport>();
			await MainConnection.CreateTableAsync<LocationConnection>();
			await MainConnection.CreateTableAsync<Location>();
			await MainConnection.CreateTableAsync<MonthlyReport>();
			await MainConnection.CreateTableAsync<PhoneAddressAllocation>();
			await MainConnection.CreateTableAsync<PhoneUseAllocation>();
			await MainConnection.CreateTableAsync<Seminar>();
			await MainConnection.CreateTableAsync<TravelReport>();
			await MainConnection.CreateTableAsync<User>();
		}
		
		private async Task ResetCustomers()
		{
			List<Customer> customers = await MainConnection.GetTable<Customer>();
			foreach (Customer item in customers)
			{
				item.DocNum = "0";
				item.Cursor = null;
			}
			await MainConnection.UpdateItems(customers);
		}
		
		private async Task SetUnknownCustomerAsDeleted()
		{
			List<Customer> customers = await MainConnection.GetTable<Customer>(
				item => item.Cursor == null && item.DocNum =="0"
				);
			foreach (Customer item in customers)
			{
				if (item.IsDeleted == CustomerDeleteFlag.None)
				{
					item.IsDeleted = CustomerDeleteFlag.Deleted;
				}
			}
			await MainConnection.UpdateItems(customers);
		}
	}
}
