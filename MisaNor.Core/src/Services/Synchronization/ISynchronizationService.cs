using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Wrapper.Synchronizable;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Synchronization
{
    /// <summary>
    /// Raised for sync and bill PDF progress; the arguments carry type, count and step.
    /// </summary>
    public delegate void SynchronizationEventHandler(object sender, SynchronizationEventArgs e);

    /// <summary>
    /// Coordinates two-way sync: local changes are only marked and get sent on the next StartSync.
    /// </summary>
    public interface ISynchronizationService
    {
        /// <summary>
        /// Types whose sync failed; settable so a caller can reset it between runs.
        /// </summary>
        List<Type> SyncErrors { get; set; }

        #region Events

        event SynchronizationEventHandler SyncProgress;
        event SynchronizationEventHandler BillPdfProgress;

        /// <summary>
        ///     Marks synchronizable for deletion.
        ///     This does NOT delete the syncrhonizable.
        ///     The marked deletion is handled in the next sync
        /// </summary>
        /// <param name="synchronizable">Synchronizable to mark for delete</param>
        /// <returns>True: is marked. False: is not marked</returns>
        bool MarkForDelete(ISynchronizable synchronizable);

        /// <summary>
        ///     Marks synchronizable for update. This does NOT update the synchronizable.
        ///     The update will be handled in the next sync
        /// </summary>
        /// <param name="synchronizable">Synchronizable to mark for update</param>
        /// <returns>True: is marked. False: is not marked</returns>
        bool MarkForUpdate(ISynchronizable synchronizable);

        /// <summary>
        ///     Recants the marked delete and updates the synchronizable
        /// </summary>
        /// <param name="synchronizable">Synchronizable to update</param>
        /// <returns>True: is updated. False: is not updated</returns>
        bool RecantDelete(ISynchronizable synchronizable);

        /// <summary>
        /// Checks if the synchronizable is marked for delete
        /// </summary>
        /// <param name="synchronizable">Synchronizable to check</param>
        /// <returns>True, wenn synchronizable auf deleted gesetzt wurde</returns>
        bool CheckIfDeleted(ISynchronizable synchronizable);

        /// <summary>
        ///     Gets a list of all synchronizable-types.
        ///     If data is deleted, the types will be loaded new
        /// </summary>
        Task<List<Type>> GetAllSyncronizableTypes();

        /// <summary>
        /// Filters local wrappers by sync status, e.g. everything still pending send.
        /// </summary>
        Task<List<SynchronizableWrapper>> GetAllSynchronizablesOfStatus(SynchronizationStatus status);

        /// <summary>
        ///     Gets all changed synchronizable as a list of wrapper
        /// </summary>
        /// <param name="msg">Message</param>
        Task<List<SynchronizableWrapper>> GetAllChangedSynchronizables(string msg = null);

        /// <summary>
        ///     Gets all synchronizables as a list of wrapper
        /// </summary>
        /// <param name="msg">Message</param>
        Task<List<SynchronizableWrapper>> GetAllSynchronizables(string msg = null);

        /// <summary>
        /// Wrappers whose last sync attempt ended in an error.
        /// </summary>
        Task<List<SynchronizableWrapper>> GetAllSynchronizablesWithError();

        #endregion

        /// <summary>
        ///     Starts the sync. Sends all data, loads updates and loads new data
        /// </summary>
        /// <param name="onlySend">Flag if send only</param>
        /// <param name="doSendData">Flag if sending data</param>
        Task<bool> StartSync(bool onlySend = false, bool doSendData = true);

        /// <summary>
        ///     Syncs one rest wrapper to the backend
        /// </summary>
        /// <typeparam name="T">Type of object to sync</typeparam>
        Task<bool> SendRestWrapperToBackend<T>(int step, int maxSteps) where T : class;

        /// <summary>
        /// Gets all items of type from the backend and stores them in the local database
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">Item with additional information for get (like next page cursor)</param>
        Task GetItemsFromBackend<T>(int step, int maxSteps, bool ignoreVersion = false, bool moved = false, T item = default) where T : class, new();

        /// <summary>
        ///     Sends a request to the backend
        /// </summary>
        /// <typeparam name="T">Type of result</typeparam>
        /// <param name="endpoint">Endpoint</param>
        /// <param name="accessToken">Access Token</param>
        /// <param name="version">Version</param>
        Task<T> SendRequest<T>(string endpoint, string accessToken, string version, string cursor, bool ignoreVersion, bool moved = false) where T : class;

        /// <summary>
        ///     Syncs one item to the backend
        /// </summary>
        Task<T> SendSyncItem<T>(T item, string endpoint, HttpMethod method, bool ignoreResult = false, bool throwException = false) where T : class;

        /// <summary>
        ///     Sends a notification to the controller. This will be done for each object that needs to be synced
        /// </summary>
        /// <typeparam name="T">Parameter</typeparam>
        /// <param name="args">
        ///     The arguments for the event.
        ///     Type, Count and Step are needed
        /// </param>
        void SendProgressNotification<T>(SynchronizationEventArgs args) where T : class;

        /// <summary>
        /// Checks mileage records and returns the resulting list.
        /// </summary>
        Task<List<Mileage>> CheckMileage();

        /// <summary>
        /// Resolves a single location string through the backend.
        /// </summary>
        Task<RestLocation> GetLocation(string location);

        /// <summary>
        /// Batch form of GetLocation; one request for the whole list.
        /// </summary>
        Task<List<RestLocation>> GetLocations(List<string> locations);

        /// <summary>
        /// Converts the response and updates the model list
        /// </summary>
        void HandleResponse<T>(T response, T sendItem, HttpMethod method) where T : class;
    }
}
