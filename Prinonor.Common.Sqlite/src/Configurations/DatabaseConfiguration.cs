using System.Collections.Generic;
using Prinonor.Common.Debugging;

namespace Prinonor.Common.Sqlite.Configurations
{
    /// <summary>
    /// Database settings; the main database is "main.db" until the map is changed.
    /// </summary>
    public class DatabaseConfiguration : IDatabaseConfiguration
    {
        public DatabaseConfiguration(string databaseBasePath)
        {
            DatabaseBasePath = databaseBasePath;
        }

        public virtual string DatabaseBasePath { get; }

        public IDictionary<string, string> LabelFilenameMap { get; } = new Dictionary<string, string> { { "MAIN", "main.db" } };

        public virtual Severity LogSeverity { get; } = Severity.Debug;
    }
}
