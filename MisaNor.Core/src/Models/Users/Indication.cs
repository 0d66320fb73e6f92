/*
 * Stores a user indication in SQLite and maps it from JSON. An indication is a message with a
 * title, flavor, time window and creator, and it carries sync bookkeeping through ISynchronizable.
 * The local Id is auto-incremented and kept out of JSON, while the JSON "id" goes to ExternalId,
 * so the two keys are independent.
 */
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace MisaNor.Core.Models.Users
{
    [Table("user_indications")]
    public class Indication : ISynchronizable
    {
        string _title;
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int? Id { get; set; }

        [JsonProperty("id")]
        public int ExternalId { get; set; }

        public bool HasBeenOpened { get; set; }

        /// <summary>
        /// ShowWarning and Aggregate exist only in memory and are not stored as columns.
        /// </summary>
        [Ignore]
        public bool ShowWarning { get; set; }
        [Ignore]
        public bool Aggregate { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("indication_flavor")]
        public IndicationFlavor Flavor { get; set; }
        public string ObjectReference { get; set; }

        [JsonProperty("title")]
        public string ObjectTitle
        {
            // Falls back from an explicitly set title to Message, then to UserMessage. It returns
            // null only when all three are null.
            get => _title ?? Message ?? UserMessage;
            set => _title = value;
        }

        public string UserMessage { get; set; }
        public bool Completed { get; set; }

        [JsonProperty("start_time")]
        public DateTime? StartTime { get; set; }
        [JsonProperty("end_time")]
        public DateTime? EndTime { get; set; }
        public DateTime? DueTimestamp { get; set; }

        [ForeignKey(typeof(User))]
        public string CreatorId { get; set; }
        [ManyToOne]
        public User Creator { get; set; }

        [JsonProperty("version")]
        public string DocNum { get; set; }
        [JsonProperty("cursor")]
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}
