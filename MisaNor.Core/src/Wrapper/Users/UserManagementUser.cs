/*
 * Row for one user under an optional header. The base class is built from the user's DistrictId,
 * the header, the customer ids and a cancellation token, and InitWrappers then runs with ActYear
 * already set. Two lazily created commands open either the personal customer's detail view or the
 * user profile, and the row's visibility follows its header.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Users;
using Prinonor.Common;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserManagementUser : UserManagementWrapper, IVisibility
    {
        private User _user;

        public UserManagementHeader Header { get; set; }

        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged(() => User);
            }
        }

        private IMvxCommand _showPersonalCustomerCommand;

        public IMvxCommand ShowPersonalCustomerCommand
        {
            get
            {
                // Created on first access and cached, so bindings always receive the same command
                // instance.
                return _showPersonalCustomerCommand ?? (_showPersonalCustomerCommand = new MvxCommand(ShowPersonalCustomer));
            }
        }

        private IMvxCommand _showUserDetailCommand;

        public IMvxCommand ShowUserDetailCommand
        {
            get
            {
                return _showUserDetailCommand ?? (_showUserDetailCommand = new MvxCommand(ShowUserDetail));
            }
        }

        private void ShowPersonalCustomer()
        {
            var viewDispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
            // Shows the customer detail through the view dispatcher and passes PersonalCustomerId
            // under the key "customerId"; the null-conditional call skips this if Resolve returns
            // null.
            viewDispatcher?.ShowViewModel(new MvxViewModelRequest(typeof(CustomerDetailViewModel),
                new MvxBundle(new Dictionary<string, string>
                {
                    { "customerId", User.PersonalCustomerId }
                }), null));
        }

        private void ShowUserDetail()
        {
            // The profile takes the user through its navigation parameter (Prepare), not through
            // a bundle; its UserId is the DistrictId, the same key passed to the base class.
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<UserProfileViewModel, UserProfileViewModel.Parameter>(
                new UserProfileViewModel.Parameter { UserId = User.DistrictId });
        }

        public bool IsVisible
        {
            // Because && binds tighter than ||, a row with no header is visible, and a row whose
            // header is visible but closed is hidden. Writes to this property are ignored.
            get { return Header == null || Header.IsVisible && Header.IsOpen; }
            set { }
        }

        public UserManagementUser(User user, UserManagementHeader header, int actYear, string customerIds, System.Threading.CancellationToken cancellationToken)
            : base(user.DistrictId, header, customerIds, cancellationToken)
        {
            // Assigns the field directly, so no User change notification is raised during
            // construction.
            _user = user;
            Header = header;
            ActYear = actYear;

            InitWrappers();
        }
    }
}
