using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using MisaNor.Core.Models.Synchronization;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper
{
    /// <summary>
    /// Base for paged sync wrappers of item type T; the paging properties below hold the paging
    /// data returned by the server, and the helpers turn it into progress steps and sync cursors.
    /// </summary>
    public abstract class BaseRestWrapper<T> : IBaseRestWrapper<T>, IPaginable where T : new()
    {

        /// <summary>
        /// Hier werden alle lokalen Daten verschickt und abgeglichen
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="synchronizationService"></param>
        /// <param name="step">Abarbeitungsfortschritt für ProgressNotification-Step</param>
        /// <param name="maxSteps">Anzahl der abzuarbeitenden Objekte insgesamt - Abarbeitungsfortschritt für ProgressNotification</param>
        /// <returns></returns>
        public virtual Task<bool> SendItems(SQLiteAsyncConnection connection,
                                             ISynchronizationService synchronizationService,
                                             int step,
                                             int maxSteps) => Task.FromResult(true);

        /// <summary>
        /// Hier werden alle Daten ins lokale Model übertragen
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="synchronizationService"></param>
        /// <param name="pageNumber">Angeforderte Seitennummer (optional, für redundante Synchronisierung von die Seite herum)</param>
        /// <returns></returns>
        public virtual Task<bool> Migrate(SQLiteAsyncConnection connection,
                                           ISynchronizationService synchronizationService,
                                           int pageNumber = -1) => Task.FromResult(true);


        public Type Type => GetType();

        // Paging

        public int TotalNumber { get; set; }

        public string NextPage { get; set; }

        public string PrevPage { get; set; }

        public int? PageNumber { get; set; }

        public int? NumPages { get; set; }

        /// <summary>
        /// Gesamtzahl aller Datensätze am Server.
        /// </summary>
        public int? ResultCount { get; set; }

        public int? PageCount { get; set; }

        public int? TotalPages { get; set; }

        public int? ResultPages { get; set; }

        #region Synchronization Helper

        /// <returns>The local count.</returns>
        /// <param name="synchronConnection">Connection to local Db</param>
        /// <typeparam name="TClass">Typ</typeparam>
        protected int GetLocalCount<TClass>(SQLiteConnectionWithLock synchronConnection) where TClass : class
        {
            // The table name comes from the SQLite-net mapping of TClass, so a renamed table via
            // attribute is still counted correctly.
            var mapping = synchronConnection.GetMapping(typeof(TClass));

            string sql = "SELECT COUNT(*) FROM " + mapping.TableName;
            var stmt = SQLite3.Prepare2(synchronConnection.Handle, sql);
            var countValue = 0;
            // COUNT(*) returns exactly one row; the loop keeps the last value read and leaves 0 if
            // no row comes back.
            while (SQLite3.Step(stmt) == SQLite3.Result.Row)
            {
                countValue = SQLite3.ColumnInt(stmt, 0);
            }
            // The prepared statement must be finalized on every path that reaches here, or the
            // native handle stays open.
            SQLite3.Finalize(stmt);
            return countValue;
        }

        /// <summary>
        /// Returns the zero-based index of the first item on the current page, used as the starting
        /// progress step; -1 means no page is known.
        /// </summary>
        protected int GetFirstStep(int pageNumber, int? pageEntries = null)
        {
            // Without a server PageCount, or when the caller passes its own page size, the step is
            // computed from the page number alone.
            if (PageCount == null || pageEntries != null)
            {
                // A positive PageNumber from the server overrides the requested page. Example:
                // page 3 with 50 entries per page gives 50 * (3 - 1) = 100.
                pageNumber = PageNumber > 0 ? (int)PageNumber : pageNumber;
                return pageNumber <= 0
                    ? -1
                    : (pageEntries ?? GlobalConstants.PageEntries) * (pageNumber - 1);
            }

            // With a PageCount, the running element total kept per wrapper type is returned and
            // then advanced by this page's count, so each call moves the offset forward.
            int currentElements = PagingHelper.GetCurrentElements(Type);
            PagingHelper.SetCurrentElements(Type, currentElements + (int)PageCount);
            return currentElements;
        }
        
        /// <summary>
        /// Gesamtzahl aller Datensätze am Server.
        /// Da die ResultCount (siehe Endpoints) unzuverlässig ist, wird ermittelt,
        /// ob diese >0 ist, sonst wird TotalNumber (siehe PageableWrapper) verwendet.
        /// (2021.04.16)
        /// </summary>
        /// <returns>The act result count.</returns>
        protected int GetActResultCount()
        {
            // Without a ResultCount only TotalNumber is available.
            if (ResultCount == null) return TotalNumber;
            // The first positive count per type is cached, so later pages reuse it instead of a
            // possibly different server value.
            var actResultCount = PagingHelper.GetActResultCount(Type);
            if (actResultCount <= 0)
            {
                actResultCount = ResultCount ?? TotalNumber;
                PagingHelper.SetActResultCount(Type, actResultCount);
            }
            // The larger of the cached count and TotalNumber is used, so the total is never below
            // TotalNumber.
            return Math.Max(actResultCount, TotalNumber);
        }

        /// <returns>The local sync date by name.</returns>
        /// <param name="connection">Db connection</param>
        /// <param name="synchronConnection">Connection to local Db</param>
        /// <param name="propertyName">Name of property</param>
        /// <typeparam name="TClass">Typ</typeparam>
        private async Task<string> GetLastByName<TClass>(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection, string propertyName) where TClass : new()
        {
            string result = null;
            try
            {
                // Only ISynchronizable types carry DocNum and Cursor; any other type yields null
                // without querying.
                if (!typeof(TClass).GetInterfaces().Contains(typeof(ISynchronizable)))
                {
                    return null;
                }
                var map = synchronConnection.GetMapping(typeof(TClass));

                // Column and table names are spliced into the SQL text, so propertyName must be an
                // existing column name. Ties on the maximum return several rows.
                string sql = $"SELECT * FROM {map.TableName} WHERE {propertyName}=(SELECT MAX({propertyName}) FROM {map.TableName})";
                var syncs = await connection.QueryAsync<TClass>(string.Format(sql));

                // Of the rows holding the maximum, the last one is taken; an empty table gives
                // null.
                var lastSync = (ISynchronizable) syncs.LastOrDefault();

                // Any name other than "DocNum" reads the Cursor.
                result = propertyName == "DocNum" ? lastSync?.DocNum : lastSync?.Cursor;
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers get null both on failure and when
                // nothing was synced yet.
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);
            }

            return result;
        }

        /// <returns>The local sync date.</returns>
        /// <param name="connection">Db connection</param>
        /// <param name="synchronConnection">Connection to local Db</param>
        /// <typeparam name="TClass">Typ</typeparam>
        protected Task<string> GetLastCursor<TClass>(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection) where TClass : new()
        {
            return GetLastByName<TClass>(connection, synchronConnection, "Cursor");
        }

        /// <returns>The local sync date.</returns>
        /// <param name="connection">Db connection</param>
        /// <param name="synchronConnection">Connection to local Db</param>
        public virtual Task<string> GetLastCursor(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            return GetLastCursor<T>(connection, synchronConnection);
        }

        /// <returns>The local sync date.</returns>
        /// <param name="connection">Db connection</param>
        /// <param name="synchronConnection">Connection to local Db</param>
        protected Task<string> GetLastDocNum<TClass>(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection) where TClass : new()
        {
            return GetLastByName<TClass>(connection, synchronConnection, "DocNum");
        }

        /// <returns>The local sync date.</returns>
        /// <param name="connection">Db connection</param>
        /// <param name="synchronConnection">Connection to local Db</param>
        public virtual Task<string> GetLastDocNum(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            return GetLastDocNum<T>(connection, synchronConnection);
        }
        #endregion
    }
}
