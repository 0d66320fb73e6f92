using System;
using MisaNor.Core.Commands;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Reports;
using MvvmCross;
using NodaMoney;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Reports
{
    /// <summary>
    /// The single report wrapper that stores the additional information
    /// of the <see cref="SingleReport"/> models.
    /// </summary>
    public class SingleReportWrapper
    {
        #region properties

        /// <summary>
        /// Gets or sets the actual index in the list.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the description of the report.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the customer of the report.
        /// </summary>
        public string Customer { get; set; }

        /// <summary>
        /// Gets or sets the customer id of the report
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// Gets or sets the notes of the report.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the postal code of the street of the report.
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the city of the street of the report.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the full street (with number) of the report.
        /// </summary>
        public string StreetWithNumber { get; set; }

        /// <summary>
        /// Gets or sets the single report.
        /// </summary>
        public SingleReport Report { get; set; }

        /// <summary>
        /// Gets the total price of the order in EURO format.
        /// </summary>
        public string Total => Report is CustomerContactReport ? Money.Euro(Order.TotalPriceValue).ToString() : string.Empty;

        /// <summary>
        /// Gets the Order (could be null)
        /// </summary>
        public Order Order => (Report as CustomerContactReport)?.Order ?? new Order();

        /// <summary>
        /// Gets or sets if the order states should displayed.
        /// </summary>
        public bool ShowOrderState => (Report as CustomerContactReport)?.Order != null;

        /// <summary>
        /// Gets or sets whether this order should be sent OOB or not
        /// </summary>
        public bool SendInOutOfBand { get; set; }

        #endregion
    }
}
