/*
 * Declares SalesStatisticsPersistence as the one table type this schema step touches; any
 * exception raised inside CreateScheme's try block is written to debug output rather than
 * rethrown, and the step reports true.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator173 : BaseSchemaCreator
	{
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{
            try
            {
                

            }
            catch(Exception ex)
            {
				Debug.WriteLine(ex.Message);
            }

			return true;
		}

		public SchemaCreator173()
		{
			NeedsToTouchTables = new List<Type>()
			{
				typeof(SalesStatisticsPersistence)
            };
		}

	}
}
