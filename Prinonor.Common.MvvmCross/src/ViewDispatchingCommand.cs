/*
 * Lets commands open view models through MvvmCross: ViewDispatchingCommand and
 * ViewDispatchingCommand<T> forward their NavigateTo and ShowViewModel calls to the static
 * ViewDispatchingCommands. That class either builds an MvxViewModelRequest and hands it to the
 * IMvxViewDispatcher, or asks the IMvxNavigationService to navigate. Both services are looked up
 * in the IoC container at call time, so the commands hold no reference to them and can be
 * constructed before those services are registered.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Prinonor.Common.MvvmCross
{
    public abstract class ViewDispatchingCommand<T> : Command<T>
    {
        protected ViewDispatchingCommand()
        {
        }

        /// <summary>
        /// The dispatcher argument is ignored, and the dispatcher is looked up again on each show.
        /// </summary>
        [Obsolete("Use the default constructor instead")]
        protected ViewDispatchingCommand(IMvxViewDispatcher viewDispatcher)
        {
        }
        protected void ShowViewModel<TViewModel>(object parameters = null, IMvxBundle presentationBundle = null)
        {
            ViewDispatchingCommands.DoShowViewModel<TViewModel>(parameters, presentationBundle);
        }

        protected Task NavigateTo<TViewModel>() where TViewModel : IMvxViewModel
        {
            return ViewDispatchingCommands.NavigateTo<TViewModel>();
        }
        
        protected Task NavigateTo<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>
        {
            return ViewDispatchingCommands.NavigateTo<TViewModel, TParameter>(parameter);
        }
        
        protected void ShowViewModel(Type viewModelType, object parameters = null, IMvxBundle presentationBundle = null)
        {
            ViewDispatchingCommands.DoShowViewModel(viewModelType, parameters, presentationBundle);
        }
    }

    public abstract class ViewDispatchingCommand : Command
    {
        protected ViewDispatchingCommand()
        {
        }

        [Obsolete("Use the default constructor instead")]
        protected ViewDispatchingCommand(IMvxViewDispatcher viewDispatcher)
        {
        }
        public Task NavigateTo<TViewModel>() where TViewModel : IMvxViewModel
        {
            return ViewDispatchingCommands.NavigateTo<TViewModel>();
        }
        
        public Task NavigateTo<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>
        {
            return ViewDispatchingCommands.NavigateTo<TViewModel, TParameter>(parameter);
        }
        protected void ShowViewModel<TViewModel>(object parameters = null, IMvxBundle presentationBundle = null)
        {
            ViewDispatchingCommands.DoShowViewModel<TViewModel>(parameters, presentationBundle);
        }

        protected void ShowViewModel(Type viewModelType, object parameters = null, IMvxBundle presentationBundle = null)
        {
            ViewDispatchingCommands.DoShowViewModel(viewModelType, parameters, presentationBundle);
        }
    }

    public static class ViewDispatchingCommands
    {
        /// <summary>
        /// The dispatcher is resolved anew on every access rather than cached, so it reflects
        /// whatever the container holds at that moment.
        /// </summary>
        public static IMvxViewDispatcher ViewDispatcher => Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();


        public static void DoShowViewModel<TViewModel>(object parameters = null, IMvxBundle presentationBundle = null)
        {
            DoShowViewModel(typeof(TViewModel), parameters, presentationBundle);
        }

        private static IMvxNavigationService ResolveNavigationService()
        {
            // TryResolve yields null instead of throwing when no navigation service is registered.
            if (Mvx.IoCProvider.TryResolve<IMvxNavigationService>(out var navigation))
            {
                return navigation;
            }

            return null;
        }

        public static async Task NavigateTo<TViewModel>() where TViewModel : IMvxViewModel
        {
            var navigationServiceOrNull = ResolveNavigationService();
            await navigationServiceOrNull?.Navigate<TViewModel>();
        }
        
        public static async Task NavigateTo<TViewModel, TParameter>(TParameter parameter) where TViewModel : IMvxViewModel<TParameter>
        {
            var navigationServiceOrNull = ResolveNavigationService();
            // Passes no presentation bundle and the default cancellation token, so this navigation
            // cannot be cancelled from here.
            await navigationServiceOrNull?.Navigate<TViewModel, TParameter>(parameter, null, default);
        }

        public static void DoShowViewModel(Type viewModelType, object parameters = null, IMvxBundle presentationBundle = null)
        {
            // A bundle is always created, so a view model shown without parameters still receives
            // an empty one.
            var bundle = new MvxBundle();
            if (parameters != null)
            {
                bundle.Write(parameters);
            }
            
            // The presentation bundle is passed through as given, including when it is null.
            var request = new MvxViewModelRequest(viewModelType, bundle, presentationBundle);
            ViewDispatcher.ShowViewModel(request);
        }
    }
}
