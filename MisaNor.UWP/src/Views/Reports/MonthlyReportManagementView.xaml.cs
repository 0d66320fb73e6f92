/*
 * Code-behind for the monthly report list page. The filter button opens a modal filter dialog
 * bound to the view model, then highlights the button when filters are active. Tapping an item
 * asks the view model to show that report's detail by its MonthlyReportId. Holding (touch) and
 * right-tapping (mouse) both go through ShowFlyout. ShowFlyout records the item's
 * MonthlyReportWrapper in a field and opens one shared flyout at the pressed element.
 */
using Windows.UI.Xaml.Navigation;
using MisaNor.UWP.Common.BasePages;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Generic;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Dialog;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Serilog;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class MonthlyReportManagementView : BasePage
    {
        
        public new Core.ViewModels.Reports.MonthlyReportManagementViewModel ViewModel
        {
            get => (Core.ViewModels.Reports.MonthlyReportManagementViewModel)base.ViewModel;
            set => base.ViewModel = (MvvmCross.ViewModels.IMvxViewModel)value;
        }
        
        private MonthlyReportWrapper _holdingWrapper;
        private readonly ListViewFlyout<Grid> _flyout;

        public MonthlyReportManagementView()
        {
            InitializeComponent();
            var options = new Dictionary<string, Action>();
            // The flyout is created once per page, from the options dictionary built just above.
            _flyout = new (options);
        }
        
        private async void FilterButton_onClick(object sender, EventArgs e)
        {
            var dialog = new MonthlyReportManagementFilterDialog(ViewModel.Filters)
            {
                DataContext = ViewModel
            };
            await dialog.ShowAsync();
            // Runs only after the dialog closes, so the highlight reflects the filters as the
            // dialog left them.
            FilterButton.IsBackgroundColorSet = ViewModel.FiltersVisible;
        }
        
        private void Element_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // If the sender is not a FrameworkElement or its DataContext is not a
            // MonthlyReportWrapper, the tap does nothing.
            var model = (sender as FrameworkElement)?.DataContext as MonthlyReportWrapper;
            if(model != null) ViewModel.ShowMonthlyDetailViewModel(model.MonthlyReportId);
        }

        private void Element_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }
        
        private void Element_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }
        
        private void ShowFlyout(object sender, object element)
        {
            // A non-Grid sender keeps the previously held wrapper, but the flyout still opens.
            if (sender is Grid view) _holdingWrapper = view.DataContext as MonthlyReportWrapper;
            _flyout.ShowFlyout(sender, element);
        }
    }
}
