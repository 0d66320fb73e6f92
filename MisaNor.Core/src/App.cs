/*
 * Configures the MvvmCross container at startup and makes LoginViewModel the first view model
 * shown.
 */
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Login;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;

namespace MisaNor.Core
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            // Each creatable type whose name ends in "Service" is registered under its interfaces
            // and built on first resolve.
            CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IUserService, UserService>();

            RegisterAppStart<LoginViewModel>();
        }
    }
}
