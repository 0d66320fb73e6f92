/*
 * Turns the parsed invoices list into Bill rows inside one SQLite transaction. For each entry,
 * Migrate fills the bill in place from its reference, sum and information segments. It skips the
 * entry when a local copy exists whose SyncStatus is not Ok. Otherwise it links and re-marks the
 * related order, merges the cart positions and sets the purchaser as customer. The bills are
 * collected and written with one UpdateItems call, which is committed only if no entry threw. Any
 * exception rolls back the whole page, including the order updates.
 */
using System;
using Prinonor.Common.Sqlite.Database;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using MvvmCross;
using Newtonsoft.Json;
using MisaNor.Core.CustomEventArgs;

namespace MisaNor.Core.RestWrapper.Orders
{
    [Endpoint("invoices")]
    [Name("Rechnungen")]
    public class BillsRestWrapper : BaseRestWrapper<Bill>
    {
        /// <summary>
        /// Filled lazily by the BillPdfService getter.
        /// </summary>
        private IBillPdfService _billPdfService;

        #region References

        /// <summary>
        /// Each lookup below compares an entry's Qualifier against these codes and takes the first
        /// match.
        /// </summary>
        private const string BillReferenceQualifier = "009";
        private const string DeliveryReferenceQualifier = "012";
        private const string SalesAppOrderReferenceQualifier = "007";
        private const string InternalOrderReferenceQualifier = "002";
        /// <summary>
        /// Shares 012 with DeliveryReferenceQualifier, so the same reference entry fills both
        /// DeliveryDate and CreationDate.
        /// </summary>
        private const string CreationDateRefrenceQualifier = "012";
        private const string BillSumNetValueQualifier = "010";
        private const string BillTypeQualifier = "015";

        #endregion

        #region Properties

        /// <summary>
        /// Filled from the invoices array. Migrate walks it in list order.
        /// </summary>
        [JsonProperty("invoices")]
        public List<BillRestWrapper> Bills { get; set; }

        #endregion

        #region services

        protected IBillPdfService BillPdfService
        {
            get
            {
                // TryResolve leaves the field null when no implementation is registered, so every
                // later access repeats the lookup.
                if (_billPdfService != null)
                    return _billPdfService;

                Mvx.IoCProvider.TryResolve(out _billPdfService);
                return _billPdfService;
            }
        }

        #endregion

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection,
            ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            var totalWatch = Stopwatch.StartNew();

            // Times one processed bill. It is restarted only after a bill is accepted, so time
            // spent on skipped or failing bills is added to the next logged bill.
            var watch = new Stopwatch();
            // Collects the bills for the single UpdateItems call after the loop; nothing is
            // written per bill inside the loop.
            var bills = new List<Bill>();

            int step = GetFirstStep(pageNumber);
            // Turns false on the first exception and never turns back, which decides between
            // commit and rollback.
            var success = true;

            watch.Start();
            // Every write in the loop, including order updates from HandleBillOrder, runs in this
            // transaction.
            await connection.BeginTransaction();
            foreach (var billWrapper in Bills)
            {
                try
                {
                    // Commits at once without calling UpdateItems, so the bills gathered so far
                    // are not saved, while order updates already made are kept.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();

                        return success;
                    }


                    // Each handler changes and returns the same billWrapper instance. The
                    // reference pass must run first because it sets Id from the 009 entry.
                    var bill = HandleBillReferenceWrappers(billWrapper, billWrapper.BillReferenceWrappers);
                    bill = HandleBillSumRefereneWrappers(billWrapper, billWrapper.BillSums);
                    bill = HandleBillTypeWrapper(billWrapper, billWrapper.Informations);
                    // Looks up the local copy by the Id just set from the 009 reference; without
                    // that entry, Id stays as parsed.
                    var localBill = await connection.GetItem<Bill>(item => item.Id == billWrapper.Id);
                    // A local copy whose SyncStatus is not Ok is left untouched and is not added
                    // to the batch.
                    if (localBill != null && localBill.SyncStatus != SynchronizationStatus.Ok)
                    {
                        Logger.Log(
                            $"Rechnung mit Id={localBill.Id} auf SyncState={localBill.SyncStatus} wird ignoriert.",
                            Severity.Debug);
                        continue;
                    }

                    // The step is only incremented for bills that get past the skip check.
                    synchronizationService.SendProgressNotification<BillRestWrapper>(new SynchronizationEventArgs(
                        "Rechnungen",
                        ++step, GetActResultCount()));


                    // Runs before cart handling, which receives bill.Order. Order can still be
                    // null when OrderId is missing or no local order matches it.
                    bill = await HandleBillOrder(bill, connection);

                    var id = bill?.Id;
                    // The existing cart items with this BillId are passed to
                    // HandleShoppingCartRestWrappers as the local item set.
                    var localBillShoppingCartItems = bill != null
                        ? await connection.GetTable<BillHistoryShoppingCartItem>(item => item.BillId == id):
                        null;

                    bill = await BaseShoppingCartWrapper<Bill>.HandleShoppingCartRestWrappers(bill,
                        billWrapper.ShoppingCartRestWrappers, connection, bill.Order, null,
                        localBillShoppingCartItems);

                    // Without a Purchaser entry, CustomerId becomes null. A null Assignments list
                    // throws here, and the catch turns that into a rollback of the page.
                    var customer =
                        billWrapper.Assignments.FirstOrDefault(item => item.Role == CustomerPartnerrole.Purchaser);
                    bill.CustomerId = customer?.CustomerId;

                    watch.Log("Sync einer Order");
                    watch.Restart();

                    bills.Add(bill);
                }
                catch (Exception e)
                {
                    success = false;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }

            if (success)
            {
                // All accepted bills are written in one call just before the commit.
                await connection.UpdateItems(bills);
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            totalWatch.Stop();
            totalWatch.Log(null, nameof(Migrate));

            return success;
        }

        /// <summary>
        /// Sets Type from the OrgId of the first entry with qualifier 015. If there is no such
        /// entry or the list is null, Type is overwritten with null rather than kept.
        /// </summary>
        private Bill HandleBillTypeWrapper(Bill billWrapper, List<BillInformations> informations)
        {
            var billType = (informations is null) ? null :
                informations.FirstOrDefault(item => item.Qualifier == BillTypeQualifier);
            
            billWrapper.Type = billType?.OrgId;

            return billWrapper;
        }

        /// <summary>
        /// Copies fields from the first entry for each qualifier, and a missing qualifier leaves
        /// its field unchanged. Example: entries 009 with number 4711 and date A, plus 012 with
        /// date B, give Id 4711 and DateOfBill A, and set both DeliveryDate and CreationDate to B.
        /// </summary>
        private Bill HandleBillReferenceWrappers(Bill bill, List<BillReferenceWrapper> items)
        {
            if (items is null)
                return bill;

            var billReference = items.FirstOrDefault(item => item.Qualifier == BillReferenceQualifier);
            var deliveryReference = items.FirstOrDefault(item => item.Qualifier == DeliveryReferenceQualifier);
            var salesAppOrderReference = items.FirstOrDefault(item => item.Qualifier == SalesAppOrderReferenceQualifier);
            var internalOrderReference = items.FirstOrDefault(item => item.Qualifier == InternalOrderReferenceQualifier);
            var creationDateReference = items.FirstOrDefault(item => item.Qualifier == CreationDateRefrenceQualifier);

            if (billReference != null)
            {
                bill.Id = billReference.Number;
                bill.DateOfBill = billReference.Date;
            }
            if (deliveryReference != null)
            {
                bill.DeliveryDate = deliveryReference.Date;
            }
            if (salesAppOrderReference != null)
            {
                bill.OrderId = salesAppOrderReference.Number;
            }
            // Runs after the 007 check, so when both 007 and 002 are present, the 002 number ends
            // up as OrderId.
            if (internalOrderReference != null)
            {
                bill.OrderId = internalOrderReference.Number;
            }
            if (creationDateReference != null)
            {
                bill.CreationDate = creationDateReference.Date;
            }


            return bill;
        }

        /// <summary>
        /// Only the 010 entry counts; without it, TotalAmountValue keeps its current value.
        /// </summary>
        private Bill HandleBillSumRefereneWrappers(Bill bill, List<BillSumReferenceWrapper> billSums)
        {
            if (billSums is null)
                return bill;
            var sumNetValueWrapper = billSums.FirstOrDefault(item => item.Qualifier == BillSumNetValueQualifier);

            if (sumNetValueWrapper != null)
            {
                bill.TotalAmountValue = sumNetValueWrapper.Sum;
            }

            return bill;
        }

        /// <summary>
        /// Ordnet dem Bill die zugehörige Order zu. Dies geschieht über die OrderId.idocProperty, welche sich auf die Auftragsnummer
        /// von Bill und Order bezieht   <br />
        /// Sollte die Bill od die OrderId leer sein, wird die Bill wieder zurückgegeben. <br />
        /// Sollte die OrderId nicht leer sein aber die eigentliche Order leer, da diese nicht innerhlab der Bill vorhanden ist, 
        /// wird diese nachgeholt.
        /// </summary>
        /// <param name="bill"></param>
        /// <param name="connection"></param>
        /// <returns>Gibt die Bill wieder.</returns>
        private async Task<Bill> HandleBillOrder(Bill bill, SQLiteAsyncConnection connection)
        {
            /// Sofern diese Bill keine Order enthält aber eine OrderId, wird die Order dieser Bill zugewiesen.
            /// Sollte die Order jedoch nicht existieren, so kann die Bill keiner Order zugewiesen werden da diese nicht
            /// lokal vorhanden ist.
            if (bill.Order == null)
            {
                // Sofern die Order keine id hat, ist es keine Order.
                if (bill.OrderId is null)
                {
                    Logger.Log("IDOC=" + bill.DocNum + "; Rechnung " + bill.Id + " hat keine OrderId!", Severity.Error);
                    return bill;
                }

                // Matches Order.Id against the OrderId taken from the 007 or 002 reference.
                bill.Order = await connection.GetItem<Order>(item => item.Id == bill.OrderId);
                // Wenn die Order nicht verfügbar ist kann die Bill nicht verarbeitet werden, da der Order Status gesetzt werden muss.
                if (bill.Order == null)
                {
                    Logger.Log("IDOC=" + bill.DocNum + "; Rechnung=" + bill.Id + "; Auftrag=" + bill.OrderId +
                               " lokal nicht vorhanden!", Severity.Error);
                    // Returns with Order still null; Migrate still goes on with cart handling and
                    // adds the bill to the batch.
                    return bill;
                }
            }

            // sofern alles ging, updaatet den Auftragsstatus
            bill.Order.SyncStatus = SynchronizationStatus.Ok;
            bill.Order.SyncError = string.Empty;
            // Because this runs inside Migrate's transaction, a rollback caused by any failing
            // bill on the page undoes this status reset.
            await connection.UpdateItem(bill.Order);
            return bill;
        }
    }
}
