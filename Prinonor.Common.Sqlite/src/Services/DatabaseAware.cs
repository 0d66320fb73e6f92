using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace Prinonor.Common.Sqlite.Services
{
    /// <summary>
    /// Base of the services that use the main database. The connection is asked from the
    /// provider at each access, so a service follows when another database file is opened.
    /// </summary>
    public abstract class DatabaseAware
    {
        private readonly IDatabaseProvider _databaseProvider;

        protected DatabaseAware(IDatabaseProvider databaseProvider)
        {
            _databaseProvider = databaseProvider;
        }

        protected SQLiteAsyncConnection MainConnection => _databaseProvider.MainConnection;

        protected SQLiteConnectionWithLock SynchronousMainConnection => _databaseProvider.MainConnection.SynchronousConnection;
    }
}
