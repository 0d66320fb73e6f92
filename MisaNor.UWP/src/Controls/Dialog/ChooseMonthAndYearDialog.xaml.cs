/*
 * Shows a date picker in a window-sized overlay and lets callers await the choice. ShowAsync opens
 * Main and returns a task that OK completes with true and Cancel with false, after which Year and
 * Month read the picker's date. OK stays disabled until the picker's date changes.
 */
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Shapes;
using Control = Windows.UI.Xaml.Controls.Control;
using RoutedEventArgs = Windows.UI.Xaml.RoutedEventArgs;
using Window = Windows.UI.Xaml.Window;

namespace MisaNor.UWP.Controls.Dialog
{
	public sealed partial class ChooseMonthAndYearDialog : UserControl
	{
		private TaskCompletionSource<bool> _taskCompletionSource;
		private readonly bool _isDateSelected;

		public ChooseMonthAndYearDialog()
		{
			InitializeComponent();
		}

		public Task<bool> ShowAsync()
		{
			InitFields();
			Main.IsOpen = true;
			// A new source on each show, so a task completed by an earlier OK or Cancel does not
			// block the next result.
			_taskCompletionSource = new TaskCompletionSource<bool>();
			return _taskCompletionSource.Task;
		}

		public void InitFields()
		{
			Rect1.Height = Window.Current.Bounds.Height;
			Rect1.Width = Window.Current.Bounds.Width;

			Rect2.Width = Window.Current.Bounds.Width;
			// The content takes two fifths of the window width; a window 1000 wide gives 400.
			ContentStackPanel.Width = Window.Current.Bounds.Width / 2.5;

			OKButton.IsEnabled = false;
		}

		public int Year => Picker.Date.Year;
		public int Month => Picker.Date.Month;

		private void OkClicked(object sender, RoutedEventArgs e)
		{
			if (_taskCompletionSource.TrySetResult(true))
			{
				Main.IsOpen = false;
			}
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			if (_taskCompletionSource.TrySetResult(false))
			{
				Main.IsOpen = false;
			}
		}

		private void Picker_DateChanged(object sender, DatePickerValueChangedEventArgs e)
		{
			OKButton.IsEnabled = true;
		}
	}
}
