/*
 * Shows the line items of one order as a list of templates built by the order service, with a
 * total taken from section summaries. Prepare stores the order id. Initialize loads the order,
 * sets the title and subtitle, and makes the order's customer the current customer. It then builds
 * the template list and hands it to a FilterFunctions helper, whose Filter output becomes
 * OrderList. TotalPrice sums over the helper's unfiltered items, so showing or hiding rows does
 * not change it.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Orders.Detail;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NodaMoney;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Orders
{
    public class OrderDetailViewModel : BaseOrderCustomerNavigationViewModel, IMvxViewModel<OrderDetailViewModel.Parameter>
    {
        public class Parameter
        {
            public string OrderId { get; internal set; }
        }

        private readonly IOrderService _orderService;

        /// <summary>
        /// Starts at 0 euro and adds the total of each OrderListSectionSummary among the unfiltered
        /// items. For example, summaries of 10 and 5.50 euro give 15.50 euro. Without a list or
        /// helper, the total is 0 euro.
        /// </summary>
        public Money TotalPrice
        {
            get
            {
                Money total = Money.Euro(0);
                if (OrderList == null || _filterFunctions == null)
                    return total;

                var summaries = _filterFunctions.GetUnfilteredItems().OfType<OrderListSectionSummary>();
                foreach (var summary in summaries)
                {
                    total += summary.Total;
                }

                return total;
            }
        }

        private ObservableCollection<OrderListTemplate> _orderList;

        public ObservableCollection<OrderListTemplate> OrderList
        {
            get => _orderList;
            set
            {
                _orderList = value;
                RaisePropertyChanged(() => OrderList);
                // TotalPrice has no field of its own, so it is re-announced whenever the list
                // changes.
                RaisePropertyChanged(() => TotalPrice);
            }
        }

        private bool _orderExists;

        public bool OrderExists
        {
            get => _orderExists;
            set
            {
                _orderExists = value;
                RaisePropertyChanged(() => OrderExists);
            }
        }

        /// <summary>
        /// Created in the constructor and never set to null afterwards.
        /// </summary>
        private FilterFunctions<OrderListTemplate> _filterFunctions;


        private MvxCommand _onOrderDeliveryInfoViewClickCommand;
        public ICommand OnOrderDeliveryInfoViewClickCommand
        {
            get
            {
                _onOrderDeliveryInfoViewClickCommand = _onOrderDeliveryInfoViewClickCommand ??
                                                       new MvxCommand(ShowOrderDeliveryInfoViewCommand);

                return _onOrderDeliveryInfoViewClickCommand;
            }
        }

        /// <summary>
        /// Passes _orderId, which stays empty until Initialize has found the order. The delivery
        /// view returns early for an empty id.
        /// </summary>
        private void ShowOrderDeliveryInfoViewCommand()
        {

            NavigateTo<OrderDeliveryInfoViewModel, OrderDeliveryInfoViewModel.Parameter>(
                new OrderDeliveryInfoViewModel.Parameter() {OrderId = _orderId});

        }



        /// <summary>
        /// Replaces OrderList with the helper's Filter result over the items set in Initialize,
        /// which also re-announces TotalPrice.
        /// </summary>
        public void FilterVisibility()
        {
            OrderList = _filterFunctions.Filter();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            OrderExists = false;
            // Nothing is loaded for a blank id, and OrderExists stays false.
            if (string.IsNullOrWhiteSpace(NaviagtionParameter.OrderId))
                return;

            IsMandatoryLoading = true;
            var order = await _orderService.GetOrderByType<Order>(NaviagtionParameter.OrderId);
            // A missing order shows an error and clears the loading flag, and _orderId keeps its
            // earlier value.
            if (order == null)
            {
                OrderExists = false;
                ShowErrorMessage("Fehler", "Zur Auftragsnummer liegt kein Auftrag vor.");
                IsMandatoryLoading = false;
                return;
            }

            OrderExists = true;
            
            // Stored only after the order is found, for the delivery info navigation.
            _orderId = NaviagtionParameter.OrderId;

            var description = await _orderService.GetOrderTypeDescription(order, "");
            Title = string.IsNullOrWhiteSpace(description) ? $"Auftrag: {order.Id}" : $"{description}: {order.Id}";

            // A missing customer puts a fixed German notice in the subtitle instead of a name.
            var customerName = order.Customer != null ? order.Customer.Name : "Kunde konnte nicht gefunden werden";
            SubTitle = order.CustomerId + ": " + customerName;

            // Only a loaded customer becomes CustomerService.CurrentCustomer; otherwise the
            // earlier current customer stays.
            if (order.Customer != null)
            {
                CustomerService.CurrentCustomer = order.Customer;
            }

            var tmp = await _orderService.GenerateOrderTemplateList(order, false);
            OrderList = tmp.ToObservableCollection();
            
            // The full list is registered as unfiltered before FilterVisibility. OrderList then
            // shows the filtered view while TotalPrice still sums the full list.
            _filterFunctions.SetUnfilteredItems(OrderList);
            FilterVisibility();


            IsMandatoryLoading = false;
        }


        /// <summary>
        /// MvvmCross calls this before Initialize.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NaviagtionParameter = parameter;
        }

        public Parameter NaviagtionParameter { get; private set; } = new Parameter();
        private string _orderId = "";

        public OrderDetailViewModel(IOrderService orderService, ICustomerService customerService,
                                    IPopupCreator popupCreator, IUserService userService,
                                    ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(customerService, orderService, popupCreator, userService, seminarOrderService, navigationService)
        {
            _orderService = orderService;
            // Loading shows from construction until Initialize clears it.
            IsMandatoryLoading = true;
            _filterFunctions = new FilterFunctions<OrderListTemplate>();
        }
        
    }
}
