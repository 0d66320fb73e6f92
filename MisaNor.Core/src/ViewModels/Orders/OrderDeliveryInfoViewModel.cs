/*
 * Shows delivery details for one order: the order, its shipping address, and its order texts
 * merged into one display string. Prepare stores the order id. Initialize then loads the order and
 * picks the separate shipping address if the order has one, or else the consignee address from the
 * customer's assortment. It also sets the title and subtitle and loads the text allocations.
 * CreateFilteredOrderTexts sorts those allocations and joins their lines according to each line's
 * format sign.
 */
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Extensions;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Orders
{
    public class OrderDeliveryInfoViewModel : BaseNavigationViewModel, IMvxViewModel<OrderDeliveryInfoViewModel.Parameter>
    {
        /// <summary>
        /// Navigation parameter. OrderId can be set only inside this assembly and defaults to an
        /// empty string.
        /// </summary>
        public class Parameter
        {
            public string OrderId { get; internal set; } = string.Empty;
        }
        private readonly ICustomerService _customerService;
        private readonly IOrderService _orderService;

        /// <summary>
        /// Starts as an empty Parameter, so Initialize can read OrderId even if Prepare was never
        /// called.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        private Order _order;
        public Order Order
        {
            get => _order;
            set
            {
                _order = value;
                RaisePropertyChanged(() => Order);
            }
        }

        private Address _address;
        public Address Address
        {
            get => _address;
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        private string _filteredOrderText;
        public string FilteredOrderText
        {
            get => _filteredOrderText;
            set
            {
                _filteredOrderText = value;
                RaisePropertyChanged(() => FilteredOrderText);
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

        public OrderDeliveryInfoViewModel(ICustomerService customerService, IPopupCreator popupCreator,
            IUserService userService, IOrderService orderService, IMvxNavigationService navigationService) : base(
            popupCreator, userService, navigationService)
        {
            _customerService = customerService;
            _orderService = orderService;
            IsMandatoryLoading = true;
        }

        /// <summary>
        /// MvvmCross calls this before Initialize, so the id is in place when loading starts.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            
            // A blank id returns without loading anything, and the view then has no order, address
            // or texts.
            if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId))
            {
                return;
            }

            Order = await _orderService.GetOrderForOrderId(NavigationParameter.OrderId);

            // SeparateShippingAddressId decides the source. With a value, the order's own shipping
            // address is used; otherwise the consignee address is looked up for the order's
            // customer.
            if (Order.SeparateShippingAddressId.HasValue)
            {
                Address = Order.SeparateShippingAddress;
            }
            else
            {
                var assortment = (await _customerService.GetCustomerAssortmentByCustomerId(Order.CustomerId));
                Address = assortment.Consignee.Address;
            }

            var description = await _orderService.GetOrderTypeDescription(Order, "");
            // Falls back to the word Auftrag when the service gives no description. For example,
            // description Lieferung and id 42 give Lieferung: 42.
            Title = string.IsNullOrWhiteSpace(description) ? $"Auftrag: {Order.Id}" : $"{description}: {Order.Id}";

            // The subtitle is the customer id followed by the name. The name is empty when the
            // order has no Customer loaded, giving for example 1001: with nothing after it.
            var customerName = Order.Customer != null ? Order.Customer.Name : string.Empty;
            SubTitle = Order.CustomerId + ": " + customerName;
            Order.Texts = await _orderService.GetOrderTextAllocationsForOrder(Order.Id);
            // The joined text is built only when there is at least one allocation; otherwise
            // FilteredOrderText keeps its earlier value.
            if (Order.Texts.Any()) CreateFilteredOrderTexts();
            
            IsMandatoryLoading = false;

        }

        /// <summary>
        /// Joins the sorted lines into one string. While the result is still null or blank, the
        /// next line replaces it. After that, a line with no sign is added after a space, one with
        /// * after a newline, and one with = directly, while a line with any other sign is left
        /// out. For example, A, B, C with * and D with = give A B, a newline, then CD.
        /// </summary>
        private void CreateFilteredOrderTexts()
        {
            var texts = Order.Texts;

            // first we have to sort by CustomerTextSectionId && OrderNumber
            texts = texts.OrderBy(alloc => alloc.CustomerTextSectionId).ThenBy(alloc => alloc.OrderTextLine.OrderNumber).ToList();
            
            // con´catenate strings to each other depending on the given FormatSign

            string customerTextString = null;
            for (int i = 0; i < texts.Count; i++)
            {
                // check if we already started concatenating the lines (first iteration)
                if (string.IsNullOrWhiteSpace(customerTextString))
                {
                    customerTextString = texts[i].OrderTextLine.Line;
                    continue;
                }

                // this is a normal line (concatenate with breakspace)
                if (string.IsNullOrEmpty(texts[i].OrderTextLine.FormatSign))
                {
                    customerTextString = $"{customerTextString} {texts[i].OrderTextLine.Line}";
                }
                // this is a new line (concatenate with \n)
                else if (texts[i].OrderTextLine.FormatSign != null && texts[i].OrderTextLine.FormatSign.Equals("*"))
                {
                    customerTextString = $"{customerTextString}\n{texts[i].OrderTextLine.Line}";
                }
                
                // this will continue in the next line
                else if (texts[i].OrderTextLine.FormatSign != null && texts[i].OrderTextLine.FormatSign.Equals("="))
                {
                    customerTextString += texts[i].OrderTextLine.Line;
                }
            }
            // printable string is finished
            FilteredOrderText = customerTextString;
        }
    }
}
