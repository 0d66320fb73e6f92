/*
 * Drives the current-tour screen: it loads the tours available to the effective user, who is the
 * selected minor user in sales manager mode, and shows the service's current tour through the
 * inherited CurrentTour loading. It reloads the current tour when the view reappears after
 * disappearing and lets the user switch tours. It also opens orders, customer details and contact
 * reports, with checks for an unfinished order before starting another one.
 */
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Orders;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Tours;
using Prinonor.MvvmCross.Plugins.Popup;
using Prinonor.Common.Debugging;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Tours
{
    public class CurrentTourViewModel : BaseTourViewModel
    {
        #region fields

        /// <summary>
        /// Kept separately from the base class for the parameterless navigations in this class.
        /// </summary>
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set by ViewDisappeared and consumed by the next ViewAppeared, so the first appearance
        /// after Init does not reload the tour twice.
        /// </summary>
        private bool _viewDissapearedAndWasInitialized;
        private List<Tour> _tours;

        #endregion


        #region properties

        public List<Tour> Tours
        {
            get { return _tours;}
            set
            {
                _tours = value;
                RaisePropertyChanged(() => Tours);
            }
        }

        #endregion


        #region commands
        
        private MvxCommand<int?> _changeCurrentTourCommand;
        public ICommand ChangeCurrentTourCommand
        {
            get
            {
                _changeCurrentTourCommand = _changeCurrentTourCommand ?? new MvxCommand<int?>(ChangeCurrentTour);
                return _changeCurrentTourCommand;
            }
        }

        /// <summary>
        /// Clears the selection and customers first; setting Customers to null also detaches the
        /// collection handler. The tour is set for the effective user, and on success it is re-read
        /// from the service instead of being taken from the id. A failure shows an error popup and
        /// leaves CurrentTour unchanged.
        /// </summary>
        private async void ChangeCurrentTour(int? id)
        {
            SelectedCustomer = null;
            Customers = null;

            var user = UserService.IsSalesManagerModeActive ? UserService.CurrentMinorUser : UserService.CurrentUser;

            if (await TourService.SetCurrentTour(id, user))
            {
                CurrentTour = await TourService.GetCurrentTour(); 
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                    "Die aktuelle Tour konnte nicht gesetzt werden. Bitte versuchen Sie es später erneut."));
            }

            await RaisePropertyChanged(() => Title);

        }

        private MvxCommand _createInterestReportCommand;
        public ICommand CreateInterestReportCommand
        {
            get
            {
                _createInterestReportCommand = _createInterestReportCommand ?? new MvxCommand(CreateInterestReport);
                return _createInterestReportCommand;
            }
        }

        private void CreateInterestReport()
        {
            _navigationService.Navigate<NewInterestReportViewModel>();
        }
        
        private MvxCommand _createInternalContactReportCommand;

        public IMvxCommand CreateInternalContactReportCommand => 
            _createInternalContactReportCommand ?? (_createInternalContactReportCommand = new MvxCommand(DoCreateInternalContactReport));

        private void DoCreateInternalContactReport()
        {
            _navigationService.Navigate<NewInternalContactReportViewModel>();
        }
        #endregion

        public CurrentTourViewModel(ITourService tourService,
            IPopupCreator popupCreator,
            ILocationService locationService,
            IOrderService orderService,
            IUserService userService,
            IMvxNavigationService navigationService):base(tourService, popupCreator,locationService,orderService, userService,navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Tours must be loaded before the current tour so the list is available when CurrentTour's
        /// load starts.
        /// </summary>
        public async void Init()
        {
            await LoadAllTours();
            await SetCurrentTour();
        }

        /// <summary>
        /// Re-reads the current tour only after a disappearance, because it may have been changed
        /// from another screen.
        /// </summary>
        public override async void ViewAppeared()
        {
            base.ViewAppeared();

            if (_viewDissapearedAndWasInitialized)
            {
                await SetCurrentTour();
                _viewDissapearedAndWasInitialized = false;
            }


           
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            _viewDissapearedAndWasInitialized = true;
        }

        private async Task SetCurrentTour()
        {
            CurrentTour = await TourService.GetCurrentTour();
        }


        private async Task LoadAllTours()
        {
            var user = UserService.IsSalesManagerModeActive ? UserService.CurrentMinorUser : UserService.CurrentUser;
                
            Tours = await TourService.GetAllTours(user);
        }

        /// <summary>
        /// After leaving the minor-user selection the tour list is reloaded for the now-effective
        /// user. This view model closes if that list does not contain the current tour.
        /// </summary>
        protected override async void DeselectMinorUser()
        {
            base.DeselectMinorUser();

            await LoadAllTours();
            if (!Tours.Contains(CurrentTour))
            {
                await Close(this);
            }
        }

        /// <summary>
        /// With clearOrder, the cache-clear message is sent and the current order is cleared before
        /// navigating, and NewOrderFlag passes that choice on. Without an id, the order screen
        /// opens with no customer preset.
        /// </summary>
        public async void ShowNewOrder(string id = null, bool clearOrder = false)
        {
            if (clearOrder)
            {
                SendClearCache();
                await OrderService.ClearCurrentOrder();
            }

            await NavigateTo<RecordOrderViewModel, RecordOrderViewModel.Parameter>(new RecordOrderViewModel.Parameter
            {
                CustomerId = id,
                NewOrderFlag = clearOrder
            });
        }

        public void ShowCustomerDetails(string id)
        {
            NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter {CustomerId = id});
        }

        /// <summary>
        /// A pending order blocks the contact report: the popup's OK button does nothing and its
        /// second button opens the order screen without parameters.
        /// </summary>
        public async void ShowContactReport(string id)
        {
            var orderPending = await OrderService.IsOrderPending();

            if (orderPending)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Offene Auftragserfassung",
                    "Es liegt eine offene Auftragserfassung vor. " +
                    "Schließen Sie diese zunächst ab, bevor ein Kundenkontaktbericht angelegt werden kann.",
                    "OK",
                    "Auftragserfassung öffnen", OkButtonDelegate, OpenOrder));
            }
            else
            {
                await NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(new NewCustomerContactReportViewModel.Parameter
                {
                    CustomerId = id 
                });
            }
        }

        private void OpenOrder()
        {
            _navigationService.Navigate<RecordOrderViewModel>();
        }

        private void OkButtonDelegate()
        { }
        
        /// <summary>
        /// Requires a customer id. If an order is pending, the first callback starts a fresh
        /// cleared order for this customer and the second opens order recording without a customer
        /// and without clearing. With no pending order, the order is started for the customer
        /// without clearing.
        /// </summary>
        public async void DoShowNewOrder(CustomerTourWrapper item)
        {
            if(item?.Customer?.Id == null)
            {
                Logger.Log("item?.Customer?.Id == null", Severity.Warning);
                return;
            }

            if (await OrderService.IsOrderPending())
            {
                ShowPendingOrderWarning(() => ShowNewOrder(item.Customer.Id, true), () => ShowNewOrder());
            }
            else
            {
                ShowNewOrder(item.Customer.Id);
            }
        }
    }
}
