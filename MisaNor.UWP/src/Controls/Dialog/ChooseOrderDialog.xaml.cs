/*
 * Lets the user pick an order from a searchable list in a window-sized overlay. The constructor
 * keeps the orders and the command, and gives the orders to the filter helper. ShowAsync sizes the
 * parts and binds the list, and Loaded sets heights from the value InitFields measured. Clicking
 * an order runs the command with it and closes the dialog. Typing rebinds the list to the search
 * result. The awaited task completes only with false, even after a choice.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Orders;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Shapes;
using Control = Windows.UI.Xaml.Controls.Control;
using RoutedEventArgs = Windows.UI.Xaml.RoutedEventArgs;
using Window = Windows.UI.Xaml.Window;

namespace MisaNor.UWP.Controls.Dialog
{
	public sealed partial class ChooseOrderDialog : UserControl
	{
		/// <summary>
		/// Subtracted twice: once from the window height for the panel, then once more from the
		/// panel height for the list.
		/// </summary>
		private const double MarginTopBottom = 200;
		private TaskCompletionSource<bool> _taskCompletionSource;

		private double _maxHeight;

		private ObservableCollection<BaseOrder> _orders;
		private ICommand _chooseOrderCommand;

		private readonly FilterFunctions<BaseOrder> _filterFunctions;

		public Task<bool> ShowAsync()
		{
			InitFields();
			Main.IsOpen = true;
			_taskCompletionSource = new TaskCompletionSource<bool>();
			return _taskCompletionSource.Task;
		}

		public void Close()
		{
			if (_taskCompletionSource.TrySetResult(false))
			{
				Main.IsOpen = false;
			}
		}

		public ChooseOrderDialog(ObservableCollection<BaseOrder> orders,ICommand chooseCommand )
		{
			_orders = orders;
			_chooseOrderCommand = chooseCommand;
			_filterFunctions ??= new FilterFunctions<BaseOrder>();
			_filterFunctions.SetUnfilteredItems(_orders);
			InitializeComponent();
		}


		public void InitFields()
		{
			Rect1.Height = Window.Current.Bounds.Height;
			_maxHeight = Rect1.Height - MarginTopBottom;

			Rect1.Width = Window.Current.Bounds.Width;

			Rect2.Width = Window.Current.Bounds.Width;
			ContentStackPanel.Width = Window.Current.Bounds.Width / 2;

			OrderList.ItemsSource = _orders;
		}

		private void Main_OnLoaded(object sender, RoutedEventArgs e)
		{
			// A window 900 high gives a _maxHeight of 700 and a list 500 high.
			ContentStackPanel.Height = _maxHeight;
			Rect2.Height = _maxHeight;
			OrderList.Height = ContentStackPanel.Height - MarginTopBottom;
		}

		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OrderList_OnItemClick(object sender, ItemClickEventArgs e)
		{
			// Only Order items go to the command. Anything else, or a missing command, is logged
			// as a warning and the dialog stays open.
			var customer = e.ClickedItem as Order;
			if (customer == null || _chooseOrderCommand == null)
			{
				Logger.Log("Customer=" + customer + ", _chooseCustomerCommand=" + _chooseOrderCommand, Severity.Warning);
				return;
			}

			_chooseOrderCommand.Execute(customer);
			Close();
		}

		private void HeaderSearchBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
		{
			var searchBox = sender as SearchBox;
			// _orders is replaced by the search result, so a later ShowAsync binds the last
			// filtered list rather than the constructor's collection.
			_orders = _filterFunctions.Search(
				searchBox.QueryText,
				_filterFunctions.FilterByOrder);
			OrderList.ItemsSource = _orders;
		}
	}
}
