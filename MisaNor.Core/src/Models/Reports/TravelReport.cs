/*
 * Daily travel report, stored in SQLite and sent through `IdocJsonConverter` as the IDOC send
 * root. It gathers cars, travel segments, receipts and single reports as lists. These lists are
 * marked `Ignore` for SQLite and sent as nested IDOC collections, so they must be loaded and
 * attached apart from this row. Catering costs and deductions are euro `Money` values carried by
 * decimal columns. `Date` holds only a local calendar day, and `Year`, `Month` and `Day` are views
 * that rebuild it. Each report can belong to one `MonthlyReport` through a nullable key, and it
 * carries the sync status and error needed by `ISynchronizable`.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using User = MisaNor.Core.Models.Users.User;

namespace MisaNor.Core.Models.Reports
{
    [JsonConverter(typeof(IdocJsonConverter))]
    [Name("Reisebericht")]
    [IdocSendRoot("", true)]
    [Table("travel_reports")]
    public class TravelReport : ISynchronizable
    {
        private DateTime _date;

        private DateTime _creationDateTime;
        private DateTime _updateDateTime;


        #region Database variables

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
                // UTC input becomes local before the time is dropped, so the stored value is a
                // local calendar day.
                _date = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _date = _date.Date;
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
                // The time is kept, and UTC input is moved to local time, as in `SingleReport`.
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

        //fixes problems with every db election rule
        [Ignore]
        public TravelReport HotFixReport => this;

        #endregion


        #region IDOC relevant variables
        //signaling whether the user wants out of band sending
        [IdocProperty("out_of_band")]
        public bool OutOfBands { get; set; }

        //User n:1
        [ForeignKey(typeof(User))]
        [IdocProperty("employee")]
        public string CreatingUserId { get; set; }

        //User n:1
        [ManyToOne]
        public User CreatingUser { get; set; }

        /// <summary>
        /// Not a column. It is stored through `CateringCostsValue`, whose setter always creates
        /// euro.
        /// </summary>
        [Ignore]
        public Money CateringCosts { get; set; }

        [IdocProperty("catering_cost_value")]
        public decimal CateringCostsValue { get { return CateringCosts.Amount; } set { CateringCosts = Money.Euro(value); } }

        /// <summary>
        /// Stored through `CateringDeductionValue`, in euro, like `CateringCosts`.
        /// </summary>
        [Ignore]
        public Money CateringDeduction { get; set; }
        
        [IdocProperty("catering_deduction_value")]
        public decimal CateringDeductionValue { get { return CateringDeduction.Amount; } set { CateringDeduction = Money.Euro(value); } }

        // other_transport
        [IdocProperty("other_transport")]
        public bool OtherTransportChecked { get; set; }

        //break_minutes
        [IdocProperty("break_minutes")]
        public int BreakMinutes { get; set; }

        //breakfast
        [IdocProperty("breakfast")]
        public bool BreakfastChecked { get; set; }

        //lunch
        [IdocProperty("lunch")]
        public bool LunchChecked { get; set; }

        //dinner
        [IdocProperty("dinner")]
        public bool DinnerChecked { get; set; }

        [Ignore]
        [IdocProperty("car_reports", true)]
        public List<TravelReportCar> Cars { get; set; }

        [Ignore]
        [IdocProperty("travel_segments", true)]
        public List<TravelSegment> TravelSegments { get; set; }

        [Ignore]
        [IdocProperty("receipts", true)]
        public List<Receipt> Receipts { get; set; }

        /// <summary>
        /// The only list marked required for IDOC.
        /// </summary>
        [Ignore]
        [IdocProperty("single_reports", true, required: true)]
        public List<SingleReport> Reports { get; set; }
        #endregion

        #region IDOC relevant variables - to be ignored in serialization
        /// <summary>
        /// Null while the report belongs to no monthly report. `MonthlyReport.DailyReports` is
        /// resolved through this key.
        /// </summary>
        [ForeignKey(typeof(MonthlyReport))]
        public int? MonthlyReportId { get; set; }

        [ManyToOne]
        public MonthlyReport MonthlyReport { get; set; }
        #endregion

        #region IDOC relevant variables - only in serialization
        /// <summary>
        /// Stored as entered. Nothing here checks that it equals private plus business kilometres.
        /// </summary>
        [IdocProperty("driven_kilometres")]
        public int Kilometres
        {
            get;
            set;
        }
        [IdocProperty("driven_private_kilometres")]
        public int PrivateKilometres
        {
            get;
            set;
        }
        [IdocProperty("driven_business_kilometres")]
        public int BusinessKilometres
        {
            get;
            set;
        }
        [Ignore]
        [IdocProperty("year")]
        public int Year
        {
            get => Date.Year;
            // Rebuilds `Date` while keeping its month and day. For example, 2020-02-29 with `Year`
            // set to 2021 throws, because February 29 does not exist in 2021.
            set => Date = new DateTime(value, Date.Month, Date.Day);
        }
        [Ignore]
        [IdocProperty("month")]
        public int Month
        {
            get => Date.Month;
            // Keeps the year and day. For example, 2021-01-31 with `Month` set to 4 throws,
            // because April has no 31st. Setting year, month and day in that order from a day-1
            // date avoids this.
            set => Date = new DateTime(Date.Year, value, Date.Day);
        }
        [Ignore]
        [IdocProperty("day")]
        public int Day
        {
            get => Date.Day;
            // Keeps the year and month. The new day must exist in that month, otherwise the
            // `DateTime` constructor throws.
            set => Date = new DateTime(Date.Year, Date.Month, value);
        }

        /// <summary>
        /// Sent under the IDOC name "version".
        /// </summary>
        [IdocProperty("version")]
        public string DocNum { get; set; }

        [IdocProperty("cursor")]
        public string Cursor { get; set; }

        /// <summary>
        /// Stored as a column, and required by `ISynchronizable`.
        /// </summary>
        public SynchronizationStatus SyncStatus
        {
            get;
            set;
        }
        public string SyncError
        {
            get;
            set;
        }



        #endregion
    }
}
