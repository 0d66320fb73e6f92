/*
 * Wraps one customer as a row in a tour list and exposes check, highlight, warning and
 * reorder-arrow state for binding. Several read-only values are computed from other properties, so
 * each setter also raises change notifications for the values that depend on it. Visibility
 * follows the open state of the attached header. A detail command opens the customer detail
 * screen, but first asks for confirmation when the owning tour view model reports unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq.Expressions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Tours;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MisaNor.Core.Wrapper.Tours
{
    public class CustomerTourWrapper : CustomerTourTemplate
    {
        private int _index;
        private int _count;
        private bool _validCoordinates;
        private bool _isChecked;
        private bool _isHighlighted;
        private bool _hasOtherTour;
        private object _viewModel;
        private CustomerTourHeader _header;
        private MvxCommand _showCustomerDetailCommand;
        private bool _showUp;
        private bool _showDown;
        private bool _isEditable;

        /// <summary>
        /// IndexInTour, ShowUp and ShowDown are computed from Index, so the setter notifies them
        /// too; any new dependent has to be added here as well.
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                RaisePropertyChanged(() => Index);
                RaisePropertyChanged(() => IndexInTour);
                RaisePropertyChanged(() => ShowUp);
                RaisePropertyChanged(() => ShowDown);
            }
        }
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
                RaisePropertyChanged(() => ShowUp);
                RaisePropertyChanged(() => ShowDown);
            }
        }
        public Customer Customer { get; private set; }

        public bool ValidCoordinates
        {
            get => _validCoordinates;
            set
            {
                _validCoordinates = value;
                RaisePropertyChanged(() => ValidCoordinates);
            }
        }
        /// <summary>
        /// Rows without a header are always visible; otherwise they follow the header's IsOpen. The
        /// setter discards writes, and a header collapse raises no IsVisible change on this row.
        /// </summary>
        public override bool IsVisible
        {
            get => Header == null || Header.IsOpen;
            set
            {
                
            }
        }

        /// <summary>
        /// Checking changes both the warning and the displayed position number, hence the extra
        /// notifications.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => HasWarning);
                RaisePropertyChanged(() => IsChecked);
                RaisePropertyChanged(() => IndexInTour);
            }
        }

        public bool IsHighLighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged(() => IsHighLighted);
            }
        }

        public bool HasOtherTour
        {
            get => _hasOtherTour;
            set
            {
                _hasOtherTour = value;
                RaisePropertyChanged(() => HasOtherTour);
                RaisePropertyChanged(() => HasWarning);
            }
        }

        public object ViewModel
        {
            get => _viewModel;
            set
            {
                _viewModel = value;
                RaisePropertyChanged(() => ViewModel);
            }
        }

        /// <summary>
        /// Warns only for an unchecked row in the current tour whose customer has exactly one
        /// allocation; for example, unchecked in the current tour with TourAllocation.Count 1 gives
        /// true, while Count 2 gives false.
        /// </summary>
        public bool HasWarning => !IsChecked && IsInCurrentTour && Allocations == 1;
        public int Allocations => Customer != null && Customer.TourAllocation != null ? Customer.TourAllocation.Count : 0;
        public bool IsInCurrentTour => Header != null && Header.IsCurrentTour;
        /// <summary>
        /// Empty text for unchecked rows, so only checked rows show their position.
        /// </summary>
        public string IndexInTour => IsChecked ? Index.ToString() : "";

        public CustomerTourHeader Header
        {
            get => _header;
            set
            {
                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        /// <summary>
        /// False for a null tour, a null customer, or missing or empty allocations; otherwise true
        /// when any allocation's TourId equals the tour's Id.
        /// </summary>
        public bool CustomerIsInTour(Tour tour)
        {
            if (tour == null || Customer == null || Customer.TourAllocation == null || Customer.TourAllocation.Count == 0)
                return false;
            return Customer.TourAllocation.Exists(item => item.TourId.Equals(tour.Id));
        }

        public IMvxCommand ShowCustomerDetailCommand
        {
            get { return _showCustomerDetailCommand ?? (_showCustomerDetailCommand = new MvxCommand(DoShowCustomerDetail)); }
        }

        /// <summary>
        /// Only a ViewModel that is a BaseTourViewModel with DataHasChanged set shows the
        /// confirmation popup; any other or null view model navigates at once. Declining the popup
        /// only writes a debug line.
        /// </summary>
        private void DoShowCustomerDetail()
        {
            var basevm = ViewModel as BaseTourViewModel;
            if (basevm != null && basevm.DataHasChanged)
            {
                Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(
                    new PopupOptions("Warnung", "Die vorgenommenen Änderungen werden verworfen. Fortfahren?", "Ja", "Nein",
                        DeleteChanges, () =>
                        {
                            // ignore
                            Debug.WriteLine("Ich mache nichts!");
                        }), false);
            }
            else
            {
                NavigateToCustomerDetails();
            }
        }

        /// <summary>
        /// Runs when the popup is confirmed: it clears the unsaved-changes flag before opening the
        /// detail screen. Subclasses can override it.
        /// </summary>
        protected virtual void DeleteChanges()
        {
            var basevm = ViewModel as BaseTourViewModel;
            if (basevm != null)
                basevm.DataHasChanged = false;

            NavigateToCustomerDetails();
        }

        public CustomerState? CustomerState { get; set; }

        /// <summary>
        /// Passes the customer's Id as the customerId bundle entry, so Customer must be non-null
        /// here; the null check skips navigation if Resolve returns null.
        /// </summary>
        private void NavigateToCustomerDetails()
        {
            var viewDispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
            if (viewDispatcher != null)
            {
                var request = new MvxViewModelRequest(typeof(CustomerDetailViewModel), new MvxBundle(new Dictionary<string, string>() { { "customerId", Customer.Id } }), null);
                viewDispatcher.ShowViewModel(request);
            }
        }

        /// <summary>
        /// Index is treated as a 1-based position: with Count 5 and editing on, the row at 1 gets
        /// only a down arrow and the row at 5 only an up arrow. The stored flag can only hide an
        /// arrow, never force one on.
        /// </summary>
        public bool ShowUp
        {
            get => Index > 1 && IsEditable && _showUp;
            set
            {
                _showUp = value;
                RaisePropertyChanged(() => ShowUp);
            }
        }

        public bool ShowDown
        {
            get => Index < Count && IsEditable && _showDown;
            set
            {
                _showDown = value;
                RaisePropertyChanged(() => ShowDown);
            }
        }

        /// <summary>
        /// Turning editing off hides both arrows regardless of position, which is why this setter
        /// re-raises them.
        /// </summary>
        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;
                RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => ShowUp);
                RaisePropertyChanged(() => ShowDown);
            }
        }

        /// <summary>
        /// Leaves Index at 0, so ShowUp stays false until an index is assigned, even though _showUp
        /// is set to true.
        /// </summary>
        public CustomerTourWrapper(Customer customer)
        {
            Customer = customer;
            ValidCoordinates = true;
            IsChecked = false;
            HasOtherTour = false;
            IsHighLighted = false;
            ShowUp = true;
            ShowDown = true;
            IsEditable = true;
        }

        /// <summary>
        /// Same defaults as the customer-only constructor, but with a position; the row starts
        /// unchecked, so IndexInTour is empty until it is checked.
        /// </summary>
        public CustomerTourWrapper(int index, Customer customer)
        {
            Customer = customer;
            Index = index;
            ValidCoordinates = true;
            IsChecked = false;
            HasOtherTour = false;
            IsHighLighted = false;
            ShowUp = index > 1;
            ShowDown = true;
            IsEditable = true;
        }

        /// <summary>
        /// Also records the customer state; otherwise identical to the indexed constructor.
        /// </summary>
        public CustomerTourWrapper(int index, Customer customer, CustomerState state)
        {
            Customer = customer;
            Index = index;
            ValidCoordinates = true;
            IsChecked = false;
            HasOtherTour = false;
            IsHighLighted = false;
            CustomerState = state;
            ShowUp = index > 1;
            ShowDown = true;
            IsEditable = true;
        }
    }
}
