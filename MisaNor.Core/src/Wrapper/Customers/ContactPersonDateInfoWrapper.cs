/*
 * Holds one day label and two time windows in which a contact person can be reached, and formats
 * them as text. A day whose four times are all zero counts as unset: it shows the bare label and
 * empty time strings. AreDatesSame lets callers merge days that have identical windows.
 */
using System;

namespace MisaNor.Core.Wrapper.Customers
{
    public class ContactPersonDateInfoWrapper
    {
        public string Day { get; set; }
        public TimeSpan FromMorning { get; set; }
        public TimeSpan ToMorning { get; set; }
        public TimeSpan FromAfternoon { get; set; }
        public TimeSpan ToAfternoon { get; set; }

        public string DateInfo
        {
            get
            {
                // Example: Day "Mo" with times set gives "Mo:", and with all times zero gives
                // "Mo".
                if (IsDefaultValue())
                {
                    return Day;
                }
                return Day + ":";
            }
        }

        public string MorningFromTo
        {
            get
            {
                if (IsDefaultValue())
                {
                    return "";
                }
                // TimeSpan "hh" is the hour component, so a span of a day or more loses its days
                // part. Example: 08:00 and 12:00 give "08:00-12:00".
                return FromMorning.ToString(@"hh\:mm") + "-" + ToMorning.ToString(@"hh\:mm");
            }
        }

        public string AfternoonFromto
        {
            get
            {
                if (IsDefaultValue())
                {
                    return "";
                }
                return FromAfternoon.ToString(@"hh\:mm") + "-" + ToAfternoon.ToString(@"hh\:mm");
            }
        }


        public ContactPersonDateInfoWrapper(string day, TimeSpan fm, TimeSpan tm, TimeSpan fa, TimeSpan ta)
        {
            this.Day = day;
            this.FromMorning = fm;
            this.ToMorning = tm;
            this.FromAfternoon = fa;
            this.ToAfternoon = ta;
        }

        public bool AreDatesSame(ContactPersonDateInfoWrapper cpdiw)
        {
            // Compares only the four times, not Day, which is what lets days with different labels
            // merge.
            return this.FromAfternoon == cpdiw.FromAfternoon && this.FromMorning == cpdiw.FromMorning && this.ToMorning == cpdiw.ToMorning && this.ToAfternoon == cpdiw.ToAfternoon;
        }

        public bool IsDefaultValue()
        {
            return this.FromAfternoon == default && this.FromMorning == default && this.ToMorning == default && this.ToAfternoon == default;
        }
    }
}
