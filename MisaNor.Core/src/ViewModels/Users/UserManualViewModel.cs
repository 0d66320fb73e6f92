/*
 * Shows the user manual screen under the title "Benutzerhandbuch" and adds no state of its own.
 */
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Users
{
    public class UserManualViewModel : BaseNavigationViewModel
    {
        public UserManualViewModel(IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService) : base(popupCreator, userService,
            navigationService)
        {
            Title = "Benutzerhandbuch";
        }

        /// <summary>
        /// Declared with new, so it hides the base Init rather than overriding it and only calls
        /// it.
        /// </summary>
        public new void Init()
        {
            base.Init();
        }
    }
}
