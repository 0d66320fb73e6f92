using System;

namespace MisaNor.Core.Wrapper.Reports.Management
{
    /// <summary>
    /// The base class for all report management for contacts objects.
    /// </summary>
    public abstract class ContactReportManagementTemplate : IVisibility
    {
        /// <inheritdoc />
        public abstract bool IsVisible { get; set; }

        /// <summary>
        /// Gets or sets the date when the report has been created.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets the indicator if the district should display or not.
        /// </summary>
        public bool ShowDistricts { get; }

        /// <summary>
        /// Initializes the new instance of the <see cref="ContactReportManagementTemplate"/>-class.
        /// </summary>
        /// <param name="date">
        /// The date where the report is associated with.
        /// </param>
        /// <param name="showDistricts">
        /// Indicator if the district should displayed in the output or not.
        /// </param>
        protected ContactReportManagementTemplate(DateTime date, bool showDistricts)
        {
            // The date is kept as given, time included; subclasses format it themselves.
            Date = date;
            ShowDistricts = showDistricts;
        }
    }
}
