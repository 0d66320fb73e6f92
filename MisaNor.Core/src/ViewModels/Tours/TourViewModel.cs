/*
 * Shows a single tour from the tour service and writes back the customer visit order and routes.
 * The tour id arrives as a string in the navigation bundle and is parsed before the tour is loaded
 * into CurrentTour. SaveTourCommand then copies each customer wrapper's index into the matching
 * allocation, updates the tour, saves Routes and closes the view. Customers, Routes and the busy
 * flags are inherited from the base tour view model.
 */
using System;
using System.Linq;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Tours;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Tours
{
    public class TourViewModel : BaseTourViewModel, IMvxViewModel<TourViewModel.Parameter>
    {

        #region Properties
        
        public class Parameter
        {
            public string TourId { get; internal set; }
        }

        private bool _showCollapsed;

        public bool ShowCollapsed
        {
            get { return _showCollapsed; }
            set
            {
                _showCollapsed = value;
                RaisePropertyChanged(() => ShowCollapsed);
            }
        }

        public Parameter NavigationParameter { get; private set; } = new Parameter();
        #endregion

        #region Constructors

        public TourViewModel(
            ITourService tourService,
            IPopupCreator popupCreator,
            ILocationService locationService,
            IOrderService orderService,
            IUserService userService,
            IMvxNavigationService navigationService)
            : base(tourService, popupCreator, locationService, orderService, userService, navigationService)
        {
            // The view starts read-only, and SaveTour refuses to save until IsEditable becomes
            // true.
            IsEditable = false;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        /// <summary>
        /// IsMandatoryLoading is set before base initialization so the blocking indicator covers
        /// the whole load, and it is cleared on both the early-return and the loaded path. A
        /// missing or non-numeric tourId leaves CurrentTour unchanged.
        /// </summary>
        protected override async void InitFromBundle(IMvxBundle parameters)
        {
            IsMandatoryLoading = true;
            base.InitFromBundle(parameters);
            string tourId;
            var casted = -1;
            var tourIdFromNavigation = NavigationParameter.TourId;
            if (!parameters.Data.TryGetValue("tourId", out tourId) || !int.TryParse(tourId, out casted))
            {
                IsMandatoryLoading = false;
                return;
            }
            CurrentTour = await TourService.GetTourById(casted);
            IsMandatoryLoading = false;
        }

        #endregion

        #region Commands

        private IMvxCommand _saveTourCommand;

        public IMvxCommand SaveTourCommand
        {
            get { return _saveTourCommand = _saveTourCommand ?? (new MvxCommand(SaveTour)); }
        }

        #endregion

        #region Command

        private async void SaveTour()
        {
            // Every customer must map to one allocation. The busy flags are reset before throwing
            // so the view is not left showing a busy state.
            if (this.Customers.Count != CurrentTour.Allocations.Count)
            {
                IsSaving = false;
                IsLoading = false;
                IsMandatoryLoading = false;
                throw new ArgumentException("Customer.Count != CurrentTour.Allocations.Count");
            }

            // Saving requires edit mode and a tour district equal to the current user's district.
            // The exception message carries both district ids.
            if(!IsEditable || CurrentTour.DistrictId != UserService.CurrentUser.DistrictId)
            {
                IsSaving = false;
                IsLoading = false;
                IsMandatoryLoading = false;
                throw new UnauthorizedAccessException("CurrentTour.District=" + CurrentTour.DistrictId + "; CurrentUser.DistrictId=" + UserService.CurrentUser.DistrictId);
            }

            IsSaving = true;
            var count = Customers.Count;
            for (var i = 0; i < count; i++)
            {
                var customerTourWrapper = Customers[i];

                // The match is by customer id, so a wrapper at Index 2 for customer 17 sets Order
                // 2 on customer 17's allocation. A missing match throws partway through, with
                // earlier allocations already changed in memory.
                var allocation = CurrentTour.Allocations.FirstOrDefault(item => item.CustomerId.Equals(customerTourWrapper.Customer.Id));
                if (allocation == null)
                {
                    throw new ArgumentException($"Allocation in TourId={CurrentTour.Id} für KundenId={customerTourWrapper.Customer.Id} nicht vorhanden.");
                }
                allocation.Order = customerTourWrapper.Index;
            }

            // The tour is updated before its routes are saved, and the view closes only after both
            // complete.
            await TourService.UpdateTour(CurrentTour);
            await TourService.SaveRoutes(CurrentTour.Id, Routes);
            IsSaving = false;
            await Close(this);
        }

        #endregion
    }
}
