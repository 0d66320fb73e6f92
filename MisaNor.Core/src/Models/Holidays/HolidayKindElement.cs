/*
 * Describes one period of a holiday request: its holiday type, start and end day and a note. It is
 * stored in SQLite and linked many-to-one to a HolidayRequest through RequestId. For JSON, the
 * type and both dates go through string proxies ("type", "begin", "end") that format and parse
 * them, while Type, End and the link fields are excluded. Days counts the working days in the
 * period and Name gives the display text of the type; neither is stored.
 */
using System;
using MisaNor.Core.Extensions;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Holidays
{
    [Table("holiday_kind_elements")]
    public class HolidayKindElement
    {
        [PrimaryKey, AutoIncrement] 
        [JsonIgnore] 
        public int? Id { get; set; }
        
        [ForeignKey(typeof(HolidayRequest))]
        [JsonIgnore]
        public int? RequestId { get; set; }
        
        [ManyToOne]
        [JsonIgnore]
        public HolidayRequest Request { get; set; }
        
        [JsonIgnore] 
        public HolidayTypes Type { get; set; }

        [JsonIgnore] 
        private DateTime _start;

        public DateTime Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
            }
        }
        
        [JsonIgnore] 
        private DateTime _end;

        [JsonIgnore]
        public DateTime End
        {
            get
            {
                return _end;
            }
            set
            {
                _end= value.Kind== DateTimeKind.Utc ? value.ToLocalTime() :value;
            }
        }
        
        [JsonProperty("notice")]
        public string Note { get; set; }

        [SQLite.Ignore]
        [JsonIgnore]
        public int Days
        {
            get
            {
                DateTime t = Start;
                int counter = 0;

                // Walks day by day from Start up to and including End, counting each day for which
                // IsWeekendOrHolidays is false. A Monday start and a Friday end give 5 if none of
                // those days is flagged. End before Start gives 0, and the count is recomputed on
                // every read.
                while (t.CompareTo(End) <= 0)
                {
                    if (!t.IsWeekendOrHolidays())
                    {
                        counter++;
                    }

                    t = t.AddDays(1);
                }

                return counter;
            }
        }

        [SQLite.Ignore]
        [JsonIgnore]
        public string Name
        {
            get { return HolidayTypeHelper.TypeToString(Type); }
        }

        [JsonIgnore]
        public DateTime? OverTimeReferenceDate { get; set; }
        
        [SQLite.Ignore]
        [JsonProperty("type")]
        public string TypeAsString
        {
            // Emits the upper-cased backend code, so Normal gives "NORMAL". The setter lower-cases
            // before matching, so that form parses back.
            get { return HolidayTypeHelper.TypeToString(Type, true, true); }
            set{Type = HolidayTypeHelper.StringToHolidayType(value);}
        }
        
        [SQLite.Ignore]
        [JsonProperty("begin")]
        public string StartAsString
        {
            // Only the date part is sent. DateTime.Parse of such text gives an Unspecified kind,
            // which the Start setter keeps unchanged.
            get { return Start.ToString("yyyy-MM-dd"); }
            set{Start=DateTime.Parse(value);}
        }
        
        [SQLite.Ignore]
        [JsonProperty("end")]
        public string EndAsString
        {
            get { return End.ToString("yyyy-MM-dd"); }
            set{End=DateTime.Parse(value);}
        }

        public HolidayKindElement()
        {

        }

        public HolidayKindElement(HolidayTypes type)
        {
            Type = type;
        }
    }
}
