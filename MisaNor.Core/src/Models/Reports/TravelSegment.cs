/*
 * Stores one span of travel time on a given day for a user in travel_segments, serialized through
 * IdocJsonConverter with start and end carrying an hours-and-minutes format.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Users;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Reports
{
    [Table("travel_segments")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class TravelSegment
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        [IdocProperty("start", isKey: false, format : "hh:mm")]
        public TimeSpan Start { get; set; }

        [IdocProperty("end", isKey: false, format : "hh:mm")]
        public TimeSpan End { get; set; }

        private DateTime _date;
        public DateTime Date
        {
            get { return _date.Date; }
            // UTC input is converted to local time before truncation, so the stored date is the
            // local calendar day.
            set
            {
                _date = value.Kind == DateTimeKind.Utc
                    ? value.ToLocalTime()
                    : value;

                _date = _date.Date;
            }
        }

        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        [ManyToOne]
        public User User { get; set; }
    }
}
