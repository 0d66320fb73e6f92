/*
 * Creates the BonusAgreementRequest table through the base CreateTable helper, without a drop
 * first, and lists that type in NeedsToTouchTables.
 */
using MisaNor.Core.Models.BonusAgreements;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator165 : BaseSchemaCreator
    {
        public override async System.Threading.Tasks.Task<bool> CreateScheme(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnectionExt connection, string username = null)
        {
            // Returns false without creating anything when EffectiveTables is null; otherwise
            // returns true once CreateTable has completed.
            if (EffectiveTables == null)
                return false;

            await base.CreateTable<BonusAgreementRequest>(connection);

            return true;
        }

        public SchemaCreator165()
        {
            NeedsToTouchTables = new List<Type>() { typeof(BonusAgreementRequest) };
        }
    }
}
