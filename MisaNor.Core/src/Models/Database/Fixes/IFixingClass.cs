/*
 * Declares one database fix step, which receives its step number and maxSteps for progress. It
 * runs against either kind of SQLite connection, both of which default to null, and returns a bool
 * asynchronously.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.Models.Database.Fixes
{
    public interface IFixingClass
    {
        Task<bool> Fix(int step, int maxSteps, SQLiteAsyncConnection asyncConnection = null,
            SQLiteConnectionWithLock connectionWithLock = null);
    }
}
