/*
 * Turns German report-type labels into `CustomerContactReportType` values and defines the customer
 * contact report. The report is stored in its own SQLite table and linked to a customer, an order
 * and an address. `IdocProperty` attributes give each field its IDOC name. The report type is
 * exposed under two IDOC names, as an id and as a label, and both read and write the same enum
 * property.
 */
using System;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Common;
using NodaMoney;

namespace MisaNor.Core.Models.Reports
{
    public static class CustomerContactReportTypeExtensions
    {
        /// <summary>
        /// Three different order labels map to `VisitWithOrder`. Any unknown label falls through to
        /// `CustomerNotFound`, and so does null, because a switch on a null string takes the
        /// default branch.
        /// </summary>
        public static CustomerContactReportType StringToType(this string value)
        {
            switch (value)
            {
                case "Auftrag mit Besuch":
                    return CustomerContactReportType.VisitWithOrder;
                case "Besuch mit Auftrag":
                    return CustomerContactReportType.VisitWithOrder;
                case "Auftrag ohne Besuch":
                    return CustomerContactReportType.VisitWithOrder;
                case "Besuch, nicht angetroffen":
                    return CustomerContactReportType.CustomerNotFound;
                case "Besuch ohne Auftrag":
                    return CustomerContactReportType.VisitWithoutOrder;
                default:
                    return CustomerContactReportType.CustomerNotFound;
            }
        }
    }

    [Table("customercontact_reports")]
    public class CustomerContactReport : SingleReport
    {
        //Customer n:1
        [ForeignKey(typeof(Customers.Customer))]
        [IdocProperty("customer_number")]
        public string CustomerId { get; set; }

        [ManyToOne]
        public Customers.Customer Customer { get; set; }


        //CustomerContactReportType 1:1
        [IdocProperty("customer_contact_report_type_id")]
        [IdocConverter("VisitWithOrder", CustomerContactReportType.VisitWithOrder)]
        [IdocConverter("VisitWithoutOrder", CustomerContactReportType.VisitWithoutOrder)]
        [IdocConverter("CustomerNotFound", CustomerContactReportType.CustomerNotFound)]
        [Ignore]
        public CustomerContactReportType CustomerContactReportTypeId
        {
            // This property has no column of its own. Reads and writes go to
            // `CustomerContactReportType`, so the id form and the label form always carry the same
            // value.
            get => CustomerContactReportType;
            set
            {
                CustomerContactReportType = value;
            }
        }

        [IdocProperty("customer_contact_report_type", required: true)]
        [IdocConverter("Besuch mit Auftrag", CustomerContactReportType.VisitWithOrder)]
        [IdocConverter("Besuch ohne Auftrag", CustomerContactReportType.VisitWithoutOrder)]
        [IdocConverter("Besuch, nicht angetroffen", CustomerContactReportType.CustomerNotFound)]
        public CustomerContactReportType CustomerContactReportType { get; set; }

        //Order 1:1
        [OneToOne]
        public Orders.Order Order { get; set; }

        [ForeignKey(typeof(Orders.Order))]
        [IdocProperty("order_number")]
        public string OrderId { get; set; }


        //Address 1:1
        [OneToOne]
        [IdocProperty("report_address", true)]
        public Address Address { get; set; }

        /// <summary>
        /// Nullable key, where null means no address is linked.
        /// </summary>
        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        [Ignore]
        public override string Type
        {
            // Always returns the fixed discriminator. The empty setter discards any incoming
            // value, so deserialization cannot change the type.
            get => "CustomerContactReport";
            set
            {
            }
        }
    }

}
