/*
 * Stores the single delivery-cost figure received from the "references/vsdkst" endpoint. Migrate
 * opens no transaction. After the static cancel check and one progress notification, it takes the
 * first entry of DeliveryFigures. Only when one exists does it delete all DeliveryFigure rows and
 * pass that entry to UpdateItem. Any exception is logged and makes the result false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using Newtonsoft.Json;
using SQLiteNetExtensionsAsync.Extensions;

namespace MisaNor.Core.RestWrapper.References
{
    [Endpoint("references/vsdkst")]
    [Name("Versandkosten")]
    public class DeliveryCostsRestWrapper : BaseRestWrapper<DeliveryFigure>
    {
        [JsonProperty("references")]
        public List<DeliveryFigure> DeliveryFigures { get; set; }

        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");
            bool success = true;
            Stopwatch totalWatch = Stopwatch.StartNew();

            try
            {
                if (SynchronizationService.CancelSync)
                {
                    Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                    // No transaction is open and nothing has been written yet, so returning leaves
                    // the database untouched and reports success.
                    return success;
                }
                synchronizationService.SendProgressNotification<DeliveryCostsRestWrapper>(new SynchronizationEventArgs("Anteilige Versandkosten", 1, 2));

                
               // Only the first figure is kept: with [a, b] the table ends up holding a. An empty
               // list yields null, so the existing row stays. A null list makes FirstOrDefault
               // throw, which the catch turns into false.
               var deliveryFigure = this.DeliveryFigures.FirstOrDefault();

                    if (deliveryFigure != null)
                    {
                        await connection.DeleteAllAsync<DeliveryFigure>();
                        await connection.UpdateItem(deliveryFigure);
                    }
                    
            }
            catch (System.Exception e)
            {
                success = false;
                Logger.Log(e.Message, Severity.Error);
                Logger.Log(e.StackTrace, Severity.Error);
            }

            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }
    }
}
