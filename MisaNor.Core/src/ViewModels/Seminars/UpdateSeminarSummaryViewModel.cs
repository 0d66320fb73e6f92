/*
 * Summary screen for changing an existing seminar order and saving it. Initialize runs the base
 * initialization, loads the order named by the navigation parameter and passes the ids to the base
 * Init, doing nothing when no order id was given. The update command checks the seminars, marks
 * the order for synchronization update, saves it through the seminar order service, and then
 * creates and shows a PDF for seminar items and another for consultant use items, each only when
 * that list has entries.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Commands.Synchronization;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Seminars
{
    public class UpdateSeminarSummaryViewModel : BaseRecordUpdateSeminarSummaryViewModel, IMvxViewModel<UpdateSeminarSummaryViewModel.Parameter>
    {
        public UpdateSeminarSummaryViewModel(ICustomerService customerService, IOrderService orderService,
            IPopupCreator popupCreator, IUserService userService, ISynchronizationService synchronizationService,
            ISeminarService seminarService, ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, popupCreator, userService, synchronizationService, seminarService, seminarOrderService, navigationService)
        {
        }

        public Parameter NavigationParameter { get; private set; } = new Parameter();

        /// <summary>
        /// Stores the parameter only; Initialize uses it once the view model is initialized.
        /// </summary>
        public void Prepare(Parameter parameter) => NavigationParameter = parameter;

        public override async Task Initialize()
        {
            await base.Initialize();

            if (string.IsNullOrWhiteSpace(NavigationParameter.OrderId))
                return;

            _order = await SeminarOrderService.GetSeminarOrderByType<Models.Orders.OrderSeminar>(NavigationParameter.OrderId);

            // The order id is passed to Init here, as in
            // SeminarDetailViewModel.
            Init(NavigationParameter.OrderId, NavigationParameter.ReportId, NavigationParameter.SingleReportId);
        }

        #region Update

        MvxCommand _onUpdateOrderViewClickCommand;

        public ICommand OnUpdateOrderViewClickCommand
        {
            get
            {
                _onUpdateOrderViewClickCommand = _onUpdateOrderViewClickCommand ?? new MvxCommand(ShowUpdateOrderView);
                return _onUpdateOrderViewClickCommand;
            }
        }

        public async void ShowUpdateOrderView()
        {
            // When the seminars cannot be saved the method returns before the saving state is set.
            if (!CheckIfSeminarCanBeSaved(Seminars))
                return;

            IsSaving = true;

            // The order is marked for synchronization update before it is saved.
            SynchronizationService.MarkForUpdate(_order);

            await SeminarOrderService.UpdateSeminarOrder(_order);

            // Seminar items and consultant use items are checked independently, so one save can
            // show two PDFs in a row.
            if (_order.ShoppingCartItemSeminar.Any())
            {
                var seminarReceipt = await SeminarService.CreateSeminarPdf(_order);
                // Each PDF is shown through a newly constructed ShowPdfViewCommamnd with a close
                // button.
                Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>().WithCloseButton().Execute(seminarReceipt);
            }

            if (_order.ShoppingCartItemConsultantUse.Any())
            {
                var seminarReceipt = await SeminarService.CreateConsultantUsePdf(_order);
                Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>().WithCloseButton().Execute(seminarReceipt);
            }

            IsSaving = false;
        }
        #endregion
        public class Parameter
        {
            public string OrderId { get; internal set; }
            public int ReportId { get; internal set; }
            public int SingleReportId { get; internal set; }
        }
    }
}
