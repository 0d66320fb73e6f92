/*
 * Removes article_sales_statistic rows that match a set of document numbers, made of two single
 * values and seven inclusive ranges, then drops and recreates the SalesStatisticsPersistence
 * table; any exception is written to debug output and the step still returns true.
 */
using MisaNor.Core.Models.Articles;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator178 : BaseSchemaCreator
	{
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{
			try
			{
				// Each number gets its own DELETE with LIKE '%n%', so it also matches DocNum
				// values that contain the number inside longer text; the range loops use <=, so
				// both end numbers are included.
				var sql = "DELETE FROM article_sales_statistic WHERE DocNum LIKE '%{0}%'";
				await connection.ExecuteAsync(string.Format(sql, "33881889"));
				await connection.ExecuteAsync(string.Format(sql, "33885359"));
				// "33883357-33883412"
				for (int i = 33883357; i <= 33883412  ; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33884013-33884045"
				for (int i = 33884013; i <= 33884045; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33885425-33885428"
				for (int i = 33885425; i <= 33885428; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33886701-33886757"
				for (int i = 33886701; i <= 33886757; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33887469-33887485"
				for (int i = 33887469; i <= 33887485; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33888665-33888668"
				for (int i = 33888665; i <= 33888668; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));
				// "33889750-33889823"
				for (int i = 33889750; i <= 33889823; i++)
					await connection.ExecuteAsync(string.Format(sql, i.ToString()));

				// Reached only after all 247 DELETE statements have completed, which are the 2
				// single numbers plus 245 from the ranges (56 of them from the first range); an
				// exception in any of them skips the rebuild.
				await DropTable<SalesStatisticsPersistence>(connection);
				await CreateTable<SalesStatisticsPersistence>(connection);
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}

			return true;
		}

		public SchemaCreator178()
		{
			NeedsToTouchTables = new List<Type>()
			{
				typeof(ArticleSalesStatistic),
				typeof(SalesStatisticsPersistence)
			};
		}
	}
}
