/*
 * Recreates six customer views and three report views, then recreates the ActYear table and
 * returns the result of that call. It returns false at once when EffectiveTables is null. View
 * results are not checked, so a failed view alone does not make the step report false. The
 * constructor lists only ActYear in NeedsToTouchTables, because it is the only model table this
 * step changes.
 */
using System.Threading.Tasks;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.DatabaseViews.Reports;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator139 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            if (EffectiveTables == null) return false;

            // These are the same six customer views, in the same order, as in the preceding step;
            // the three report views come after them.
            var customerManagementDbView = new CustomerManagementDbView();
            await customerManagementDbView.RecreateView(connection);

            var customerTourAllocationView = new CustomerTourAllocationView();
            await customerTourAllocationView.RecreateView(connection);

            var customerAttributesView = new CustomerAttributesView();
            await customerAttributesView.RecreateView(connection);

            var customerShippingView = new CustomerShippingView();
            await customerShippingView.RecreateView(connection);

            var customerGroupView = new CustomerGroupView();
            await customerGroupView.RecreateView(connection);

            var customerAddressView = new CustomerAddressView();
            await customerAddressView.RecreateView(connection);

            var customerContactReportView = new CustomerContactReportView();
            await customerContactReportView.RecreateView(connection);

            var interestPersonReportView = new InterestPersonReportView();
            await interestPersonReportView.RecreateView(connection);

            var internalContactReportView = new InternalContactReportView();
            await internalContactReportView.RecreateView(connection);

            return await RecreateTable<ActYear>(connection, false);
        }

        public SchemaCreator139()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>()
            {
                typeof(ActYear)
            };
        }
    }
}
