/*
 * Shows a popup where the user picks one district Id from a combo box and returns the choice as an
 * awaitable string. ShowAsync sizes the overlay and starts loading districts without waiting for
 * them. It then opens the popup and returns a task that the OK or Cancel handler completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Services.Customers;
using Windows.UI.Xaml.Controls;
using MvvmCross;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChooseCustomerManagementDistrictDialog 
    {
        private TaskCompletionSource<string> _taskCompletionSource;
        public ChooseCustomerManagementDistrictDialog()
        {
            InitializeComponent();
        }

        public Task<string> ShowAsync()
        {
            InitFields();
            InitPicker();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<string>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            ComboPicker.IsEnabled = false;
            // Rect1 covers the whole window, and the content panel takes a third of the width, so
            // a 1200 px window gives a 400 px panel.
            Rect1.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            Rect1.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            Rect2.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            ContentStackPanel.Width = Windows.UI.Xaml.Window.Current.Bounds.Width / 3;
        }

        /// <summary>
        /// ShowAsync does not await this, so the popup opens while districts load; the picker stays
        /// disabled until the Ids arrive and the first one is selected.
        /// </summary>
        public async void InitPicker()
        {
            ComboPicker.IsEnabled = false;
            var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();
            var districts = await customerService.GetDistricts();
            var dists = districts.Select(item => item.Id).ToList();
            ComboPicker.ItemsSource = dists;
            ComboPicker.SelectedIndex = 0;
            ComboPicker.IsEnabled = true;
        }

        private void OkClicked(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            var result = ComboPicker.SelectedItem as string;
            // TrySetResult returns false once the task is complete, so only the first OK or Cancel
            // closes the popup.
            if (_taskCompletionSource.TrySetResult(result))
            {
                Main.IsOpen = false;
            }
        }

        private void CancelClicked(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // Null tells the caller no district was chosen.
            if (_taskCompletionSource.TrySetResult(null))
            {
                Main.IsOpen = false;
            }
        }
    }
}
