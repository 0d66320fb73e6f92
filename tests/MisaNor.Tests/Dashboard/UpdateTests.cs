using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Update;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.Core.ViewModels.Users;
using MisaNor.Tests.Session;
using Prinonor.Common.Sqlite.Services;
using Xunit;

namespace MisaNor.Tests.Dashboard
{
    /// <summary>
    /// Job 4: the update check against the stand-in's update manifest.
    /// </summary>
    [Collection("Host")]
    public class UpdateTests
    {
        private const string Offer = "Es liegt Online eine neue Version (1.4.2.0) vom 01.12.2026 vor. Vor dem Update wird ein Datenabgleich durchgeführt. Soll das Update-Programm gestartet werden?";

        [Fact]
        public async Task NewVersionIsOfferedOnceAndOnSearchAndStartsAnUpdateSynchronisation()
        {
            using var session = await AppSession.LoggedIn();
            var popups = session.Setup.PopupCreator;

            // the Dashboard offered it once, though it became visible again after the sync
            Assert.Single(popups.Shown, popup => popup.Message == Offer);
            var info = await session.Resolve<IDatabaseConnectionService>().MainConnection.Table<UpdateInfo>().FirstAsync();
            Assert.True(info.HasShown);

            var profile = Assert.IsType<UserProfileViewModel>(await session.Click("Anwenderprofil"));
            await session.Do(() => profile.SwitchToViewCommand(profile.NavigationItems[0]));
            var settings = Assert.IsType<UserSettingsViewModel>(session.Shown);
            // the search runs on its own; the screen allows sending the database again when it is done
            await session.Do(() => settings.SearchVersionCommand.Execute(null));
            await AppSession.Until(() => settings.SendDbAllowed);
            Assert.StartsWith("1.4.2.0 (", settings.NewestVersion);
            Assert.Equal(2, popups.Shown.Count(popup => popup.Message == Offer));

            await session.Yes();
            var sync = Assert.IsType<SynchronizationViewModel>(session.Shown);
            Assert.True(sync.SyncSuccess);
        }
    }
}
