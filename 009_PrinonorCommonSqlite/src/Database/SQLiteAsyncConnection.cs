using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Prinonor.Common.Sqlite.Database
{
    /// <summary>
    /// sqlite-net's asynchronous connection with a few shortcuts.
    /// </summary>
    public class SQLiteAsyncConnection : SQLite.SQLiteAsyncConnection
    {
        /// <summary>
        /// Loads the native SQLite library once, before the first connection is made.
        /// </summary>
        static SQLiteAsyncConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        public SQLiteAsyncConnection(string databasePath) : base(databasePath)
        {
        }

        /// <summary>
        /// All rows of T's table, or only those matching the predicate when one is given.
        /// </summary>
        public Task<List<T>> GetAllAsync<T>(Expression<Func<T, bool>> predicate = null) where T : new()
        {
            var query = Table<T>();
            return predicate == null ? query.ToListAsync() : query.Where(predicate).ToListAsync();
        }

        /// <summary>
        /// The table mapping of a model type, without waiting for the connection's lock.
        /// </summary>
        public TableMapping GetMapping(Type type)
        {
            return GetConnection().GetMapping(type);
        }
    }
}
