// The platform's stand-in for 007 Application/ApplicationConfiguration: the same values, with the database files
// kept in the data folder given on the command line instead of the app's local folder.
using MisaNor.Core.Application;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Configurations;

namespace MisaNor.Host
{
    /// <summary>
    /// Database and logging settings for the app, with files stored in the host's data folder.
    /// </summary>
    public class HostConfiguration : DatabaseConfiguration, IApplicationConfiguration
    {
        public HostConfiguration(string databaseBasePath) : base(databaseBasePath)
        {
        }

        public override Severity LogSeverity => Severity.Trace;

        /// <summary>
        /// This is the main database schema version.
        /// </summary>
        public uint MainDatabaseSchemaVersion => 179;

        public bool AggregateSimilarUserIndicationsOnDashboard => true;
    }
}
