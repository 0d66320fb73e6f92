/*
 * Shows a searchable popup of interested persons from which the user can pick one. The caller
 * supplies the list and the commands. A click runs the choose command with the clicked person and
 * then closes the popup. The task from ShowAsync always completes with false, after a pick or a
 * cancel, so the chosen person reaches the caller only through the command.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Customers;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChooseInterestedPersonDialog 
    {
        private const double MarginTopBottom = 200.0;
        private TaskCompletionSource<bool> _taskCompletionSource;
        private double _maxHeight;
        private ObservableCollection<InterestedPerson> _interestedPersons;
        private readonly System.Windows.Input.ICommand _chooseInterestedPersonCommand;
        private readonly System.Windows.Input.ICommand _createNewInterestedPersonCommand;
        private readonly FilterFunctions<InterestedPerson> _filter;

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Only the first completion closes the popup; later calls find the task already done and
        /// do nothing.
        /// </summary>
        public void Close()
        {
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        public ChooseInterestedPersonDialog(ObservableCollection<InterestedPerson> ips, System.Windows.Input.ICommand chooseCommand, System.Windows.Input.ICommand createNewInterestedPersonCommand)
        {
            _interestedPersons = ips;
            _chooseInterestedPersonCommand = chooseCommand;
            _createNewInterestedPersonCommand = createNewInterestedPersonCommand;
            // The field is still null here, so a new filter is always created and seeded with the
            // full list.
            _filter ??= new FilterFunctions<InterestedPerson>();
            _filter.SetUnfilteredItems(_interestedPersons);
            InitializeComponent();
        }

        public void InitFields()
        {
            Rect1.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            // This leaves a 200 px margin, and Main_OnLoaded reads the value, so InitFields must
            // run first; a 900 px window gives a 700 px panel and a 500 px list.
            _maxHeight = Rect1.Height - MarginTopBottom;
            Rect1.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            Rect2.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            ContentStackPanel.Width = Windows.UI.Xaml.Window.Current.Bounds.Width / 2;
            PersonsList.ItemsSource = _interestedPersons;
        }

        private void Main_OnLoaded(object sender, RoutedEventArgs e)
        {
            ContentStackPanel.Height = _maxHeight;
            Rect2.Height = _maxHeight;
            PersonsList.Height = ContentStackPanel.Height - MarginTopBottom;
        }

        private void CancelClicked(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
           Close();
        }

        private void PersonsList_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // The popup ignores a clicked item that is not an InterestedPerson, or a click when
            // there is no choose command, and stays open.
            if (!(e.ClickedItem is InterestedPerson interestedPerson) || _chooseInterestedPersonCommand == null) return;
            _chooseInterestedPersonCommand.Execute(interestedPerson);
            Close();
        }

        private void HeaderSearchBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            var search = sender as SearchBox;
            // Each key press searches the filter's unfiltered set and replaces the shown list with
            // the result.
            _interestedPersons = _filter.Search(search?.QueryText, _filter.FilterByInterestedPerson, false, false);
            PersonsList.ItemsSource = _interestedPersons;
        }
    }
}
