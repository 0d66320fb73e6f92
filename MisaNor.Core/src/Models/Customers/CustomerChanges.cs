/*
 * Records one change request for a customer as received in JSON, with its state, reasons, reject
 * note and decision fields. It also carries the version, cursor and status fields that
 * ISynchronizable uses for syncing. The creation timestamp is kept only as a calendar date.
 */
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;
using System;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_changes")]
    public class CustomerChanges : ISynchronizable
    {
        [JsonProperty("id")]
        [PrimaryKey]
        public string Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt
        {
            get => _createdAt.Date;
            set
            {
                // A UTC value is converted to local time before truncating, so the stored day is
                // the local one. Local and Unspecified values are truncated as they are, and the
                // getter again returns only the date.
                _createdAt = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _createdAt = _createdAt.Date;
            }
        }
        private DateTime _createdAt;

        [JsonProperty("changed_by")]
        public string ChangedBy { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("customer_number")]
        public string CustomerNumber { get; set; }

        [JsonProperty("change_type")]
        public string ChangeType { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("opt_reason")]
        public string OptionalReason { get; set; }

        [JsonProperty("reject_notice")]
        public string RejectNote { get; set; }

        [JsonProperty("decided_by")]
        public string DecidedBy { get; set; }

        [JsonProperty("decided_at")]
        public string DecidedAt { get; set; }

        /// <summary>
        /// The JSON version field is mapped onto DocNum.
        /// </summary>
        [JsonProperty("version")]
        public string DocNum { get; set; }

        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}
