/*
 * Base for the update services. It downloads the published version list, picks the highest
 * version, and announces a pending update with a popup. Offline or failed downloads yield an empty
 * list rather than an exception. The announcement uses a stored or supplied UpdateInfo and marks
 * it as shown in the database so it appears once. Subclasses supply the update check and
 * StartUpdateProgramm, which the popup callback invokes with true so a data sync runs before
 * updating.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Net.Http;
using Prinonor.Common.Serializing;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.MvvmCross.Plugins.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.JsonObjects.Update;
using MisaNor.Core.Models.Update;
using MisaNor.Core.Services.Users;

namespace MisaNor.Core.Services.Update
{
    public abstract class UpdateService : DatabaseAware, IUpdateService
    {
        protected readonly INetworkConnection NetworkConnection;
        protected readonly IUserIndicationService IndicationService;
        private readonly IPopupCreator _popupCreator;

        public abstract Task CheckIfUpdateAvailable(bool ignoreLocalIndication = false, Action callback = null);

        public abstract void StartUpdateProgramm(bool doSync);

        protected UpdateService(IDatabaseConnectionService connectionService, INetworkConnection networkConnection, 
            IUserIndicationService indicationService, IPopupCreator popupCreator) 
            : base(connectionService)
        {
            NetworkConnection = networkConnection;
            IndicationService = indicationService;
            _popupCreator = popupCreator;
        }

        public async Task<UpdateInfo> GetLastVersion()
        {
            var infos = await DownloadVersionInfos();

            // Sorts ascending by System.Version so "1.10" ranks above "1.9", unlike a string
            // comparison. LastOrDefault then yields the highest version, or null for an empty
            // list. A version string that Version cannot parse throws here, outside
            // DownloadVersionInfos' catch.
            infos.Sort((a, b) =>
            {
                var aV = new Version(a.Version);
                var bV = new Version(b.Version);
                return aV.CompareTo(bV);
            });
            
            return infos.LastOrDefault();
        }

        public async Task<string> GetLastVersionString()
        {
            var last = await GetLastVersion();
            // The time in parentheses is the current time of this call, not the release date.
            return last != null 
                        ? $"{last.Version} ({DateTime.Now.ToString("dd.MM.yy HH:mm")})"
                        : null;
        }
        
        /// <summary>
        /// Every failure path returns an empty list instead of null, so GetLastVersion can sort the
        /// result without a null check.
        /// </summary>
        public async Task<List<UpdateInfo>> DownloadVersionInfos()
        {
            try
            {
                // When offline, returns immediately without attempting a request.
                if (!NetworkConnection.IsConnectedToNetwork())
                {
                    return new List<UpdateInfo>();
                }

                var client = HttpClientProvider.DefaultProvider.Client;
                var response = await client.GetStringAsync(GlobalConstants.UpdateUrl);
                var jsonSerializer = new JsonValueSerializer();
                var deserialize = jsonSerializer.Deserialize<Rootobject>(response);
                // A missing or empty binaries array counts as no versions available.
                if (deserialize?.binaries == null || deserialize.binaries.Length == 0)
                {
                    return new List<UpdateInfo>();
                }

                return deserialize.binaries.Select(binary => new UpdateInfo(
                    binary.architecture,
                    binary.url,
                    binary.version,
                    binary.created,
                    binary.endDate))
                    .ToList();
            }
            catch (Exception e)
            {
                // Network and parse errors are logged by message only and reported as no versions.
                Logger.Log(e.Message);
                return new List<UpdateInfo>();
            }
        }
        
        #region public methods

        public async Task<bool> ShowPendingUpdateMessage(UpdateInfo info = null)
        {
            if (info == null)
            {
                // With no info passed, reads the stored update entries and takes the highest
                // version, using the same Version ordering as GetLastVersion.
                var updates = await MainConnection.GetTable<UpdateInfo>(null, false, true);
                updates = updates.OrderBy(item => new Version(item.Version)).ToList();
                info = updates.LastOrDefault();
            }

            // Returns false when nothing is pending or this version was already announced.
            if (info == null || info.HasShown)
            {
                return false;
            }

            if (!DashboardViewModel.IsVisible && !UserSettingsViewModel.IsVisible)
            {
                $"Dashboard oder UserSettings nicht sichtbar. Zeige Version {info.Version} noch nicht an.".ForAll();
                // Deferred rather than dropped: the entry is saved as not shown, so a later call
                // made while the dashboard or user settings is visible announces it.
                info.HasShown = false;
                await MainConnection.UpdateItem(info);
                return false;
            }

            var days = info.EndDate?.Subtract(info.CreatedAt).Days.ToString() ?? string.Empty;

            if (info.MandatoryUpdate)
            {
                var message = $"Die Version ({info.Version}) muss jetzt installiert werden. Sie dürfen diesen Prozess nicht abbrechen. " +
                              $"Es wird vor dem Update ein Datenabgleich durchgeführt.";
                message.ForAll();
                _popupCreator.ShowSimplePopup(new PopupOptions("Neue Version", message, "OK", null,
                    () => StartUpdateProgramm(true)));
            }
            else
            {
                var dayString = string.IsNullOrWhiteSpace(days) ? string.Empty : $"Sie haben {days} Tag(e) um das Update zu installieren. ";
                var message = $"Es liegt Online eine neue Version ({info.Version}) vom {info.CreatedAt.Date.ToString("dd.MM.yyyy")} vor. " +
                              $"{dayString}Vor dem Update wird ein Datenabgleich durchgeführt. Soll das Update-Programm gestartet werden?";
                message.ForAll();

                _popupCreator.ShowSimplePopup(new PopupOptions("Neue Version", message, "Ja, Update-Programm starten",
                    "Nein, Update-Programm nicht starten",
                    () => StartUpdateProgramm(true)));
            }

            // Marked as shown once the popup is requested, regardless of which button the user
            // picks, so the method returns true and will not show this version again.
            info.HasShown = true;
            await MainConnection.UpdateItem(info);
            return true;
        }
        #endregion
    }
}
