// Stand-in for MvvmCross 6 navigation (MvvmCross.Navigation: IMvxNavigationService, MvxNavigationService): builds
// view models through the container, runs their lifecycle and keeps the shown ones on a stack.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Navigates with the request's parameter values as the Init bundle.
        /// </summary>
        Task Navigate(MvxViewModelRequest request, CancellationToken cancellationToken = default);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
    }

    public class MvxNavigateEventArgs : EventArgs
    {
        public MvxNavigateEventArgs(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
    }

    /// <summary>
    /// Navigating constructs the view model with Mvx.IoCProvider.IoCConstruct, calls Init(bundle),
    /// Prepare() and Prepare(parameter), starts Initialize(), pushes it (the previous top gets
    /// ViewDisappeared, the new one ViewAppeared, then AfterNavigate is raised) and completes when
    /// Initialize has completed. The presentation bundle and cancellation token are not used.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly List<IMvxViewModel> _stack = new List<IMvxViewModel>();

        public event EventHandler<MvxNavigateEventArgs> AfterNavigate;

        public event EventHandler<MvxNavigateEventArgs> AfterClose;

        /// <summary>
        /// A copy of the shown view models, bottom first.
        /// </summary>
        public IReadOnlyList<IMvxViewModel> Stack
        {
            get
            {
                lock (_stack)
                {
                    return _stack.ToArray();
                }
            }
        }

        public IMvxViewModel CurrentViewModel
        {
            get
            {
                lock (_stack)
                {
                    return _stack.Count == 0 ? null : _stack[_stack.Count - 1];
                }
            }
        }

        public Task Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return Show(typeof(TViewModel), null, null);
        }

        public Task Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            return Show(typeof(TViewModel), null, viewModel => ((IMvxViewModel<TParameter>) viewModel).Prepare(param));
        }

        public Task Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            return Show(viewModelType, null, null);
        }

        public Task Navigate(MvxViewModelRequest request, CancellationToken cancellationToken = default)
        {
            return Show(request.ViewModelType, new MvxBundle(request.ParameterValues), null);
        }

        /// <summary>
        /// Removes the view model from the stack; false when it is not shown. Closing the top one calls
        /// its ViewDisappeared and the uncovered one's ViewAppeared.
        /// </summary>
        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            IMvxViewModel uncovered;
            bool wasTop;
            lock (_stack)
            {
                int index = _stack.LastIndexOf(viewModel);
                if (index < 0)
                {
                    return Task.FromResult(false);
                }

                wasTop = index == _stack.Count - 1;
                _stack.RemoveAt(index);
                uncovered = wasTop && _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
            }

            if (wasTop)
            {
                viewModel.ViewDisappeared();
                uncovered?.ViewAppeared();
            }

            AfterClose?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            return Task.FromResult(true);
        }

        private async Task Show(Type viewModelType, IMvxBundle parameterBundle, Action<IMvxViewModel> prepareWithParameter)
        {
            if (!typeof(IMvxViewModel).IsAssignableFrom(viewModelType))
            {
                throw new ArgumentException($"{viewModelType.FullName} is not a view model", nameof(viewModelType));
            }

            var viewModel = (IMvxViewModel) Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Init(parameterBundle ?? new MvxBundle());
            viewModel.Prepare();
            prepareWithParameter?.Invoke(viewModel);
            Task initialize = viewModel.Initialize();

            IMvxViewModel covered;
            lock (_stack)
            {
                covered = _stack.Count == 0 ? null : _stack[_stack.Count - 1];
                _stack.Add(viewModel);
            }

            covered?.ViewDisappeared();
            viewModel.ViewAppeared();
            AfterNavigate?.Invoke(this, new MvxNavigateEventArgs(viewModel));
            // Counted on the caller's context like an async void method, so that a caller who
            // does not await the navigation (LoginViewModel) still sees Initialize as pending work.
            SynchronizationContext context = SynchronizationContext.Current;
            context?.OperationStarted();
            try
            {
                await initialize;
            }
            finally
            {
                context?.OperationCompleted();
            }
        }
    }
}
