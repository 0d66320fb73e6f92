using MisaNor.Core.Extensions;
using MvvmCross.ViewModels;
using NodaMoney;
using System;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The wrapper to handle the contract date entry to collapse
    /// the elements at the management view.
    /// </summary>
    public class OrderManagementSectionHeader : OrderManagementTemplate, ICloseable, IVisibility
    {
        // the backing-field to determine if the section is open or not
        private bool _isOpen;

        // the backing-field for the total value from the order
        private Money _total;

        #region properties

        /// <summary>
        /// Gets or sets the parent header.
        /// </summary>
        public OrderManagementHeader Header { get; set; }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // A section is shown whenever its parent header is open, or when it has no parent
            // header. Writes are ignored.
            get => Header == null || Header.IsOpen;
            set { }
        }

        /// <inheritdoc />
        public bool IsOpen
        {
            // The section counts as open only while its parent header is open too; with no header
            // it is always closed.
            get => Header != null && Header.IsOpen && _isOpen;
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }

        /// <summary>
        /// Gets or sets the total value.
        /// </summary>
        public Money Total
        {
            get => _total;
            set
            {
                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }

        /// <inheritdoc />
        public bool ShowPrineroRed { get; set; }

        /// <summary>
        /// Gets or sets the name of the header (contract date).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the contract date.
        /// </summary>
        public DateTime Date { get; set; }

        #endregion

        /// <summary>
        /// Initializes the new instance of the <see cref="OrderManagementSectionHeader"/>-class.
        /// </summary>
        /// <param name="contractDate">The contract date.</param>
        /// <param name="header">The <see cref="OrderManagementHeader"/>-value.</param>
        public OrderManagementSectionHeader(DateTime contractDate, OrderManagementHeader header)
        {
            // IsOpen is set before Header, so the event it raises reports false; the stored open
            // state becomes effective once the header is assigned.
            IsOpen = true;
            ShowPrineroRed = false;
            Date = contractDate;
            Header = header;
            // An invalid contract date is named "n.a.". Any other date gives dd.MM.yyyy, for
            // example 03.07.2023.
            Name = Date.IsValid() ? Date.ToString("dd.MM.yyyy") : "n.a.";
        }
    }
}
