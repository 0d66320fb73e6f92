using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Orders;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    /// <summary>
    /// The wrapper to handle orders at the bill management.
    /// </summary>
    public class BillEntry : BillTemplate
    {
        // the parent header-item
        private readonly BillHeader _header;

        // private backing-fields
        private Bill _bill;
        private string _orderTypeDescription;
        private string _billTypeDescription;


        #region properties

        /// <summary>
        /// Gets or sets the bill.
        /// </summary>
        public Bill Bill
        {
            get => _bill;
            set
            {
                _bill = value;
                RaisePropertyChanged(() => Bill);
            }
        }

        /// <summary>
        /// Gets or sets the order type description.
        /// </summary>
        public string OrderTypeDescription
        {
            get => _orderTypeDescription;
            set
            {
                _orderTypeDescription = value;
                RaisePropertyChanged(() => OrderTypeDescription);
            }
        }

        /// <summary>
        /// Gets or sets the order description.
        /// </summary>
        public string BillTypeDescription
        {
            get => _billTypeDescription;
            set
            {
                _billTypeDescription = value;
                RaisePropertyChanged(() => BillTypeDescription);
            }
        }

        #endregion

        /// <summary>
        /// Initializes the new instance of the <see cref="BillEntry"/>-class.
        /// </summary>
        /// <param name="bill">The <see cref="Bill"/> value.</param>
        /// <param name="header">The header <see cref="BillHeader"/>-object.</param>
        public BillEntry(Bill bill, BillHeader header)
        {
            // The header is stored before Bill is set, because visibility depends on it.
            _header = header;
            Bill = bill;
        }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // A bill is shown only while its header is visible and open; with no header it is
            // hidden. Writes are ignored.
            get => _header != null && _header.IsVisible && _header.IsOpen;
            set
            {
            }
        }
    }
}
