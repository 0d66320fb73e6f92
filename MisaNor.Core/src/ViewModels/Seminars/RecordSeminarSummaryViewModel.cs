/*
 * Backs the summary screen that closes a seminar order. Prepare receives the order id and report
 * ids, and Initialize then loads the order, looking for a pending order first and a stored seminar
 * order next, before calling Init with its customer and the report ids. Once Initialize has
 * finished, each later ViewAppeared repeats that load so the summary is current. The finish
 * command checks the seminars, finishes the order through the service and shows a PDF for each
 * kind of item present before closing the screen.
 */
using System.Threading.Tasks;
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Services.Articles;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Linq;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class RecordSeminarSummaryViewModel : BaseRecordUpdateSeminarSummaryViewModel,
        IMvxViewModel<RecordSeminarSummaryViewModel.Parameter>
    {
        public class Parameter
        {
            /// <summary>
            /// Setters are internal, so only code in this assembly fills in the navigation values.
            /// </summary>
            public string OrderId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }

        /// <summary>
        /// Starts as an empty instance, so reads before Prepare see a null OrderId rather than a
        /// null parameter.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } =
            new Parameter();

        private IMvxNavigationService _navigationService;
        
        public RecordSeminarSummaryViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISynchronizationService synchronizationService,
            ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService) : base(customerService,
            orderService, popupCreator, userService, synchronizationService, seminarService, seminarOrderService, navigationService)
        {
            _navigationService = navigationService;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// Set only after a full Initialize; with no order id it stays false, and ViewAppeared then
        /// does nothing.
        /// </summary>
        private bool _vieModelAlreadyInitalized = false;
        public override async Task Initialize()
        {
            await base.Initialize();
            if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId)) return;

            // A pending order takes precedence; the stored seminar order is only looked up when
            // none is found.
            _order = await SeminarOrderService.GetSeminarOrderByType<PendingSeminarOrder>(NavigationParameter.OrderId);

            if (_order == null)
            {
                _order = await SeminarOrderService.GetSeminarOrderByType<OrderSeminar>(NavigationParameter.OrderId);
            }

            Init(_order.CustomerId, NavigationParameter.ReportId, NavigationParameter.SingleReportId);

            _vieModelAlreadyInitalized = true;
        }

        protected override async Task LoadCustomer(string id)
        {
            await base.LoadCustomer(id);

            // Takes its id from the service's current seminar order, and Title is raised
            // afterwards because it may show that id.
            var pendingOrder = SeminarOrderService.GetCurrentOrderSeminar();

            if (pendingOrder != null) OrderId = pendingOrder.Id;

            RaisePropertyChanged(() => Title);
        }

        private MvxCommand _finishSeminarOrder;
        public IMvxCommand FinishSeminarOrder =>
            _finishSeminarOrder ?? (_finishSeminarOrder = new MvxCommand(DoFinishSeminarOrder));

        private async void DoFinishSeminarOrder()
        {
            // When the check fails, nothing is saved and IsSaving is never set.
            if (!CheckIfSeminarCanBeSaved(this.Seminars)) return;
            
            IsSaving = true;
            // The order is finished before any PDF is made, so the PDFs come from the finished
            // order.
            await SeminarOrderService.FinishSeminarOrder(_order);

            if (_order.ShoppingCartItemSeminar.Any())
            {
                var path = await SeminarService.CreateSeminarPdf(_order);

                Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()
                    .WithCloseButton(true)
                    .Execute(path);
            }

            // Independent of the seminar branch; an order with both kinds of items shows two PDFs
            // in turn.
            if (_order.ShoppingCartItemConsultantUse.Any())
            {
                var path = await SeminarService.CreateConsultantUsePdf(_order);

                Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()
                    .WithCloseButton(true)
                    .Execute(path);
            }

            IsSaving = false;
            Close(this);
        }

        public override async void ViewAppeared()
        {
            if (_vieModelAlreadyInitalized)
            {
                // Participant count is set back to zero before the summary is rebuilt from the
                // order.
                _amountParticipants = 0;
                await base.Initialize();
                if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId)) return;

                _order = await SeminarOrderService.GetSeminarOrderByType<PendingSeminarOrder>(NavigationParameter.OrderId);

                if (_order == null)
                {
                    _order = await SeminarOrderService.GetSeminarOrderByType<OrderSeminar>(NavigationParameter.OrderId);
                }

                Init(_order.CustomerId, NavigationParameter.ReportId, NavigationParameter.SingleReportId);
                base.ViewAppeared();
            }
        }
    }
}
