/*
 * Supplies app settings on top of the SQLite database configuration: the database sits in the
 * app's local folder, logging runs at trace level, and the main schema version is 179.
 */
using Windows.Storage;
using MisaNor.Core.Application;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Configurations;

namespace MisaNor.UWP.Application
{
    public class ApplicationConfiguration : DatabaseConfiguration, IApplicationConfiguration
    {
        public override string DatabaseBasePath => ApplicationData.Current.LocalFolder.Path;

        public ApplicationConfiguration(string databaseBasePath) : base(databaseBasePath)
        {
        }

        public override Severity LogSeverity => Severity.Trace;

        public uint MainDatabaseSchemaVersion => 179;

        public bool AggregateSimilarUserIndicationsOnDashboard => true;
    }
}
