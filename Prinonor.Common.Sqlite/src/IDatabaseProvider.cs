using Prinonor.Common.Sqlite.Database;

namespace Prinonor.Common.Sqlite
{
    /// <summary>
    /// Gives access to the database connection that is open at the moment.
    /// </summary>
    public interface IDatabaseProvider
    {
        /// <summary>
        /// The main connection, or null while none is open. It changes when another database
        /// file is opened (for instance after a new login).
        /// </summary>
        SQLiteAsyncConnectionExt MainConnection { get; }
    }
}
