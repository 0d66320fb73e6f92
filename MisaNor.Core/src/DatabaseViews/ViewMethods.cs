/*
 * Creates, drops, checks and reads SQLite views whose name comes from a list of model types, in
 * the form "view_" plus each table name. Without custom SQL, GenerateSql selects every property
 * allowed for the calling view type, with each column aliased and numbered, from all tables.
 * Tables are linked by WHERE conditions taken from ForeignKey and PrimaryKey attributes.
 * GetViewContent reads the view row by row, through a caller-supplied resolver or by reflection.
 * The reflection path fills properties in the same order and with the same IgnoreProperty filter
 * that GetPropertyString uses to build the columns, so it fits only generated views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using SQLite;
using SQLiteNetExtensions.Attributes;
using SQLitePCL;
using Stopwatch = Prinonor.Common.Debugging.Stopwatch;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.DatabaseViews
{
    public static class ViewMethods
    {
        /// <summary>
        /// Uses the Table attribute's name when present, else the class name.
        /// </summary>
        private static string GetTableName(Type model)
        {
            var tableAttribute = model.GetCustomAttributes(typeof(TableAttribute), true).FirstOrDefault() as TableAttribute;
            return tableAttribute != null ? tableAttribute.Name : model.Name;
        }

        /// <summary>
        /// A property goes into a view only if it can be read and written, has no Ignore attribute
        /// and has a ForDatabaseView attribute whose ForType equals the view type; a property
        /// without that attribute is always ignored.
        /// </summary>
        private static bool IgnoreProperty(this PropertyInfo propertyInfo, Type baseViewType)
        {
            if (!propertyInfo.CanWrite || !propertyInfo.CanRead)
            {
                return true;
            }
            var ignoreAttribute = propertyInfo.GetCustomAttribute(typeof(IgnoreAttribute));
            if (ignoreAttribute != null)
            {
                return true;
            }
            var forDatabaseViewAttributes = propertyInfo.GetCustomAttributes(typeof(ForDatabaseViewAttribute));
            // if the view is not in the array of allowed views 
            // remove it
            var forDatabaseViewAttribute = forDatabaseViewAttributes?.OfType<ForDatabaseViewAttribute>().FirstOrDefault(item => item.ForType == baseViewType);
            return forDatabaseViewAttribute == null;
        }

        /// <summary>
        /// Example: models [A with Table("a"), B without a Table attribute] give "view_a_B"; the
        /// list order is part of the name.
        /// </summary>
        private static string GetViewName(List<Type> models)
        {
            if (models == null) return null;
            var viewName = "view";
            foreach (var model in models)
            {
                viewName += "_" + GetTableName(model);
            }
            return viewName;
        }

        /// <summary>
        /// COUNT(*) yields one row, so the loop keeps that single value; null models give 0 without
        /// touching the database.
        /// </summary>
        public static Task<int> GetViewContentCount(this SQLiteConnectionWithLock connection, List<Type> models)
        {
            return Task.Run(() =>
            {
                if (models == null) return 0; 
                var viewName = GetViewName(models);
                var vSql = "SELECT COUNT(*) FROM " + viewName;
                var stmt = SQLite3.Prepare2(connection.Handle, vSql);
                var count = 0;
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    count = SQLite3.ColumnInt(stmt, 0);
                }
                SQLite3.Finalize(stmt);
                return count;
            });
        }
        /// <summary>
        /// start is the progress counter, raised once per stepped row, including rows the resolver
        /// turns into null; with resolveStmt null, columns are mapped by reflection in property
        /// order.
        /// </summary>
        public static Task<List<List<object>>> GetViewContent(
            this SQLiteConnectionWithLock connection,
            List<Type> models,
            Type baseType,
            Func<sqlite3_stmt, List<object>> resolveStmt = null,
            ICommand loadedCommand = null,
            int start = 0,
            int maxSteps = 0,
            string message = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                if (models == null) return null;
                var viewName = GetViewName(models);
                var vSql = "SELECT * FROM " + viewName;

                var stmt = SQLite3.Prepare2(connection.Handle, vSql);
                var stopwatch = Stopwatch.StartNew();
                var itemList = new List<List<object>>();
                // The statement is finalized on both the normal and the cancelled path, before
                // returning.
                while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                {
                    // cancelled, if new request is done or the user is leaving the app
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Logger.Info("cancelled");
                        SQLite3.Finalize(stmt);
                        return itemList;
                    }

                    List<object> modelList = null;
                    // is it defined by resolveStmt
                    if (resolveStmt != null)
                    {
                        // A null result from the resolver skips the row.
                        modelList = resolveStmt(stmt);
                    }
                    else
                    {
                        modelList = new List<object>();

                        // columnIndex carries on across models, so the second model's first
                        // property reads the column after the first model's last one.
                        var columnIndex = 0;
                        foreach (var model in models)
                        {
                            var newObject = Activator.CreateInstance(model);
                            var propertyInfos = model.GetProperties();
                            foreach (var propertyInfo in propertyInfos)
                            {
                                if (IgnoreProperty(propertyInfo, baseType))
                                {
                                    continue;
                                }

                                // Only non-ignored properties use up a column, matching the
                                // aliases created by GetPropertyString.
                                var value = GetValue(stmt, columnIndex, propertyInfo.PropertyType);
                                propertyInfo.SetValue(newObject, value);
                                columnIndex++;
                            }
                            modelList.Add(newObject);
                        }
                    }
                    if (modelList != null)
                    {
                        itemList.Add(modelList);
                    }
                    if (loadedCommand != null)
                    {
                        // start++ passes the current value and then raises it, so the first row
                        // reports 0 of maxSteps.
                        loadedCommand.Execute(new SynchronizationEventArgs(message, start++, maxSteps));
                    }
                }
                SQLite3.Finalize(stmt);
                stopwatch.Stop();
                stopwatch.Log();
                return itemList;
            }, cancellationToken);
        }

        /// <summary>
        /// Nullable targets never receive null here: ColumnInt and ColumnDouble yield 0 for a SQL
        /// NULL. Any type not listed throws NotImplementedException.
        /// </summary>
        private static object GetValue(sqlite3_stmt stmt, int column, Type propertyType)
        {
            object value = null;
            if (propertyType == typeof(int) || propertyType == typeof(int?))
            {
                value = SQLite3.ColumnInt(stmt, column);
            }
            else if (propertyType == typeof(double) || propertyType == typeof(double?))
            {
                value = SQLite3.ColumnDouble(stmt, column);
            }
            else if (propertyType == typeof(float) || propertyType == typeof(float?))
            {
                value = (float)SQLite3.ColumnDouble(stmt, column);
            }
            else if (propertyType == typeof(decimal) || propertyType == typeof(decimal?))
            {
                value = (decimal)SQLite3.ColumnDouble(stmt, column);
            }
            else if (propertyType == typeof(DateTime) || propertyType == typeof(DateTime?))
            {
                // The stored Int64 is read as ticks, and the DateTime kind stays Unspecified.
                var valueOrg = SQLite3.ColumnInt64(stmt, column);
                value = new DateTime(valueOrg);
            }
            else if (propertyType == typeof(bool) || propertyType == typeof(bool?))
            {
                var valueOrg = SQLite3.ColumnInt(stmt, column);
                // Any value of 1 or more is true; 0 and negative values are false.
                value = valueOrg >= 1;
            }
            else if (propertyType == typeof(SynchronizationStatus))
            {
                // The enum is read as its raw integer.
                value = SQLite3.ColumnInt(stmt, column);
            }
            else if (propertyType == typeof(string))
            {
                value = SQLite3.ColumnText16(stmt, column);
            }
            else
            {
                throw new NotImplementedException($"Type={propertyType} noch nicht implementiert");
            }
            return value;
        }

        /// <summary>
        /// Returns a condition such as "a.BId=b.Id": a property on type1 with
        /// ForeignKey(ForeignType == type2), equated with type2's PrimaryKey property. If type1 has
        /// no such key, the pair is tried once in reverse; an empty string means no link.
        /// </summary>
        private static string GetForeignKeyConnection(Type type1, Type type2, bool retry = true)
        {
            if (type1 == null || type2 == null) return string.Empty;
            var result = string.Empty;
            var propertyInfos = type1.GetProperties().ToList();

            // das ForeignKey-Attribute des ersten Typen muss auf eine Eigenschaft des zweiten Typen zeigen
            var type2PropertyName = string.Empty;
            foreach (var property in propertyInfos)
            {
                // prüfen, ob das ForeignKey-Attribute auf den gleichen Typen verweist wie das Model
                var foreignAttribute = (property.GetCustomAttribute(typeof(ForeignKeyAttribute))) as ForeignKeyAttribute;
                if (foreignAttribute?.ForeignType != type2) continue;
                // A second foreign key from type1 to the same type2 throws, since one condition
                // per pair is built.
                if (!string.IsNullOrWhiteSpace(type2PropertyName))
                    throw new NotImplementedException("Doppelte ForeignKeys für das gleiche Objekt noch nicht implementiert");
                // Despite its name, type2PropertyName holds the foreign-key property of type1.
                type2PropertyName = property.Name;
            }

            if (string.IsNullOrWhiteSpace(type2PropertyName))
            {
                // ForeignKey-Attribute nicht gefunden
                // try the other way round
                return retry ? GetForeignKeyConnection(type2, type1, false) : result;
            }

            var type1TableName = GetTableName(type1);
            var type2TableName = GetTableName(type2);

            // die PrimaryKey-Eigenschaft des zweiten Typs muss das ForeignKey-Attribute des ersten Typs sein
            propertyInfos = type2.GetProperties().ToList();
            var type1PropertyName = string.Empty;
            // With several PrimaryKey properties, the last one found wins.
            foreach (var property in propertyInfos)
            {
                var primaryKeyAttribute = (property.GetCustomAttribute(typeof(PrimaryKeyAttribute))) as PrimaryKeyAttribute;
                if (primaryKeyAttribute == null) continue;
                type1PropertyName = property.Name;
            }

            if (string.IsNullOrWhiteSpace(type1PropertyName)) return result;

            result = type1TableName + "." + type2PropertyName + "=" + type2TableName + "." + type1PropertyName;

            return result;
        }

        /// <summary>
        /// index is shared by reference across models, so aliases are numbered continuously: the
        /// first model gives "(0) a.Id", "(1) a.Name", and the next model starts at (2).
        /// </summary>
        private static string GetPropertyString(Type model, Type baseViewType, ref int index)
        {
            if (model == null) return string.Empty;
            var tableName = GetTableName(model);
            var propertyInfos = model.GetProperties();
            var propertyStrings = new List<string>();
            foreach (var propertyInfo in propertyInfos)
            {
                if (IgnoreProperty(propertyInfo, baseViewType))
                {
                    continue;
                }

                var completeName = tableName + "." + propertyInfo.Name;
                completeName = $"{completeName} as \"({index}) {completeName}\"";
                index++;
                propertyStrings.Add(completeName);
            }

            return propertyStrings.Any() ? string.Join(", ", propertyStrings) : string.Empty;
        }

        /// <summary>
        /// The drop result is ignored, so a failed drop, for example when no view exists yet, still
        /// goes on to create.
        /// </summary>
        public static async Task<bool> RecreateView(
            this SQLiteAsyncConnection connection,
            List<Type> models,
            Type baseViewType,
            string sql = null)
        {
            await connection.DropView(models);
            return await connection.CreateView(models, baseViewType, sql);
        }

        public static async Task<bool> RecreateView(
            this SQLiteConnectionWithLock connection,
            List<Type> models,
            Type baseViewType,
            string sql = null)
        {
            await connection.DropView(models);
            return await connection.CreateView(models, baseViewType, sql);
        }
        
        /// <summary>
        /// Failures are caught, logged and answered with false, after a debugger break.
        /// </summary>
        public static async Task<bool> DropView(this SQLiteAsyncConnection connection, List<Type> models)
        {
            var vSql = "DROP VIEW " + GetViewName(models);
            try
            {
                await connection.ExecuteAsync(vSql);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                Logger.Error(exception.StackTrace);
                Debugger.Break();
            }
            return false;
        }

        public static Task<bool> DropView(this SQLiteConnectionWithLock connection, List<Type> models)
        {
            return Task.Factory.StartNew(() =>
            {
                var vSql = "DROP VIEW " + GetViewName(models);
                try
                {
                    connection.Execute(vSql);
                    return true;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                    Logger.Error(exception.StackTrace);
                    Debugger.Break();
                }
                return false;
            });
        }

        /// <summary>
        /// Looks the view up by name in sqlite_master; a count other than 0 means it exists, and
        /// any error gives false.
        /// </summary>
        public static Task<bool> ViewExists(this SQLiteConnectionWithLock connection, List<Type> models)
        {
            return Task.Factory.StartNew(() =>
            {
                var viewName = GetViewName(models);
                var vSql = $"SELECT COUNT(*) FROM sqlite_master WHERE type=\"view\" AND name=\"{viewName}\"";
                try
                {
                    var stmt = SQLite3.Prepare2(connection.Handle, vSql);
                    var exists = false;
                    while (SQLite3.Step(stmt) == SQLite3.Result.Row)
                    {
                        exists = SQLite3.ColumnInt(stmt, 0) != 0;
                    }
                    SQLite3.Finalize(stmt);
                    return exists;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                    Logger.Error(exception.StackTrace);
                    Debugger.Break();
                }
                return false;
            });
        }

        /// <summary>
        /// Custom sql must be only the SELECT body; the check is a substring test on the lowered
        /// text, so the word "create" anywhere in it is rejected. It is then wrapped as "CREATE
        /// VIEW name AS ...", without logging.
        /// </summary>
        private static string GenerateSql(List<Type> models, Type baseViewType, string sql = null)
        {
            SimpleContracts.RequiresNotNull(models, nameof(models));
            var viewName = GetViewName(models);
            var whereConditions = new List<string>();
            var selectConditions = new List<string>();
            var tableNames = new List<string>();

            if (!string.IsNullOrWhiteSpace(sql))
            {
                if (sql.ToLower().Contains("create"))
                {
                    throw new ArgumentException(
                        "sql darf nicht \"create view ...\" enthalten. Es darf nur der Inhalt der View definiert werden.");
                }
                sql = "CREATE VIEW " + viewName + " AS " + sql;
                return sql;
            }

            var index = 0;
            // Each pair i<j is checked once, and GetForeignKeyConnection tries both directions, so
            // a link in either type is found.
            for (var i = 0; i < models.Count; i++)
            {
                // alle Klassen
                var model = models[i];

                // alle Eigenschaften pro Klasse
                var foreignKeyConnection = GetPropertyString(model, baseViewType, ref index);
                if (!string.IsNullOrWhiteSpace(foreignKeyConnection))
                {
                    selectConditions.Add(foreignKeyConnection);
                }

                // alle Tabellen
                tableNames.Add(GetTableName(model));
                // jetzt mit jedem folgenden Model prüfen, in wieweit Beziehungen zwischen den Tabellen bestehen
                for (var j = i + 1; j < models.Count; j++)
                {
                    var modelCheck = models[j];
                    var fk = GetForeignKeyConnection(model, modelCheck);
                    if (!string.IsNullOrWhiteSpace(fk))
                    {
                        whereConditions.Add(fk);
                    }
                }
            }
            var selectFields = string.Join(", ", selectConditions);
            // Tables are listed with commas, a cross join, so only the WHERE conditions relate
            // rows; models with no key link multiply the row count.
            var tables = string.Join(", ", tableNames);
            var whereFields = string.Join(" AND ", whereConditions);
            sql = "CREATE VIEW " + viewName + " AS SELECT " + selectFields + " FROM " + tables;
            if (!string.IsNullOrWhiteSpace(whereFields))
            {
                sql += " WHERE " + whereFields;
            }

            Logger.Log(sql, Severity.Info);
            return sql;
        }

        /// <summary>
        /// GenerateSql runs before the try, so its ArgumentException faults the returned task
        /// rather than being logged and turned into false.
        /// </summary>
        public static async Task<bool> CreateView(
             this SQLiteAsyncConnection connection,
             List<Type> models,
             Type baseViewType,
             string sql = null)
        {
            sql = GenerateSql(models, baseViewType, sql);
            try
            {
                await connection.ExecuteAsync(sql);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message);
                Logger.Error(exception.StackTrace);
                Debugger.Break();
            }
            return false;
        }
        
        /// <summary>
        /// As in the async overload, a GenerateSql exception is outside the try and faults the
        /// task; only execution errors give false.
        /// </summary>
        public static Task<bool> CreateView(
            this SQLiteConnectionWithLock connection,
            List<Type> models,
            Type baseViewType,
            string sql = null)
        {
            return Task.Factory.StartNew(() =>
            {
                sql = GenerateSql(models, baseViewType, sql);
                try
                {
                    Logger.Debug(sql);
                    connection.Execute(sql);
                    return true;
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message);
                    Logger.Error(exception.StackTrace);
                    Debugger.Break();
                }
                return false;
            });
        }
    }
}
