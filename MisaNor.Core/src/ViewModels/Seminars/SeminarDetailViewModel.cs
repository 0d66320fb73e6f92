/*
 * Shows a stored seminar order. Prepare keeps the navigation parameter; Initialize runs the base
 * initialization, returns early when no order id was given, otherwise loads the order, sets the
 * title from the order type description and the order id and the subtitle from customer id and
 * name. Finally it passes the order, report and single report ids to the base Init.
 */
using System.Threading.Tasks;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class SeminarDetailViewModel : BaseRecordUpdateSeminarSummaryViewModel, IMvxViewModel<SeminarDetailViewModel.Parameter>
    {
        public SeminarDetailViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISynchronizationService synchronizationService,
            ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, synchronizationService, seminarService, seminarOrderService, navigationService)
        {
        }

        public Parameter NavigationParamter { get; private set; } = new Parameter();

        /// <summary>
        /// Only stores the parameter; all loading happens in Initialize.
        /// </summary>
        public void Prepare(Parameter parameter) => NavigationParamter = parameter;

        public override async Task Initialize()
        {
            await base.Initialize();

            if (string.IsNullOrWhiteSpace(NavigationParamter.OrderId))
                return;

            _order = await SeminarOrderService.GetSeminarOrderByType<Models.Orders.OrderSeminar>(NavigationParamter.OrderId);

            // A missing customer gives a placeholder name, while the subtitle still shows the
            // order's CustomerId.
            var customerName = _order.Customer != null ? _order.Customer.Name : "Kunde konnte nicht gefunden werden";

            var description = await OrderService.GetOrderTypeDescription(_order);

            // For description "Seminar" and id "4711" the title becomes "Seminar: 4711"; with an
            // empty description it becomes "Auftrag: 4711".
            Title = string.IsNullOrWhiteSpace(description) ? "Auftrag: " + _order.Id : (description + ": " + _order.Id);

            SubTitle = _order.CustomerId + ": " + customerName;

            Init(NavigationParamter.OrderId, NavigationParamter.ReportId, NavigationParamter.SingleReportId);
        }

        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public class Parameter
        {
            public string OrderId { get; internal set; }
            /// <summary>
            /// ReportId and SingleReportId stay 0 when the navigating code sets only OrderId.
            /// </summary>
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }
    }
}
