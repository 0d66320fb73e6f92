/*
 * Deletes the prices_net rows for two fixed base article ids with raw SQL and lists
 * NetPriceDuration in NeedsToTouchTables.
 */
using MisaNor.Core.Models.Articles;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator176 : BaseSchemaCreator
	{
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{
			// The {0} placeholder sits inside single quotes, so each formatted id is compared as a
			// text value; there is no try block, so a failing DELETE throws to the caller.
			var sql = "DELETE FROM prices_net WHERE BaseArticleId = '{0}'";
			await connection.ExecuteAsync(string.Format(sql, "F14412"));
			await connection.ExecuteAsync(string.Format(sql, "F14413"));
			return true;
		}

		public SchemaCreator176()
		{
			NeedsToTouchTables = new List<Type>()
			{
				typeof(NetPriceDuration),
			};
		}
	}
}
