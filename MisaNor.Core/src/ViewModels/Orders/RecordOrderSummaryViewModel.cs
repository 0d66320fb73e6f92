/*
 * Summary step of recording an order. It loads the pending order named in the navigation
 * parameter, builds the order's cart template list and material groups, and shows the order's
 * total price. The customer is then loaded through the base class, and the LoadCustomer override
 * sets OrderId from the order service's current order.
 */
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.ViewModels.Customers;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using System.Threading.Tasks;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Wrapper.Orders.Detail;
using MvvmCross.Base;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Orders
{
    public class RecordOrderSummaryViewModel : BaseOrderSummaryViewModel,
        IMvxViewModel<RecordOrderSummaryViewModel.Parameter>
    {
        private readonly IOrderService _orderService;

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public RecordOrderSummaryViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISeminarOrderService seminarOrderService, IProductService productService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, seminarOrderService, productService, navigationService)
        {
            _orderService = orderService;
            IsEditable = true;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        // Init the vm
        public override async Task Initialize()
        {
            // basis logic first...
            await base.Initialize();

            // Without an order id, nothing is loaded beyond the base step.
            if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId)) return;

            var orderId = NavigationParameter.OrderId;

            IsLoading = true;

            // The loading flag is set before the lookup and cleared on both the early return and
            // the normal end.
            var order = await _orderService.GetOrderByType<PendingOrder>(orderId);
            // A missing order clears the loading state and returns.
            if (order == null)
            {
                IsLoading = false;
                return;
            }

            OrderId = orderId;
            RaisePropertyChanged(() => Title);

            // The cart templates are generated from the order and grouped into material groups
            // before base.Init runs. TotalPrice comes from the order itself.
            var shoppingCart = await _orderService.GenerateOrderTemplateList(order, true);
            TotalPrice = order.TotalPrice;
            await InitializeMaterialGroups(shoppingCart);
            
            // The base class implementation runs here because the Init override below is empty.
            base.Init(order.CustomerId, NavigationParameter.ReportId, NavigationParameter.SingleReportId);
            IsLoading = false;
        }

        /// <summary>
        /// Does nothing. Initialize calls the base implementation directly.
        /// </summary>
        public override async void Init(string orderId, int reportId, int singleReportId)
        {
        }

        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);

            // After the base load, the current order's id replaces the OrderId set in Initialize.
            var order = _orderService.GetCurrentOrder();

            OrderId = order.Id;
            RaisePropertyChanged(() => Title);
        }
        
        /// <summary>
        /// Passed to Prepare. The setters are internal, so only code in this assembly fills it.
        /// </summary>
        public class Parameter
        {
            public string OrderId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }
    }
}
