/*
 * Rebuilds the BonusAgreementRequest table through RecreateTable and lists that one type in
 * NeedsToTouchTables.
 */
using MisaNor.Core.Models.BonusAgreements;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator169 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            // An explicit false is passed as RecreateTable's second argument, where the other
            // single-table steps here call it with the connection alone.
            return await RecreateTable<BonusAgreementRequest>(connection, false);
        }

        public SchemaCreator169()
        {
            NeedsToTouchTables = new List<Type>() { typeof(BonusAgreementRequest) };
        }
    }
}
