/*
 * Code-behind for the contact report list page. A click on a list item is passed to the view model
 * first. After that call finishes, a clicked header is scrolled into view. Leaving the page by
 * back navigation resets its page cache.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Common.BasePages;
using MvvmCross.Core;
using MvvmCross.Plugin.Messenger;
using Windows.UI.Xaml.Controls;
using MisaNor.UWP.Controls;
using MisaNor.Core.Wrapper.Reports.Management;
using Serilog;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class ContactReportManagementView : BasePage
    {
        public new Core.ViewModels.Reports.ContactReportManagementViewModel ViewModel
        {
            // The cast throws InvalidCastException if base.ViewModel holds a different view model
            // type.
            get => (Core.ViewModels.Reports.ContactReportManagementViewModel)base.ViewModel;
            set => base.ViewModel = (MvvmCross.ViewModels.IMvxViewModel)value;
        }

        DispatcherTimer timer;

        public ContactReportManagementView()
        {
            InitializeComponent();
        }

        private async void ContactReportList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // A clicked item that is not a ContactReportManagementTemplate reaches the view model
            // as null. The await means the scroll below reads IsOpen only after ListItemClicked
            // has finished.
            await ViewModel.ListItemClicked(e.ClickedItem as ContactReportManagementTemplate);
            if (e.ClickedItem is ContactReportManagementHeader model)
            {
                // Leading puts an open header at the top of the viewport. Default scrolls only as
                // far as needed to make it visible.
                ContactReportList?.ScrollIntoView(e.ClickedItem,
                    model.IsOpen ? ScrollIntoViewAlignment.Leading : ScrollIntoViewAlignment.Default);
            }
        }

        private void Filter_OnClick(object sender, EventArgs e)
        {
        }
        
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Only back navigation triggers ResetPageCache; other navigation modes leave the page
            // untouched.
            if (e.NavigationMode == NavigationMode.Back) ResetPageCache();
        }
    }
}
