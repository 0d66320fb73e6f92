/*
 * Compares the installed version with a stored indication version and with the latest server
 * version. It clears or rewrites the update indication, saves the fetched update info, and shows
 * the pending-update message. Starting the update either runs synchronization with update or
 * launches the installer's URI scheme and exits the app.
 */
using System;
using MisaNor.Core;
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Synchronization;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Update;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Update;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.Popup;
using Windows.System;
using Windows.UI.Xaml;
using System.Threading.Tasks;
using MisaNor.Core.Models;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.NetworkConnection;


namespace MisaNor.UWP.Services.Update
{
    public class StoreUpdateService : UpdateService
    {
        /// <summary>
        /// Its Version is the installed app version, which is compared against both the stored and
        /// the server versions.
        /// </summary>
        private readonly IDeviceInfoProvider _provider;

        // -------------------
        // --- Constructor ---
        // -------------------

        public StoreUpdateService(IDatabaseConnectionService connectionService, IDeviceInfoProvider provider, IPopupCreator popupCreator, INetworkConnection networkConnection, IUserIndicationService indicationService) : base(connectionService, networkConnection, indicationService, popupCreator)
        {
            _provider = provider;
        }


        /// <summary>
        /// Prüft ob ein Update vorhanden ist.
        /// </summary>
        public override async Task CheckIfUpdateAvailable(bool ignoreLocalIndication = false, Action callback = null)
        {
            var local = await IndicationService.GetLastUpdateVersionInfo();

            var localVersion = string.IsNullOrWhiteSpace(local) == true ? new Version("0.0.0.0") : new Version(local);

            var currentVersion = _provider.Version;

            if (string.IsNullOrWhiteSpace(local) == false && currentVersion.CompareTo(localVersion) >= 0)
            {
                await IndicationService.RemoveUpdateIndication();
                callback?.Invoke();
            }

            if (NetworkConnection.IsConnectedToNetwork() == true)
            {

                UpdateInfo updateInfo = await GetLastVersion();

                // A missing server answer ends the check and leaves the indication unchanged.
                if (updateInfo == null) return;

                // This is read before the indication is rewritten below, so it reflects the state
                // from an earlier check.
                bool isPending = await IndicationService.CheckUpdateVersionIndication();

                var foundVersion = new Version(updateInfo.Version);
                var createdAt = updateInfo.CreatedAt;

                // If the installed version is equal or newer, no update is needed and any
                // indication is cleared.
                if (currentVersion.CompareTo(foundVersion) >= 0)
                {
                    // Auf den neusten Stand
                    $"Version={currentVersion} ist auf dem neuesten Stand. Datum(Version)={createdAt.ToString("dd.MM.yyyy")}".ForAll();
                    await IndicationService.RemoveUpdateIndication();
                    return;
                }

                if (ignoreLocalIndication == false && localVersion.CompareTo(foundVersion) >= 0 && isPending == false)
                {
                    // Version wurde schon mal angezeigt und kein Update gedrückt (Pending ist false)
                    $"Version {local} wurde schon angezeigt.".ForAll();
                    return;
                }

                // The warn date is the creation date plus GlobalConstants.UpdateWarnDays days.
                await IndicationService.InsertOrUpdateVersionUpdateIndication(foundVersion.ToString(), createdAt.AddDays(GlobalConstants.UpdateWarnDays), updateInfo.EndDate);

                // An update that was already pending at the earlier check is marked mandatory.
                updateInfo.MandatoryUpdate = isPending;

                await MainConnection.UpdateItem(updateInfo);

                await ShowPendingUpdateMessage(updateInfo);
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it.
        /// </summary>
        public async override void StartUpdateProgramm(bool doSync)
        {
            if (doSync == true)
            {
                // With doSync, the update runs through the synchronization command and the
                // installer is not launched here.
                Command.Create<ShowSynchronizationCommand>().WithUpdate().Execute();
                return;
            }

            await Windows.System.Launcher.LaunchUriAsync(new Uri($"{GlobalConstants.InstallerUrl}://"));
            // The app exits whatever LaunchUriAsync returned.
            Windows.UI.Xaml.Application.Current.Exit();
        }
    }
}
