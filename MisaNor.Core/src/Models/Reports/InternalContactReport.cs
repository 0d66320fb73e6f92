/*
 * Internal contact report with an optional linked address, stored in its own table. It reports a
 * fixed type name to IDOC.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Common;
using NodaMoney;

namespace MisaNor.Core.Models.Reports
{
    [Table("internalcontact_reports")]
    public class InternalContactReport : SingleReport
    {

        //Address 1:1
        [OneToOne]
        [IdocProperty("report_address", true)]
        public Address Address { get; set; }

        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        [IdocProperty("type")]
        public override string Type
        {
            // A constant discriminator. The setter ignores any value.
            get => "InternalContactReport";
            set
            {
            }
        }
    }

}
