using System.Collections.Generic;
using Prinonor.Common.Debugging;

namespace Prinonor.Common.Sqlite.Configurations
{
    /// <summary>
    /// Where the database files are kept and how the database layer logs.
    /// </summary>
    public interface IDatabaseConfiguration
    {
        /// <summary>
        /// Folder that holds the database files.
        /// </summary>
        string DatabaseBasePath { get; }

        /// <summary>
        /// File name (relative to <see cref="DatabaseBasePath"/>) for each connection label;
        /// "MAIN" names the main database.
        /// </summary>
        IDictionary<string, string> LabelFilenameMap { get; }

        /// <summary>
        /// Severity of the messages the database layer logs.
        /// </summary>
        Severity LogSeverity { get; }
    }
}
