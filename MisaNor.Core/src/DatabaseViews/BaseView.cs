/*
 * Forwards view creation, recreation, dropping, counting and existence checks to ViewMethods,
 * using the Types and optional Sql a subclass supplies; subclasses also implement FetchViewData to
 * read rows as TMainModel.
 */
using Prinonor.Common.Sqlite.Database;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MisaNor.Core.DatabaseViews
{
    public abstract class BaseView<TMainModel> where TMainModel : class
    {
        public abstract Task<List<TMainModel>> FetchViewData(SQLite.SQLiteConnectionWithLock connection,
            SQLiteAsyncConnection asyncConnection = null, CancellationToken cancellationToken = default);
        protected ICommand ItemLoadedCommand;
        protected abstract List<Type> Types { get; }
        protected virtual string Sql { get; }
        /// <summary>
        /// Assigning Sql here sets only this class's backing field; a subclass that overrides Sql
        /// returns its own value through the virtual getter, so the null applies only where Sql is
        /// not overridden.
        /// </summary>
        protected BaseView(ICommand itemLoadedCommand)
        {
            ItemLoadedCommand = itemLoadedCommand;
            Sql = null;
        }

        /// <summary>
        /// Creates the view only when ViewMethods reports it missing, so repeated calls leave an
        /// existing view as it is.
        /// </summary>
        public async Task EnsureExists(SQLite.SQLiteConnectionWithLock connection)
        {
            var exists = await ViewMethods.ViewExists(connection, Types);
            if (!exists)
            {
                await ViewMethods.CreateView(connection, Types, GetType(), Sql);
            }
        }

        /// <summary>
        /// Returns null for any statement unless a subclass overrides it.
        /// </summary>
        public virtual List<object> ResolveStmt(sqlite3_stmt stmt)
        {
            return null;
        }

        public async Task<int> Count(SQLite.SQLiteConnectionWithLock connection)
        {
            return await ViewMethods.GetViewContentCount(connection, Types);
        }

        public async Task<bool> CreateView(SQLiteAsyncConnection connection)
        {
            // GetType() passes the runtime subclass type to ViewMethods, not BaseView; DropView
            // and Count pass only Types.
            return await ViewMethods.CreateView(connection, Types, GetType(), Sql);
        }

        public async Task<bool> RecreateView(SQLiteAsyncConnection connection)
        {
            return await ViewMethods.RecreateView(connection, Types, GetType(), Sql);
        }

        public async Task<bool> DropView(SQLiteAsyncConnection connection)
        {
            return await ViewMethods.DropView(connection, Types);
        }
    }
}
