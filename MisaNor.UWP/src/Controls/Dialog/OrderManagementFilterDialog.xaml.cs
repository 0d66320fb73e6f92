using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.UWP.Calendar.Controls;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.ViewModels.Orders;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.OrderManagement.DurationFilter;
using MisaNor.Core.Filter.OrderManagement.OrderCreatorType;
using MisaNor.Core.Filter.OrderManagement.OrderStatus;
using MisaNor.Core.Filter.OrderManagement.OrderType;
using MisaNor.Core.Filter.OrderManagement.SpecialArticleType;
using MisaNor.Core.Models;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Debugging;
using MvvmCross.Platforms.Uap.Core;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class OrderManagementFilterDialog : UserControl
    {
        /// <summary>
        /// Defining the taskCompletion source
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        /// <summary>
        /// The applied filters
        /// </summary>
        private List<BaseFilter<BaseOrder>> _filters;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="filters"></param>
        public OrderManagementFilterDialog(List<BaseFilter<BaseOrder>> filters)
        {
            // The filters must be stored before InitFilters, which reads them to preset the
            // controls. InitializeComponent must run first so the named controls exist.
            _filters = filters;
            InitializeComponent();
            InitFilters();
        }

        /// <summary>
        /// Initializes the width and height of the filter dialog.
        /// </summary>
        public void InitFields()
        {
            // Sizes are read once when the dialog opens, so a later window resize does not resize
            // an open popup.
            double height = Window.Current.Bounds.Height;
            double width = Window.Current.Bounds.Width;

            // The popup and overlay cover the whole window, blocking input to the page behind
            // until the dialog closes.
            Main.Width = width;
            Main.Height = height;
            Wrapper.Width = width;
            Wrapper.Height = height;

            // The content is kept 150 px shorter than the window so the dark overlay shows around
            // it. Its width is two thirds of the window, e.g. 1200 / 1.5 = 800.
            ContentStackPanel.Height = height - 150;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 1.5;
        }

        /// <summary>
        /// Initialize the filter UI to match the current applited filters.
        /// </summary>
        private void InitFilters()
        {
            // Each checkbox is checked when a filter of the matching type is present in the list
            // given to the constructor. A null or empty list leaves every box unchecked.
            SeminarCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is SeminarFilter) != null;
            ArticleCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is ArticleFilter) != null;
            IndoorServiceCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is IndoorServiceFilter) != null;
            FieldServiceCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is FieldServiceFilter) != null;
            MeCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is MeFilter) != null;
            OrderWithVisitCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is OrderWithVisitFilter) != null;
            OrderWithoutVisitCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is OrderWithoutFilter) != null;
            OrderOpenCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is OpenOrderFilter) != null;
            // OrderFinishedCheckBox is shown as "Pending" and maps to PendingOrderFilter, both
            // here and in Filter.
            OrderFinishedCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is PendingOrderFilter) != null;
            OrderDeliveredCheckBox.IsChecked = _filters != null && _filters.Count > 0 && _filters.FirstOrDefault(item => item is DeliveredOrderFilter) != null;

            DeliveryDateFilter delivery = _filters?.FirstOrDefault(item => item is DeliveryDateFilter) as DeliveryDateFilter;
            CreationDateFilter creation = _filters?.FirstOrDefault(item => item is CreationDateFilter) as CreationDateFilter;

            DeliveryFrom.Date = delivery?.From ?? DateTime.MinValue;
            CreationFrom.Date = creation?.From ?? DateTime.MinValue;

            // Without a saved range the end date defaults to 31 December of the current year, and
            // the start to DateTime.MinValue. With these defaults the range filter passes the
            // check in Filter and is sent on Apply, even if the user never touched the dates.
            DelivertyUntil.Date = delivery?.Until ?? new DateTime(DateTime.Now.Year, 12, 31);
            CreationUntil.Date = creation?.Until ?? new DateTime(DateTime.Now.Year, 12, 31);
        }
        
        /// <summary>
        /// Event handler for the cancel button click.
        /// Closes the filter dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Event handler for the filter button click.
        /// Called the filter method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoFilterClicked(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// Assembles the filters from the UI, creates filter objects, applies the filter 
        /// to the orders and closes the dialog.
        /// </summary>
        private void Filter()
        {
            // The dialog must be hosted with an OrderManagementViewModel as DataContext. Otherwise
            // it logs, keeps the popup open and applies nothing.
            if (!(DataContext is OrderManagementViewModel vm))
            {
                Logger.Log("DataContext is not OrderManagementViewModel", Severity.Warning);
                return;
            }

            // The list is rebuilt from the checkboxes on every apply rather than edited, so the
            // view model always receives exactly what the UI shows. The list passed to the
            // constructor is not modified.
            _filters = new List<BaseFilter<BaseOrder>>();
            // The cast to bool throws if a checkbox is ever in the indeterminate (null) state.
            // InitFilters and the reset handlers only ever set true or false.
            if ((bool)SeminarCheckBox.IsChecked)
            {
                _filters.Add(new SeminarFilter());
            }
            if ((bool)ArticleCheckBox.IsChecked)
            {
                _filters.Add(new ArticleFilter());
            }
            if ((bool)IndoorServiceCheckBox.IsChecked)
            {
                _filters.Add(new IndoorServiceFilter());
            }
            if ((bool)FieldServiceCheckBox.IsChecked)
            {
                _filters.Add(new FieldServiceFilter());
            }
            if ((bool)MeCheckBox.IsChecked)
            {
                _filters.Add(new MeFilter());
            }
            if ((bool)OrderWithVisitCheckBox.IsChecked)
            {
                _filters.Add(new OrderWithVisitFilter());
            }
            if ((bool)OrderWithoutVisitCheckBox.IsChecked)
            {
                _filters.Add(new OrderWithoutFilter());
            }
            if ((bool)OrderOpenCheckBox.IsChecked)
            {
                _filters.Add(new OpenOrderFilter());
            }
            if ((bool)OrderFinishedCheckBox.IsChecked)
            {
                _filters.Add(new PendingOrderFilter());
            }
            if ((bool)OrderDeliveredCheckBox.IsChecked)
            {
                _filters.Add(new DeliveredOrderFilter());
            }
            // A date range is sent only when both ends differ from DateTime.MinValue, so resetting
            // a group with its Reset button removes that range filter. Only one end at MinValue
            // also drops the whole range.
            if (DeliveryFrom.Date != DateTime.MinValue && DelivertyUntil.Date != DateTime.MinValue)
            {
                _filters.Add(new DeliveryDateFilter(DeliveryFrom.Date, DelivertyUntil.Date));
            }
            if (CreationFrom.Date != DateTime.MinValue && CreationUntil.Date != DateTime.MinValue)
            {
                _filters.Add(new CreationDateFilter(CreationFrom.Date, CreationUntil.Date));
            }

            vm.ApplyFilter(_filters);
            Close();
        }

        /// <summary>
        /// Initializes the UI and shows the filter dialog.
        /// </summary>
        /// <returns>Task which has a bool value</returns>
        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            // A new completion source is made on each show, so the dialog can be shown again after
            // it has closed.
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Closes the filter dialog.
        /// </summary>
        public void Close()
        {
            // TrySetResult succeeds only once per ShowAsync, so the popup is hidden once; a second
            // Close after that is a no-op. Close before ShowAsync has set the source throws on the
            // null field. The task always completes with false, including after a successful
            // filter.
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }
        
        /// <summary>
        /// Event handler for the cancel special type filter button click.
        /// Resets the checkboxes in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SpecialType_OnCancelClick(object sender, RoutedEventArgs e)
        {
            SeminarCheckBox.IsChecked = false;
            ArticleCheckBox.IsChecked = false;
        }
        
        /// <summary>
        /// Event handler for the cancel creator type filter button click.
        /// Resets the checkboxes in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Creator_OnCancelClick(object sender, RoutedEventArgs e)
        {
            IndoorServiceCheckBox.IsChecked = false;
            FieldServiceCheckBox.IsChecked = false;
            MeCheckBox.IsChecked = false;
        }
        
        /// <summary>
        /// Event handler for the cancel order type filter button click.
        /// Resets the checkboxes in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderType_OnCancelClick(object sender, RoutedEventArgs e)
        {
            OrderWithVisitCheckBox.IsChecked = false;
            OrderWithoutVisitCheckBox.IsChecked = false;
        }
        
        /// <summary>
        /// Event handler for the cancel delivery duration filter button click.
        /// Resets the date values in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delivery_OnCancelClick(object sender, RoutedEventArgs e)
        {
            // MinValue marks the range as unset, and Filter then leaves out the delivery date
            // filter.
            DeliveryFrom.Date = DateTime.MinValue;
            DelivertyUntil.Date = DateTime.MinValue;
        }
        
        /// <summary>
        /// Event handler for the cancel creation duration filter button click.
        /// Resets the date values in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreationDate_OnCancelClick(object sender, RoutedEventArgs e)
        {
            CreationFrom.Date = DateTime.MinValue;
            CreationUntil.Date = DateTime.MinValue;
        }
        
        /// <summary>
        /// Event handler for the cancel order status filter button click.
        /// Resets the checkboxes in the filter UI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrderState_OnCancelClick(object sender, RoutedEventArgs e)
        {
            OrderOpenCheckBox.IsChecked = false;
            OrderFinishedCheckBox.IsChecked = false;
            OrderDeliveredCheckBox.IsChecked = false;
        }
    }
}
