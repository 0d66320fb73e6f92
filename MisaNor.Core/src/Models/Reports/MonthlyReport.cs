/*
 * Converts a `DateTime` month into the German-named `Month` enum, and defines the monthly report
 * that groups one user's daily travel reports. The report stores a date-only `Date` alongside
 * separate `Month` and `Year` fields. `MonthNumber` turns the enum back into 1–12. Receipts are
 * held only in memory.
 */
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Reports
{
    public static class DateTimeToMonthConverter
    {
        /// <summary>
        /// `DateTime.Month` is always 1–12, so the final else branch cannot be reached for a valid
        /// date. For example, 2021-03-15 gives `März`.
        /// </summary>
        public static Month GetMonthForDateTime(DateTime dt)
        {
            if (dt.Month == 1)
                return Month.Januar;
            else if (dt.Month == 2)
                return Month.Februar;
            else if (dt.Month == 3)
                return Month.März;
            else if (dt.Month == 4)
                return Month.April;
            else if (dt.Month == 5)
                return Month.Mai;
            else if (dt.Month == 6)
                return Month.Juni;
            else if (dt.Month == 7)
                return Month.Juli;
            else if (dt.Month == 8)
                return Month.August;
            else if (dt.Month == 9)
                return Month.September;
            else if (dt.Month == 10)
                return Month.Oktober;
            else if (dt.Month == 11)
                return Month.November;
            else if (dt.Month == 12)
                return Month.Dezember;
            else
                return Month.Januar;
        }
    }

    [Table("monthly_reports")]
    public class MonthlyReport
    {
        private DateTime _date;

        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        public DateTime Date
        {
            get
            {
                return _date.Date;
            }
            set
            {
                // A UTC input is moved to local time first, so the stored date is the local
                // calendar day.
                _date = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _date = _date.Date;
            }
        }

        /// <summary>
        /// Stored apart from `Date`. Nothing here keeps `Month` and `Year` in step with `Date`.
        /// </summary>
        public Month Month { get; set; }

        public int Year { get; set; }

        [ForeignKey(typeof(Users.User))]
        public string UserId { get; set; }

        [ManyToOne]
        public Users.User User { get; set; }

        /// <summary>
        /// Filled from travel reports whose `MonthlyReportId` points at this row.
        /// </summary>
        [OneToMany]
        public List<TravelReport> DailyReports { get; set; }

        /// <summary>
        /// Not stored, so callers must fill it themselves.
        /// </summary>
        [Ignore]
        public List<Receipt> Receipts { get; set; }

        /// <summary>
        /// This is the reverse of `GetMonthForDateTime`. It returns 0 for an enum value outside the
        /// twelve named months.
        /// </summary>
        public int MonthNumber
        {
            get
            {
                if (Month == Month.Januar)
                    return 1;
                else if (Month == Month.Februar)
                    return 2;
                else if (Month == Month.März)
                    return 3;
                else if (Month == Month.April)
                    return 4;
                else if (Month == Month.Mai)
                    return 5;
                else if (Month == Month.Juni)
                    return 6;
                else if (Month == Month.Juli)
                    return 7;
                else if (Month == Month.August)
                    return 8;
                else if (Month == Month.September)
                    return 9;
                else if (Month == Month.Oktober)
                    return 10;
                else if (Month == Month.November)
                    return 11;
                else if (Month == Month.Dezember)
                    return 12;
                else
                    return 0;
            }
        }

    }
}
