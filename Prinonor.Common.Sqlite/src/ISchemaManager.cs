using System.Threading.Tasks;

namespace Prinonor.Common.Sqlite
{
    /// <summary>
    /// Keeps the tables of a database at the schema version the program expects.
    /// </summary>
    public interface ISchemaManager
    {
        /// <summary>
        /// The version the database is brought to.
        /// </summary>
        uint TargetSchemaVersion { get; }

        /// <summary>
        /// Drops and recreates all model tables; their rows are lost.
        /// </summary>
        Task Recreate();
    }
}
