/*
 * Presents a popup in which checkboxes choose which single-report categories stay shown, and hands
 * the result to the page's view model as a list of filters. Each filter type maps to one checkbox:
 * a checked box means no filter of that type, an unchecked box means one is added. The constructor
 * sets the boxes from an existing filter list. ShowAsync opens the popup and returns a task, and
 * the confirm path rebuilds the list, applies it and closes. Close must not run before ShowAsync
 * has created the completion source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.TravelReportSingleReports.ContactReportType;
using MisaNor.Core.Filter.TravelReportSingleReports.ReportType;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class TravelReportSingleReportsFilterDialog : UserControl
    {
        /// <summary>
        /// Created anew by each ShowAsync; Close completes it with false, so callers learn only
        /// that the dialog ended, not which button ended it.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        private List<BaseFilter<SingleReportWrapper>> _filters;

        public TravelReportSingleReportsFilterDialog(List<BaseFilter<SingleReportWrapper>> filters)
        {
            _filters = filters;

            InitializeComponent();

            InitFilters();
        }

        /// <summary>
        /// Runs on every ShowAsync, so the overlay matches the window size at the moment of opening
        /// and the content panel takes half its width.
        /// </summary>
        public void InitFields()
        {
            Rect1.Height = Window.Current.Bounds.Height;
            Rect1.Width = Window.Current.Bounds.Width;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 2;
        }

        /// <summary>
        /// A box is checked when the list is null or empty or lacks that filter type. For example,
        /// a list holding only an InterestReportFilter leaves four boxes checked and
        /// InterestReportCheckBox unchecked.
        /// </summary>
        private void InitFilters()
        {
            ReportWithOrderCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is ReportWithOrderFilter) == null;
            ReportWithoutOrderCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is ReportWithoutOrderFilter) == null;
            
            CustomerContactReportCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is CustomerContactReportFilter) == null;
            InternalContactReportCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is InternalContactReportFilter) == null;
            InterestReportCheckBox.IsChecked = _filters == null || _filters.Count == 0 || _filters.FirstOrDefault(item => item is InterestReportFilter) == null;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void DoFilterClicked(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        private void Filter()
        {
            // If the view model is missing, the method only logs and returns, so the popup stays
            // open and no filter is applied.
            var viewModel = DataContext as TravelReportSingleReportsViewModel;

            if (viewModel == null)
            {
                Logger.Log("DataContext is not TravelReportSingleReportsViewModel");
                return;
            }

            // A fresh list replaces the constructor's list. Comparing with false means a null
            // (indeterminate) state adds no filter.
            _filters = new List<BaseFilter<SingleReportWrapper>>();

            if (ReportWithOrderCheckBox.IsChecked == false)
            {
                _filters.Add(new ReportWithOrderFilter());
            }

            if (ReportWithoutOrderCheckBox.IsChecked == false)
            {
                _filters.Add(new ReportWithoutOrderFilter());
            }
            
            if (CustomerContactReportCheckBox.IsChecked == false)
            {
                _filters.Add(new CustomerContactReportFilter());
            }

            if (InternalContactReportCheckBox.IsChecked == false)
            {
                _filters.Add(new InternalContactReportFilter());
            }

            if (InterestReportCheckBox.IsChecked == false)
            {
                _filters.Add(new InterestReportFilter());
            }
            
            viewModel.ApplyFilter(_filters);

            Close();
        }

        public Task<bool> ShowAsync()
        {
            InitFields();

            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// TrySetResult succeeds only once per ShowAsync, so later calls leave the popup state
        /// unchanged.
        /// </summary>
        public void Close()
        {
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        /// <summary>
        /// Sets both order checkboxes back to checked, which clears their filters on the next
        /// confirm.
        /// </summary>
        private void ContactReportType_Cancel(object sender, RoutedEventArgs e)
        {
            ReportWithOrderCheckBox.IsChecked = true;
            ReportWithoutOrderCheckBox.IsChecked = true;
        }
        
        /// <summary>
        /// Sets the three contact-type checkboxes back to checked.
        /// </summary>
        private void ReportType_Cancel(object sender, RoutedEventArgs e)
        {
            CustomerContactReportCheckBox.IsChecked = true;
            InternalContactReportCheckBox.IsChecked = true;
            InterestReportCheckBox.IsChecked = true;
        }
    }
}
