/*
 * Runs one schema step over the order, bill and customer-condition models. It creates two tables,
 * recreates the Bill, Order, OrderSeminar, PendingSeminarOrder and PendingOrder tables, and clears
 * four price and discount tables with RemoveData. Each of the eleven operations sits between
 * SendEvent calls that count from 0 to 11 against a total of 11. The constructor fills
 * NeedsToTouchTables with the same eleven model types. The step returns false without doing
 * anything when EffectiveTables is null, and otherwise returns true without checking the result of
 * any table call.
 */
using System;
using Prinonor.Common.Sqlite.Database;
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;
using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.CustomerConditions;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator134 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            // Table orders and pending orders need to be touched before droptable
            // or crash will happen
            if (EffectiveTables == null) return false;

            // Step indices rise by one per operation and reach 11 after the last call, so adding
            // or removing an operation means renumbering every later call and keeping the total in
            // line.
            SendEvent(0, 11);
            await CreateTable<OrderTypeDescription>(connection);
            SendEvent(1, 11);
            await CreateTable<BillTypeReferences>(connection);
            SendEvent(2, 11);
            await RecreateTable<Bill>(connection);
            SendEvent(3, 11);
            await RemoveData<PercentalDiscount>(connection);
            SendEvent(4, 11);
            await RemoveData<NetPriceDuration>(connection);
            SendEvent(5, 11);
            await RemoveData<RecommendedRetailPriceDuration>(connection);
            SendEvent(6, 11);
            await RemoveData<GrossPriceDuration>(connection);
            SendEvent(7, 11);
            await RecreateTable<Order>(connection);
            SendEvent(8, 11);
            await RecreateTable<OrderSeminar>(connection);
            SendEvent(9, 11);
            await RecreateTable<PendingSeminarOrder>(connection);
            SendEvent(10, 11);
            await RecreateTable<PendingOrder>(connection);
            SendEvent(11, 11);
            return true;
        }

        public SchemaCreator134()
        {
            NeedsToTouchTables = new List<Type>
            {
                typeof(Order),
                typeof(BillTypeReferences),
                typeof(PendingOrder),
                typeof(OrderSeminar),
                typeof(PendingSeminarOrder),
                typeof(Bill),
                typeof(OrderTypeDescription),
                typeof(PercentalDiscount),
                typeof(NetPriceDuration),
                typeof(RecommendedRetailPriceDuration),
                typeof(GrossPriceDuration)
            };
        }
    }
}
