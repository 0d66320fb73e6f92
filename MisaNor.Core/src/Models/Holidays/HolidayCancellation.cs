/*
 * Models the cancellation of a holiday request, stored locally in SQLite and exchanged with a
 * backend as JSON. The local Id stays out of JSON, and the server id travels as "id". The state
 * enum is not serialized itself but passes through BackendStatusString as "status". RequestId
 * links the cancellation one-to-one to its HolidayRequest, and DeciderId with Decider link the
 * deciding User. Sync fields are kept out of JSON.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Holidays
{
    [Table("holiday_cancellations")]
    [Name("Urlaubsantrag")]
    public class HolidayCancellation : ISynchronizable
    {
        private DateTime _submittedAt;
        
        [PrimaryKey, AutoIncrement]
        [JsonIgnore] 
        public int? Id { get; set; }
        
        [JsonProperty("id")]
        public int ExternalId { get; set; }
        
        [JsonIgnore]
        public HolidayRequestState Status { get; set; }
        
        [JsonProperty("notice")]
        public string Notice { get; set; }
        
        [JsonProperty("decider_note")]
        public string DeciderNotice { get; set; }
        
        [JsonProperty("submitted_at")]
        public DateTime SubmittedAt
        {
            get
            { 
                return _submittedAt;
            }
            set
            {
                // UTC input is stored as local time, and other kinds pass unchanged.
                _submittedAt= value.Kind==DateTimeKind.Utc ? value.ToLocalTime():value;
            }
        }
        
        [ForeignKey(typeof(HolidayRequest))]
        [JsonIgnore]
        public int? RequestId { get; set; }
        
        [OneToOne]
        [JsonIgnore]
        public HolidayRequest Request { get; set; }


        [ForeignKey(typeof(User))]
        [JsonProperty("decider_id")]
        
        
        public string DeciderId { get; set; }

        [ManyToOne]
        [JsonProperty("decided_by")]
        public User Decider { get; set; }

        [SQLite.Ignore]
        [JsonProperty("status")]
        public string BackendStatusString
        {
            get { return HolidayRequestStateHelper.RequestToString(Status, true); }
            set { Status = HolidayRequestStateHelper.StringToRequest(value); }
        }
        
        /// <summary>
        /// DocNum and Cursor carry no JSON attribute, so Json.NET uses their property names for
        /// them.
        /// </summary>
        public string DocNum { get; set; }
        public string Cursor { get; set; }
        
        [JsonIgnore]
        public SynchronizationStatus SyncStatus { get; set; }
        
        [JsonIgnore]
        public string SyncError { get; set; }

        public HolidayCancellation()
        {
        }
    }
}
