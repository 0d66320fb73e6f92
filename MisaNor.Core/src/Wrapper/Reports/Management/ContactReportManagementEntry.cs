namespace MisaNor.Core.Wrapper.Reports.Management
{
    /// <summary>
    /// The wrapper of a contact report to display at a management view.
    /// </summary>
    public class ContactReportManagementEntry : ContactReportManagementTemplate
    {
        #region properties

        /// <summary>
        /// Gets the header.
        /// </summary>
        public ContactReportManagementHeader Header { get; }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // An entry is shown only while its date header is visible and open. With no header it
            // is hidden, and the setter ignores writes.
            get => Header != null && Header.IsOpen && Header.IsVisible;
            set { }
        }

        /// <summary>
        /// Gets the single report wrapper.
        /// </summary>
        public SingleReportWrapper Report { get; }

        /// <summary>
        /// Gets the name of the district.
        /// </summary>
        public string District { get; }

        #endregion

        /// <summary>
        /// Initializes the new instance of the
        /// <see cref="ContactReportManagementEntry"/>-class.
        /// </summary>
        /// <param name="report">The reporting wrapper.</param>
        /// <param name="header">The date header.</param>
        /// <param name="showDistricts">
        /// Indicator if the district should displayed in the output or not.
        /// </param>
        public ContactReportManagementEntry(
            SingleReportWrapper report,
            ContactReportManagementHeader header,
            bool showDistricts)
            : base(report.Report.Date, showDistricts)
        {
            // The base call already reads report.Report.Date, so report must not be null even
            // though this line checks it for null.
            Header = header;
            Report = report;
            District = report?.Report?.UserId;
        }
    }
}
