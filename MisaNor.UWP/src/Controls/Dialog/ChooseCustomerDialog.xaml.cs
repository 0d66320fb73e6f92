/*
 * Shows a popup that loads the customers, lets the user narrow them with a search box and returns
 * the chosen customer through a task. ShowAsync starts the load in DoAsyncInit, which returns at
 * its first await, then sizes the popup in InitFields and opens it. While loading, progress events
 * from the customer service update the loading text on the UI thread. The loaded list feeds both
 * the list view and the filter helper. A click or Cancel completes the task through Close, and a
 * click also runs the caller's command with the customer's Id.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Filter;
using MisaNor.Core.Services.Customers;
using MvvmCross;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChooseCustomerDialog
    {
        #region Constant Fields
        /// <summary>
        /// Height kept free around the list: with a 900-pixel-high window, the list area becomes
        /// 700 pixels tall.
        /// </summary>
        private const double MarginTopBottom = 200;
        #endregion

        #region Private Fields
        private readonly ICommand _chooseCustomerCommand;
        private ObservableCollection<Customer> _customers;
        private TaskCompletionSource<Customer> _taskCompletionSource;
        private readonly FilterFunctions<Customer> _filterFunctions;
        private double _maxHeight;
        private Customer _choosenCustomer;
        #endregion

        #region Constructors
        public ChooseCustomerDialog(ICommand chooseCustomerCommand)
        {
            _chooseCustomerCommand = chooseCustomerCommand;
            _filterFunctions ??= new FilterFunctions<Customer>();
            InitializeComponent();
        }
        #endregion

        #region Private Methods
        public async void DoAsyncInit()
        {
            Loading.Visibility = Windows.UI.Xaml.Visibility.Visible;
            CustomerList.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            HeaderSearchBox.IsEnabled = false;

            var service = Mvx.IoCProvider.Resolve<ICustomerService>();
            // The handler is attached before the call and removed after it, so progress only
            // reaches LoadingText during this load.
            service.CustomerLoaded += CustomerServiceOnCustomerLoaded;

            var customerslist = await service.GetCustomersInDatabaseView(default);

            _customers = customerslist.ToObservableCollection();
            // The full list is handed to the filter helper, so later searches have the loaded
            // customers to work on.
            _filterFunctions.SetUnfilteredItems(_customers);

            service.CustomerLoaded -= CustomerServiceOnCustomerLoaded;

            CustomerList.ItemsSource = _customers;
            HeaderSearchBox.IsEnabled = true;
            Loading.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
            CustomerList.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }

        /// <summary>
        /// The update is run on the main view's dispatcher before it touches LoadingText; for
        /// example, a Progress of 40 shows as "40 %".
        /// </summary>
        private async void CustomerServiceOnCustomerLoaded(object sender, SynchronizationEventArgs synchronizationEventArgs)
        {
            // UI-Thread workaround
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () => { LoadingText.Text = $"{synchronizationEventArgs.Progress} %"; });
        }

        public void InitFields()
        {
            HeaderSearchBox.IsEnabled = false;
            Rect1.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            _maxHeight = Rect1.Height - MarginTopBottom;
            Rect1.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            Rect2.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            ContentGrid.Width = Windows.UI.Xaml.Window.Current.Bounds.Width / 2;
            Loading.Width = Windows.UI.Xaml.Window.Current.Bounds.Width / 2;
            // Until DoAsyncInit finishes, this shows whatever list an earlier load or search left
            // in _customers, or nothing on the first show.
            CustomerList.ItemsSource = _customers;
        }
        #endregion

        #region Public methods
        public Task<Customer> ShowAsync()
        {
            // Not awaited, so the popup opens with the loading indicator visible while the
            // customers load.
            DoAsyncInit();

            InitFields();

            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<Customer>();
            return _taskCompletionSource.Task;
        }

        public void Close()
        {
            // The result is the last clicked customer; Cancel clears it first, so Cancel returns null.
            if (_taskCompletionSource.TrySetResult(_choosenCustomer))
            {
                Main.IsOpen = false;
            }
        }
        #endregion

        #region Events
        private void Main_OnLoaded(object sender, RoutedEventArgs e)
        {
            // _maxHeight was computed in InitFields, which ShowAsync runs before opening the
            // popup.
            ContentGrid.Height = _maxHeight;
            Rect2.Height = _maxHeight;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            _choosenCustomer = null;
            Close();
        }

        private void CustomerList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            _choosenCustomer = e.ClickedItem as Customer;

            // A missing item or a customer whose OrderLockId is "01" is ignored: the dialog stays
            // open and the command does not run.
            if (_choosenCustomer == null || (_choosenCustomer.OrderLockId != null && _choosenCustomer.OrderLockId.Equals("01"))) return;

            _chooseCustomerCommand?.Execute(_choosenCustomer.Id);
            Close();
        }

        private void HeaderSearchBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            var searchBox = sender as SearchBox;
            // Each key release replaces the shown list with the filter result for the current
            // query text.
            _customers = _filterFunctions.Search(searchBox.QueryText, _filterFunctions.FilterByCustomerForDialog, false);
            CustomerList.ItemsSource = _customers;
        }
        #endregion
    }
}
