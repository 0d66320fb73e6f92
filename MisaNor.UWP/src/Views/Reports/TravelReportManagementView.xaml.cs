/*
 * Lists travel reports with a filter dialog and per-item actions. Tapping an item opens its
 * single-reports view by report Id, while holding or right-tapping records the item's TravelReport
 * in _holdingReport and shows a shared flyout. The filter dialog gets the view model's Filters and
 * uses the view model as its DataContext.
 */
using MisaNor.Core.Models.Reports;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Dialog;
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Views.Reports
{
    public sealed partial class TravelReportManagementView : BasePage
    {
        public new TravelReportManagementViewModel ViewModel
        {
            get => (TravelReportManagementViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        private TravelReport _holdingReport;

        private readonly ListViewFlyout<Grid> _flyout;

        public TravelReportManagementView()
        {
            this.InitializeComponent();
            Dictionary<string, Action> items = new Dictionary<string, Action>();

            // The flyout is built from an empty action dictionary, so it starts with no entries.
            _flyout = new ListViewFlyout<Grid>(items);
        }

        private void Filter_OnClick(object sender, EventArgs e)
        {
            TravelReportManagementFilterDialog travelReportManagementFilterDialog = new TravelReportManagementFilterDialog(ViewModel.Filters)
            {
                DataContext = ViewModel
            };
            var d = travelReportManagementFilterDialog;
            // ShowAsync is not awaited, so the handler returns while the dialog is still open.
            d.ShowAsync();
        }

        private void Element_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void Element_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            ShowFlyout(sender, e.OriginalSource);
        }

        private void Element_OnTapped(object sender, TappedRoutedEventArgs e)
        {

            TravelReport report = ((FrameworkElement)sender).DataContext as TravelReport;
            // Items whose DataContext is not a TravelReport are ignored.
            if (report != null) ViewModel.OnTravelReportSingleReportsView(report.Id);
        }

        private void ShowFlyout(object sender, object element)
        {
            var g = sender as Grid;
            // _holdingReport changes only when the sender is a Grid; other senders keep the
            // previous report, but the flyout still opens.
            if (g != null) _holdingReport = g.DataContext as TravelReport;
            _flyout.ShowFlyout(sender, element);
        }
    }
}
