using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Configurations;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Schema;

namespace Prinonor.Common.Sqlite.Services
{
    /// <summary>
    /// Opens the database files named by the configuration. The file name is read from the
    /// configuration at each <see cref="SetupConnection"/>, so changing the map changes the file
    /// opened next.
    /// </summary>
    public class DatabaseConnectionService : IDatabaseConnectionService
    {
        private const string MainLabel = "MAIN";

        private readonly IDatabaseConfiguration _configuration;
        private readonly IDictionary<string, SQLiteAsyncConnectionExt> _connections = new Dictionary<string, SQLiteAsyncConnectionExt>();
        private SchemaManager _schemaManager;

        public DatabaseConnectionService(IDatabaseConfiguration configuration)
        {
            _configuration = configuration;
        }

        public SQLiteAsyncConnectionExt MainConnection => _connections.TryGetValue(MainLabel, out var connection) ? connection : null;

        public SQLiteAsyncConnectionExt SetupConnection()
        {
            Directory.CreateDirectory(_configuration.DatabaseBasePath);
            var path = Path.Combine(_configuration.DatabaseBasePath, _configuration.LabelFilenameMap[MainLabel]);

            Logger.Log($"Opening database {path}", _configuration.LogSeverity);
            var connection = new SQLiteAsyncConnectionExt(path);
            // Opens the file now, so that a path that cannot be opened fails here.
            connection.GetConnection();
            // The app's SQL writes text values in double quotes (CustomerId in ("…")), which the
            // UWP's SQLite read as strings; the SQLite here does so only when told.
            SQLitePCL.raw.sqlite3_db_config(connection.GetConnection().Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 1, out _);
            _connections[MainLabel] = connection;

            return connection;
        }

        public async Task ApplySchema(SchemaManager schemaManager)
        {
            await schemaManager.Apply();
            _schemaManager = schemaManager;
            Logger.Log($"Database schema version {schemaManager.TargetSchemaVersion}", _configuration.LogSeverity);
        }

        public void CloseConnection(string name = null)
        {
            var label = name ?? MainLabel;
            if (!_connections.TryGetValue(label, out var connection))
            {
                return;
            }

            _connections.Remove(label);
            // Waits, so that the file is released when this returns (callers copy it right after).
            connection.CloseAsync().GetAwaiter().GetResult();
            Logger.Log($"Closed database {label}", _configuration.LogSeverity);
        }

        public ISchemaManager GetSchemaManager()
        {
            return _schemaManager;
        }
    }
}
