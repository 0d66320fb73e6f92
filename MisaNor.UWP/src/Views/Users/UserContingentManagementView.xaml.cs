/*
 * Code-behind for a users page that exposes the base page's view model under its concrete type and
 * passes list item clicks on to that view model.
 */
using MisaNor.Core.ViewModels.Users;
using MisaNor.Core.Wrapper.Users;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Views.Users
{
    public sealed partial class UserContingentManagementView : BasePage
    {
        #region Properties

        public new UserContingentManagementViewModel ViewModel
        {
            // The cast throws if the base page holds a view model of any other type.
            get => (UserContingentManagementViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        #endregion

        #region *structors

        public UserContingentManagementView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void ListViewBase_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // `as` gives null when the clicked item is not a UserContingentManagementWrapper, so
            // the view model may receive null.
            ViewModel.ListViewItemClicked(e.ClickedItem as UserContingentManagementWrapper);
        }

        #endregion

    }
}
