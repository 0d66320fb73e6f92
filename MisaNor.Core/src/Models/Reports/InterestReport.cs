/*
 * Report about an interested person, stored in its own SQLite table. It can also carry a customer
 * number, and whether that number is set marks the report as archived.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Customers;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Reports
{
    [Table("interest_reports")]
    public class InterestReport : SingleReport
    {
        [ForeignKey(typeof(InterestedPerson))]
        [IdocProperty("interested_person_id")]
        public string InterestedPersonId { get; set; }

        [ManyToOne]
        public InterestedPerson InterestedPerson { get; set; }

        //Interessentenmeldung mit Besuch
        [IdocProperty("report_with_visit")]
        public bool ReportWithVisit { get; set; }

        //wenn nicht vorhanden auch null übergeben
        [ForeignKey(typeof(Customer))]
        [IdocProperty("customer_number")]
        public string CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        [Ignore]
        public bool IsArchivedReport
        {
            // True whenever any customer number is set, including an empty string. It is computed,
            // not stored.
            get => CustomerId != null;
        }


        [IdocProperty("type")]
        public override string Type
        {
            get => "InterestReport";
            set
            {
            }
        }

    }
}
