using MisaNor.Core.CustomEventHandler;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Users;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Users
{
    /// <summary>
    /// Service to interact with the user service
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// True for admins, who may skip manager allocation checks.
        /// </summary>
        bool CurrentUserIsAdmin { get; }

        /// <summary>
        /// Receives loading messages during long user operations.
        /// </summary>
        LoadingMessageEventHandler LoadingEvent { get; set; }

        /// <summary>
        /// Year currently in effect for the given year type.
        /// </summary>
        Task<int> GetActualYear(ActYearType type);

        /// <summary>
        /// Null when no sync has run yet.
        /// </summary>
        Task<SynchronizationState?> GetLastSyncState();

        /// <summary>
        /// Gets flag if salesmanager mode (samo) is active
        /// </summary>
        bool IsSalesManagerModeActive { get; }

        /// <summary>
        /// Gets the current minor user
        /// </summary>
        User CurrentMinorUser { get; }

        /// <summary>
        /// Gets the current user depending on samo is active or not
        /// </summary>
        User CurrentUser { get; }

        /// <summary>
        /// Gets the corrent user and if samo is on, the given user or samo
        /// </summary>
        User GetCorrectUser(User user = null, bool onlyMyData = false);

        /// <summary>
        /// Sets the minor user (also turns samo on)
        /// </summary>
        /// <param name="minorUser">User to turn samo on</param>
        /// <returns>true if sucessfull</returns>
        bool SelectMinorUser(User minorUser);

        /// <summary>
        /// Deselcts the minor user
        /// </summary>
        void DeselectMinorUser();

        /// <summary>
        /// Checks for last access token
        /// </summary>
        /// <returns>True, wenn access token vorhanden und im Offline-Modus auch valid ist</returns>
        Task<bool> CheckForAccessToken();

        /// <summary>
        /// Gets the last access token
        /// </summary>
        /// <returns></returns>
        Task<string> GetAccessToken();
        /// <summary>
        /// Checks if credentials are known by the backend
        /// </summary>
        /// <param name="name">Prinero Login Name</param>
        /// <param name="password">Prinero Login Password</param>
        /// <param name="client">Client with credentials</param>
        /// <returns>true, wenn Login erfolgreich</returns>
        Task<bool> Login(string name, string password, HttpClient client = null);

        /// <summary>
        /// Fills the missing user data and checks if the actual user is the login user
        /// </summary>
        Task TryToCompleteUserData();

        /// <summary>
        /// Logs the user out and clears the database
        /// </summary>
        Task<bool> Logout();

        /// <summary>
        ///     Gets a user for given prinero id
        /// </summary>
        /// <param name="userId">Prinero id</param>
        /// <returns>User or null</returns>
        [Obsolete("Diese Methode macht nicht wirklich was man denkt. Wenn Benutzer zu Id geladen werden soll, dann GetUserById benutzen. Diese Methode muss gerefactored werden!")]
        Task<User> GetUserForId(string userId);

        /// <summary>
        /// Inserts or updates an user to userservice
        /// </summary>
        /// <param name="user">User to insert or update</param>
        /// <param name="markForUpdate">Mark for update (flag for sync) or ignore</param>
        Task<string> InsertOrUpdateUser(User user, bool markForUpdate = true);

        /// <summary>
        /// Checks and creates the local manager lists
        /// </summary>
        Task CheckAndCreateManagerLists();

        /// <summary>
        /// Checks for 'lese'-rights
        /// </summary>
        /// <param name="owner">the owner of the data, who want to be checked</param>
        /// <param name="wantsToRead">
        /// The user who has to have the permission to read the data. 
        /// The rights are checked against the 'CurrentUser'
        /// and is additionally check if the manager really has assigned this user (or is admin)
        /// (wantsToRead)
        /// </param>
        /// <param name="onlyMyData">For example user has the right but wants to show his own data (only)</param>
        /// <param name="ignoreAdminAllocations">Should the manager have access to samo or 'Alle'</param>
        bool UserCanReadUserData(User owner, User wantsToRead = null, bool onlyMyData = false, bool ignoreAdminAllocations = false);

        /// <summary>
        /// Check for 'read'-rights overload
        /// </summary>
        /// <param name="ownerId">Id of the owner of the data to check</param>
        /// <param name="wantsToRead">User who wants to read the data (default CurrentUser)</param>
        /// <param name="onlyMyData">Flag to read only my data</param>
        /// <param name="ignoreAdminAllocations">Flag if admin rights are checked for the current user</param>
        bool UserCanReadUserData(string ownerId, User wantsToRead = null, bool onlyMyData = false, bool ignoreAdminAllocations = false);

        /// <summary>
        /// Checks for 'schreib'-rights
        /// </summary>
        bool UserCanWriteUserData(User owner, User wantsToWrite = null, bool onlyMyData = false);

        /// <summary>
        /// Same write check, taking the owner by id.
        /// </summary>
        bool UserCanWriteUserData(string ownerId, User wantsToWrite = null, bool onlyMyData = false);

        /// <summary>
        /// Checks if current user is allowed to write data (in general)
        /// </summary>
        /// <returns>true, wenn Zugriff</returns>
        bool UserCanWriteData();

        /// <summary>
        /// Gets all user but checks is is allowed
        /// </summary>
        /// <param name="salesManager">SalesManager, der den Benutzer zugeordnet ist. Wenn leer, dann CurrentUser, aber dieser muss Berechtigung haben (außer er ist ein Admin)</param>
        /// <param name="includeDeleted">Flag if remove user is included</param>
        Task<IEnumerable<User>> GetAllUsers(User salesManager = null, bool includeDeleted = false);

        /// <summary>
        /// Gets all user but checks with if it is allowed (like GetAllUsers). This method returns a list of wrapper
        /// </summary>
        /// <param name="salesManager">SalesManager, der den Benutzer zugeordnet ist. Wenn leer, dann CurrentUser, aber dieser muss Berechtigung haben (außer er ist ein Admin)</param>
        Task<ObservableCollection<UserManagementWrapper>> GetAllUserWrappers(User salesManager = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets the car of the user
        /// </summary>
        Task<Car> GetCarForUser(string userId);

        /// <summary>
        ///     Saves the settings of the user
        /// </summary>
        /// <param name="settings">New settings</param>
        /// <param name="user">Owner of the settins</param>
        /// <param name="markForUpdate">Mark for update flag</param>
        Task SaveSettings(UserSettings settings, User user = null, bool markForUpdate = true);

        /// <summary>
        ///     Loads the settings of a user
        /// </summary>
        /// <param name="user">User to get the settings for</param>
        Task<UserSettings> LoadSettings(User user = null);

        /// <summary>
        ///     Gets all user contingent wrappers but checks if it is allowed
        /// </summary>
        /// <param name="salesManager">SalesManager, der den Benutzer zugeordnet ist. Wenn leer, dann CurrentUser, aber dieser muss Berechtigung haben (außer er ist ein Admin)</param>
        Task<ObservableCollection<UserContingentManagementWrapper>> GetAllUserContingentWrappers(User salesManager);

        /// <summary>
        /// Looks up a user by id; use this rather than GetUserForId.
        /// </summary>
        Task<User> GetUserById(string districtId);
    }
}
