using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Persistence;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Persistence;

using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Prinonor.Common.Sqlite.Extensions;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

using MvvmCross;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensionsAsync.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Extensions
{
	public static class ConnectionExtensions
	{
		#region Transactions

		/// <summary>
		/// One semaphore serialises every transaction call across all connections, so
		/// OpenTransactions is counted once for the whole process, not per connection.
		/// </summary>
		private static readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Stays at 0 or 1 in practice: BeginTransaction never nests, and Commit or Rollback bring
		/// it back to 0.
		/// </summary>
		public static int OpenTransactions { get; private set; } = 0;

		/// <summary>
		/// When set, a write only flags the whole cached table dirty so the next read reloads it,
		/// instead of patching single cached items.
		/// </summary>
		public static bool AlwaysDirty { get; set; }
		private static IPersistenceService _service;
		/// <summary>
		/// Resolved lazily and kept once found; while the container has no registration this yields
		/// null and callers fall back to loading from the database.
		/// </summary>
		public static IPersistenceService Service =>
			_service == null && !Mvx.IoCProvider.TryResolve(out _service) ? null : _service;

		/// <summary>
		/// Schließt eine offene Verbindung
		/// </summary>
		/// <param name="connection">Verbindung</param>
		/// <param name="caller">Aufrufer</param>
		/// <param name="lineNumber">Zeile im Code</param>
		/// <param name="path">Dateipfad</param>
		public static async Task AbortTransaction(this SQLiteAsyncConnection connection, [CallerMemberName]string caller = "Unknown",
			[CallerLineNumber] int lineNumber = -1, [CallerFilePath] string path = "???")
		{
			// Every path below reaches the final Release, so the semaphore is never held after
			// this returns, even if HandleException throws inside the catch.
			await _semaphoreSlim.WaitAsync();

			var exceptionService = Mvx.IoCProvider.Resolve<IExceptionService>();
			// Anything still open is committed, not rolled back, so its pending writes are kept;
			// the open count is then reported as a handled exception.
			if (OpenTransactions > 0)
			{
				var liteException = new HandledException()
				{
					ExceptionDate = DateTime.Now,
					Message = $"{OpenTransactions} Transaktionen sind noch offen",
					Source = $"{caller}[{lineNumber}]",
					Stacktrace = path,
					Type = string.Empty
				};

				LoggerExtensions.ForAll($"aborting {OpenTransactions} transactions");

				try
				{
					Logger.Log("COMMIT");
					await connection.ExecuteAsync("commit");

					await exceptionService.HandleException(liteException);
				}
				catch (Exception e)
				{
					var exception = new HandledException()
					{
						ExceptionDate = DateTime.Now,
						Message = e.Message,
						Source = e.Source,
						Stacktrace = e.StackTrace,
						Type = e.GetType().Name
					};
					try
					{
						await exceptionService.HandleException(exception);
					}
					catch
					{
						OpenTransactions = 0;
						_semaphoreSlim.Release();
						throw;
					}
				}
			}

			// Reset even when the commit failed, so the next BeginTransaction always issues a
			// fresh "begin transaction".
			OpenTransactions = 0;
			_semaphoreSlim.Release();
		}

		/// <summary>
		/// Prüft, ob eine Verbindung auf dem DB geöffnet ist
		/// </summary>
		public static bool IsTransactionOpen(this SQLiteAsyncConnection connection)
		{
			return OpenTransactions > 0;
		}

		/// <summary>
		/// Startet eine Transaktion am DB
		/// </summary>
		/// <param name="connection">Verbindung</param>
		public static async Task BeginTransaction(this SQLiteAsyncConnection connection)
		{
			await _semaphoreSlim.WaitAsync();

			// A second Begin while one is open is only logged and ignored; its matching Commit
			// then closes the outer transaction too.
			if (OpenTransactions > 0)
			{
				Logger.Log($"Es sind schon {OpenTransactions} offen");
				_semaphoreSlim.Release();
				return;
			}

			try
			{
				Logger.Log("BEGIN TRANSACTION");
				await connection.ExecuteAsync("begin transaction");
				OpenTransactions++;
			}
			catch (Exception e)
			{
				// Begin failed, so no transaction counts as open; the semaphore is released before
				// rethrowing so other callers are not blocked.
				OpenTransactions = 0;
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
				_semaphoreSlim.Release();
				throw e;
			}

			_semaphoreSlim.Release();
		}

		/// <summary>
		/// Komitet die offenen Transaktionen am DB
		/// </summary>
		/// <param name="connection"></param>
		public static async Task Commit(this SQLiteAsyncConnection connection)
		{
			await _semaphoreSlim.WaitAsync();

			// Decremented before the check: a Commit with nothing open resets the count to 0 and
			// throws.
			OpenTransactions--;

			if (OpenTransactions < 0)
			{
				OpenTransactions = 0;
				_semaphoreSlim.Release();
				throw new InvalidOperationException($"Commit::_openTransactions={OpenTransactions}: Keine Verbindung offen");
			}

			try
			{
				Logger.Log("COMMIT");
				await connection.ExecuteAsync("commit");
			}
			catch
			{
				// After a failed commit the count is forced to 0, so the caller must not assume a
				// transaction is still open.
				OpenTransactions = 0;
				_semaphoreSlim.Release();
				throw;
			}

			_semaphoreSlim.Release();
		}

		/// <summary>
		/// Führt ein Rollback am DB durch
		/// </summary>
		/// <param name="connection">Verbindung</param>
		public static async Task Rollback(this SQLiteAsyncConnection connection)
		{
			await _semaphoreSlim.WaitAsync();

			// Same counting rule as Commit: a Rollback with nothing open resets the count to 0
			// and throws.
			OpenTransactions--;
			if (OpenTransactions < 0)
			{
				OpenTransactions = 0;
				_semaphoreSlim.Release();
				throw new InvalidOperationException($"Rollback::_openTransactions={OpenTransactions}: Keine Verbindung offen");
			}

			try
			{
				Logger.Log("ROLLBACK");
				await connection.ExecuteAsync("rollback");
			}
			catch
			{
				OpenTransactions = 0;
				_semaphoreSlim.Release();
				throw;
			}

			_semaphoreSlim.Release();
		}

		#endregion
		#region Reading

		/// <summary>
		/// Ein Item aus der Datenbank laden
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="function">Filtert die Items mit einer Expression</param>
		/// <param name="recursive">Gibt an, ob in der Datenbank nach Fremdschlüssen gesucht werden soll</param>
		/// <param name="persist">Soll aus der persistierten Datenbank geladen werden</param>
		/// <param name="cancellationToken">Token für eine Async Task</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		/// <returns>Item der gefunden wurde</returns>
		public static async Task<T> GetItem<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> function = default, bool recursive = false, bool persist = true, CancellationToken cancellationToken = default) where T : new()
		{
			// Goes through GetTable, so with no filter and persist true the first item may come
			// from the in-memory cache rather than the database.
			var items = await GetTable(conn, function, recursive, persist, cancellationToken);
			return items.FirstOrDefault();
		}

		/// <summary>
		/// Ermögliche in eine Table neue Spalten hinzuzufügen
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="columns">Spalten die hinzugefügt werden sollen</param>
		/// <returns>Gibt true wenn die Tabelle erfolgreich geändert wurde, andernfalls false</returns>
		public static bool AlterTable<T>(this SQLiteConnectionWithLock conn, List<Tuple<string, string>> columns) where T : class
		{
			SimpleContracts.RequiresNotNull(columns, nameof(columns));

			bool res = true;

			var map = conn.GetMapping(typeof(T));
			// All columns go into one statement with no separator, so only a single-entry list
			// produces valid SQL; any SQLite error is logged and turned into false.
			var alterCmd = "ALTER TABLE " + map.TableName + " ";
			foreach (var column in columns)
			{
				alterCmd += $"ADD COLUMN {column.Item1} {column.Item2}";
			}

			try
			{
				var stmt = SQLite3.Prepare2(conn.Handle, alterCmd);
				// ALTER TABLE yields no rows; stepping until no row is left is what runs the
				// statement.
				while (SQLite3.Step(stmt) == SQLite3.Result.Row)
				{
				}

				SQLite3.Finalize(stmt);
			}
			catch (Exception e)
			{
				res = false;
				Logger.Error(e.Message);
				Logger.Error(e.StackTrace);
			}

			return res;
		}

		/// <summary>
		/// Ermögliche in eine Table neue Spalten hinzuzufügen (asynchron)
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="columns">Spalten die hinzugefügt werden sollen</param>
		/// <returns>Gibt eine Task zurück die true wenn die Tabelle erfolgreich geändert wurde, andernfalls false</returns>
		public static Task<bool> AlterTableAsync<T>(this SQLiteConnectionWithLock conn, List<Tuple<string, string>> columns)where T : class =>
			Task.Run(() => AlterTable<T>(conn, columns));

		/// <summary>
		/// Items aus der Datenbank laden
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="function">Filtert die Items mit einer Expression</param>
		/// <param name="recursive">Gibt an, ob in der Datenbank nach Fremdschlüssen gesucht werden soll</param>
		/// <param name="persist">Soll aus der persistierten Datenbank geladen werden</param>
		/// <param name="cancellationToken">Token für eine Async Task</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		/// <returns>Eine Liste an Items, die aus der Datenbank geladen wurden</returns>
		public static async Task<List<T>> GetTable<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> function = default, bool recursive = false, bool persist = true, CancellationToken cancellationToken = default) where T : new()
		{
			// A filtered query or persist == false always reads the database and neither reads nor
			// fills the cache.
			if (!persist || function != default(Expression<Func<T, bool>>))
			{
				return await LoadData(conn, recursive, function, cancellationToken);
			}

			var type = typeof(T);
			// The cache key is the mapped table name, or the full type name when there is none;
			// every cache helper below builds the key the same way.
			var key = type.GetTableName() ?? type.FullName;

			if (Service == null)
			{
				Logger.Log($"Model={typeof(T).FullName}::service [IPersistenceService] == null", Severity.Error);
				var res = await LoadAndPersistData<T>(key, conn, recursive, cancellationToken);
				return res.Items;
			}

			var persistence = await GetPersistence<T>(key, conn, recursive);
			// An empty list is returned only if GetPersistence returns null; otherwise cached or
			// freshly loaded items come back.
			return persistence != null ? persistence.Items : new List<T>();
		}
		#endregion
		#region Updating

		/// <summary>
		/// Updatet ein Item
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="item">Item, dass aktualisiert werden soll</param>
		/// <param name="withChildren">Gibt an, ob die untergeordneten Items geändert werden sollen</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		/// <returns>Rückgabe, wie viele Datensätze geändert wurden</returns>
		public static async Task<int> UpdateItem<T>(this SQLiteAsyncConnection conn, T item, bool withChildren = false, bool onlyLocal = false, bool markAsDirty = true,
			bool forceLocalUpdate = false) where T : class
		{
			// -1 marks a null item; 0 means nothing was counted, which is also what the
			// withChildren path returns.
			if (item == default(T))
				return -1;

			var res = 0;

			// With onlyLocal the database is left alone and only the cache is changed by the flags
			// below.
			if (!onlyLocal)
			{
				if (withChildren)
				{
					await conn.InsertOrReplaceWithChildrenAsync(item);
				}
				else
				{
					res = await conn.InsertOrReplaceAsync(item);
				}
			}

			// MarkAsDirty already replaces a cached entry equal to the item; forceLocalUpdate also
			// appends it when it is not cached yet.
			if (markAsDirty) conn.MarkAsDirty(item);
			if (forceLocalUpdate) UpdateLocalItem(item, false, true);

			return res;
		}

		/// <summary>
		/// Aktualisiert mehrere Elemente gleichzeitig
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="items">Eine Liste an Items, dass aktualisiert werden soll</param>
		/// <param name="withChildren">Gibt an, ob die untergeordneten Items geändert werden sollen</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		public static async Task UpdateItems<T>(this SQLiteAsyncConnection conn, List<T> items, bool withChildren = false, bool onlyLocal = false, bool markAsDirty = true,
			bool forceLocalUpdate = false) where T : class
		{
			if (items == null || !items.Any())
				return;

			// A failed write is logged and rethrown, so the cache below is left as it was.
			try
			{
				if (!onlyLocal)
				{
					if (withChildren)
					{
						await conn.InsertOrReplaceAllWithChildrenAsync(items);
					}
					else
					{
						foreach (var entity in items)
						{
							await conn.InsertOrReplaceAsync(entity);
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error($"Error für Model={typeof(T).FullName}");
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
				throw;
			}

			if (markAsDirty) conn.MarkListAsDirty(items);

			if (forceLocalUpdate)
			{
				foreach (var entity in items)
				{
					UpdateLocalItem(entity, false, true);
				}
			}
		}

		#endregion
		#region Deleting

		/// <summary>
		/// Löscht ein Item
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="item">Item, dass aktualisiert werden soll</param>
		/// <param name="pk">Primärschlüssel, falls das Item keinen Primärschlüssel besitzt, welcher angegeben werden muss</param>
		/// <param name="recursive">Gibt an, ob die untergeordneten Items gelöscht werden sollen</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		/// <returns>Gibt true an, wenn ein Item erfolgreich gelöscht wurde, anderenfalls false</returns>
		public static async Task<bool> DeleteItem<T>(this SQLiteAsyncConnection conn, T item, object pk = default, bool recursive = false, bool markAsDirty = true)
			where T : class, new()
		{
			if (item == default(T))
				return false;

			var deleted = true;
			if (pk != default)
			{
				// Deleting by a given primary key skips the recursive path; the cache is still
				// updated with the item itself.
				deleted = await conn.DeleteAsync(pk) > 0;
			}
			else
			{
				if (recursive)
				{
					// The recursive delete returns no count, so this path reports true whatever
					// happened.
					await conn.DeleteAsync(item, true);
				}
				else
				{
					deleted = await conn.DeleteAsync(item) > 0;
				}
			}

			if (markAsDirty) conn.MarkAsDirty(item, true);

			return deleted;
		}

		/// <summary>
		/// Löscht mehrere Items, die durch eine Expression gefiltert wurden
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="func">Filtert die Items, die gelöscht werden sollen</param>
		/// <param name="recursive">Gibt an, ob die untergeordneten Items gelöscht werden sollen</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		public static async Task DeleteItems<T>(this SQLiteAsyncConnection conn,
			Expression<Func<T, bool>> func, bool recursive = false, bool markAsDirty = true)
			where T : class, new()
		{
			SimpleContracts.RequiresNotNull(func, nameof(func));

			var items = await conn.GetTable(func, recursive);
			await conn.DeleteItems(items, recursive, markAsDirty);
		}

		/// <summary>
		/// Löscht mehrere Items gleichzeitig
		/// </summary>
		/// <param name="conn">Verbindung</param>
		/// <param name="items">Liste an Items, die gelöscht werden sollen</param>
		/// <param name="recursive">Gibt an, ob die untergeordneten Items gelöscht werden sollen</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		public static async Task DeleteItems<T>(this SQLiteAsyncConnection conn,
			IEnumerable<T> items, bool recursive = false, bool markAsDirty = true)
			where T : class
		{
			if (items == null)
				return;

			// Materialised once so the emptiness check, the delete and the cache update all see
			// the same items.
			var enumerable = items as T[] ?? items.ToArray();
			if (!enumerable.Any())
				return;

			await conn.DeleteAllAsync(enumerable, recursive);

			if (markAsDirty) conn.MarkListAsDirty(enumerable);
		}

		/// <summary>
		/// Datanbank als Geändert markieren
		/// </summary>
		/// <param name="connection">Verbindung</param>
		/// <param name="items">Items, dass aktualisiert werden soll</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		public static void MarkListAsDirty<T>(this SQLiteAsyncConnection connection, IEnumerable<T> items) where T : class
		{
			var type = typeof(T);
			var key = type.GetTableName() ?? type.FullName;

			if (Service == null)
			{
				Logger.Error($"Model={typeof(T).FullName}::service [IPersistenceService] == null");
				return;
			}

			// Nothing to update while the table was never cached; the next read loads it anyway.
			var persistence = Service.GetData(key) as PersistenceObject<T>;
			if (persistence == null)
				return;

			if (AlwaysDirty)
			{
				persistence.IsDirty = true;
				Service.PersistData(key, persistence);
			}
			else
			{
				foreach (var entity in items)
				{
					connection.MarkAsDirty(entity);
				}
			}
		}

		/// <summary>
		/// Datanbank als Geändert markieren
		/// </summary>
		/// <param name="connection">Verbindung</param>
		/// <param name="item">Item, dass aktualisiert werden soll</param>
		/// <param name="remove">Soll das Items gelöscht werden?</param>
		/// <param name="insert">Soll das Item geändert werden?</param>
		/// <typeparam name="T">Typ des Modells</typeparam>
		public static void MarkAsDirty<T>(this SQLiteAsyncConnection connection, T item, bool remove = false, bool insert = false)
			where T : class
		{
			var type = typeof(T);
			var key = type.GetTableName() ?? type.FullName;

			if (Service == null)
			{
				Logger.Error($"Model={typeof(T).FullName}::service [IPersistenceService] == null");
				return;
			}

			var persistence = Service.GetData(key) as PersistenceObject<T>;
			if (persistence == null)
				return;

			if (AlwaysDirty)
			{
				persistence.IsDirty = true;
				Service.PersistData(key, persistence);
			}
			else UpdateLocalItem(item, remove, insert);
		}
		/// <summary>
		/// Matches by Equals, so without an Equals override only the same instance is found. An
		/// item that is neither found nor inserted marks the table dirty so the next read reloads
		/// it.
		/// </summary>
		private static void UpdateLocalItem<T>(T item, bool remove = false, bool insert = false)
			where T : class
		{
			var type = typeof(T);
			var key = type.GetTableName() ?? type.FullName;

			var persistence = Service.GetData(key) as PersistenceObject<T>;
			if (persistence == null)
				return;

			var index = persistence.Items.FindIndex(a => a.Equals(item));
			if (index >= 0)
			{
				if (remove)
				{
					persistence.Items.RemoveAt(index);
				}
				else
				{
					persistence.Items[index] = item;
				}
			}
			else if (insert)
			{
				persistence.Items.Add(item);
			}
			else
			{
				persistence.IsDirty = true;
			}

			Service.PersistData(key, persistence);
		}
		#endregion
		#region Helper
		private static async Task<PersistenceObject<T>> GetPersistence<T>(string key, SQLiteAsyncConnection conn,
			bool recursive = false) where T : new()
		{
			var persistence = Service.GetData(key) as PersistenceObject<T>;
			// An empty cached list also forces a reload, so a table that really is empty goes back
			// to the database on every read.
			if (persistence == null || persistence.IsDirty || persistence.Items == null ||
				!persistence.Items.Any())
			{
				persistence = await LoadAndPersistData<T>(key, conn, recursive);
			}

			return persistence;
		}

		private static async Task<List<T>> LoadData<T>(SQLiteAsyncConnection conn, bool recursive, Expression<Func<T, bool>> function = default, CancellationToken cancellationToken = default) where T : new()
		{
			List<T> res;
			try
			{
				res = recursive
					? await conn.GetAllWithChildrenAsync(function, true) : await conn.GetAllAsync(function);
			}
			catch (Exception e)
			{
				res = function == default ? null : new List<T>();
				Logger.Log($"Model={typeof(T).FullName}", Severity.Error);
				Logger.Log(e.Message, Severity.Error);
				Logger.Log(e.StackTrace, Severity.Error);
			}

			// If the unfiltered load threw, the whole table is read without children; a filtered
			// load that threw yields an empty list. An error from that read is not caught.
			res ??= await conn.Table<T>().ToListAsync();

			return res;
		}

		private static async Task<PersistenceObject<T>> LoadAndPersistData<T>(string key,
			SQLiteAsyncConnection conn, bool recursive, CancellationToken cancellationToken = default) where T : new()
		{
			var res = await LoadData<T>(conn, recursive, default, cancellationToken);
			var persistence = new PersistenceObject<T>(key, res);

			if (Service != null)
			{
#pragma warning disable 4014
				// The cache write is not awaited; the loaded items are returned at once.
				Service.PersistData(key, persistence);
#pragma warning restore 4014
			}
			else
			{
				Logger.Warning($"Model={typeof(T).FullName}::service [IPersistenceService] == null");
			}
			return persistence;
		}
		#endregion
	}
}
