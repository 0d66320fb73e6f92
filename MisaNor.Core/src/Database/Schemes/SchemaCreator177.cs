/*
 * Removes article_sales_statistic rows tied to two document numbers, then drops and recreates the
 * SalesStatisticsPersistence table; failures are written to debug output and the step still
 * returns true.
 */
using MisaNor.Core.Models.Articles;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator177 : BaseSchemaCreator
	{
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{
			try
			{
				// LIKE '%n%' matches the number anywhere in DocNum, so rows whose DocNum has extra
				// text around the number are deleted too.
				var sql = "DELETE FROM article_sales_statistic WHERE DocNum LIKE '%{0}%'";
				await connection.ExecuteAsync(string.Format(sql, "32906960"));
				await connection.ExecuteAsync(string.Format(sql, "32864560"));

				// This runs only if both deletes succeeded; an exception from either one skips the
				// rebuild.
				await DropTable<SalesStatisticsPersistence>(connection);
				await CreateTable<SalesStatisticsPersistence>(connection);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}

			return true;
		}

		public SchemaCreator177()
		{
			NeedsToTouchTables = new List<Type>()
			{
				typeof(ArticleSalesStatistic),
				typeof(SalesStatisticsPersistence)
			};
		}
	}
}
