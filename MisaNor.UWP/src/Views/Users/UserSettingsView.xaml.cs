/*
 * Code-behind for the user settings page, which turns on the base page's simple loading dialog. A
 * debug action copies the sales statistics text built by UserSettingsViewModel to the clipboard.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.DataTransfer;
using Windows.Data.Pdf;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core.ViewModels.Users;
using MisaNor.UWP.Common.BasePages;

namespace MisaNor.UWP.Views.Users
{
    public sealed partial class UserSettingsView : BasePage
    {
        public new UserSettingsViewModel ViewModel
        {
            get => (UserSettingsViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
        
        public UserSettingsView()
        {
            this.InitializeComponent();
            ShowsSimpleLoadingDialog = true;
        }

        /// <summary>
        /// Waits for the view model's debug text, puts it in a DataPackage as plain text, and
        /// replaces the current clipboard contents with it.
        /// </summary>
        private async void DoDebugClicked(object sender, RoutedEventArgs e)
        {
            var debugInfo = await ViewModel.DoDebugSalesStats();
            var dataPackage = new DataPackage();
            dataPackage.SetText(debugInfo);
            Clipboard.SetContent(dataPackage);
        }
    }
}
