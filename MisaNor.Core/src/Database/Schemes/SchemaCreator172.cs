/*
 * Declares ArticleSalesStatistic as the one table type this schema step touches, through the
 * NeedsToTouchTables list that its constructor fills.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services;
using System;
using System.Collections.Generic;

namespace MisaNor.Core.Database.Schemes
{
	public class SchemaCreator172 : BaseSchemaCreator
	{
        List<ArticleSalesStatistic> Statistics;
		public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
		{


            return true;
		}

        public SchemaCreator172()
        {
			NeedsToTouchTables = new List<Type>()
            {
				typeof(ArticleSalesStatistic),
			};
        }

        void DeleteIdoc(int idoc)
        {
            Statistics.RemoveAll(x => x.DocNum.Contains(idoc.ToString()));
        }

    }
}
