using System.Collections.Generic;

using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.MvvmCross;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using NodaMoney;
using Command = MisaNor.Core.Commands.Command;

namespace MisaNor.Core.Wrapper.Orders.Management
{
    #region using directives

    #endregion

    /// <summary>
    /// The wrapper to handle orders at the orders management.
    /// </summary>
    public class OrderManagementEntry : OrderManagementTemplate, IVisibility
    {
        // service to manage the view presentation
        private readonly IMvxViewDispatcher _dispatcher;

        // base order value
        private BaseOrder _order;

        #region properties

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        public BaseOrder Order
        {
            get => _order;
            set
            {
                _order = value;
                // Total is copied from the order when it is assigned, so later price changes on
                // the same order are not picked up. The order must not be null.
                Total = Order.TotalPrice;
                RaisePropertyChanged(() => Order);
            }
        }

        /// <summary>
        /// Gets or sets the order type description.
        /// </summary>
        public string OrderTypeDescription { get; set; }

        /// <summary>
        /// Gets the total price of the order in EURO format.
        /// </summary>
        public Money Total { get; set; }

        /// <summary>
        /// Gets or sets the orders parent element.
        /// </summary>
        public OrderManagementTemplate Header { get; set; }

        /// <inheritdoc />
        public override bool IsVisible
        {
            // With no header the entry is always visible. Otherwise the header has to be both
            // visible and open, and the casts throw if it lacks either interface.
            get => Header == null || (((IVisibility)Header).IsVisible && ((ICloseable)Header).IsOpen);
            set { }
        }

        #endregion

        /// <summary>
        /// Initializes the new instance of the <see cref="OrderManagementEntry"/>-class.
        /// </summary>
        /// <param name="order">The order.</param>
        public OrderManagementEntry(BaseOrder order)
        {
            // Order is set first, which also sets Total; the dispatcher is then resolved from the
            // IoC container.
            Order = order;
            _dispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
        }

        /// <summary>
        /// Shows the order detail view.
        /// </summary>
        public void ShowOrderDetailView()
        {
            // set the date filter if that is active!
            ViewModel?.SetSelectedDate(Order);

            // show the detail order view
            ((Command<BaseOrder>)Command.Create<ShowOrderCommand>()).Execute(Order);
        }

        /// <summary>
        /// Shows the related customer detail view.
        /// </summary>
        public void ShowCustomerDetailView()
        {
            // The customer id is passed under the key "customerId", which the customer detail view
            // model has to read.
            _dispatcher.ShowViewModel(new MvxViewModelRequest(
                typeof(CustomerDetailViewModel),
                new MvxBundle(new Dictionary<string, string> {{"customerId", Order.CustomerId}}),
                null));
        }
    }
}
