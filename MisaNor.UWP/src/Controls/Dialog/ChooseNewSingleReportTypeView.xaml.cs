/*
 * Offers three kinds of new single report in an overlay sized to the window. Each report button
 * reads the view model from DataContext, then closes the dialog, which completes the ShowAsync
 * task with false, and then asks that view model to show the matching new report. The close button
 * only closes. If DataContext is not a TravelReportSingleReportsViewModel, the dialog still closes
 * but nothing opens.
 */
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Reports;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Shapes;
using Control = Windows.UI.Xaml.Controls.Control;
using RoutedEventArgs = Windows.UI.Xaml.RoutedEventArgs;
using Window = Windows.UI.Xaml.Window;

namespace MisaNor.UWP.Controls.Dialog
{
	public sealed partial class ChooseNewSingleReportTypeView : UserControl
	{
		private TaskCompletionSource<bool> _taskCompletionSource;

		public void InitFields()
		{
			Rect1.Height = Window.Current.Bounds.Height;
			Rect1.Width = Window.Current.Bounds.Width;
		}

		public ChooseNewSingleReportTypeView()
		{
			InitializeComponent();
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
			// The task completes with false however the dialog is closed. A second call finds the
			// task already done and leaves Main as it is.
			if (_taskCompletionSource.TrySetResult(false))
			{
				Main.IsOpen = false;
			}
		}

		private void NewContactReportButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as TravelReportSingleReportsViewModel;
			Close();
			vm?.ShowNewCustomerContactViewModel();
		}

		private void NewInternalContactReportButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as TravelReportSingleReportsViewModel;
			Close();
			vm?.ShowNewInternalContactReportViewModel();
		}

		private void InterestReportButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			var vm = DataContext as TravelReportSingleReportsViewModel;
			Close();
			vm?.ShowNewInterestReportViewModel();
		}

		private void CloseButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
