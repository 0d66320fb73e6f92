/*
 * Shows a full-window popup where the user picks expense and kilometre ranges for monthly reports,
 * then passes the result to the view model in its DataContext. The constructor fills the four text
 * boxes from the given filter list, falling back to the range limits. ShowAsync sizes and opens
 * the popup and returns a task, and Close completes that task and hides the popup, so ShowAsync
 * must run before Close. Applying rebuilds the filter list from the text boxes, hands it to
 * ApplyFilter and closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.MonthlyReportManagement.MonthlyExpenses;
using MisaNor.Core.Filter.MonthlyReportManagement.MonthlyKilometres;
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Reports;
using MisaNor.UWP.Controls.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class MonthlyReportManagementFilterDialog : UserControl
    {
        /// <summary>
        /// These four limits are both the defaults shown in the text boxes and the values that
        /// count as "unchanged" when filtering.
        /// </summary>
        private const decimal MaxExpenses = 999999.99m;
        private const decimal MinExpenses = 0m;
        private const int MaxKilometres = 9999999;
        private const int MinKilometres = 0;
        /// <summary>
        /// Created in ShowAsync and read by Close.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Holds the list passed in at construction until Filter replaces it with a freshly built
        /// one.
        /// </summary>
        private List<BaseFilter<MonthlyReportWrapper>> _filters;

        public MonthlyReportManagementFilterDialog(List<BaseFilter<MonthlyReportWrapper>> filters)
        {
            _filters = filters;
            this.InitializeComponent();
            InitFilters();
        }

        public void InitFields()
        {
            // Sizes are taken from the window bounds each time the popup is shown, and the content
            // gets half the height and half the width.
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;
            MainGrid.Height = Window.Current.Bounds.Height;
            MainGrid.Width = Window.Current.Bounds.Width;
            ContentWrapper.Height = Window.Current.Bounds.Height / 2;
            Content.Width = Window.Current.Bounds.Width / 2;
        }

        private void InitFilters()
        {
            // Only the first filter of each type is read, and a null list or a missing filter
            // shows the limits instead.
            var ePayed = _filters?.FirstOrDefault(item => item is MonthlyExpensesFilter) as MonthlyExpensesFilter;
            ExpensesFrom.Text = ePayed == null ? MinExpenses.ToString() : ePayed.ExpensesFrom.ToString();
            ExpensesTo.Text = ePayed == null ? MaxExpenses.ToString() : ePayed.ExpensesTo.ToString();

            var kms = _filters?.FirstOrDefault(item => item is MonthlyKilometresFilter) as MonthlyKilometresFilter;
            KilometresFrom.Text = kms == null ? MinKilometres.ToString() : kms.KilometresFrom.ToString();
            KilometresTo.Text = kms == null ? MaxKilometres.ToString() : kms.KilometresTo.ToString();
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
            var vm = DataContext as MonthlyReportManagementViewModel;
            if (vm == null)
            {
                Prinonor.Common.Debugging.Logger.Log("DataContext is not MonthlyReportManagementViewModel",
                Prinonor.Common.Debugging.Severity.Error, "Filter", 76,
                @"C:\Gitlab-Runner\builds\B1KPPcXd\0\prinero\misanor\MisaNor.UWP\Controls\Dialog\MonthlyReportManagementFilterDialog.xaml.cs");
                return;
            }
            else
            {
                _filters = new List<BaseFilter<MonthlyReportWrapper>>();
                // A failed parse leaves the value at 0, the same as the minimum.
                decimal.TryParse(ExpensesFrom.Text, out var expesFrom);
                decimal.TryParse(ExpensesTo.Text, out var expensesTo);
                int.TryParse(KilometresFrom.Text, out var kmsFrom);
                int.TryParse(KilometresTo.Text, out var kmsTo);

                // One flag covers both ranges. For example, kilometres 100 to 500 with expenses
                // left alone still adds an expenses filter of 0 to 999999.99, while all four at
                // their limits gives an empty list.
                var changed = (expesFrom != MinExpenses || expensesTo != MaxExpenses ||
                    kmsFrom != MinKilometres || kmsTo != MaxKilometres);

                // A reversed range such as 500 to 100 is left out, not swapped.
                if (expesFrom <= expensesTo && changed)
                {
                    _filters.Add(new MonthlyExpensesFilter(expesFrom, expensesTo));
                }

                if (kmsFrom <= kmsTo && changed)
                {
                    _filters.Add(new MonthlyKilometresFilter(kmsFrom, kmsTo));
                }

                vm.ApplyFilter(_filters);

                Close();
            }
        }

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void Close()
        {
            // TrySetResult returns false once the task has already completed, so only the first
            // Close hides the popup. The result is false after both applying and cancelling.
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        /// <summary>
        /// Resets only the text boxes, and nothing reaches the view model until the filter is
        /// applied.
        /// </summary>
        private void ExpensesFilter_Cancel(object sender, RoutedEventArgs e)
        {
            ExpensesFrom.Text = MinExpenses.ToString();
            ExpensesTo.Text = MaxExpenses.ToString();
        }

        private void KilometresFilter_Cancel(object sender, RoutedEventArgs e)
        {
            KilometresFrom.Text = MinKilometres.ToString();
            KilometresTo.Text = MaxKilometres.ToString();
        }

        private void OnSoftKeyBoardEvent(object sender, SoftKeyBoardEventArgs e)
        {
            // Moves the content to the top while the soft keyboard needs it pushed up, and centres
            // it otherwise.
            ContentWrapper.VerticalAlignment = e.HasToPushUp ? VerticalAlignment.Top : VerticalAlignment.Center;
        }
    }
}
