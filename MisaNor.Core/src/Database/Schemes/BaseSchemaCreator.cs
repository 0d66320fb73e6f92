/*
 * Base class for one schema version's migration step. It gives subclasses helpers to drop and
 * recreate, empty or reset tables, and to queue a reload synchronization entry. Subclasses list
 * the table types they want in NeedsToTouchTables, and the schema manager copies the ones this
 * step may change into EffectiveTables. ResetDocNums, RemoveData, RecreateTable and CreateTable
 * act only on those tables unless forced. Every helper logs an exception, calls the optional
 * fallback and rethrows, so the manager's transaction rolls back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Schema;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.Database.Schemes
{
    public abstract class BaseSchemaCreator
    {
        /// <summary>
        /// Performs this version's changes on the connection; returning false makes the manager
        /// roll the whole batch back.
        /// </summary>
        public abstract Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null);
        
        /// <summary>
        /// Set by the manager just before CreateScheme; while it is unset, SendEvent publishes
        /// nothing.
        /// </summary>
        public PrineroSchemaManager SchemaManager { get; set; }

        /// <summary>
        /// When true, the step gets every table it names, even tables a newer version already
        /// claimed.
        /// </summary>
        public bool IsMandatory { get; protected set; }

        public List<Type> NeedsToTouchTables { get; protected set; } 

        /// <summary>
        /// Starts empty and is filled by the manager from NeedsToTouchTables before CreateScheme
        /// runs.
        /// </summary>
        public List<Type> EffectiveTables { get; set; }

        protected BaseSchemaCreator()
        {
            this.NeedsToTouchTables = new List<Type>();
            this.EffectiveTables = new List<Type>();
            this.IsMandatory = false;
        }

        /// <summary>
        /// Clears DocNum on every row of T and writes the rows back, but only if T is effective or
        /// force is set, and only if its table exists; otherwise nothing happens. With
        /// createUserMessage set, a reload synchronization entry is queued afterwards.
        /// </summary>
        protected async Task ResetDocNums<T>(SQLiteAsyncConnectionExt connection, bool createUserMessage = false, bool force = false, Action fallback = null) where T : class, ISynchronizable, new()
        {
            try
            {
                if ((force || EffectiveTables.Contains(typeof(T))) && TableExists<T>(connection))
                {
                    var data = await connection.GetTable<T>(null, false, true);
                    foreach (var item in data)
                    {
                        item.DocNum = null;
                    }

                    await connection.UpdateItems(data, false, false, true, false);

                    if (createUserMessage)
                    {
                        await this.CreateUserMessage(connection, fallback);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                fallback?.Invoke();
                throw e;
            }
        }

        protected async Task RemoveData<T>(SQLiteAsyncConnectionExt connection, bool createUserMessage = true, bool force = false, Action fallback = null) where T : class, new()
        {
            try
            {
                if ((force || EffectiveTables.Contains(typeof(T))) && TableExists<T>(connection))
                {
                    // Without force, synchronizable rows are deleted selectively: a row with a
                    // non-blank DocNum and a blank SyncError is removed, while a row without
                    // DocNum, or with a sync error, stays. Force, or a T that is not
                    // synchronizable, empties the whole table.
                    if (!force && typeof(T).GetInterfaces().Contains(typeof(ISynchronizable)))
                    {
                        var data = await connection.GetTable<T>(null, false, true);
                        data = data.Where(item => !string.IsNullOrWhiteSpace(((ISynchronizable)item).DocNum) && string.IsNullOrWhiteSpace(((ISynchronizable)item).SyncError)).ToList();
                        await connection.DeleteItems(data, false, true);
                    }
                    
                    else
                    {
                        await connection.DeleteAllAsync<T>();
                    }

                    // Defaults to true in this method, so removing data queues a reload entry
                    // unless the caller opts out.
                    if (createUserMessage)
                    {
                        await this.CreateUserMessage(connection, fallback);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                fallback?.Invoke();
                throw e;
            }
        }

        /// <summary>
        /// Adds a Synchronization row in Reload state unless the newest row (highest Id) is already
        /// in Reload, so repeated calls in a row add only one. An empty table counts as Finished,
        /// so a row is added.
        /// </summary>
        protected async Task CreateUserMessage(SQLiteAsyncConnectionExt connection, Action fallback = null)
        {
            try
            {
                var map = connection.GetMapping(typeof(Synchronization));
                var sql = $"SELECT * FROM {map.TableName} WHERE Id=(SELECT MAX(Id) FROM {map.TableName})";
                var syncs = await connection.QueryAsync<Synchronization>(string.Format(sql, System.Array.Empty<object>()));
                var lastSync = syncs.LastOrDefault();
                var lastSyncState = lastSync?.State ?? SynchronizationState.Finished;

                if (lastSyncState == SynchronizationState.Reload)
                {
                    Logger.Log("Der letzte SyncState ist schon Reload. Es wird kein neuer angelegt");
                    return;
                }

                // The new row spans one second starting now and carries the Unkown error code.
                var sync = new Synchronization()
                {
                    StartDate = DateTime.UtcNow,
                    EndDate = DateTime.UtcNow.AddSeconds(1),
                    ErrorCode = SynchronizationError.Unkown,
                    State = SynchronizationState.Reload
                };

                await connection.UpdateItem(sync);
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                fallback?.Invoke();
                throw e;
            }
        }

        /// <summary>
        /// Drops and recreates T's table from the current mapping. The old rows are loaded first
        /// and inserted again when reuseOldData is true. A T that is not effective is left alone
        /// and counts as success; otherwise the result is whether the table exists afterwards.
        /// </summary>
        protected async Task<bool> RecreateTable<T>(SQLiteAsyncConnectionExt connection, bool reuseOldData = true, Action fallback = null) where T : class, new()
        {
            if (!this.EffectiveTables.Contains(typeof(T))) return true;

            var success = true;

            try
            {
                List<T> content = null;
                if (TableExists<T>(connection))
                {
                    content = await DropTable<T>(connection, reuseOldData);
                }

                success = await CreateTable<T>(connection);

                if (reuseOldData && content != null && content.Any()) await connection.InsertAllAsync(content);
                
            }
            catch (Exception e)
            {
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
                Debugger.Break();
                success = false;
                fallback?.Invoke();
                throw e;
            }

            return success;
        }
        /// <summary>
        /// Uses the name from the [Table] attribute if present, else the class name, and looks it
        /// up in sqlite_master with a parameterized query on the synchronous connection.
        /// </summary>
        private  bool TableExists<T>(SQLiteAsyncConnectionExt connection) where T:class
        {
            var map = typeof(T).Name;

            var tableAttribute = typeof(T).GetTypeInfo().GetCustomAttribute<SQLite.TableAttribute>();

            if (tableAttribute != null)
            {
                map = tableAttribute.Name;
            }

            var cmd = connection.SynchronousConnection.CreateCommand("SELECT name FROM sqlite_master WHERE type='table' AND name=?", map);

            return cmd.ExecuteScalar<string>() != null;
        }

        /// <summary>
        /// Returns the table's rows before dropping it, or an empty list if the table is missing or
        /// loadContent is false; unlike the other table helpers, it ignores EffectiveTables.
        /// </summary>
        protected async Task<List<T>> DropTable<T>(SQLiteAsyncConnectionExt connection, bool loadContent= true) where T : class, new()
        {
            var content = new List<T>();

            if (TableExists<T>(connection))
            {
                if (loadContent) content = await connection.GetTable<T>(null, false, true);
                await connection.DropTableAsync<T>();
            }

             return content;

        }

        /// <summary>
        /// Returns false for a type that is not effective without touching the database; otherwise
        /// it creates the table if missing and reports whether it exists afterwards.
        /// </summary>
        protected async Task<bool> CreateTable<T>(SQLiteAsyncConnectionExt connection) where T : class, new()
        {
            if (!this.EffectiveTables.Contains(typeof(T)))
            {
                return false;
            }

            if (TableExists<T>(connection) == false)
            {
                await connection.CreateTableAsync<T>();
            }

            return TableExists<T>(connection);
        }

        /// <summary>
        /// Logs the step and forwards it to the manager as a sub-step.
        /// </summary>
        protected void SendEvent(uint step, uint maxSteps, bool success = true)
        {
            Logger.Info($"step={step}; maxSteps={maxSteps}; success={success}");
            this.SchemaManager?.SendEvent(step, maxSteps, success, true);
        }
    }
}
