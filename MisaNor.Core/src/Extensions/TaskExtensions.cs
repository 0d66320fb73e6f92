using System.IO;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Extensions
{
    public static class TaskExtensions
    {

        /// <summary>
        /// Das Common-Plugin kann derzeit wegen dem sqlite-plugin nicht hochgezogen werden. Wenn common hochgezogen wurde, dann diese Methode wieder entfernen und aus common nehmen.
        /// </summary>

        [Obsolete("Das Common-Plugin kann derzeit wegen dem sqlite-plugin nicht hochgezogen werden. Wenn common hochgezogen wurde, dann diese Methode wieder entfernen und aus common nehmen.")]

        public static void FireAndForget(this Task task,
        [CallerMemberName] string caller = "Unknown",
        [CallerLineNumber] int lineNumber = -1,
        [CallerFilePath] string path = "???")
        {
            // Tags the log message with the file, member and line where the call was made.
            string source = $"{Path.GetFileName(path)}#{caller}@{lineNumber}";

            // The continuation runs only for faulted tasks; cancelled or successful tasks are
            // ignored.
            task.ContinueWith(t => HandleTaskFailure(t, source),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private static void HandleTaskFailure(Task task, string source)
        {
            // Returning true marks every inner exception as handled, so nothing is rethrown.
            task.Exception.Handle(e =>
            {
                Logger.Error($"Task called at {source} failed: {e}");
                return true;
            });

            // Breaks into an attached debugger on every failure; this has no effect without one.
            System.Diagnostics.Debugger.Break();
        }
    }
}
