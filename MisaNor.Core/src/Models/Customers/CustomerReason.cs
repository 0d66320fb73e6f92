/*
 * Base shape for reason lists synchronized from JSON: an auto-increment id, the reason text, and
 * the version, cursor and status fields of ISynchronizable. The change and delete reason classes
 * reuse it with their own tables.
 */
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    public class CustomerReason : ISynchronizable
    {
        [PrimaryKey, AutoIncrement]
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("version")]
        public string DocNum { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}
