using MisaNor.Core.Extensions;
using MvvmCross.ViewModels;
using System;
using System.Globalization;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    #region using directives

    #endregion

    /// <summary>
    /// The wrapper to handle the date entry to collapse
    /// the elements at the management view.
    /// </summary>
    public class OrderManagementHeader : OrderManagementTemplate, ICloseable, IVisibility
    {
        // indicator if this item is collapsed or not
        private bool _isOpen;

        // the date to display
        private DateTime _date;

        private bool _isVisible;

        #region properties

        /// <summary>
        /// Gets or sets the title to display.
        /// </summary>
        public string Title { get; set; }

        /// <inheritdoc />
        public bool IsOpen
        {
            get => _isOpen; 
            set
            {
                _isOpen = value;
                RaisePropertyChanged(() => IsOpen);
            }
        }

        /// <summary>
        /// Gets or sets the contract date value.
        /// </summary>
        public DateTime Date
        {
            get => _date;
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        /// <inheritdoc />
        public bool ShowPrineroRed { get; set; }

        /// <inheritdoc />
        public override bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        #endregion

        /// <summary>
        /// Initializes the wrapper
        /// </summary>
        /// <param name="date">The date of the header.</param>
        public OrderManagementHeader(DateTime date)
        {
            // An invalid date gets the title "n.a.". Any other date gives the month name in the
            // current culture followed by the year.
            Date = date;
            // set the title
            Title = Date.IsValid() ? Date.ToString("MMMM", CultureInfo.CurrentCulture) + " " + Date.Year : "n.a.";

            // set the default value for the items
            _isOpen = true;
            // The backing fields are set directly, so no change events are raised while the header
            // is built.
            _isVisible = true;
            ShowPrineroRed = true;
        }
    }
}
