/*
 * Declares writing a log line with a Severity, checking and sending log files given
 * synchronization errors and a success flag, cleaning up log files, sending the database, and
 * flushing a log buffer to file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Wrapper.Synchronizable;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Services.Logging
{
    public interface ILoggingService
    {
        Task LogToFile(Severity severity, string log);
        Task CheckAndSendLogFiles(List<SynchronizableWrapper> errors, bool syncSuccess);
        Task CleanUpLogFiles();
        Task<bool> SendDb();
        Task LogBufferToFile();
        string GetLogContent();
    }
}
