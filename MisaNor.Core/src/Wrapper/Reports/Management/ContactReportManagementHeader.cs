using System;
using System.Collections.Generic;
using MisaNor.Core.Extensions;

namespace MisaNor.Core.Wrapper.Reports.Management
{
    /// <summary>
    /// The wrapper for the date header of a contact report.
    /// </summary>
    public class ContactReportManagementHeader : ContactReportManagementTemplate, ICloseable
    {
        #region properties

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <inheritdoc />
        public override bool IsVisible { get; set; }

        /// <inheritdoc />
        public bool IsOpen { get; set; }

        /// <inheritdoc />
        public bool ShowPrineroRed { get; set; }

        /// <summary>
        /// Gets or sets the child items.
        /// </summary>
        public List<ContactReportManagementEntry> Children { get; }

        #endregion

        /// <summary>
        /// Initializes the new instance of the
        /// <see cref="ContactReportManagementHeader"/>-class.
        /// </summary>
        /// <param name="date">
        /// The date where the report is associated with.
        /// </param>
        /// <param name="showDistricts">
        /// Indicator if the district should displayed in the output or not.
        /// </param>
        public ContactReportManagementHeader(DateTime date, bool showDistricts)
            : base(date, showDistricts)
        {
            // A new header starts open and visible with an empty child list. Its title is the date
            // written as dd.MM.yyyy, for example 03.07.2023.
            Children = new List<ContactReportManagementEntry>();
            Title = Date.ToString("dd.MM.yyyy");
            ShowPrineroRed = true;
            IsOpen = true;
            IsVisible = true;
        }

        /// <summary>
        /// Adds another child item to the <see cref="ContactReportManagementHeader"/>.
        /// </summary>
        /// <param name="child">The child entry.</param>
        public void AddChild(ContactReportManagementEntry child)
        {
            // Children are kept in the order they are added, and duplicates are not checked.
            Children.Add(child);
        }
    }
}
