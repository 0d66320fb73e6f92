/*
 * Declares the REST wrapper contract for one synchronized item type T. It covers sending items,
 * migrating data page by page and reading the last cursor and document number, all through the
 * SQLite connections passed in.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using System.Threading.Tasks;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper
{
    /// <summary>
    /// T is covariant (out) and needs a parameterless constructor, so a wrapper for a derived type
    /// can be used where one for its base type is expected.
    /// </summary>
    public interface IBaseRestWrapper<out T> where T : new()
    {
        Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps);

        /// <summary>
        /// pageNumber defaults to -1 when no page is given.
        /// </summary>
        Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService,
            int pageNumber = -1);
        Task<string> GetLastCursor(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection);
        Task<string> GetLastDocNum(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection);
    }
}
