/*
 * Generates PDFs for seminar orders whose SyncStatus is Inserted or Updated. For each such row it
 * reloads the full order by Id through the seminar order service. It creates a seminar PDF and/or
 * a consultant use PDF, depending on which cart item collections are non-empty. A failure is
 * logged and passed to the exception service along with the username, and the loop moves on. The
 * method returns true regardless, and the constructor marks the step mandatory with an empty table
 * list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Orders;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;

namespace MisaNor.Core.Database.Schemes
{
    public class SchemaCreator151 : BaseSchemaCreator
    {
        public override async Task<bool> CreateScheme(SQLiteAsyncConnectionExt connection, string username = null)
        {
            var seminarService = Mvx.IoCProvider.Resolve<ISeminarService>();
            var seminarOrderService = Mvx.IoCProvider.Resolve<ISeminarOrderService>();
            var seminars = await connection
              .GetTable<OrderSeminar>(item => item.SyncStatus == SynchronizationStatus.Inserted
                                        || item.SyncStatus == SynchronizationStatus.Updated);

            var excpetionService = Mvx.IoCProvider.Resolve<IExceptionService>();

            foreach (var seminar in seminars)
            {
                // Keeping the try inside the loop means one failing order does not stop the PDFs
                // for the remaining orders. This includes a null order from the service, whose
                // collection access would throw.
                try
                {
                    var orderId = seminar.Id;
                    var order = await seminarOrderService.GetSeminarOrderByType<OrderSeminar>(orderId);

                    if (order.ShoppingCartItemSeminar.Any())
                    {
                        await seminarService.CreateSeminarPdf(order);
                    }

                    if (order.ShoppingCartItemConsultantUse.Any())
                    {
                        await seminarService.CreateConsultantUsePdf(order);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);
                    await excpetionService.HandleException(new HandledException(username, e));
                }
            }

            return true;
        }

        public SchemaCreator151()
        {
            NeedsToTouchTables = new System.Collections.Generic.List<System.Type>();
            IsMandatory = true;
        }
    }
}
