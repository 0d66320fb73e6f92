/*
 * Defines the shapes for a travel report and its single reports. TravelReportRestWrapper extends
 * TravelReport, is mapped to the "travel_reports" table and uses IdocJsonConverter with Json.NET.
 * Its single reports are held in a list that the table mapping skips. Each SingleReportRestWrapper
 * property carries an IdocProperty key.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Reports;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.RestWrapper.Reports
{
    [SynchronizableIgnore]
    [JsonConverter(typeof(IdocJsonConverter))]
    [Table("travel_reports")]
    public class TravelReportRestWrapper : Models.Reports.TravelReport
    {
        /// <summary>
        /// SQLite's Ignore keeps this list out of the travel_reports columns, so it exists only on
        /// the object and under the IdocProperty key "single_reports".
        /// </summary>
        [Ignore]
        [MisaNor.Core.Annotations.IdocProperty("single_reports", byPassWrapper: true)]
        public List<SingleReportRestWrapper> SingleReportRestWrappers { get; set; }
    }

    public class SingleReportRestWrapper
    {
        [MisaNor.Core.Annotations.IdocProperty("annotation")]
        public string Annotation { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("route_annotation")]
        public string RouteAnnotation { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("notes")]
        public string Notes { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("type")]
        public string Type { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("report_address", byPassWrapper: true)]
        public Address Address { get; set; }

        /// <summary>
        /// The property name and key differ here and for CustomerId, so renaming OrderId or
        /// CustomerId leaves the "order_number" and "customer_number" keys unchanged.
        /// </summary>
        [MisaNor.Core.Annotations.IdocProperty("order_number")]
        public string OrderId { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("customer_contact_report_type")]
        public string CustomerContactReportType { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("customer_number")]
        public string CustomerId { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("interested_person_id")]
        public string InterestedPersonId { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("sort_index")]
        public int SortIndex { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("report_with_visit")]
        public bool ReportWithVisit { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("out_of_band")]
        public bool OutOfBand { get; set; }

        /// <summary>
        /// Both dates are non-nullable, so a report whose dates are never set holds
        /// DateTime.MinValue.
        /// </summary>
        [MisaNor.Core.Annotations.IdocProperty("date")]
        public System.DateTime Date { get; set; }

        [MisaNor.Core.Annotations.IdocProperty("send_date")]
        public System.DateTime SendDate { get; set; }
    }
}
