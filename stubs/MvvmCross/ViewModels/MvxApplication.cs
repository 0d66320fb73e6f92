// Stand-in for MvvmCross 6 application start (MvvmCross.ViewModels: IMvxApplication, MvxApplication, IMvxAppStart,
// MvxAppStart<TViewModel>).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The creatable classes of the assembly that declares the application class.
        /// </summary>
        protected IEnumerable<Type> CreatableTypes()
        {
            return GetType().Assembly.CreatableTypes();
        }

        /// <summary>
        /// Registers an IMvxAppStart that, when started, navigates to TViewModel. It is built on first
        /// resolve, so the navigation service may be registered after this call.
        /// </summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();
        }
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object hint = null);
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public MvxAppStart(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The hint is accepted for the call shape and not used.
        /// </summary>
        public Task StartAsync(object hint = null)
        {
            return _navigationService.Navigate<TViewModel>();
        }
    }
}
