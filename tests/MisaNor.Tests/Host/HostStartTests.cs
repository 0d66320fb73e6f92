using System;
using System.IO;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Application;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Host;
using MisaNor.Host.Services;
using Xunit;

namespace MisaNor.Tests.Host
{
    [Collection("Host")]
    public class HostStartTests
    {
        // The program as it is joined here: the whole container builds, the platform's services
        // replace the core App's, and the app start shows the login with the user name filled in.
        [Fact]
        public async Task StartShowsLoginWithPrefilledUserName()
        {
            var data = Path.Combine(Path.GetTempPath(), "misanor-host-" + Guid.NewGuid().ToString("N"));
            try
            {
                var setup = new HostSetup(data);
                setup.Initialize();
                await setup.StartAsync();

                var login = Assert.IsType<LoginViewModel>(Assert.Single(setup.NavigationService.Stack));
                var expected = GlobalConstants.SystemType == SystemType.TestSystem
                    ? "TestUser"
                    : await setup.IoCProvider.Resolve<ISystemService>().GetWindowsUsername();
                Assert.Equal(expected, login.UserName);
                Assert.IsType<HostUserService>(setup.IoCProvider.Resolve<IUserService>());
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
