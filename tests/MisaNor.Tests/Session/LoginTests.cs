using System;
using System.IO;
using System.Threading.Tasks;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Core.ViewModels.Users;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Xunit;

namespace MisaNor.Tests.Session
{
    /// <summary>
    /// Job 1: log in online, a wrong password, offline log-in, log out.
    /// </summary>
    [Collection("Host")]
    public class LoginTests
    {
        private sealed class Offline : INetworkConnection
        {
            public bool IsConnectedToNetwork() => false;
            public bool IsConnectedViaWifi() => false;
            public bool IsConnectedViaCellular() => false;
        }

        [Fact]
        public async Task OnlineLoginStoresTheUserAndOfflineLoginChecksThePassword()
        {
            var folder = Path.Combine(Path.GetTempPath(), "misanor-login-" + Guid.NewGuid().ToString("N"));
            using (var session = await AppSession.Start(folder))
            {
                var dashboard = Assert.IsType<DashboardViewModel>(await session.LogIn(AppSession.Rep, AppSession.RepPassword));
                var users = session.Resolve<IUserService>();
                Assert.Equal(AppSession.Rep, users.CurrentUser.DistrictId);
                Assert.True(File.Exists(Path.Combine(folder, AppSession.Rep + ".db")));
                // the token row holds the hash that the offline login compares
                var token = await session.Resolve<IDatabaseConnectionService>().MainConnection.Table<AccessToken>().FirstAsync();
                Assert.False(string.IsNullOrEmpty(token.Token));
                Assert.False(string.IsNullOrEmpty(token.Hash));
                // the user settings came from the backend: the district's number ranges
                var settings = await users.LoadSettings();
                Assert.Equal(AppSession.Rep, settings.District);
                // nothing but the sync and the profile opens before the first synchronisation
                Assert.True(dashboard.ViewsLocked);

                // log out through the profile's "Abmelden"
                var profile = Assert.IsType<UserProfileViewModel>(await session.Open("Anwenderprofil"));
                await LogOut(session, profile);
                Assert.IsType<LoginViewModel>(session.Shown);
            }

            // The same device without a network: the stored token and hash let the right password in.
            using (var offline = await AppSession.Start(folder, new Offline()))
            {
                Assert.IsType<LoginViewModel>(await offline.LogIn(AppSession.Rep, "falsch"));
                Assert.Contains("nicht korrekt", offline.Setup.PopupCreator.Last.Message);
                Assert.IsType<DashboardViewModel>(await offline.LogIn(AppSession.Rep, AppSession.RepPassword));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedOnline()
        {
            using var session = await AppSession.Start();

            Assert.IsType<LoginViewModel>(await session.LogIn(AppSession.Rep, "falsch"));
            Assert.Equal("Logindaten falsch", session.Setup.PopupCreator.Last.Title);
        }

        private static async Task LogOut(AppSession session, UserProfileViewModel profile)
        {
            var logout = Assert.Single(profile.NavigationItems, item => item.Name == "Abmelden");
            await session.Do(() => profile.SwitchToViewCommand(logout));
        }
    }
}
