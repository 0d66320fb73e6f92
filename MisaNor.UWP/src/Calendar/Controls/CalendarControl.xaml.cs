/*
 * A popup calendar control that sizes itself to the window and shows months in a flip view, with
 * the month data and selection logic held in a StoreCalendarComponent. ShowAsync opens the popup,
 * starts Init and returns a task that Close completes. Init lays out the content for the docking
 * option and loads the month items, and the dispatcher then selects the starting month and swaps
 * the loading indicator for the content. Moving the flip view near either end asks the component
 * to swipe, and moving to any other month updates the year picker. A year chosen in the picker
 * jumps to the same month and day in that year.
 */
using System;
using System.Linq;
using MisaNor.Core.Calendar;
using MisaNor.Core.Calendar.Models;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Threading.Tasks;

namespace MisaNor.UWP.Calendar.Controls
{
    public sealed partial class CalendarControl : UserControl
    {

        /// <summary>
        /// Set to true just before code writes YearPicker.Date, and set back to false if that write
        /// fails.
        /// </summary>
        private bool _yearSelfSetted = false;
        
        /// <summary>
        /// Stays false until the first month index has been applied on the UI thread, so selection
        /// changes fired while the items load are ignored.
        /// </summary>
        bool _ready;
        /// <summary>
        /// Created anew by each ShowAsync call and completed by Close.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        public DateTime Date { get; set; }
        public StoreCalendarComponent StoreCalendarComponent { get; set; }
        
        public CalendarControl(StoreCalendarComponent calendarComponent)
        {
            this.StoreCalendarComponent = calendarComponent;
            InitializeComponent();
        }

        /// <summary>
        /// Button visibility is set on the calling thread. The layout and month loading start on a
        /// background task. Both methods are async void, so the returned task finishes once they
        /// start, not when their dispatcher work is done.
        /// </summary>
        public Task Init()
        {
            _ready = false;
            MaxValueButton.Visibility = this.StoreCalendarComponent.ShowMaxValueButton ? Visibility.Visible: Visibility.Collapsed;
            MinValueButton.Visibility = this.StoreCalendarComponent.ShowMinValueButton ? Visibility.Visible: Visibility.Collapsed;
            return Task.Factory.StartNew(() =>
            {
                InitDocking();
                InitCalendar();

            });
        }
        async void InitDocking()
        {
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, SetDockingOption);
        }

        /// <summary>
        /// Asks the component to build the month items around its date, then runs on the UI thread
        /// to set the flip view to the returned index. The index is applied only if the flip view
        /// already holds that many items.
        /// </summary>
        async void InitCalendar()
        {
            Date = StoreCalendarComponent.Date;
            var index = await StoreCalendarComponent.CalculateMonthItems(Date);

            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                _ready = true;

                if (MonthFlipView.Items != null && index < MonthFlipView.Items.Count)
                {
                    MonthFlipView.SelectedIndex = index;
                }
                MainLoadingIndicator.Visibility = Visibility.Collapsed;
                ContentWrapper.Visibility = Visibility.Visible;
            });

        }


        /// <summary>
        /// The popup and backdrop take the full window size, and the flip view and its loading
        /// indicator take half the window height. Init is started before the completion source
        /// exists, and the caller's task only ends when Close runs.
        /// </summary>
        public Task<bool> ShowAsync()
        {
            var currentWindowWidth = Window.Current.Bounds.Width;
            var currentWindowHeight = Window.Current.Bounds.Height;
            Main.Width = currentWindowWidth;
            Main.Height = currentWindowHeight;
            Background.Width = currentWindowWidth;
            Background.Height = currentWindowHeight;
            MonthFlipView.Height = currentWindowHeight/2;
            CalendarLoadingIndicator.Height = currentWindowHeight/2;

            Main.IsOpen = true;
            Init();

            _taskCompletionSource = new TaskCompletionSource<bool>();

            return _taskCompletionSource.Task;
        }

        public void Close()
        {
            // TrySetResult succeeds only once per source, so later calls to Close skip the
            // teardown.
            if (_taskCompletionSource.TrySetResult(true))
            {
                MonthFlipView.SelectedItem = null;
                MonthFlipView.ItemsSource = null;
                Main.IsOpen = false;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            StoreCalendarComponent.CloseCalendar();
        }

        private void Day_Clicked(object sender, ItemClickEventArgs e)
        {
            var gridView = sender as GridView;
            // Only enabled items that are not already selected reach the component. Clicks on
            // disabled or selected days do nothing.
            if (e.ClickedItem is CalendarDateTime item && item.IsEnabled && gridView != null && !item.IsSelected)
            {
                StoreCalendarComponent.SelectItem(item);
            }
        }

        /// <summary>
        /// The component returns -1 when no loaded month contains the date. In that case the
        /// wrapper is held at its current rendered height and the months are rebuilt around the
        /// date before the flip view moves.
        /// </summary>
        async void ChangeToDate(DateTime date)
        {
            var flipViewIndex = await StoreCalendarComponent.GetSummaryIndexByDate(date);

            if (flipViewIndex == -1)
            {
                ContentWrapper.Height = ContentWrapper.ActualHeight;
                flipViewIndex = await StoreCalendarComponent.CalculateMonthItems(date);
            }
            MonthFlipView.SelectedIndex = flipViewIndex;
        }

        private void MonthFlipView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = MonthFlipView.SelectedIndex;
            if (index <= -1 || !_ready) return;

            // With empty filler elements, the first two and last two positions count as edges. For
            // 5 months, index 0 or 1 swipes left, index 3 or 4 swipes right, and index 2 updates
            // the year picker. Without filler elements, only index 0 and index 4 are edges.
            var fillToStart = this.StoreCalendarComponent.FillWithEmptyElements ? 1 : 0;
            var fillToEnd = this.StoreCalendarComponent.FillWithEmptyElements ? StoreCalendarComponent.Months.Count - 2 : StoreCalendarComponent.Months.Count - 1;
            this.StoreCalendarComponent.SummaryIsVisible(index);

            if (index <= fillToStart)
            {
                this.StoreCalendarComponent.SwipeLeft();
            }
            else if (index >= fillToEnd)
            {
                this.StoreCalendarComponent.SwipeRight();
            }
            else
            {
                ResetYearPicker(index);
            }
        }

        private void ResetYearPicker(int index)
        {
            try
            {
                _yearSelfSetted = true;
                var month = StoreCalendarComponent.Months[index];
                // The middle item is used because the first and last items of a month list can
                // fall in the neighbouring months.
                var monthItem = month.MonthItems[month.MonthItems.Count / 2];
                YearPicker.Date = monthItem.Date.Date;
            }
            catch (Exception e)
            {
                _yearSelfSetted = false;

                Prinonor.Common.Debugging.Logger.Log($"Kann Monate an der Stelle index={index} nicht verarbeiten.");
                Prinonor.Common.Debugging.Logger.Log(e.Message);
                Prinonor.Common.Debugging.Logger.Log(e.StackTrace);
            }
        }

        private void GotoToday_Clicked(object sender, RoutedEventArgs e)
        {
            StoreCalendarComponent.SelectItem(DateTime.Now.Date);
        }

        private void DatePicker_OnDateChanged(object sender, DatePickerValueChangedEventArgs e)
        {
            var currentMonth =  MonthFlipView.SelectedItem as MonthSummary;
            if (currentMonth == null) return;
            // The middle item of the shown month gives the month and day. The target date keeps
            // those and takes the year from the picker. A list with zero or one item gives index 0
            // and is skipped.
            var index = currentMonth.MonthItems.Count / 2;
            if (index == 0) return;
            var monthItem = currentMonth.MonthItems[index];
            var d = new DateTime(e.NewDate.Year, monthItem.Date.Month, monthItem.Date.Day);
            
            ChangeToDate(d);
        }

        private void MaxValue_Clicked(object sender, RoutedEventArgs e)
        {
            if (!this.StoreCalendarComponent.ShowMaxValueButton) return;
            // The button selects the latest day that DateTime can hold.
            this.StoreCalendarComponent.SelectItem(DateTime.MaxValue.Date);
        }

        private void MinValue_Clicked(object sender, RoutedEventArgs e)
        {
            if (!this.StoreCalendarComponent.ShowMinValueButton) return;
            // Selects January 1 of the current year.
            var minValue = new DateTime(DateTime.Now.Year, 1, 1);
            this.StoreCalendarComponent.SelectItem(minValue.Date);
        }

        /// <summary>
        /// Runs on the UI thread through InitDocking. Top, bottom and center docking give the
        /// content half the window height. Left and right docking give the wrapper half the window
        /// width and the content two thirds of the height, so a 900-pixel-high window gives 600.
        /// Any other option value throws.
        /// </summary>
        void SetDockingOption()
        {
            switch (this.StoreCalendarComponent.DockedOptions)
            {
                case DockedOptions.Fullscreen:
                    ContentWrapper.Height = Window.Current.Bounds.Height;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Top;
                    ContentStackPanel.Height = Window.Current.Bounds.Height;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case DockedOptions.DockedTop:
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Top;
                    ContentStackPanel.Height = Window.Current.Bounds.Height / 2;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case DockedOptions.DockedBottom:
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Bottom;
                    ContentStackPanel.Height = Window.Current.Bounds.Height / 2;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case DockedOptions.DockedCenter:
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Center;
                    ContentStackPanel.Height = Window.Current.Bounds.Height / 2;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case DockedOptions.DockedLeft:
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Stretch;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Left;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Center;
                    ContentWrapper.Height = Window.Current.Bounds.Height;
                    ContentWrapper.Width = Window.Current.Bounds.Width / 2;
                    ContentStackPanel.Height = Window.Current.Bounds.Height / 1.5;
                    break;
                case DockedOptions.DockedRight:
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Stretch;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Right;
                    ContentStackPanel.VerticalAlignment = VerticalAlignment.Center;
                    ContentWrapper.Height = Window.Current.Bounds.Height;
                    ContentWrapper.Width = Window.Current.Bounds.Width / 2;
                    ContentStackPanel.Height = Window.Current.Bounds.Height / 1.5;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

 
    }
}
