/*
 * Holds additional customer data from JSON, such as notices and the match code, for a customer
 * number, and is marked as an IDoc send root. It carries the version, cursor and status fields of
 * ISynchronizable.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("extended_customer_info"), IdocSendRoot, Name("erweiterte Kundendaten")]
    public class ExtendedCustomerInfo : ISynchronizable, Prinonor.Common.ObjectModel.IIdentifiable<int?>
    {
        /// <summary>
        /// The local key is excluded from JSON; the JSON id is stored separately in ExternalId.
        /// </summary>
        [PrimaryKey,JsonIgnore]
        public int? Id { get; set; }

        [JsonProperty("id")]
        public string ExternalId { get; set; }

        [JsonProperty("notice")]
        public string Notice { get; set; }

        [JsonProperty("bonusNotice")]
        public string BonusNotice { get; set; }

        /// <summary>
        /// The customers singles match code
        /// </summary>
        [JsonProperty("match_code")]
        public string MatchCode { get; set; }

        [JsonProperty("customer_number")]
        public string CustomerNumber { get; set; }

        #region SynchronizationValues

        [JsonProperty("version")]
        public string DocNum { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        /// <summary>
        /// Sync status and error stay local and are never serialized.
        /// </summary>
        [JsonIgnore]
        public SynchronizationStatus SyncStatus { get; set; }

        [JsonIgnore]
        public string SyncError { get; set; }

        #endregion
    }
}
