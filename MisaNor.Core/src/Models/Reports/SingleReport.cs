/*
 * Base class for the individual reports kept inside a travel report. It holds the user link,
 * notes, dates and ordering that every subtype shares, each named for IDOC through `IdocProperty`.
 * `Date` and `SendDate` keep only the local calendar day. The creation and update timestamps keep
 * their time, but UTC input is moved to local time. Subtypes override the virtual `Type` to give a
 * fixed discriminator, and `IndexInTravelReport` gives the position within the parent travel
 * report.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using User = MisaNor.Core.Models.Users.User;

namespace MisaNor.Core.Models.Reports
{
    public class SingleReport : ISingleReport
    {
        private SynchronizationStatus _syncStatus;
        private string _syncError;

        private DateTime _date;
        private DateTime _sendDate;
        /// <summary>
        /// Plain backing field. Its property adds no logic.
        /// </summary>
        private bool _isSendInOtherTravelReport;
        private DateTime _creationDateTime;
        private DateTime _updateDateTime;

        public SingleReport()
        {
        }

        #region Database variables

        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        //User n:1
        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        #endregion

        //reporttype idoc
        [Ignore]
        [IdocProperty("type")]
        public virtual string Type { get; set; }

        //notiz
        [IdocProperty("annotation")]
        public virtual string Annotation { get; set; }

        //routen notiz
        [IdocProperty("route_annotation")]
        public string RouteAnnotation { get; set; }

        [ManyToOne]
        public User User { get; set; }

        //"notes": "string",
        [IdocProperty("notes")]
        public string Notes { get; set; }

        //[2017-06-25]
        [IdocProperty("date", false, null, null, "yyyy-MM-dd")]
        public DateTime Date
        {
            get
            {
                return _date.Date;
            }
            set
            {
                // UTC is converted to local before the time is cut off, so the day matches the
                // user's local calendar.
                _date = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _date = _date.Date;
            }
        }

        //[2017-06-25]
        [IdocProperty("send_date", false, null, null, "yyyy-MM-dd")]
        public DateTime SendDate
        {
            get
            {
                return _sendDate.Date;
            }
            set
            {
                // Same normalization as `Date`, giving a local calendar day with no time.
                _sendDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _sendDate = _sendDate.Date;
            }
        }

        //"out_of_band": true, //deactivateDriveReport
        [IdocProperty("out_of_band")]
        public bool IsSendInOtherTravelReport
        {
            get
            {
                return _isSendInOtherTravelReport;
            }
            set
            {
                _isSendInOtherTravelReport = value;
            }
        }

        //"client_created_at": "2017-04-12T09:06:09+00:00",
        [IdocProperty("client_created_at", false, null, null, "yyyy-MM-ddTHH:mm:ssK")]
        public DateTime CreationDateTime
        {
            get
            {
                return _creationDateTime;
            }
            set
            {
                // The time of day is kept. After conversion a UTC value has Local kind, so the "K"
                // pattern writes the local offset. An Unspecified value is kept as is, and "K"
                // writes no offset for it.
                _creationDateTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
            }
        }

        //"client_updated_at": "2017-04-12T09:06:09+00:00",
        [IdocProperty("client_updated_at", false, null, null, "yyyy-MM-ddTHH:mm:ssK")]
        public DateTime UpdateDateTime
        {
            get
            {
                return _updateDateTime;
            }
            set
            {
                _updateDateTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
            }
        }

        /// <summary>
        /// The position of this report within its travel report, sent as `sort_index`.
        /// </summary>
        [IdocProperty("sort_index")]
        public int IndexInTravelReport { get; set; }
    }
}
