/*
 * Second step of editing an existing order: it shows the order's contents and total and leads on
 * to the delivery details. Initialize runs the base initialization, loads the order and prefers
 * the in-progress copy held by the order service. It then builds the shopping cart list, material
 * groups and title from that order. The command passes only the order id on to the delivery info
 * view.
 */
using System;
using MisaNor.Core.Models.Orders;
using System.Threading.Tasks;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using System.Windows.Input;
using MisaNor.Core.Wrapper.Orders.Detail;
using MvvmCross.Navigation;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MisaNor.Core.ViewModels.Navigation;

#pragma warning disable 1998

namespace MisaNor.Core.ViewModels.Orders
{
    public class UpdateOrderSummaryViewModel : BaseOrderSummaryViewModel, IMvxViewModel<UpdateOrderSummaryViewModel.Parameter>
    {
        /// <summary>
        /// Filled by Prepare; ReportId and SingleReportId go unchanged to Init, together with the
        /// order's customer id.
        /// </summary>
        public class Parameter
        {
            public string OrderId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public bool HideChooseCustomer => true;

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public UpdateOrderSummaryViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISeminarOrderService seminarOrderService,
            IProductService productService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, seminarOrderService, productService, navigationService)
        {
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            // The base initialization runs first, before any order is loaded.
            await base.Initialize();
            var orderId = NavigationParameter.OrderId;
            var reportId = NavigationParameter.ReportId;
            var singleReportId = NavigationParameter.SingleReportId;
            if (string.IsNullOrWhiteSpace(orderId)) return;
            IsLoading = true;
            Order order = await OrderService.GetOrderByType<Order>(orderId);
            // A matching updating order replaces the stored one, so unsaved edits from the first
            // step show here. A different id is only logged, and a missing updating order throws
            // because this step depends on the first.
            var updatingOrder = OrderService.GetUpdatingOrder(orderId);
            if (updatingOrder != null)
            {
                if (orderId == updatingOrder.Order.Id)
                {
                    order = updatingOrder.Order;
                }
                else
                {
                    Logger.Log($"orderId={orderId}; updatingOrder.Id={updatingOrder.Order.Id}");
                }
            }
            else
            {
                throw new ArgumentException($"Order={orderId}; Seite 2 aufgerufen ohne vorher auf Seite 1 gewesen zu sein.");
            }
            // Only orders that are inserted or updated can be edited. A missing order clears the
            // loading state and returns before any further loading.
            IsEditable = order == null || order.SyncStatus == Models.Synchronization.SynchronizationStatus.Inserted || order.SyncStatus == Models.Synchronization.SynchronizationStatus.Updated;
            if (order == null)
            {
                IsLoading = false;
                return;
            }
            OrderId = orderId;
            RaisePropertyChanged(() => Title);
            // The cart list is generated from the chosen order, and the total is taken from the
            // order rather than summed here.
            var shoppingCart = await OrderService.GenerateOrderTemplateList(order, true);
            TotalPrice = order.TotalPrice;
            await InitializeMaterialGroups(shoppingCart);
            // Called after the material groups are set up, with the order's customer rather than
            // one from the navigation parameter.
            Init(order.CustomerId, reportId, singleReportId);
            
            var description = await OrderService.GetOrderTypeDescription(order);
            // Uses the same format as the delivery info step: the description, or "Auftrag" when
            // it is blank, then ": " and the id.
            Title = string.IsNullOrWhiteSpace(description)
                ? "Auftrag: " + order.Id
                : description + ": " + order.Id;
            IsLoading = false;
        }

        private MvxCommand _onRecordOrderDeliveryInfoViewClickCommand;

        public ICommand OnRecordOrderDeliveryInfoViewClickCommand
        {
            get
            {
                _onRecordOrderDeliveryInfoViewClickCommand =
                    _onRecordOrderDeliveryInfoViewClickCommand ?? new MvxCommand(ShowRecordOrderDeliveryInfoView);
                return _onRecordOrderDeliveryInfoViewClickCommand;
            }
        }

        /// <summary>
        /// Only the order id is handed on; the delivery info step reloads the order and its
        /// in-progress copy from the order service by that id.
        /// </summary>
        private void ShowRecordOrderDeliveryInfoView() =>
            this.NavigateTo<UpdateOrderDeliveryInfoViewModel, BaseOrderCustomerNavigationViewModel.Parameter>(new BaseOrderCustomerNavigationViewModel.Parameter
            {
                OrderId = OrderId
            });
    }
}
