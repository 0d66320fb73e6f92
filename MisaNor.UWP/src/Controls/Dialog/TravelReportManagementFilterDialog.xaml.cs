using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.TravelReportManagement.TravelReportDate;
using MisaNor.Core.Filter.TravelReportManagement.TravelReportStatus;
using MisaNor.Core.Filter.TravelReportManagement.TravelReportVehicle;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.ViewModels.Reports;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class TravelReportManagementFilterDialog : UserControl
    {
        private TaskCompletionSource<bool> _taskCompletionSource;
        private List<BaseFilter<TravelReport>> _filters;

        /// <summary>
        /// This constructor leaves _filters null and skips InitFilters, so the checkboxes and dates
        /// keep their XAML defaults.
        /// </summary>
        public TravelReportManagementFilterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Manual constructor to pass the current filters because OnNavigatedTo and OnNavigatedFrom do not work with Dialogs
        ///     in the normal way
        /// </summary>
        /// <param name="filters"></param>
        public TravelReportManagementFilterDialog(List<BaseFilter<TravelReport>> filters)
        {
            // The filters must be stored before InitFilters runs, since it reads them to set the
            // controls.
            _filters = filters;
            InitializeComponent();
            InitFilters();
        }

        /// <summary>
        ///     Init all filters and checkboxes with its current states
        /// </summary>
        private void InitFilters()
        {
            // A checkbox is checked when no filter of its type is in the list, because each filter
            // excludes one kind of report. A null or empty list therefore checks every box.
            TravelReportFinishedCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is FinishedTravelReportFilter) == null;
            TravelReportOpenCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is OpenTravelReportFilter) == null;
            TravelReportWithReplacementCarCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is ReportWithReplacementCarFilter) == null;
            TravelReportWithoutReplacementCarCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is ReportWithoutReplacementCarFilter) == null;
            TravelReportWithOtherTransportCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is ReportWithOtherTransportFilter) == null;

            // init Date from and Until with the saved filter
            var dateFilter = _filters?.FirstOrDefault(item => item is ReportDateFilter) is ReportDateFilter reportDateFilter
                ? reportDateFilter
                : null;
            // With no saved date filter, the range runs from DateTime.MinValue to December 31 of
            // the year DateTime.Now falls in.
            DateFrom.Date = dateFilter == null
                ? DateTime.MinValue
                : dateFilter.From;
            DateUntil.Date = dateFilter == null
                ? new DateTime(DateTime.Now.Year, 12, 31)
                : dateFilter.Until;
        }

        /// <summary>
        ///     Init current size of popup
        /// </summary>
        public void InitFields()
        {
            // The rectangle is stretched over the whole window to dim the page behind the popup.
            Rectangle1.Height = Window.Current.Bounds.Height;
            Rectangle1.Width = Window.Current.Bounds.Width;
            // The content takes two thirds of the window width, so a 1200 wide window gives 800.
            ContentStackPanel.Width = Window.Current.Bounds.Width / 1.5;
        }

        /// <summary>
        ///     On cancel, close the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        ///     On OK, filter the data and close the popup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Filter_OnClick(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        ///     Filter the data and close the popup
        /// </summary>
        private void Filter()
        {
            // Without the expected view model, nothing is applied and the popup stays open.
            if(!(DataContext is TravelReportManagementViewModel viewModel))
            {
                Logger.Log("DataContext is not TravelReportManagementViewModel", Severity.Warning);
                return;
            }

            // The list is rebuilt from scratch here, which replaces the reference passed to the
            // constructor instead of changing that list.
            _filters = new List<BaseFilter<TravelReport>>();
            // Each unchecked box adds the filter that hides that kind of report, so the list only
            // ever holds exclusions.
            if((bool)!TravelReportFinishedCheckBox.IsChecked)
            {
                _filters.Add(new FinishedTravelReportFilter());
            }

            if((bool)!TravelReportOpenCheckBox.IsChecked)
            {
                _filters.Add(new OpenTravelReportFilter());
            }

            if((bool)!TravelReportWithReplacementCarCheckBox.IsChecked)
            {
                _filters.Add(new ReportWithReplacementCarFilter());
            }

            if((bool)!TravelReportWithoutReplacementCarCheckBox.IsChecked)
            {
                _filters.Add(new ReportWithoutReplacementCarFilter());
            }

            if((bool)!TravelReportWithOtherTransportCheckBox.IsChecked)
            {
                _filters.Add(new ReportWithOtherTransportFilter());
            }

            // A date filter is added only when both dates differ from DateTime.MinValue, which
            // InitFilters and ReportDate_Cancel use to mean no start date.
            if(DateFrom.Date != DateTime.MinValue && DateUntil.Date != DateTime.MinValue)
            {
                _filters.Add(new ReportDateFilter(DateFrom.Date, DateUntil.Date));
            }

            viewModel.ApplyFilter(_filters);
            Close();
        }

        /// <summary>
        ///     Cancel both special types reports filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_SpecialTypeOnClick(object sender, RoutedEventArgs e)
        {
            // Checking both boxes means neither status is excluded.
            TravelReportOpenCheckBox.IsChecked = true;
            TravelReportFinishedCheckBox.IsChecked = true;
        }

        /// <summary>
        ///     Cancel all reports with cars (with replacement car, without replacement car, with other transport)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportCar_Cancel(object sender, RoutedEventArgs e)
        {
            // Checking all three boxes means no vehicle type is excluded.
            TravelReportWithReplacementCarCheckBox.IsChecked = true;
            TravelReportWithoutReplacementCarCheckBox.IsChecked = true;
            TravelReportWithOtherTransportCheckBox.IsChecked = true;
        }

        /// <summary>
        ///     Close the popup
        /// </summary>
        public void Close()
        {
            // TrySetResult succeeds only for the first close after ShowAsync, so the popup is
            // hidden once. The result is always false, even after OK.
            if(_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            // Each call creates a fresh completion source, so every showing returns its own task.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        ///     Cancel the date filter, DateFrom is the minDate, DateUntil is the 31. December of the current year
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReportDate_Cancel(object sender, RoutedEventArgs e)
        {
            // These are the same defaults InitFilters uses when there is no date filter.
            DateFrom.Date = DateTime.MinValue;
            DateUntil.Date = new DateTime(DateTime.Now.Year, 12, 31);
        }
    }
}
