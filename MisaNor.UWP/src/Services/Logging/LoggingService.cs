/*
 * Collects messages raised through Logger.ReceivedLogMessage, keeps a short in-memory history, and
 * buffers each enabled severity in its own queue until the queue is appended to a daily
 * per-severity .log file under the local Logs folder, in a per-district subfolder when a user is
 * set. Each newly created file first gets a header block with device and user details.
 * CheckAndSendLogFiles flushes the buffers, zips the district's log files and uploads them. It
 * deletes the originals and the stored HandledException rows only after a successful upload.
 * SendDb uploads a trimmed, zipped copy of the SQLite database, closing and reopening the database
 * connection around the copy, while failures during log writing are stored as HandledException
 * rows by HandleException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Logging;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Wrapper.Synchronizable;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Configurations;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Services;
using Prinonor.Common.Types.DeviceInfo;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using MvvmCross;
using MvvmCross.Base;
using Windows.Storage;
using MisaNor.Core;
using Windows.Storage.Streams;
using MisaNor.Core.Application;
using Prinonor.Common.Sqlite;
using WinRTXamlToolkit.IO.Extensions;

namespace MisaNor.UWP.Services.Logging
{
    /// <summary>
    /// MainConnection comes from DatabaseAware and is used here to store, read and delete
    /// HandledException rows.
    /// </summary>
    public class LoggingService : DatabaseAware, ILoggingService
    {
        private readonly IDatabaseConnectionService _dbService;
        /// <summary>
        /// If a message arrives this long after its severity's last file write, that severity's
        /// queue is flushed even when it holds fewer than BufferSize entries.
        /// </summary>
        private readonly TimeSpan _lastLogMaxDiff = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Recent formatted messages of all severities, read by GetLogContent; every access locks
        /// on the list itself because handler calls can overlap.
        /// </summary>
        private readonly List<string> _tmpLog = new List<string>();
        /// <summary>
        /// One queue per enabled severity; the key set is fixed in the constructor and decides
        /// which severities are recorded at all.
        /// </summary>
        private readonly IDictionary<Severity, ConcurrentQueue<string>> _buffer = new Dictionary<Severity, ConcurrentQueue<string>>();
        /// <summary>
        /// Time of the last flush per severity, seeded with the construction time, so the
        /// five-minute rule counts from startup until the first write.
        /// </summary>
        private readonly IDictionary<Severity, DateTime> _lastLog = new Dictionary<Severity, DateTime>();
        private readonly IExceptionService _exceptionService;
        private IUserService _userService;
        /// <summary>
        /// Taken by LogValuesToFile, so two flushes never drain queues and append at the same time.
        /// </summary>
        private readonly SemaphoreSlim _oneFileSemaphoreSlim = new SemaphoreSlim(1);
        /// <summary>
        /// Held by LogBufferToFile across its whole loop over the severities; no other method uses
        /// it.
        /// </summary>
        private readonly SemaphoreSlim _bufferSemaphoreSlim = new SemaphoreSlim(1);

        private const string Foldername = "Logs";
        private const string Postfix = "log";
        /// <summary>
        /// Queue length at which a severity is flushed straight away.
        /// </summary>
        private const int BufferSize = 100;
        /// <summary>
        /// Cap used when trimming the in-memory history in the message handler.
        /// </summary>
        public const int MaxLogHistory = 200;

        public LoggingService(IDatabaseConnectionService connectionService, IUserService userService, IExceptionService exceptionService) : base(connectionService)
        {
            _dbService = connectionService;
            _userService = userService;

            _exceptionService = exceptionService;

            // Error, Warning and Debug are always buffered; Trace and Verbose are added below only
            // as the configured verbosity allows.
            _buffer.Add(Severity.Error, new ConcurrentQueue<string>());
            _buffer.Add(Severity.Warning, new ConcurrentQueue<string>());
            _buffer.Add(Severity.Debug, new ConcurrentQueue<string>());

            _lastLog.Add(Severity.Error, DateTime.Now);
            _lastLog.Add(Severity.Warning, DateTime.Now);
            _lastLog.Add(Severity.Debug, DateTime.Now);

            // Verbose is checked inside the Trace branch, so it can be enabled only when Trace is
            // enabled too.
            if (GlobalConstants.LogVerbosity <= Severity.Trace)
            {
                _buffer.Add(Severity.Trace, new ConcurrentQueue<string>());

                _lastLog.Add(Severity.Trace, DateTime.Now);

                if (GlobalConstants.LogVerbosity <= Severity.Verbose)
                {
                    _buffer.Add(Severity.Verbose, new ConcurrentQueue<string>());

                    _lastLog.Add(Severity.Verbose, DateTime.Now);
                }
            }

            Logger.ReceivedLogMessage += LoggerOnReceivedLogMessage;
        }

        /// <summary>
        /// Writes the header block that GetFile adds to each newly created log file, one append per
        /// line. It returns without writing when the device info provider cannot be resolved or the
        /// database or user service is null. Any failure while writing is stored through
        /// HandleException rather than thrown.
        /// </summary>
        private async Task LogUserInformation(StorageFile file)
        {
            try
            {
                if (!Mvx.IoCProvider.TryResolve(out IDeviceInfoProvider deviceProvider) || _dbService == null || _userService == null)
                    return;

                var knownSchema = _dbService.GetSchemaManager();
                // Without a schema manager, the header shows the text "nicht definiert" in place
                // of a version.
                var schemaVersion = knownSchema != null ? knownSchema.TargetSchemaVersion.ToString() : "nicht definiert";

                await FileIO.AppendLinesAsync(file, new List<string> { "**********************************************************" });
                if (_userService.CurrentUser == null)
                    await FileIO.AppendLinesAsync(file, new List<string> { "***** Kein Benutzer eingeloggt" });
                else
                    await FileIO.AppendLinesAsync(file, new List<string> { $"***** Benutzer: {_userService.CurrentUser.DistrictId}" });

                Mvx.IoCProvider.TryResolve(out INetworkConnection networkProvider);
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** App-Version: {deviceProvider.Version}" });
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** Internet: {networkProvider.GetInternetConnection()}" });
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** Devicename: {deviceProvider.DeviceName}" });
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** DB-Schema: {schemaVersion}" });
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** System: {SystemTypeHelper.TypeToString(GlobalConstants.SystemType)}" });
                await FileIO.AppendLinesAsync(file, new List<string> { $"***** URL: {GlobalConstants.BaseUrl}" });
                await FileIO.AppendLinesAsync(file, new List<string> { "**********************************************************" });
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        /// <summary>
        /// Lists log files for upload or cleanup. With allLogFiles set, every file directly in Logs
        /// is added with Delete false. The current district's subfolder adds only files with the
        /// .log extension, with Delete true and RelativePath Logs\district. The result is empty
        /// when Logs does not exist, and the district part is skipped when no district id is set.
        /// </summary>
        private async Task<List<FileOptions>> GetFiles(bool allLogFiles = false)
        {
            var fileOptions = new List<FileOptions>();

            var baseDir = ApplicationData.Current.LocalFolder;
            var logFolderExists = await baseDir.ContainsFolderAsync(Foldername);
            if (!logFolderExists)
                return fileOptions;

            baseDir = await baseDir.GetFolderAsync(Foldername);

            if (allLogFiles)
            {
                var logFiles = await baseDir.GetFilesAsync();
                if (logFiles != null)
                {
                    foreach (var logFile in logFiles)
                    {
                        fileOptions.Add(new FileOptions(false, logFile, Foldername));
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(_userService?.CurrentUser?.DistrictId))
            {
                var newLoggingPath = _userService.CurrentUser.DistrictId;

                var newLoggingPathExists = await baseDir.ContainsFolderAsync(newLoggingPath);
                if (newLoggingPathExists)
                {
                    baseDir = await baseDir.GetFolderAsync(newLoggingPath);
                    var files = await baseDir.GetFilesAsync();
                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            // FileType includes the leading dot, so this matches ".log"; zips and
                            // other files in the district folder are left out.
                            if (file.FileType == $".{Postfix}")
                            {
                                fileOptions.Add(new FileOptions(true, file, $"{Foldername}\\{newLoggingPath}"));
                            }
                        }
                    }
                }
            }

            return fileOptions;
        }

        /// <summary>
        /// Flushes every enabled severity's queue in turn. The semaphore is released after the
        /// catch, so a failure still frees it; errors are stored through HandleException and echoed
        /// to the debug output.
        /// </summary>
        public async Task LogBufferToFile()
        {
            await _bufferSemaphoreSlim.WaitAsync();

            try
            {
                foreach (var severity in _buffer.Keys)
                {
                    await LogValuesToFile(severity);
                }
            }
            catch (Exception e)
            {
                HandleException(e, nameof(LogBufferToFile));
                Debug.WriteLine(e.Message);
                Debug.WriteLine(e.StackTrace);
            }

            _bufferSemaphoreSlim.Release();
        }

        /// <summary>
        /// Joins the history with a newline after each entry; an empty history yields an empty
        /// string. Taking the handler's lock keeps the list from changing during the loop.
        /// </summary>
        public string GetLogContent()
        {
            lock (_tmpLog)
            {
                var returnString = string.Empty;
                foreach (var line in _tmpLog)
                {
                    returnString += $"{line}\n";
                }

                return returnString;
            }
        }

        /// <summary>
        /// Handler for every Logger message. A message whose severity has no queue is dropped
        /// entirely, including from the history. Other messages are formatted, added to the history
        /// and queued, then flushed when the queue reaches BufferSize or five minutes have passed
        /// since that severity's last write. Because the method is async void, the sender does not
        /// wait for the flush.
        /// </summary>
        private async void LoggerOnReceivedLogMessage(string message, Severity severity, string caller, int lineNumber, string path)
        {
            if (_buffer.ContainsKey(severity))
            {
                var tmpPath = path;
                try
                {
                    // Keeps only the last backslash-separated segment, so "C:\src\Foo.cs" becomes
                    // "Foo.cs"; a null path throws in Split and the catch keeps the original
                    // value.
                    var paths = path.Split('\\', StringSplitOptions.None);
                    path = paths[paths.Length - 1];
                }
                catch (Exception e)
                {
                    path = tmpPath;
                    Debug.WriteLine(e.Message);
                }
                
                // Produces text such as "[dd.MM.yyyy HH:mm:ss]: Foo.cs->Load[42]::message"; the
                // history copy below gets an extra "[Warning] " style prefix.
                var log = $"[{DateTime.Now:dd.MM.yyyy HH:mm:ss}]: {path}->{caller}[{lineNumber}]::{message}";
                lock (_tmpLog)
                {
                    // Removes Count minus MaxLogHistory entries from the front before adding. At
                    // 200 entries nothing is removed and the list grows to 201; at 201 one entry
                    // is removed, so the history holds at most 201 entries.
                    if (_tmpLog.Count >= MaxLogHistory)
                    {
                        var difference = _tmpLog.Count - MaxLogHistory;
                        _tmpLog.RemoveRange(0, difference);
                    }

                    _tmpLog.Add($"[{severity}] {log}");
                }

                _buffer[severity].Enqueue(log);
                var bufferCount = _buffer[severity].Count;
                var lastLog = _lastLog[severity];
                var diff = DateTime.Now - lastLog;
                // Age is checked only when a message arrives, so an idle severity stays buffered
                // until its next message or an explicit LogBufferToFile. Example: with 99 entries
                // queued, the 100th message triggers a flush.
                if (diff >= _lastLogMaxDiff || bufferCount >= BufferSize)
                {
                    await LogValuesToFile(severity);
                }
            }
        }

        /// <summary>
        /// Drains the severity's queue into one list and appends it to today's file for that
        /// severity. If GetFile returns null, nothing is dequeued and the entries stay buffered.
        /// The loop runs until TryDequeue fails, so messages enqueued during the drain are taken
        /// too. Whitespace-only entries are dropped.
        /// </summary>
        private async Task LogValuesToFile(Severity severity)
        {
            await _oneFileSemaphoreSlim.WaitAsync();

            try
            {
                var file = await GetFile(severity);
                if (file != null)
                {
                    var lines = new List<string>();
                    var isEmpty = false;

                    while (!isEmpty)
                    {
                        var value = string.Empty;
                        isEmpty = !_buffer[severity].TryDequeue(out value);
                        if (!isEmpty && !string.IsNullOrWhiteSpace(value))
                            lines.Add(value);
                    }

                    // The timestamp is set before the append, so a failed write still restarts the
                    // five-minute window, and the drained lines are not put back in the queue.
                    _lastLog[severity] = DateTime.Now;
                    await FileIO.AppendLinesAsync(file, lines);
                }
            }
            catch (Exception e)
            {
                HandleException(e, nameof(LogValuesToFile));
            }

            _oneFileSemaphoreSlim.Release();
        }

        /// <summary>
        /// Appends one line directly to the severity's file, bypassing the queue and
        /// _oneFileSemaphoreSlim; failures go to HandleException.
        /// </summary>
        public async Task LogToFile(Severity severity, string log)
        {
            try
            {
                var file = await GetFile(severity);
                if (file != null)
                {
                    await FileIO.AppendLinesAsync(file, new List<string> { log });
                }
            }
            catch (Exception e)
            {
                HandleException(e, nameof(LogToFile));
            }
        }

        /// <summary>
        /// Uploads the district's log files after a sync when there is something to report, and
        /// returns at once in Debug builds. When syncSuccess is true, it also returns when there
        /// are neither failed objects nor stored HandledException rows; when it is false, it always
        /// goes on. It then needs a resolvable, connected network, flushes all buffers, zips copies
        /// of the .log files and uploads the zip to "applogs".
        /// </summary>
        public async Task CheckAndSendLogFiles(List<SynchronizableWrapper> errors, bool syncSuccess)
        {
            List<HandledException> newExceptions;

            if (GlobalConstants.DebugOrRelease == DebugRelease.Debug)
            {
                $"In der Debug-Version werden keine LogFiles gesendet.".ForAll();
                return;
            }

            // These rows are read first so the same rows can be deleted at the end after a
            // successful upload; rows added after this read are kept.
            newExceptions = await MainConnection.Table<HandledException>().ToListAsync();

            if (syncSuccess)
            {
                if ((errors == null || !errors.Any()) && !newExceptions.Any())
                {
                    "CheckAndSendLogFiles::Es liegen keine Fehler vor".ForAll();
                    return;
                }
            }

            if (newExceptions.Any())
            {
                $"CheckAndSendLogFiles::Es liegen {newExceptions.Count} Exceptions vor.".ForAll();
                foreach (var exception in newExceptions)
                {
                    $"CheckAndSendLogFiles::[{exception.Type}] Id={exception.Id}; Message={exception.Message}; Date={exception.ExceptionDate}".ForAll();
                }
            }

            if (errors != null && errors.Any())
            {
                $"CheckAndSendLogFiles::Es liegen {errors.Count} fehlerhafte Objekte vor.".ForAll();
                foreach (var error in errors)
                {
                    $"CheckAndSendLogFiles::[{error.ModelType}] Id={error.Id}; ErrorMessage={error.ErrorMessage}".ForAll();
                }
            }

            if (!Mvx.IoCProvider.TryResolve(out INetworkConnection networkConnection))
            {
                "CheckAndSendLogFiles::Kann NetworkConnection nicht auflösen".ForAll();
                return;
            }

            if (!networkConnection.IsConnectedToNetwork())
            {
                "CheckAndSendLogFiles::Nicht mit dem Internet verbunden!!".ForAll();
                return;
            }

            await LogBufferToFile();

            var uploadService = Mvx.IoCProvider.Resolve<IUploadService>();
            var fileOptions = await GetFiles();
            // move is false, so the originals stay in place until the deletion below. ZipFiles
            // returns null for an empty list, which ends the method here.
            var zip = await ZipFiles(fileOptions, null, true, false);

            if (zip == null)
            {
                Logger.Log("Zip == null", Severity.Warning);
                return;
            }

            // The returned flag counts as success: false leaves the log files and exception rows
            // in place for a later attempt.
            var sendError = await uploadService.UploadFile(zip.File.Name, zip.RelativePath, "applogs");

            try
            {
                // The zip is removed whether or not the upload succeeded.
                await zip.File.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            if (!sendError)
            {
                Logger.Log("Zip konnte nicht gesendet werden", Severity.Error);
                return;
            }

            // Only entries with Delete set are removed; from GetFiles() that is every district
            // .log file that was zipped.
            foreach (var fileOption in fileOptions)
            {
                try
                {
                    if (fileOption.Delete)
                        await fileOption.File.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }

            if (newExceptions.Any())
                await MainConnection.DeleteItems(newExceptions, false, true);
        }

        /// <summary>
        /// Deletes log files created before today minus GlobalConstants.LogDays. Example: with
        /// LogDays 7 and today the 15th, the boundary is the 8th, so a file created on the 7th is
        /// deleted and one created on the 8th is kept. This covers files directly in Logs and the
        /// district's .log files; the first failure ends the loop and is logged.
        /// </summary>
        public async Task CleanUpLogFiles()
        {
            try
            {
                var fileOptions = await GetFiles(true);
                var cleanBoundary = DateTime.Now.Date.AddDays(-GlobalConstants.LogDays);

                foreach (var fileOption in fileOptions)
                {
                    var creationDate = fileOption.File.DateCreated.Date;
                    if (creationDate.CompareTo(cleanBoundary) < 0)
                    {
                        await fileOption.File.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }
        }

        /// <summary>
        /// Copies or moves the files into a staging folder, zips that folder and returns the zip
        /// with Delete true. The zip is placed in Logs\district when useLogFolder is set, otherwise
        /// in the local folder root, and its default name is district_yyyyMMdd.zip. It returns null
        /// for a null or empty list and on any failure, such as no current user or a missing
        /// district folder.
        /// </summary>
        private async Task<FileOptions> ZipFiles(IReadOnlyCollection<FileOptions> files, string zipFilename = null, bool useLogFolder = true, bool move = true)
        {
            if (files != null && files.Any())
            {
                try
                {
                    var districtId = _userService.CurrentUser.DistrictId;

                    var local = useLogFolder
                        ? await (await ApplicationData.Current.LocalFolder.GetFolderAsync(Foldername)).GetFolderAsync(districtId)
                        : ApplicationData.Current.LocalFolder;

                    zipFilename = zipFilename ?? $"{districtId}_{DateTime.Now:yyyyMMdd}.zip";

                    var newFiles = files.Select(f => f.File);

                    // The staging folder takes the zip name without ".zip" and replaces any
                    // existing folder of that name, so leftovers from an earlier run do not end up
                    // in the archive.
                    var target = await local.CreateFolderAsync(zipFilename.Replace(".zip", ""),
                        CreationCollisionOption.ReplaceExisting);

                    foreach (var newFile in newFiles)
                    {
                        if (move)
                        {
                            await newFile.MoveAsync(target);
                        }
                        else
                        {
                            await newFile.CopyAsync(target);
                        }
                    }

                    try
                    {
                        // GetFileAsync throws when the file does not exist, and the empty catch
                        // treats a missing old zip as normal. Removing an existing zip here lets
                        // CreateFromDirectory write a new file of the same name.
                        var oldZip = await local.GetFileAsync(zipFilename);
                        if (oldZip != null)
                        {
                            await oldZip.DeleteAsync(StorageDeleteOption.PermanentDelete);
                        }
                    }
                    catch
                    {
                    }

                    // includeBaseDirectory is false, so the files sit at the archive root rather
                    // than under the staging folder's name.
                    ZipFile.CreateFromDirectory(target.Path, Path.Combine(local.Path, zipFilename),
                        CompressionLevel.Optimal, false);

                    var zip = await local.GetFileAsync(zipFilename);
                    // Deleting the staging folder also removes moved files, which is how SendDb's
                    // backup copy disappears after zipping.
                    await target.DeleteAsync(StorageDeleteOption.PermanentDelete);

                    // Matches where the zip was created, since callers pass it to the upload as
                    // the file's folder.
                    var relativePath = useLogFolder ? $"{Foldername}\\{districtId}" : string.Empty;

                    return new FileOptions(true, zip, relativePath);
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns today's file for the severity, creating the Logs folder, the district subfolder
        /// and the file as needed. Example: district A7 and severity Error give
        /// "A7_yyMMdd-Error.log" in Logs\A7; without a user the name is "yyMMdd-Error.log" in Logs.
        /// A user with a blank district id gets the prefix but no subfolder. The file's existence
        /// is checked before it is opened, so only a newly created file gets the header.
        /// </summary>
        private async Task<StorageFile> GetFile(Severity severity)
        {
            var filename = $"{DateTime.Now:yyMMdd}-{severity}.{Postfix}";
            if (_userService?.CurrentUser != null)
            {
                filename = $"{_userService.CurrentUser.DistrictId}_{DateTime.Now:yyMMdd}-{severity}.{Postfix}";
            }

            var baseDir = ApplicationData.Current.LocalFolder;

            try
            {
                baseDir = await baseDir.CreateFolderAsync(Foldername, CreationCollisionOption.OpenIfExists);
            }
            catch (Exception w)
            {
                Debug.WriteLine("Folder {0} exists!", Foldername);
            }

            if (!string.IsNullOrWhiteSpace(_userService?.CurrentUser?.DistrictId))
            {
                var districtId = _userService.CurrentUser.DistrictId;

                try
                {
                    baseDir = await baseDir.CreateFolderAsync(districtId, CreationCollisionOption.OpenIfExists);
                }
                catch (Exception)
                {
                    Debug.WriteLine("Folder {0} exists!", districtId);
                }
            }

            var containsFile = await baseDir.ContainsFileAsync(filename);
            var file = await baseDir.CreateFileAsync(filename, CreationCollisionOption.OpenIfExists);
            if (!containsFile)
            {
                await LogUserInformation(file);
            }

            return file;
        }

        /// <summary>
        /// Stores the exception as a HandledException row with the district id, type name, calling
        /// member and message, for CheckAndSendLogFiles to report and later delete.
        /// CallerMemberName supplies the calling method's name when none is passed. As async void,
        /// callers cannot await the database write or see it fail.
        /// </summary>
        private async void HandleException(Exception exception, [CallerMemberName] string caller = null)
        {
            var districtId = _userService?.CurrentUser?.DistrictId ?? string.Empty;
            var handledException = new HandledException(districtId, exception.GetType().FullName,
                caller, exception.Message, exception.StackTrace);

            await MainConnection.UpdateItem(handledException, false, false, true, false);

            Debug.WriteLine(exception.Message);
            Debug.WriteLine(exception.StackTrace);
        }

        /// <summary>
        /// Uploads a zipped copy of the current district's database and returns whether the upload
        /// reported success. The connection is closed and the file copied to district_backup.db;
        /// the MAIN label is mapped to the copy so that article_sales_statistic can be cleared and
        /// vacuumed, then mapped back. The copy is zipped into district_upload.zip in the local
        /// folder, the connection is reopened, and the zip is uploaded to "applogs/db" and then
        /// deleted. Any exception caught is passed to IExceptionService when that service resolves.
        /// </summary>
        public async Task<bool> SendDb()
        {
            var success = true;
            // Set from the moment the connection is closed until it is reopened; the check after
            // the outer catch reopens the connection when an exception cut the sequence short.
            var proceed = false;
            HandledException exception = null;

            try
            {
                var errorMessage = string.Empty;

                var districtId = _userService.CurrentUser.DistrictId;
                var localFolder = ApplicationData.Current.LocalFolder;
                var dbFilename = $"{districtId}.db";
                var dbBackupFile = $"{districtId}_backup.db";

                var containsOldFile = await localFolder.ContainsFileAsync(dbFilename);
                if (!containsOldFile)
                {
                    Logger.Log($"Datenbank [{dbFilename}] nicht vorhanden", Severity.Warning);
                    return false;
                }

                Logger.Log($"Hole Datenbank:{dbFilename}");
                var oldFile = await localFolder.GetFileAsync(dbFilename);
                var basicProps = await oldFile.GetBasicPropertiesAsync();
                // Bytes divided by one million, so 2,500,000 bytes are logged as 2.5 MB.
                var mbSize = ((double)basicProps.Size) / 1000000;
                Logger.Log($"Datenbankgröße = {mbSize} MB");

                SQLiteAsyncConnectionExt dbAsyncConnection = null;
                Logger.Log("Schließe DB-Verbindung");
                _dbService.CloseConnection();
                proceed = true;
                Logger.Log("Kopiere Datenbank");
                var newFile = await oldFile.CopyAsync(localFolder, dbBackupFile, NameCollisionOption.ReplaceExisting);

                if (Mvx.IoCProvider.TryResolve(out IApplicationConfiguration configuration))
                {
                    Logger.Log($"Verbinde mit kopierter Datenbank");
                    var dbConfig = configuration as DatabaseConfiguration;
                    // Mapped to the backup before SetupConnection, and back to the original name
                    // after the cleanup, whether or not the cleanup threw.
                    dbConfig.LabelFilenameMap["MAIN"] = dbBackupFile;
                    try
                    {
                        dbAsyncConnection = _dbService.SetupConnection();
                        Logger.Log("Lösche SalesStatistics");
                        await dbAsyncConnection.ExecuteAsync("delete from article_sales_statistic");
                        Logger.Log("Führe vacuum aus");
                        // SQLite's vacuum rebuilds the file and releases the space freed by the
                        // delete, making the zipped copy smaller.
                        await dbAsyncConnection.ExecuteAsync("vacuum");
                        Logger.Log("Schließe Verbindung mit kopierter Datenbank");
                        _dbService.CloseConnection();
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e.Message, Severity.Warning);
                        Logger.Log(e.StackTrace, Severity.Warning);
                    }

                    Logger.Log($"Setze alten DB-Namen {dbFilename}");
                    dbConfig.LabelFilenameMap["MAIN"] = dbFilename;
                }

                Logger.Log("Zippe Datenbank");
                var newFileOption = new FileOptions(true, newFile, string.Empty);
                // move defaults to true, so the backup file is moved into the staging folder and
                // removed with it. With useLogFolder false, the zip goes to the local folder root
                // and RelativePath is empty.
                var zip = await ZipFiles(new List<FileOptions> { newFileOption },
                                         $"{districtId}_upload.zip", false);

                if (zip == null)
                {
                    Logger.Log("Lösche Backupfile");
                    try
                    {
                        await newFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                    catch (Exception e)
                    {
                        Logger.Log($"Fehler beim Löschen von newFile:{e.Message}");
                        Logger.Log(e.Message, Severity.Error);
                        Logger.Log(e.StackTrace, Severity.Error);
                    }

                    errorMessage = "ZIP == null";
                    Logger.Log(errorMessage, Severity.Warning);
                    // Throwing jumps to the outer catch with proceed still true, so the connection
                    // is reopened afterwards.
                    throw new Exception(errorMessage);
                }

                var zipFile = await zip.File.GetBasicPropertiesAsync();
                mbSize = ((double)zipFile.Size) / 1000000;
                Logger.Log($"Zip-Size={mbSize} MB");

                Logger.Log($"Sende Datenbank");

                try
                {
                    // The connection is reopened before the upload, and clearing proceed stops the
                    // final check from opening it a second time.
                    _dbService.SetupConnection();
                    proceed = false;

                    var uploadService = Mvx.IoCProvider.Resolve<IUploadService>();
                    var sendError = await uploadService.UploadFile(zip.File.Name, zip.RelativePath, "applogs/db");
                    // A false result from UploadFile counts as failure, as in
                    // CheckAndSendLogFiles.
                    success = sendError;
                }
                catch (Exception e)
                {
                    Logger.Log(e.Message, Severity.Trace);
                    success = false;
                    exception = new HandledException
                    {
                        ExceptionDate = DateTime.Now,
                        Message = e.Message,
                        Source = e.Source,
                        Stacktrace = e.StackTrace,
                        Type = e.GetType().FullName
                    };
                }

                Logger.Log("Lösche ZipFile");
                try
                {
                    await zip.File.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
                catch (Exception e)
                {
                    Logger.Log($"Fehler beim Löschen von zipFile:{e.Message}");
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }
            catch (Exception e)
            {
                success = false;
                exception = new HandledException
                {
                    ExceptionDate = DateTime.Now,
                    Message = e.Message,
                    Source = e.Source,
                    Stacktrace = e.StackTrace,
                    Type = e.GetType().FullName
                };
            }

            if (proceed)
            {
                _dbService.SetupConnection();
            }

            if (exception != null && Mvx.IoCProvider.TryResolve(out IExceptionService exceptionService))
            {
                await exceptionService.HandleException(exception);
            }

            return success;
        }

        /// <summary>
        /// Pairs a file with whether it may be deleted after a successful upload and the folder
        /// path, relative to the local folder, that is sent with it to the upload service.
        /// </summary>
        private class FileOptions
        {
            public StorageFile File { get; set; }

            public bool Delete { get; set; }

            public string RelativePath { get; set; }

            public FileOptions(bool delete, StorageFile file, string relativePath)
            {
                Delete = delete;
                File = file;
                RelativePath = relativePath;
            }
        }
    }
}
