/*
 * Recreates the ArticleSalesStatistic table, passing false as the second argument, and returns the
 * result of that call. It returns false when EffectiveTables is null. The constructor declares
 * that table as the only one touched.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Extensions;
using Prinonor.Common.Debugging;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator141 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            return await RecreateTable<ArticleSalesStatistic>(connection, false);
        }

        public SchemaCreator141()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(ArticleSalesStatistic)
            };
        }
    }
}
