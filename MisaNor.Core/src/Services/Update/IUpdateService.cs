using System.Collections.Generic;
using MisaNor.Core.Models.Update;
using System.Threading.Tasks;
using System;

namespace MisaNor.Core.Services.Update
{
    /// <summary>
    /// Checks for and starts application updates.
    /// </summary>
    public interface IUpdateService
    {
        /// <summary>
        /// Gets last version from store (available or not)
        /// </summary>
        /// <returns> Returns the last version from the remote</returns>
        Task<string> GetLastVersionString();

        /// <summary>
        /// Gets a list of all version to load
        /// </summary>
        Task<List<UpdateInfo>> DownloadVersionInfos();

        /// <summary>
        /// Gets last version from store (available or not)
        /// </summary>
        /// <returns> Returns the last version from the remote</returns>
        Task<UpdateInfo> GetLastVersion();

        /// <summary>
        /// Check if update is available
        /// </summary>
        Task CheckIfUpdateAvailable(bool ignoreLocalIndication = false, Action callback = null);

        /// <summary>
        /// Starts the update programm
        /// </summary>
        /// <param name="doSync">Flag if sync should start after the update</param>
        void StartUpdateProgramm(bool doSync);

        /// <summary>
        /// Shows the pending-update notice; with no info the latest known version is used. Returns
        /// the user's choice.
        /// </summary>
        Task<bool> ShowPendingUpdateMessage(UpdateInfo info = null);
    }
}
