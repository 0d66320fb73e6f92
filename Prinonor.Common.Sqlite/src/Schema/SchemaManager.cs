using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Utils;

namespace Prinonor.Common.Sqlite.Schema
{
    /// <summary>
    /// Brings a database to <see cref="TargetSchemaVersion"/>. The version reached is kept in the
    /// file itself (SQLite's user_version). A new file (version 0) gets all model tables in their
    /// current form; an older one is handed to <see cref="Migrate"/>.
    /// </summary>
    public abstract class SchemaManager : ISchemaManager
    {
        private readonly List<Type> _modelTypes;

        protected SchemaManager(SQLiteAsyncConnectionExt connection, IEnumerable<Type> modelTypes, uint targetSchemaVersion = 0)
        {
            Connection = connection;
            _modelTypes = modelTypes.ToList();
            TargetSchemaVersion = targetSchemaVersion;
        }

        protected SchemaManager(SQLiteAsyncConnectionExt connection, Assembly referenceAssembly, uint targetSchemaVersion = 0)
            : this(connection, ModelsDiscovery.Discover(referenceAssembly), targetSchemaVersion)
        {
        }

        public SQLiteAsyncConnectionExt Connection { get; }

        /// <summary>
        /// The version to reach. A subclass may lower it while migrating; the value it has when
        /// <see cref="Migrate"/> returns is the one stored.
        /// </summary>
        public uint TargetSchemaVersion { get; protected set; }

        /// <summary>
        /// Moves an existing database from currentVersion (at least 1, below the target) to the
        /// target version.
        /// </summary>
        protected virtual Task Migrate(int currentVersion)
        {
            return Task.CompletedTask;
        }

        public async Task Recreate()
        {
            foreach (var type in _modelTypes)
            {
                await Connection.DropTableAsync(Connection.GetMapping(type));
            }

            await Connection.ExecuteAsync("PRAGMA user_version = 0");
            await Apply();
        }

        /// <summary>
        /// Creates or migrates the schema as needed; a database already at (or past) the target
        /// is left alone.
        /// </summary>
        internal async Task Apply()
        {
            var currentVersion = await Connection.ExecuteScalarAsync<int>("PRAGMA user_version");

            if (currentVersion == 0)
            {
                await Connection.CreateTablesAsync(CreateFlags.None, _modelTypes.ToArray());
            }
            else if (currentVersion < TargetSchemaVersion)
            {
                await Migrate(currentVersion);
            }
            else
            {
                return;
            }

            // PRAGMA takes no parameters; the value is a number.
            await Connection.ExecuteAsync($"PRAGMA user_version = {TargetSchemaVersion}");
        }
    }
}
