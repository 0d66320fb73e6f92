using MisaNor.Core.Extensions;
using System;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The wrapper to handle the bill history creation date
    /// at the bill management.
    /// </summary>
    public class BillShoppingCartHeader : BillShoppingCartTemplate, ICloseable
    {
        /// <inheritdoc />
        public string Title => Date.ToMonthAndYear();

        /// <summary>
        /// Initializes the new instance of the <see cref="BillShoppingCartHeader"/>-class.
        /// </summary>
        /// <param name="date">The bill history creation date.</param>
        public BillShoppingCartHeader(DateTime date) : base(date)
        {
            // The header starts open and marked with the red selvedge; the month and year title
            // comes from the date.
            ShowPrineroRed = true;
            IsOpen = true;
        }

        /// <inheritdoc />
        public bool IsOpen { get; set; }

        /// <inheritdoc />
        public bool ShowPrineroRed { get; set; }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // Always visible, and writes are ignored.
            get => true;
            set
            {
            }
        }
    }
}
