/*
 * Migration step that clears DocNum on Article and Seminar rows whose DocNum is at or above a
 * fixed value, then queues a reload synchronization entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator132 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (this.EffectiveTables == null) return false;

            var success = true;

            var resetArticles = await connection.GetTable<Article>(null, false, false);

            // The comparison is ordinal, character by character. 0000000029823450 is reset and
            // 0000000029823448 is kept. A null DocNum sorts below any string and is kept. A string
            // such as 1 sorts above the fixed value, because 1 comes after 0, and is reset.
            resetArticles = resetArticles.Where(item => string.CompareOrdinal(item.DocNum, "0000000029823449") >= 0).ToList();

            var resetSeminars = await connection.GetTable<Seminar>(null, false, false);

            resetSeminars = resetSeminars.Where(item => string.CompareOrdinal(item.DocNum, "0000000029823449") >= 0).ToList();

            foreach (var resetArticle in resetArticles)
            {
                resetArticle.DocNum = null;
            }

            foreach (var resetSeminar in resetSeminars)
            {
                resetSeminar.DocNum = null;
            }

            await connection.UpdateItems(resetArticles);
            await connection.UpdateItems(resetSeminars);
            // Queued even when no row matched.
            await CreateUserMessage(connection);
            
            // Returns true unless a call throws, since success is never changed.
            return success;
        }

        public SchemaCreator132()
        {
            this.NeedsToTouchTables = new List<Type>
            {
                typeof(Article),
                typeof(Seminar)
            };
        }
    }
}
