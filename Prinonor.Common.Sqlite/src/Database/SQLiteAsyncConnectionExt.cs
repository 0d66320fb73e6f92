using SQLite;

namespace Prinonor.Common.Sqlite.Database
{
    /// <summary>
    /// Connection that also hands out the synchronous connection under it, for statements
    /// that are run directly.
    /// </summary>
    public class SQLiteAsyncConnectionExt : SQLiteAsyncConnection
    {
        public SQLiteAsyncConnectionExt(string databasePath) : base(databasePath)
        {
        }

        /// <summary>
        /// The synchronous connection that the asynchronous calls run on (opened if needed).
        /// </summary>
        public SQLiteConnectionWithLock SynchronousConnection => GetConnection();
    }
}
