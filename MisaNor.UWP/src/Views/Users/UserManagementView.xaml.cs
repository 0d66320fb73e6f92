/*
 * Code-behind for the user management page that exposes the typed view model, forwards list item
 * clicks to it, and copies the view model's export string to the system clipboard.
 */
using System;
using MisaNor.Core.Wrapper.Users;
using MisaNor.Core.ViewModels.Users;
using MisaNor.UWP.Common.BasePages;
using Windows.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;

namespace MisaNor.UWP.Views.Users
{
    public sealed partial class UserManagementView : BasePage
    {
        #region Properties

        public new UserManagementViewModel ViewModel
        {
            // Throws on a view model of another type.
            get => (UserManagementViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        #endregion

        #region *structors

        public UserManagementView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        private void ListViewBase_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // A clicked item of another type reaches the view model as null.
            ViewModel.ListViewItemClicked(e.ClickedItem as UserManagementWrapper);
        }

        private void ExcelExportClicked(object sender, EventArgs e)
        {
            var excelData = ViewModel.DataAsExcelString();

            var dataPackage = new DataPackage();
            dataPackage.SetText(excelData);
            // The string goes on as plain text and replaces whatever the clipboard held before.
            Clipboard.SetContent(dataPackage);
        }

        #endregion

    }
}
