/*
 * Holds the delivery cost settings, read from the JSON fields "amount" and "max" and stored as
 * decimals that rebuild euro values.
 */
using Prinonor.Common.ObjectModel;
using NodaMoney;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Orders
{
    [Table("delivery_figure")]
    public class DeliveryFigure
    {
        /// <summary>
        /// The key is always 1 and assigned values are ignored, so the table can hold at most one
        /// row.
        /// </summary>
        [PrimaryKey]
        public int Id { get => 1; set {} }

        [Ignore]
        public Money DeliveryCosts { get; set; }
        [JsonProperty("amount",NullValueHandling = NullValueHandling.Ignore)]
        public decimal DeliveryCostsValue
        {
            get => DeliveryCosts.Amount;
            set => DeliveryCosts = Money.Euro(value);
        }

        [Ignore]
        public Money DeliveryCostsThreshold { get; set; }
        [JsonProperty("max",NullValueHandling = NullValueHandling.Ignore)]
        public decimal DeliveryCostsThresholdValue
        {
            get => DeliveryCostsThreshold.Amount;
            set => DeliveryCostsThreshold = Money.Euro(value);
        }
     }
}
