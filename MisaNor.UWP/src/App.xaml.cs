using Sentry;
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core;
using Windows.Storage;
using Prinonor.Common.Sqlite;
using Windows.Storage.Streams;

namespace MisaNor.UWP
{
    /// <summary>
    ///     Provides application-specific behavior to supplement the default
    ///     Application class.
    /// </summary>
    public sealed partial class App : UwpApp
    {
        /// <summary>
        ///     Initializes the singleton application object.  This is the first
        ///     line of authored code executed, and as such is the logical
        ///     equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // This runs before any other startup work, so errors raised while the core starts can
            // still be reported.
            SentrySdk.Init(o =>
            {
                o.Dsn = GlobalConstants.SentryDsn;

                // When debug is enabled, the Sentry client will emit information that can be useful
                // if you are having trouble setting up Sentry.
                o.Debug = true;

                // Example Performance Monitoring setup
                o.TracesSampleRate = 1.0;
            });

            // Hooked before base.OnLaunched starts the core app, so failures during its startup
            // reach the handler.
            Windows.UI.Xaml.Application.Current.UnhandledException += ExceptionHandler;

            base.OnLaunched(args);
        }

        // Capture the exception and send it to Sentry.
        //
        // Adding the HandleProcessCorruptedStateExceptions attribute to the method allows it to also handle
        // most harmful exceptions such as access violations. Only use it if you need to!
        [HandleProcessCorruptedStateExceptions]
        [System.Security.SecurityCritical]
        internal void ExceptionHandler(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // e.Handled is never set, so the app still terminates after this returns. That is why
            // the flush below must block.
            var ex = e.Exception;

            // With no exception object there is nothing to report, and the handler returns without
            // sending anything.
            if (ex != null)
            {
                // Mark the exception as unhandled
                ex.Data[Sentry.Protocol.Mechanism.HandledKey] = false;

                // Mark the exception as crashed the process (non-recoverable)
                ex.Data[Sentry.Protocol.Mechanism.MechanismKey] = "Application.UnhandledException";

                // The Wait below blocks this thread for at most three seconds, delaying shutdown
                // by up to that long.
                SentrySdk.CaptureException(ex);

                // Since Sentry events are transmitted asynchronously in the background, you can call SentrySdk.FlushAsync
                // when the application is about to be terminated in order to deliver captured events.
                SentrySdk.FlushAsync(TimeSpan.FromSeconds(3)).Wait();
            }
        }
    }
}
