using SQLite;
using SQLitePCL;

namespace Prinonor.Common.Sqlite.Database
{
    /// <summary>
    /// Reads columns of the current row of a prepared statement.
    /// </summary>
    public static class StatementExtensions
    {
        public static string ColumnText16(this sqlite3_stmt stmt, int index)
        {
            return SQLite3.ColumnText16(stmt, index);
        }

        public static int ColumnInt(this sqlite3_stmt stmt, int index)
        {
            return SQLite3.ColumnInt(stmt, index);
        }
    }
}
