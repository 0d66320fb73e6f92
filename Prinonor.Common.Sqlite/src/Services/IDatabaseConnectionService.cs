using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Schema;

namespace Prinonor.Common.Sqlite.Services
{
    /// <summary>
    /// Opens and closes the main database and keeps its schema up to date.
    /// </summary>
    public interface IDatabaseConnectionService : IDatabaseProvider
    {
        /// <summary>
        /// Opens the file the configuration names under "MAIN" and makes it the main connection.
        /// </summary>
        SQLiteAsyncConnectionExt SetupConnection();

        /// <summary>
        /// Brings the database of the schema manager to its target version and keeps the manager.
        /// </summary>
        Task ApplySchema(SchemaManager schemaManager);

        /// <summary>
        /// Closes the connection of the given label (the main one when none is given).
        /// </summary>
        void CloseConnection(string name = null);

        /// <summary>
        /// The schema manager last applied, or null.
        /// </summary>
        ISchemaManager GetSchemaManager();
    }
}
