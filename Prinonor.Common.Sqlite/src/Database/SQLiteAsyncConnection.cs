using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;

namespace Prinonor.Common.Sqlite.Database
{
    /// <summary>
    /// sqlite-net's asynchronous connection with a few shortcuts. sqlite-net loads the native
    /// SQLite library (its SourceGear.sqlite3 dependency) by itself before the first connection.
    /// </summary>
    public class SQLiteAsyncConnection : SQLite.SQLiteAsyncConnection
    {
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
        /// The table mapping of a model type, read synchronously.
        /// </summary>
        public TableMapping GetMapping(Type type)
        {
            return GetConnection().GetMapping(type);
        }
    }
}
