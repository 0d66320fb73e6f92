/*
 * Manages the signed-in user's session on top of a local SQLite connection. Login tries the REST
 * authentication service up to three times and falls back to an offline check, which compares a
 * platform-supplied hash with the stored access token. It then sets up the database connection for
 * that name and loads the current user through SetCurrentUser. SetCurrentUser builds the cached id
 * lists of managed and admin-allocated users and merges server settings into the local settings. A
 * representation mode lets a sales manager or admin act as another user, and GetCorrectUser plus
 * the UserCanRead/Write checks read that mode and the cached lists. Logout resets all of this
 * in-memory state and closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Application;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.CustomEventHandler;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Login;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Initialization;
using MisaNor.Core.Services.Logging;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Wrapper.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Services;
using MvvmCross;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using Prinonor.MvvmCross.Plugins.NetworkConnection;

namespace MisaNor.Core.Services.Users
{
    /// <summary>
    /// The session state (current user, acting user, cached id lists, token string) lives in this
    /// instance and is reset only by Logout. MainConnection and SynchronousMainConnection come from
    /// the DatabaseAware base, which gets the connection service.
    /// </summary>
    public class UserService : DatabaseAware, IUserService
    {
        private readonly ISynchronizationService _synchronizationService;
        private readonly IPersistenceService _persistenceService;
        private readonly IInitializationService _initializationService;
        private readonly INetworkConnection _networkConnection;
        
        /// <summary>
        /// Cache of all users, filled by CheckAndCreateManagerLists when null or empty. Logout sets
        /// it to null, and the null check there refills it on the next call.
        /// </summary>
        private List<User> _users;
        /// <summary>
        /// DistrictIds of users whose SalesManagerId equals the current user's DistrictId. It is
        /// filled only when the current user is a sales manager, and UserCanReadUserData reads it.
        /// </summary>
        private List<string> _minorSalesManagers;
        /// <summary>
        /// DistrictIds of users that have an admin allocation whose AdminId is the current user's
        /// DistrictId. A non-empty list makes CurrentUserIsAdmin true and grants read and write
        /// rights on those users.
        /// </summary>
        private List<string> _usersFromAdmin;
        /// <summary>
        /// Token string from a successful online login, or from a stored token whose hash matched
        /// during offline login. It is sent with the usersettings request.
        /// </summary>
        private string _accessToken;


        /// <summary>
        /// Raised by SendEventMessage with progress text; while unset, messages are neither raised
        /// nor logged.
        /// </summary>
        public LoadingMessageEventHandler LoadingEvent { get; set; }

        /// <summary>
        /// Written by GetLastSyncState: null while the query runs or after it throws, Unknown when
        /// no sync row exists.
        /// </summary>
        public SynchronizationState? LastSyncState { get; set; }

        /// <summary>
        /// Changed only by SelectMinorUser and DeselectMinorUser; when true, GetCorrectUser returns
        /// CurrentMinorUser by default.
        /// </summary>
        public bool IsSalesManagerModeActive { get; private set; }
        
        /// <summary>
        /// Set when SelectMinorUser succeeds. A failed selection turns the mode off but leaves this
        /// property as it was, and DeselectMinorUser clears it.
        /// </summary>
        public User CurrentMinorUser { get; private set; }

        /// <summary>
        /// Set by SetCurrentUser during login, null before login and after Logout. Many members
        /// dereference it without a check.
        /// </summary>
        public User CurrentUser { get; private set; }

        public UserService(IDatabaseConnectionService connectionService, 
            ISynchronizationService synchronizationService,
            IPersistenceService persistenceService,
            IInitializationService initializationService,
            INetworkConnection networkConnection) 
            : base(connectionService)
        {
            _synchronizationService = synchronizationService;
            _initializationService = initializationService;
            _networkConnection = networkConnection;
            _persistenceService = persistenceService;
            // The caches start empty rather than null, so the first CheckAndCreateManagerLists
            // call fills them through the empty-list branch.
            _users = new List<User>();
            _minorSalesManagers = new List<string>();
            _usersFromAdmin = new List<string>();
        }


        
        /// <summary>
        /// Looks up the ActYear row of the requested type, falls back to the General row, then to
        /// the current calendar year. Example: no User row and a General row with 2023 gives 2023;
        /// with neither row, DateTime.Now.Year is returned.
        /// </summary>
        public async Task<int> GetActualYear(ActYearType type)
        {
            var actRec = await this.MainConnection.GetItem<ActYear>(item => item.Type == type);
            if (actRec == null)
                actRec = await this.MainConnection.GetItem<ActYear>(item => item.Type == ActYearType.General);

            return actRec?.Year ?? DateTime.Now.Year;
        }

        /// <summary>
        /// Precedence: onlyMyData wins over an explicit user, an explicit user wins over the mode,
        /// and otherwise the acting user is used while the mode is active. Example: mode active,
        /// user null, onlyMyData false returns CurrentMinorUser; the same call with onlyMyData true
        /// returns CurrentUser.
        /// </summary>
        public User GetCorrectUser(User user = null, bool onlyMyData = false)
        {
            if (onlyMyData)
                return this.CurrentUser;
                
            if(user != null)
                return user;

            return this.IsSalesManagerModeActive ? CurrentMinorUser : CurrentUser;
        }

        /// <summary>
        /// Each list is rebuilt only when it is null or empty, so a list that came out empty is
        /// recomputed on every call. SetCurrentUser calls this twice, before and after loading
        /// article children.
        /// </summary>
        public async Task CheckAndCreateManagerLists()
        {
            if (CurrentUser == null)
                return;

            if (_users == null || !_users.Any())
            {
                // Called without a sales manager, GetAllUsers returns every user not marked as
                // deleted, with Admins loaded for each.
                _users = (await GetAllUsers()).ToList();
            }

            // For a sales manager this collects the DistrictIds of users whose SalesManagerId is
            // the manager's DistrictId. The admin list below is built independently of this
            // branch.
            if (CurrentUser.IsSalesManager && (_minorSalesManagers == null || !_minorSalesManagers.Any()))
            {
                _minorSalesManagers = _users
                    .Where(item => item.SalesManagerId == CurrentUser.DistrictId)
                    .Select(elem => elem.DistrictId)
                    .ToList();
            }
            // Unlike the sales manager list, the admin list is computed for every current user, so
            // a sales manager can also have admin-allocated users.
            if (_usersFromAdmin == null || !_usersFromAdmin.Any())
            {
                _usersFromAdmin = _users
                    .Where(item => item.Admins.Exists(ad => ad.AdminId == CurrentUser.DistrictId))
                    .Select(item => item.DistrictId)
                    .ToList();
            }
        }

        #region Platform depending (must be created in native project)
        
        /// <summary>
        /// Platformabhängige Methode, um einen Hash aus einem String zu erstellen.
        /// Diese wird dann als Prüfung für einen automatischen Login genutzt.
        /// </summary>
        /// <param name="value">String, der umgewandelt werden soll</param>
        /// <returns>Hash</returns>
        protected virtual string GetHash(string value)
        {
            // The base returns null and platform projects override it. The result is stored as
            // AccessToken.Hash at online login and compared against that value at offline login.
            return null;
        }
        
        /// <summary>
        /// Platformabhängige Methode, um den Windows Benutzernamen im Offline-Modus zu holen.
        /// </summary>
        /// <returns>Benutzername</returns>
        public virtual Task<string> GetWindowsUsername()
        {
            // Overridden in platform projects; nothing in this class calls it.
            return null;
        }

        /// <summary>
        /// Platformabhängige Methode, um den Windows-Domänenamen im Offline-Modus zu holen.
        /// </summary>
        /// <returns>Domänenname</returns>
        public virtual Task<string> GetWindowsDomainName()
        {
            // Overridden in platform projects; nothing in this class calls it.
            return null;
        }

        #endregion
        
        /// <summary>
        /// Methode setzt den Vertreter-Modus, der es dem Benutzer ermöglicht als anderer Benutzer zu agieren.
        /// </summary>
        /// <param name="minorUser">Benutzer, als den man agieren möchte.</param>
        /// <returns>Erfolgs-Ergebnis</returns>
        public bool SelectMinorUser(User minorUser)
        {
            // Without a signed-in user, the mode and CurrentMinorUser stay unchanged.
            if (this.CurrentUser == null)
                return false;

            // Admins can be null on a user that was not loaded through GetAllUsers, hence the null
            // check before Exists.
            var isSalesManagingUser = minorUser.Admins != null && minorUser.Admins.Exists(item => item.AdminId == CurrentUser.DistrictId);
        
            // && binds tighter than ||, so the mode turns on when the current user is an admin of
            // minorUser, or when the current user is a sales manager whose DistrictId equals
            // minorUser.SalesManagerId. Example: a manager with DistrictId "M1" selecting a user
            // with SalesManagerId "M1" activates it.
            this.IsSalesManagerModeActive = isSalesManagingUser || this.CurrentUser.IsSalesManager && CurrentUser.DistrictId.Equals(minorUser.SalesManagerId);

            if (IsSalesManagerModeActive)
            {
                this.CurrentMinorUser = minorUser;
            }

            return IsSalesManagerModeActive;
        }

        /// <summary>
        /// Vertreter-Modus wird deaktiviert und der ausgewählte Benutzer entfernt.
        /// </summary>
        public void DeselectMinorUser()
        {
            this.IsSalesManagerModeActive = false;
            this.CurrentMinorUser = null;
        }

        /// <summary>
        /// AccessToken() deletes an expired stored token, so this check can remove a row as a side
        /// effect.
        /// </summary>
        public async Task<bool> CheckForAccessToken()
        {
            var token = await AccessToken();
            return token != null;
        }

        public async Task<string> GetAccessToken()
        {
            var token = await AccessToken();
            // Returns an empty string rather than null when no valid token is stored.
            return token != null ? token.Token : string.Empty;
        }
        
        /// <summary>
        /// Methode, die die Kilometerstände vom &#220;bergabeparameter in die entsprechenden KFZ's einpflegt.
        /// </summary>
        /// <param name="cars">Autos mit Kilometerst&#228;nden. Optional - wird nicht mitgegeben, so wird cars von report genommen.</param>
        /// <param name="changedReport">Reisebericht, aus dem die KFZ's gelesen werden.</param>
        /// <returns></returns>
        public async Task UpdateMileages(TravelReport changedReport = null, List<TravelReportCar> cars = null)
        {
            // An explicit car list wins over the report's cars; if both are null, the method logs
            // and returns without loading settings.
            cars ??= changedReport?.Cars;
            if (cars == null)
            {
                Logger.Log("cars == null");
                return;
            }

            if (changedReport != null)
            {
                Logger.Log($"Reisebericht für [{changedReport.Date}] wird bearbeitet.");
            }
            else
            {
                Logger.Log($"Kilometerstände für {cars.Count} Fahrzeuge werden bearbeitet");
            }
                
            var changed = false;
            var settings = await this.LoadSettings();

            var mileages = settings.Mileages ?? new List<Mileage>();
            var changedCars = new List<TravelReportCar>();

            // The first pass fills a missing Car from the database by CarId and keeps only cars
            // that have a license and are not rented.
            foreach (var travelReportCar in cars)
            {
                if (travelReportCar.Car == null)
                {
                    travelReportCar.Car = await this.MainConnection.GetItem<Car>(item =>
                        item.Id == travelReportCar.CarId);
                }

                if(string.IsNullOrWhiteSpace(travelReportCar.License))
                    continue;
                if (travelReportCar.RentedCar)
                    continue;
                    
                Logger.Log($"CariId={travelReportCar.Car.Id}; License={travelReportCar.License}; MileageStart={travelReportCar.MileageStart}; MileageEnd={travelReportCar.MileageEnd} wird zur Bearbeitung vermerkt.");

                changedCars.Add(travelReportCar);
            }

            // The second pass matches each kept car to a Mileage entry in the settings by license,
            // not by car id.
            foreach (var changedCar in changedCars)
            {
                var localMileage = mileages.FirstOrDefault(item => item.License == changedCar.License);

                // Takes the rows of the signed-in user's most recent travel date for the car being
                // updated. Only the first returned row is used.
                var sql = "SELECT * FROM travel_report_car WHERE UserId=? AND CarId=? AND Date=(SELECT MAX(Date) FROM travel_report_car WHERE UserId=? AND CarId=?)";
                
                Logger.Log($"SQL={sql}");
                // The current user's DistrictId and the car id are passed twice because the outer
                // query and the MAX(Date) subquery each take both placeholders.
                var tmpCars = await this.MainConnection.QueryAsync<TravelReportCar>(sql, CurrentUser.DistrictId, changedCar.CarId, CurrentUser.DistrictId, changedCar.CarId);

                var travelReportCar = tmpCars.FirstOrDefault();

                // A new Mileage is appended to the same list that SaveSettings later writes, so it
                // is persisted with the other entries.
                if (localMileage == null)
                {
                    Logger.Log("localMileage == null. Erstelle neues Object");
                    localMileage = new Mileage
                    {
                        ChangedBy = null,
                        ChangedAt = DateTime.MinValue,
                        License = changedCar.License
                    };
                    mileages.Add(localMileage);
                }

                // Without a stored row, the passed car's MileageStart is used; otherwise the
                // MileageEnd of the latest stored row is used, whatever values the passed car has.
                // Example: a stored latest entry ending at 12500 sets Value to 12500.
                if (travelReportCar == null)
                {
                    Logger.Log($"travelReportCar null, nehme StartKilometer [{changedCar.MileageStart}] von changedReport");
                    localMileage.Value = changedCar.MileageStart;
                }
                else
                {
                    Logger.Log($"Nehme EndKilometerstand [{travelReportCar.MileageEnd}] von changedCar");
                    localMileage.Value = travelReportCar.MileageEnd;
                }
                
                // Every car that reaches this point sets the flag, so settings are saved whenever
                // at least one car passed the filters.
                changed = true;
            }

            if (changed)
            {
                // SaveSettings writes the Mileages list and also marks the settings for
                // synchronization, because markForUpdate defaults to true.
                await this.SaveSettings(settings);
            }
        }

        /// <summary>
        /// True as soon as at least one user has an admin allocation pointing at the current user;
        /// false while the list is null after Logout.
        /// </summary>
        public bool CurrentUserIsAdmin => this._usersFromAdmin != null && this._usersFromAdmin.Any();

        /// <summary>
        /// The connection must be set up first because the stored token is read from that database.
        /// Without a valid, unexpired token, offline login fails.
        /// </summary>
        private async Task<bool> DoOfflineLogin(string name, string password)
        {
            SendEventMessage("Datenbank aufbauen...");

            var result = await _initializationService.SetupConnection(name);
            if (!result)
                return false;

            var token = await AccessToken();
            if (token == null)
                return false;

            // The hash covers the login name joined directly with the password, the same input
            // that online login stores.
            var hash = GetHash(name + password);

            var success = hash == token.Hash;

            if (success)
            {
                _accessToken = token.Token;
            }

            // && short-circuits, so SetCurrentUser runs only when the hash matched.
            return success && await this.SetCurrentUser(name);
        }
        
        public async Task<bool> Login(string name, string password, HttpClient client = null)
        {
            // Blank credentials fail immediately, before any network or database access.
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(password))
                return false;

            if (!this._networkConnection.IsConnectedToNetwork())
            {
                return await DoOfflineLogin(name, password);
            }
            
            var requestCount = 0;
            var retry = true;
            AccessToken response = null;
            // Up to three attempts. Exceptions are logged and retried, while any completed call
            // ends the loop even if the response carries no token.
            while (retry && requestCount < 3)
            {
                try
                {
                    requestCount++;

                    SendEventMessage("Sende Daten ...");

                    var uri = GlobalConstants.BaseUrl + "/" + GlobalConstants.IndexName;
                    // A passed HttpClient is used to build the REST service instead of the default
                    // base URI.
                    var authService = client == null
                        ? RestClientCreationService.GetRestService<IAuthenticationService>(uri)
                        : RestClientCreationService.GetRestService<IAuthenticationService>(client);
                    var login = new Login
                    {
                        Password = password,
                        Username = name
                    };

                    response = await authService.Login(login);
                    retry = false;
                }
                catch (Exception e)
                {
                    Logger.Log($"requestCount={requestCount}");
                    Logger.Log(e.Message);
                    Logger.Log(e.StackTrace);
                }
            }

            // No token after the attempts (all calls failed, or the server returned none) falls
            // back to offline login against the stored token.
            if (string.IsNullOrWhiteSpace(response?.Token))
            {
                return await DoOfflineLogin(name, password);
            }

            SendEventMessage("Login erfolgreich");

            this._accessToken = response.Token;
            // The stored token row is tied to the login name through DistrictId.
            response.DistrictId = name;

            SendEventMessage("Datenbank aufbauen...");
            if (!await _initializationService.SetupConnection(name))
            {
                SendEventMessage("Datenbank konnte nicht aufgebaut werden");
                return false;
            }

            SendEventMessage("Benutzer " + name + " wird angemeldet");

            // Saving the hash with the token lets a later offline login with the same name and
            // password pass the comparison in DoOfflineLogin.
            response.Hash = GetHash(name + password);
            await this.MainConnection.UpdateItem(response);

            // The token string is already set at this point, so GetUserSettingsFromMiddleware
            // inside SetCurrentUser can send it.
            return await this.SetCurrentUser(name);
        }

        /// <summary>
        /// A null state (query failed) and Unknown both count as failed, so only Finished
        /// passes.
        /// </summary>
        private async Task<bool> LastSyncFailed()
        {
            var state = await GetLastSyncState();
            return state != SynchronizationState.Finished;
        }

        public async Task<SynchronizationState?> GetLastSyncState()
        {
            // Reset first so readers see null while the query runs and after a failure.
            LastSyncState = null;

            try
            {
                // The table name is taken from the SQLite mapping of the Synchronization model
                // rather than written into the query.
                var map = SynchronousMainConnection.GetMapping(typeof(Models.Rest.Synchronization));
                var sql = $"SELECT * FROM {map.TableName} WHERE Id=(SELECT MAX(Id) FROM {map.TableName})";
                var syncs = await MainConnection.QueryAsync<Models.Rest.Synchronization>(string.Format(sql));

                var lastSync = syncs.LastOrDefault();

                // An empty table gives Unknown, which LastSyncFailed treats like a failure.
                this.LastSyncState = lastSync?.State ?? SynchronizationState.Unknown;
            }
            catch (Exception)
            {
                this.LastSyncState = null;
            }

            return LastSyncState;
        }

        public async Task TryToCompleteUserData()
        {
            // Reruns the full SetCurrentUser, including log cleanup and the server settings
            // request; CurrentUser must already be set.
            await this.SetCurrentUser(this.CurrentUser.DistrictId);
        }

        public async Task<bool> Logout()
        {
            // In-memory state is cleared before persisted data is cleared and the connection
            // closed.
            this.CurrentUser = null;
            this.DeselectMinorUser();

            if (this._users != null)
            {
                // Lists are set to null rather than left empty; CheckAndCreateManagerLists and
                // ListContains both handle null.
                this._users.Clear();
                this._users = null;
            }
            if (this._minorSalesManagers != null)
            {
                this._minorSalesManagers.Clear();
                this._minorSalesManagers = null;
            }
            if (this._usersFromAdmin != null)
            {
                this._usersFromAdmin.Clear();
                this._usersFromAdmin = null;
            }
            
            this._persistenceService.ClearData();
            await this._initializationService.CloseConnection();

            // The indication service is optional: if none is registered, this step is skipped. The
            // method returns true in every case that does not throw.
            if (Mvx.IoCProvider.TryResolve(out IUserIndicationService indicationService))
            {
                indicationService.ClearIndications();
            }
            
            return true;
        }

        /// <summary>
        /// Diese Methode macht nicht wirklich was man denkt. Wenn Benutzer zu Id geladen werden soll, dann GetUserById benutzen.
        /// Diese Methode muss gerefactored werden!
        /// </summary>
        [Obsolete("Diese Methode macht nicht wirklich was man denkt. " +
                  "Wenn Benutzer zu Id geladen werden soll, dann GetUserById benutzen. " +
                  "Diese Methode muss gerefactored werden!")]
        public async Task<User> GetUserForId(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
                return null;

            // Deleted users are included so that a deleted user is found and rejected below,
            // instead of falling into the placeholder branch.
            var users = await GetAllUsers(includeDeleted: true);
            var user = users.FirstOrDefault(u => u.DistrictId == userId);
            if (user == null)
            {
                // For an unknown id, a placeholder User holding only the DistrictId is returned
                // when a valid token is stored, otherwise null. SetCurrentUser treats only null as
                // failure.
                var validLogin = await CheckForAccessToken();
                return validLogin ? new User() { DistrictId = userId } : null;
            }

            //Wenn der Nutzer als gelöscht markiert wurde, werden keine Daten geladen
            if (_synchronizationService.CheckIfDeleted(user))
            {
                return null;
            }
            
            // Loads the user's relationships recursively before its address and personal customer
            // address are filled in.
            await this.MainConnection.GetChildrenAsync(user, true);
            await user.LoadAddress(this.MainConnection);

            if (user.PersonalCustomer != null && !string.IsNullOrWhiteSpace(user.PersonalCustomerId))
            {
                user.PersonalCustomer.Address =
                    await this.MainConnection.GetWithChildrenAsync<Address>(user.PersonalCustomer.AddressId);
            }

            return user;
        }

        public bool UserCanWriteData()
        {
            // True outside representation mode, or when the acting user has the current user's own
            // DistrictId.
            return !IsSalesManagerModeActive || CurrentMinorUser.DistrictId == CurrentUser.DistrictId;
        }
        
        /// <summary>
        /// Loads related data for every user one query at a time (articles, personal customer with
        /// address, address, region, car, admin allocations), then filters and sorts.
        /// </summary>
        public async Task<IEnumerable<User>> GetAllUsers(User salesManager = null, bool includeDeleted = false)
        {
            var userList = await this.MainConnection.GetTable<User>();

            foreach (var user in userList)
            {
                await this.MainConnection.GetChildrenAsync(user.Articles);
                user.PersonalCustomer =
                    await this.MainConnection.GetItem<Customer>(item => item.Id == user.PersonalCustomerId);

                if (user.PersonalCustomer != null)
                {
                    user.PersonalCustomer.Address = await user.PersonalCustomer.LoadAddress(this.MainConnection);
                }

                await user.LoadAddress(this.MainConnection);
                user.Region = await this.MainConnection.GetItem<Region>(item => item.Id == user.RegionId);
                user.Car = await this.MainConnection.GetItem<Car>(item => item.Id == user.CarId);
                // Admins is always assigned here, so the Exists calls in this class work on users
                // that came from this method.
                user.Admins = await this.MainConnection.GetTable<AdminUserAllocations>(item => item.UserId == user.DistrictId);
            }

            var isAdmin = false;
            // A sales manager argument keeps its own subordinates. Any other non-null argument
            // keeps users whose admins include CurrentUser, not the argument. A null argument
            // keeps everyone.
            if (salesManager != null && salesManager.IsSalesManager)
            {
                userList = userList
                    .Where(user => user.SalesManagerId == salesManager.DistrictId)
                    .ToList();
            }
            else if (salesManager != null)
            {
                userList = userList
                    .Where(user => user.Admins.Exists(ad => ad.AdminId == CurrentUser.DistrictId))
                    .ToList();

                // isAdmin is true only when the admin filter matched someone; in that case deleted
                // users are kept.
                isAdmin = userList.Any();
            }

            if (!isAdmin && !includeDeleted)
            {
                userList = userList
                    .Where(u => !this._synchronizationService.CheckIfDeleted(u))
                    .ToList();
            }
            
            // The result is always a List<User>, which the callers' as-casts rely on.
            userList = userList.OrderBy(user => user.DistrictId).ToList();

            return userList;
        }

        /// <summary>
        /// Builds one flat collection: for each region group a header followed by its users sorted
        /// by DistrictId, and one summary entry at the end.
        /// </summary>
        public async Task<ObservableCollection<UserManagementWrapper>> GetAllUserWrappers(User salesManager = null, CancellationToken cancellationToken = default)
        {
            var users = await this.GetAllUsers(salesManager) as List<User>;

            ObservableCollection<UserManagementWrapper> result = new ObservableCollection<UserManagementWrapper>();

            if(users == null || !users.Any())
                return result;

            var actYear = await this.GetActualYear(ActYearType.User);

            UserManagementSummary summary = new UserManagementSummary("Gesamt", actYear);

            int number = 0;

            var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();

            // The key ranks lower-cased region names, and a user without a region counts as
            // "generell" (rank 2). Every other name gets rank 10, so those users share one group,
            // headed by the first user's region name. Example: regions "West" and "Ost" both map
            // to 10 and appear under a single header.
            var groups = users
                .GroupBy(item => (item.Region != null ? item.Region.Name : "Generell")?.ToLower() switch
                {
                    null => int.MaxValue,
                    "nord" => 0,
                    "sued" or "süd" => 1,
                    "generell" => 2,
                    "dege" => 3,
                    _ => 10
                })
                .ToList();

            var orderedGroups = groups.OrderBy(item => item.Key);

            foreach (var group in orderedGroups)
            {
                Logger.Log(group.Key.ToString());
                var region = group.FirstOrDefault()?.Region;
                var regionName = region != null ? region.Name : "Generell";

                // The post-increment gives the first header number 0, the second 1, and so on.
                var header = new UserManagementHeader(regionName, number++, actYear);

                var sorted = group.OrderBy(item => item.DistrictId);

                result.Add(header);

                foreach (var user in sorted)
                {
                    // Customer ids are fetched one user at a time, in the displayed order.
                    var customerIds = await customerService.GetCommaSeparatedCustomerIds(user.DistrictId, false, false);
                    var wrapper = new UserManagementUser(user, header, actYear, customerIds, cancellationToken);
                        
                    result.Add(wrapper);
                }
            }
                
            // The summary is added only when at least one user exists; an empty input returns an
            // empty collection.
            result.Add(summary);

            return result;
        }

        public async Task<ObservableCollection<UserContingentManagementWrapper>> GetAllUserContingentWrappers(User salesManager)
        {
            var users = await this.GetAllUsers(salesManager) as List<User>;
            ObservableCollection<UserContingentManagementWrapper> result = new ObservableCollection<UserContingentManagementWrapper>();

            if (users == null || !users.Any())
                return result;

            foreach (var user in users)
            {
                // Users without a personal customer get an in-memory Customer with zero
                // contingents so the wrapper has values to show; it is not saved.
                if (user.PersonalCustomer == null)
                {
                    user.PersonalCustomer = new Customer()
                    {
                        ContingentPlusValue = 0,
                        ContingentIsValue = 0
                    };
                }
                
                result.Add(new UserContingentManagementWrapper(user));
            }
            
            return result;
        }

        /// <summary>
        /// Direct lookup by DistrictId without the deleted check that GetUserForId performs.
        /// Articles come from the allocation table, and the personal customer comes from the
        /// customer service's assortment.
        /// </summary>
        public async Task<User> GetUserById(string districtId)
        {
            var user = await this.MainConnection.GetItem<User>(item => item.DistrictId == districtId);
            if (user == null)
                return null;
                
            var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();

            user.Address = await user.LoadAddress(this.MainConnection);
            var customer = await customerService.GetCustomerAssortmentByCustomerId(user.PersonalCustomerId);
            user.PersonalCustomer = customer?.MainCustomer;
           
            var articleAllocations = await this.MainConnection.GetTable<ArticleUserAllocation>(item => item.UserId == districtId);

            user.Articles = new List<Article>();

            foreach (var articleUserAllocation in articleAllocations)
            {
                var article = await this.MainConnection.GetItem<Article>(item => item.Id ==
                                                                                 articleUserAllocation.ArticleId);
                user.Articles.Add(article);
            }

            user.Car = await this.MainConnection.GetItem<Car>(item => item.Id == user.CarId);
            user.Region = await this.MainConnection.GetItem<Region>(item => item.Id == user.RegionId);
            // The District is looked up with the user's DistrictId used as its Id.
            user.District = await this.MainConnection.GetItem<District>(item => item.Id == user.DistrictId);
            
            return user;
        }

        public async Task<string> InsertOrUpdateUser(User user, bool markForUpdate = true)
        {
            // Marking happens before the write, and it can be skipped for data that should not be
            // queued for synchronization.
            if (markForUpdate)
                _synchronizationService.MarkForUpdate(user);

            await this.MainConnection.UpdateItem(user);
            return user.DistrictId;
        }
        
        /// <summary>
        /// Methode holt sich Daten heraus, die der eigene Benutzer auflisten oder bearbeiten darf.
        /// </summary>
        /// <param name="owner">Daten des einzusehenden Benutzers.</param>
        /// <param name="wantsToRead">Angemeldeter Benutzer. Optional - wird der angemeldete Benutzer nicht mitgegeben, so wird einer geholt.</param>
        /// <param name="ignoreAdminAllocations">Ignoriert nur die Admin-Allocation. Diese ist nötig, um im User-Modul nur die eigenen Mitarbeiter zu sehen.</param>
        /// <returns>True bzw. False, je nachdem ob die Daten vom owner gelesen werden dürfen.</returns>
        public bool UserCanReadUserData(User owner, User wantsToRead = null, bool onlyMyData = false, bool ignoreAdminAllocations = false)
        {
            // A null owner can never be read; it is resolved to its DistrictId for the string
            // overload.
            if (owner == null)
                return false;

            wantsToRead = GetCorrectUser(wantsToRead, onlyMyData);

            if (wantsToRead == null)
                return false;

            return UserCanReadUserData(owner.DistrictId, wantsToRead, onlyMyData, ignoreAdminAllocations);
        }

        public bool UserCanReadUserData(string ownerId, User wantsToRead = null, bool onlyMyData = false, bool ignoreAdminAllocations = false)
        {
            // A blank owner id counts as readable by anyone, unlike a null owner in the User
            // overload.
            if (string.IsNullOrWhiteSpace(ownerId))
                return true;

            wantsToRead = GetCorrectUser(wantsToRead, onlyMyData);

            if (wantsToRead == null)
                return false;

            // With onlyMyData, GetCorrectUser already returned CurrentUser, so only the signed-in
            // user's own data passes.
            if (onlyMyData)
                return ownerId.Equals(wantsToRead.DistrictId);

            // Ignoring admin allocations: outside representation mode every owner is readable;
            // inside it only the acting user's own id.
            if (ignoreAdminAllocations)
            {
                return !IsSalesManagerModeActive || ownerId.Equals(wantsToRead.DistrictId);
            }

            // Own data is always readable. Outside representation mode, managed or admin-allocated
            // users are readable too. Example: manager M reading user U whose SalesManagerId is M
            // is true with the mode off, but false while acting as another user X.
            return ownerId.Equals(wantsToRead.DistrictId) ||
                   (!IsSalesManagerModeActive &&
                    (ListContains(_minorSalesManagers, ownerId) || ListContains(_usersFromAdmin, ownerId)));
        }

        /// <summary>
        /// Methode holt sich Daten, die man bearbeiten darf.
        /// </summary>
        /// <param name="owner">Daten des einzusehenden Benutzers.</param>
        /// <param name="wantsToWrite">Angemeldeter Benutzer. Optional - wird der angemeldete Benutzer nicht mitgegeben, so wird einer geholt.</param>
        /// <returns>True bzw. False, je nachdem ob die Daten vom owner bearbeitet werden dürfen.</returns>
        public bool UserCanWriteUserData(User owner, User wantsToWrite = null, bool onlyMyData = false)
        {
            // A null owner counts as writable, the opposite of the read check.
            if (owner == null)
                return true;

            return UserCanWriteUserData(owner.DistrictId, wantsToWrite, onlyMyData);
        }

        public bool UserCanWriteUserData(string ownerId, User wantsToWrite = null, bool onlyMyData = false)
        {
            // wantsToWrite falls back to CurrentUser, which must not be null. A null
            // _usersFromAdmin grants no admin write rights.
            wantsToWrite = wantsToWrite ?? CurrentUser;

            // A blank owner id is never writable. The owner's own id is always writable, and
            // admin-allocated users are writable unless onlyMyData is set. Managed users,
            // representation mode and GetCorrectUser are not consulted here.
            return !string.IsNullOrWhiteSpace(ownerId) && (ownerId.Equals(wantsToWrite.DistrictId) ||
                                                           (!onlyMyData && ListContains(this._usersFromAdmin, ownerId)));
        }

        public async Task<Car> GetCarForUser(string userId)
        {
            // Loads the full user, with all its related rows, only to read CarId.
            var user = await GetUserById(userId);
            if (user == null)
                return null;

            return await this.MainConnection.GetItem<Car>(item => item.Id == user.CarId);
        }

        public async Task SaveSettings(UserSettings settings, User user = null, bool markForUpdate = true)
        {
            if (settings == null)
            {
                Logger.Log("settings == null");
                return;
            }

            user = user ?? CurrentUser;
            if (user == null)
                return;

            // The District stamp is what LoadSettings filters on when reading the settings back.
            settings.District = user.DistrictId;

            var json = JsonConvert.SerializeObject(settings);

            Logger.Log("Einstellungen werden gespeichert:\n" + json);

            // A non-null list replaces every PaymentConditionEndDate row: all old rows are
            // deleted, then the new list is written. A null list leaves the table untouched, and
            // the same holds for valuta below.
            if (settings.PaymentConditions != null)
            {
                var oldItems = await MainConnection.GetTable<PaymentConditionEndDate>();
                await MainConnection.DeleteItems(oldItems);

                await this.MainConnection.UpdateItems(settings.PaymentConditions);
            }

            if (settings.ValutaConditions != null)
            {
                var oldItems = await MainConnection.GetTable<ValutaEndDate>();
                await MainConnection.DeleteItems(oldItems);

                await this.MainConnection.UpdateItems(settings.ValutaConditions);
            }

            if(markForUpdate)
                this._synchronizationService.MarkForUpdate(settings);

            // Year strings that are blank or do not parse leave the ActYear rows unchanged. Parsed
            // values become the Bonus and General rows that GetActualYear reads.
            if (!string.IsNullOrWhiteSpace(settings.CurrentBonusYear) &&
                int.TryParse(settings.CurrentBonusYear, out var year))
            {
                var actRecord = new ActYear(ActYearType.Bonus, year);
                await this.MainConnection.UpdateItem(actRecord);
            }

            if (!string.IsNullOrWhiteSpace(settings.CurrentYear) && int.TryParse(settings.CurrentYear, out year))
            {
                var actRecord = new ActYear(ActYearType.General, year);
                await this.MainConnection.UpdateItem(actRecord);
            }

            if (settings.Mileages != null)
                await this.MainConnection.UpdateItems(settings.Mileages);

            //Settings aktualisieren
            await this.MainConnection.UpdateItem(settings);
        }

        /// <summary>
        /// Returns the stored settings for the user, or defaults. The lists are then replaced with
        /// the full table contents (not filtered by user) and the row is written back, so the first
        /// call persists the defaults.
        /// </summary>
        public async Task<UserSettings> LoadSettings(User user = null)
        {
            user = user ?? CurrentUser;

            // CurrentUser's address is loaded whatever user was passed, so CurrentUser must not be
            // null.
            await this.CurrentUser.LoadAddress(this.MainConnection);

            var localSettings = await this.MainConnection.GetItem<UserSettings>(item => item.District == user.DistrictId);
            var settings = localSettings ?? new UserSettings
            {
                District = user.DistrictId,
                AutomaticLogin = true,
                AutomaticReportCreation = false,
                DataSyncViewMode = GlobalConstants.SystemType == SystemType.TestSystem ? DataSyncViewModes.Extended : DataSyncViewModes.Simple,
                LastVersionCheck = "Noch nicht abgerufen",
                RouteOption = RouteOption.Highway,
                CustomerNumber = "0",
                SyncStatus = SynchronizationStatus.Inserted,
                OrderNumber = "0",
                ConditionNumber = "0",
                ContactPersonNumber = "0",
                Mileages = new List<Mileage>(),
                PaymentConditions = new List<PaymentConditionEndDate>(),
                ValutaConditions = new List<ValutaEndDate>(),
                InterestedPersonId = "0",
                MaxReceiptMoney = 9999.99m
            };

            settings.PaymentConditions = await this.MainConnection.GetTable<PaymentConditionEndDate>();
            settings.ValutaConditions = await this.MainConnection.GetTable<ValutaEndDate>();
            settings.Mileages = await MainConnection.GetTable<Mileage>();

            await this.MainConnection.UpdateItem(settings);

            // The default of true is applied after the write, so it reaches the database only when
            // the settings are saved later.
            if (!settings.DetectEndlessLoop.HasValue)
            {
                settings.DetectEndlessLoop = true;
            }

            return settings;
        }

        private bool ListContains(ICollection<string> list, string item)
        {
            // A null list counts as containing nothing.
            return list != null && list.Contains(item);
        }

        /// <summary>
        /// Cleans log files, loads the user, builds the cached lists and merges server settings. If
        /// the last sync did not finish, it returns true early and skips loading article children,
        /// the second list build and the addresses.
        /// </summary>
        private async Task<bool> SetCurrentUser(string districtId)
        {
            if(Mvx.IoCProvider.TryResolve(out ILoggingService loggingService))
            {
                await loggingService.CleanUpLogFiles();
            }

            CurrentUser = await GetUserForId(districtId);
            
            // A null user means login fails even though the token and connection were already set
            // up.
            if (CurrentUser == null)
                return false;

            await CheckAndCreateManagerLists();
            await GetUserSettingsFromMiddleware();

            // A failed or unknown last sync still counts as a successful login.
            if (await LastSyncFailed())
                return true;

            for (int i = 0;CurrentUser.Articles != null && i < CurrentUser.Articles.Count; i++)
            {
                var article = CurrentUser.Articles[i];
                await this.MainConnection.GetChildrenAsync(article);
            }

            // Refills only the lists that are still empty.
            await CheckAndCreateManagerLists();

            if (CurrentUser.PersonalCustomer != null)
            {
                CurrentUser.PersonalCustomer.Address = await CurrentUser.PersonalCustomer.LoadAddress(this.MainConnection);
            }

            if (CurrentUser.AddressId != null)
            {
                await CurrentUser.LoadAddress(this.MainConnection);
            }

            return true;
        }
        
        /// <summary>
        /// Methode, die die Orders und Conditions lokal speichert.
        /// </summary>
        public async Task GetUserSettingsFromMiddleware()
        {
            if (CurrentUser == null)
                return;

            // LoadSettings runs even offline and writes the settings row, so local defaults exist
            // before any server data arrives.
            var localSettings = await LoadSettings();

            if (!_networkConnection.IsConnectedToNetwork())
                return;

            UserSettings settings = null;
            var requestCount = 0;
            var failure = false;
            var retry = true;
            // Up to three requests. A successful request ends the loop, and only the third
            // exception sets failure, which aborts without merging.
            while (retry && requestCount < 3)
            {
                try
                {
                    requestCount++;
                    settings = await _synchronizationService.SendRequest<UserSettings>("usersettings", _accessToken, null, null, true);
                    retry = false;
                }
                catch (Exception e)
                {
                    failure = requestCount >= 3;
                    Logger.Log($"requestCount={requestCount}");
                    Logger.Log(e.Message);
                    Logger.Log(e.StackTrace);
                }
            }

            if (failure)
            {
                Logger.Log("requestCount zu hoch. Methode wird abgebrochen");
                return;
            }

            var localParsed = 0;
            var mwParsed = 0;
            var condition = 0;
            var interest = 0;
            var contactPerson = 0;

            // Max receipt money, both condition lists and, below, both year values are taken from
            // the server unconditionally.
            localSettings.MaxReceiptMoney = settings.MaxReceiptMoney;
            localSettings.PaymentConditions = settings.PaymentConditions;
            localSettings.ValutaConditions = settings.ValutaConditions;

            // Each counter takes the larger value, and only when both sides parse as integers.
            // Example: local "120" and server "118" keeps "120", while a local "abc" is never
            // replaced.
            if (int.TryParse(localSettings.CustomerNumber, out localParsed) &&
                int.TryParse(settings.CustomerNumber, out mwParsed) &&
                mwParsed > localParsed)
            {
                localSettings.CustomerNumber = settings.CustomerNumber;
            }

            if (int.TryParse(localSettings.OrderNumber, out localParsed) &&
                int.TryParse(settings.OrderNumber, out mwParsed) &&
                mwParsed > localParsed)
            {
                localSettings.OrderNumber = settings.OrderNumber;
            }

            if (int.TryParse(localSettings.ConditionNumber, out localParsed) &&
                int.TryParse(settings.ConditionNumber, out condition) &&
                condition > localParsed)
            {
                localSettings.ConditionNumber = settings.ConditionNumber;
            }

            if (int.TryParse(localSettings.InterestedPersonId, out localParsed) &&
                int.TryParse(settings.InterestedPersonId, out interest) &&
                interest > localParsed)
            {
                localSettings.InterestedPersonId = settings.InterestedPersonId;
            }

            if (int.TryParse(localSettings.ContactPersonNumber, out localParsed) &&
                int.TryParse(settings.ContactPersonNumber, out contactPerson) &&
                contactPerson > localParsed)
            {
                localSettings.ContactPersonNumber = settings.ContactPersonNumber;
            }

            if (localSettings.SyncStatus == SynchronizationStatus.Ok)
            {
                localSettings.SyncStatus = SynchronizationStatus.Ok;
                localSettings.SyncError = string.Empty;
            }

            localSettings.CurrentBonusYear = settings.CurrentBonusYear;
            localSettings.CurrentYear = settings.CurrentYear;

            // markForUpdate is false so values just received from the server are not queued to be
            // sent back; SaveSettings also replaces the condition tables with the server lists.
            await SaveSettings(localSettings, markForUpdate: false);
        }

        // ReSharper disable once InconsistentNaming
        private async Task<AccessToken> AccessToken()
        {
            // Uses the first stored token row; only that row is checked for expiry.
            var first = await this.MainConnection.GetItem<AccessToken>();
            if (first == null)
                return null;

            // Only dates are compared, so a token expiring today stays valid. Example: ExpiresAt
            // yesterday at 23:59 makes the row deleted and null returned.
            if (first.ExpiresAt.Date.CompareTo(DateTime.Now.Date) < 0)
            {
                await this.MainConnection.DeleteItem(first);
                return null;
            }

            return first;
        }

        private void SendEventMessage(string message)
        {
            // Without a subscriber, nothing is logged or raised.
            if (this.LoadingEvent == null)
                return;
            
            Logger.Log($"Message={message}");
            this.LoadingEvent(this, new LoadingMessageEventArgs(message));
        }
    }
}
