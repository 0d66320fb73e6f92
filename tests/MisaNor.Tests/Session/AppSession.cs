using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Dashboard;
using MisaNor.Core.ViewModels.Login;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Synchronization;
using MisaNor.Host;
using MvvmCross.ViewModels;
using Prinonor.Common.Sqlite.Services;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Xunit;

namespace MisaNor.Tests.Session
{
    /// <summary>
    /// The program as the host joins it, driven the way its views drive it: start, log in through
    /// the login screen, open the Dashboard's tiles, synchronise through the sync screen.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public const string Rep = "V11";
        public const string RepPassword = "vertrieb101";
        public const string Manager = "V10";
        public const string ManagerPassword = "leitung100";

        /// <summary>
        /// The UI thread of the program: one thread runs what is posted to it, one thing at a time,
        /// as the platform's dispatcher does. The views start much of the program's work in async
        /// void methods (commands, Init) that nobody awaits; run here, such a method counts as
        /// pending until it has finished, and an exception it throws is kept instead of ending the
        /// process.
        /// </summary>
        private sealed class PendingWork : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
                new BlockingCollection<(SendOrPostCallback, object)>();

            private int _pending;

            public PendingWork()
            {
                var thread = new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (var (callback, state) in _queue.GetConsumingEnumerable())
                    {
                        try
                        {
                            callback(state);
                        }
                        catch (Exception e)
                        {
                            Errors.Enqueue(e);
                        }
                    }
                }) { IsBackground = true, Name = "UI" };
                thread.Start();
            }

            public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

            public bool Idle => Volatile.Read(ref _pending) == 0;

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref _pending);

            public override void OperationCompleted() => Interlocked.Decrement(ref _pending);

            public override void Post(SendOrPostCallback callback, object state) => _queue.Add((callback, state));

            /// <summary>
            /// Runs the action on this thread and completes when it has.
            /// </summary>
            public Task Run(Func<Task> action)
            {
                var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Post(async _ =>
                {
                    try
                    {
                        await action();
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                }, null);
                return done.Task;
            }
        }

        private readonly bool _ownsFolder;
        private readonly PendingWork _work;

        private IMvxViewModel _visible;

        private AppSession(HostSetup setup, bool ownsFolder, PendingWork work)
        {
            Setup = setup;
            _ownsFolder = ownsFolder;
            _work = work;
            setup.NavigationService.AfterNavigate += (sender, args) => PageShown();
            setup.NavigationService.AfterClose += (sender, args) => PageShown();
            PageShown();
        }

        /// <summary>
        /// What the views' base page does when another page comes to the front.
        /// </summary>
        private void PageShown()
        {
            if (Shown == _visible) return;
            (_visible as BaseNavigationViewModel)?.BecameInvisible();
            _visible = Shown;
            (_visible as BaseNavigationViewModel)?.BecameVisible();
        }

        public HostSetup Setup { get; }

        public IMvxViewModel Shown => Setup.NavigationService.CurrentViewModel;

        public T Resolve<T>() where T : class => Setup.IoCProvider.Resolve<T>();

        /// <summary>
        /// Starts the program on a data folder (a new one unless given) with the backend stand-in
        /// running; the login screen is shown.
        /// </summary>
        public static async Task<AppSession> Start(string dataFolder = null, INetworkConnection network = null)
        {
            BackendStandIn.EnsureStarted();
            var folder = dataFolder ?? Path.Combine(Path.GetTempPath(), "misanor-test-" + Guid.NewGuid().ToString("N"));
            var work = new PendingWork();
            var setup = new HostSetup(folder, network);
            await work.Run(async () =>
            {
                setup.Initialize();
                await setup.StartAsync();
            });
            var session = new AppSession(setup, dataFolder == null, work);
            await session.Settle();
            return session;
        }

        /// <summary>
        /// Starts the program, logs in and, unless told otherwise, runs a first synchronisation.
        /// </summary>
        public static async Task<AppSession> LoggedIn(string user = Rep, string password = RepPassword, bool synchronise = true)
        {
            var session = await Start();
            Assert.IsType<DashboardViewModel>(await session.LogIn(user, password));
            if (synchronise) Assert.True(await session.Synchronise());
            return session;
        }

        /// <summary>
        /// Types the user name and password into the login screen and presses the button; returns
        /// what is shown once the login has finished.
        /// </summary>
        public async Task<IMvxViewModel> LogIn(string user, string password)
        {
            var login = Assert.IsType<LoginViewModel>(Shown);
            login.UserName = user;
            login.Password = password;
            await Do(() => login.LoginCommand.Execute(null));
            return Shown;
        }

        /// <summary>
        /// Opens a Dashboard tile by its name, as the Dashboard's button does.
        /// </summary>
        public async Task<IMvxViewModel> Open(string tile)
        {
            var dashboard = Assert.IsType<DashboardViewModel>(Shown);
            var item = dashboard.NavigationItems.Single(navigationItem => navigationItem.Name == tile);
            await Do(() => dashboard.SwitchToViewCommand.Execute(item));
            return Shown;
        }

        /// <summary>
        /// The Datenabgleich tile: the sync screen, its start button, then what the screen does
        /// when the sync has run; back to the Dashboard afterwards.
        /// </summary>
        public async Task<bool> Synchronise()
        {
            var sync = Assert.IsType<SynchronizationViewModel>(await Open("Datenabgleich"));
            await Do(async () =>
            {
                await sync.StartSync();
                await sync.FinishSync();
            });
            await Do(() => Setup.NavigationService.Close(sync));
            return sync.SyncSuccess;
        }

        /// <summary>
        /// Does what a view does (press a button, set a field) and waits until the work it started
        /// has finished, as a person waits for the screen.
        /// </summary>
        public Task Do(Action action) => Do(() =>
        {
            action();
            return Task.CompletedTask;
        });

        public async Task Do(Func<Task> action)
        {
            await _work.Run(action);
            await Settle();
        }

        /// <summary>
        /// The screen on top once it is ready, as a person waits for it: shown, the given
        /// condition met and its loading flags down. Some screens load in work that nobody awaits.
        /// </summary>
        public async Task<T> Screen<T>(Func<T, bool> ready = null) where T : class
        {
            await Until(() => Shown is T screen && (ready == null || ready(screen)) &&
                              (!(screen is BaseNavigationViewModel page) || !page.IsLoading && !page.IsMandatoryLoading));
            await Settle();
            return (T)Shown;
        }

        /// <summary>
        /// Waits until the pending work has finished; fails with what that work threw.
        /// </summary>
        public async Task Settle()
        {
            await Until(() => _work.Idle);
            if (!_work.Errors.IsEmpty) throw new AggregateException(_work.Errors);
        }

        public static async Task Until(Func<bool> condition, int seconds = 120)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                await Task.Delay(20);
            }
        }

        public void Dispose()
        {
            Resolve<IDatabaseConnectionService>().CloseConnection();
            if (_ownsFolder) Directory.Delete(Setup.DataFolder, true);
        }
    }
}
