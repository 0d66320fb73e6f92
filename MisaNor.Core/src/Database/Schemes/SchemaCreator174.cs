/*
 * Declares SalesStatisticsPersistence, through the constructor's NeedsToTouchTables list, as the
 * only table type this schema step touches.
 */
using MisaNor.Core.Models.Articles;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator174 : BaseSchemaCreator
	{
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{


			return true;
		}

		public SchemaCreator174()
		{
			NeedsToTouchTables = new List<Type>()
			{
				typeof(SalesStatisticsPersistence)
			};
		}

	}
}
