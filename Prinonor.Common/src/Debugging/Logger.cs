using System.Runtime.CompilerServices;

namespace Prinonor.Common.Debugging
{
    /// <summary>
    /// Handles a log message together with the member, line and file that wrote it.
    /// </summary>
    public delegate void LogMessageHandler(string message, Severity severity, string caller, int lineNumber, string path);

    /// <summary>
    /// The program's log: every message goes to the debug output and to each subscriber of
    /// <see cref="ReceivedLogMessage"/> (for instance a service that writes log files).
    /// </summary>
    public static class Logger
    {
        public static event LogMessageHandler ReceivedLogMessage;

        public static void Log(string message, Severity severity = Severity.Debug, [CallerMemberName] string function = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
        {
            System.Diagnostics.Debug.WriteLine($"[{severity}] {function}: {message}");
            ReceivedLogMessage?.Invoke(message, severity, function, lineNumber, path);
        }

        public static void Info(string message, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
            => Log(message, Severity.Info, member, lineNumber, path);

        public static void Debug(string message, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
            => Log(message, Severity.Debug, member, lineNumber, path);

        public static void Warning(string message, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
            => Log(message, Severity.Warning, member, lineNumber, path);

        public static void Error(string message, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
            => Log(message, Severity.Error, member, lineNumber, path);

        public static void LogError(string message, [CallerMemberName] string member = null,
            [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string path = null)
            => Log(message, Severity.Error, member, lineNumber, path);
    }
}
