/*
 * Passes the same single Cursor/varchar column pair to AlterTableAsync for 31 model tables, then
 * rebuilds nine customer and report views. After each of the 40 steps it calls SendEvent with the
 * step index, a fixed maximum and the running success flag. The flag is combined so that every
 * call still runs after an earlier failure, and it ends true only if all alterations and rebuilds
 * returned true. The constructor marks the step mandatory and lists the same 31 table types, whose
 * count sizes the progress maximum.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.DatabaseViews.Reports;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Holidays;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator152 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            // NeedsToTouchTables holds 31 types, so maxSteps is 39. Steps 0 to 30 go to the table
            // changes and 31 to 39 go to the nine views. Adding a table call here without also
            // adding it to the constructor list makes the events run past this total.
            var maxSteps = (uint)(NeedsToTouchTables.Count + 8);
            uint step = 0;
            // One list is built once and passed unchanged to every AlterTableAsync call; it pairs
            // the name Cursor with the type text varchar.
            var columns = new List<Tuple<string, string>>
            {
                new Tuple<string, string>("Cursor", "varchar")
            };

            // These calls go through SynchronousConnection, while the views below receive the
            // connection itself. There is no try/catch here, so an exception from any call leaves
            // the method before later steps run and before their events are sent.
            var success = await connection.SynchronousConnection.AlterTableAsync<UserSettings>(columns);
            // step++ sends the current index and then advances it, so the first event carries 0
            // along with the flag from the first alteration alone.
            SendEvent(step++, maxSteps, success);
            // Each later call is placed left of && so it runs even after a failure; writing
            // success && ... instead would short-circuit and skip the remaining tables. Once
            // false, success stays false.
            success = await connection.SynchronousConnection.AlterTableAsync<User>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<ArticleMedia>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<ArticleSalesStatistic>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<TravelReport>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<NetPriceDuration>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<GrossPriceDuration>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<RecommendedRetailPriceDuration>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Indication>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<TourAllocation>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Tour>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<ProductSection>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Bill>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Order>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<PendingOrder>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<OrderSeminar>(columns) && success;
            SendEvent(step++, maxSteps, success);
            // CustomerChangeReason comes right after OrderSeminar here but later in the
            // constructor list. This method reads only that list's Count, so the two orders need
            // not match.
            success = await connection.SynchronousConnection.AlterTableAsync<CustomerChangeReason>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<PendingSeminarOrder>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<HolidayRequest>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<HolidayCancellation>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<InterestedPerson>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<ExtendedCustomerInfo>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<CustomerDeleteReason>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<CustomerChanges>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Customer>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<ContactPerson>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<NetPriceDiscount>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<PercentalDiscount>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Address>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Article>(columns) && success;
            SendEvent(step++, maxSteps, success);
            success = await connection.SynchronousConnection.AlterTableAsync<Seminar>(columns) && success;
            SendEvent(step++, maxSteps, success);

            /* recreate views */
            var customerAddressView = new CustomerAddressView(null);
            // View rebuilds start only after all 31 tables have been changed. Each rebuild's
            // result joins the same flag.
            success = await customerAddressView.RecreateView(connection) && success;
            // This first view event carries index 31, right after the last table event at 30.
            SendEvent(step++, maxSteps, success);
            var customerAttributesView = new CustomerAttributesView(null);
            success = await customerAttributesView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var customerGroupView = new CustomerGroupView(null);
            success = await customerGroupView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var customerManamgementDbView = new CustomerManagementDbView(null);
            success = await customerManamgementDbView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var customerShippingView = new CustomerShippingView(null);
            success = await customerShippingView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var customerTourAllocationView = new CustomerTourAllocationView(null);
            success = await customerTourAllocationView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            // The report views take three or two constructor arguments. As with the customer
            // views, all of them are passed as null, since only RecreateView is used.
            var customerContactReportView = new CustomerContactReportView(null, null, null);
            success = await customerContactReportView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var interestPersonReportView = new InterestPersonReportView(null, null, null);
            success = await interestPersonReportView.RecreateView(connection) && success;
            SendEvent(step++, maxSteps, success);
            var internalContactReportView = new InternalContactReportView(null, null);
            success = await internalContactReportView.RecreateView(connection) && success;
            // The last event uses step without ++, so it reports step 39 against a maxSteps of 39.
            SendEvent(step, maxSteps, success);

            return success;
        }

        public SchemaCreator152()
        {
            IsMandatory = true;
            // Lists the 31 altered table types. Its Count feeds maxSteps in CreateScheme, so it
            // must match the number of AlterTableAsync calls for the progress total to fit the
            // events sent.
            NeedsToTouchTables = new List<Type>
            {
                typeof(ArticleMedia),
                typeof(ArticleSalesStatistic),
                typeof(TravelReport),
                typeof(UserSettings),
                typeof(User),
                typeof(NetPriceDuration),
                typeof(GrossPriceDuration),
                typeof(RecommendedRetailPriceDuration),
                typeof(Indication),
                typeof(TourAllocation),
                typeof(Tour),
                typeof(ProductSection),
                typeof(Bill),
                typeof(Order),
                typeof(PendingOrder),
                typeof(OrderSeminar),
                typeof(PendingSeminarOrder),
                typeof(HolidayRequest),
                typeof(HolidayCancellation),
                typeof(InterestedPerson),
                typeof(ExtendedCustomerInfo),
                typeof(CustomerChangeReason),
                typeof(CustomerChanges),
                typeof(Customer),
                typeof(ContactPerson),
                typeof(NetPriceDiscount),
                typeof(PercentalDiscount),
                typeof(Address),
                typeof(Article),
                typeof(Seminar),
                typeof(CustomerDeleteReason),
            };
        }
    }
}
