/*
 * Shows a full-window popup listing tours and lets a caller await how it was dismissed. Picking a
 * tour runs ChooseTourCommand with that tour's Id and completes the ShowAsync task with true.
 * Cancel runs CancelCommand and completes it with false. The Tours and Header dependency
 * properties push their values into the ListView and header text through change callbacks. Close
 * relies on the completion source that ShowAsync creates, so ShowAsync is expected to run first.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Tours;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class CurrentTourDialog
    {
        private TaskCompletionSource<bool> _taskCompletionSource;
        #region Dependency Properties

        /// <summary>
        /// This field backs ChooseTourCommand and is registered under that name; the field's own
        /// name differs.
        /// </summary>
        public static readonly DependencyProperty CurrentTourProperty =
            DependencyProperty.Register("ChooseTourCommand", typeof(ICommand), typeof(CurrentTourDialog),
                new PropertyMetadata(default(ICommand)));

        public ICommand ChooseTourCommand
        {
            get => (ICommand)GetValue(CurrentTourProperty);
            set => SetValue(CurrentTourProperty, value);
        }

        //Tours
        public static readonly DependencyProperty ToursProperty =
            DependencyProperty.Register("Tours", typeof(List<Tour>), typeof(CurrentTourDialog),
                new PropertyMetadata(default(List<Tour>), ToursChanged));

        public List<Tour> Tours
        {
            get => (List<Tour>)GetValue(ToursProperty);
            set => SetValue(ToursProperty, value);
        }

        /// <summary>
        /// Only a List&lt;Tour&gt; reaches the ListView; a null or any other value returns early,
        /// so the list keeps whatever items it already had.
        /// </summary>
        private static void ToursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CurrentTourDialog dialog) || !(e.NewValue is List<Tour> tours))
            {
                return;
            }

            dialog.TourList.ItemsSource = tours;
        }

        //CancelCommand
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(CurrentTourDialog),
                new PropertyMetadata(default(ICommand)));

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);

            set => SetValue(CancelCommandProperty, value);
        }

        //Header
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(CurrentTourDialog),
                new PropertyMetadata(string.Empty, HeaderChanged));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes, so the empty default leaves the header
        /// text as it is until a header is assigned.
        /// </summary>
        private static void HeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CurrentTourDialog dialog) || !(e.NewValue is string header))
            {
                return;
            }

            dialog.HeaderText.Text = header;
        }
        #endregion

        //Ctor

        public CurrentTourDialog()
        {
            InitializeComponent();
        }

        public Task<bool> ShowAsync()
        {
            // The overlay fills the window while the card takes a third of its width and the
            // height less 100, e.g. a 1500×900 window gives a 500×800 card.
            Main.Width = Window.Current.Bounds.Width;
            Main.Height = Window.Current.Bounds.Height;

            PopUpWrapper.Width = Window.Current.Bounds.Width;
            PopUpWrapper.Height = Window.Current.Bounds.Height;

            DialogContent.Width = Window.Current.Bounds.Width / 3;
            DialogContent.Height = Window.Current.Bounds.Height - 100;

            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void Close(bool success = true)
        {
            // If Close runs twice, TrySetResult keeps the first result, yet the popup is closed
            // either way.
            _taskCompletionSource.TrySetResult(success);
            Main.IsOpen = false;
        }

        /// <summary>
        /// Each guard returns without closing, so with no command set, selecting a tour leaves the
        /// dialog open.
        /// </summary>
        private void ChoosableTours_selectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ChooseTourCommand == null)
            {
                return;
            }

            if (!(sender is ListView view))
            {
                return;
            }

            if (!(view.SelectedItem is Tour selectedTour))
            {
                return;
            }

            // The command receives the tour's Id rather than the Tour itself, and the dialog then
            // closes with true.
            ChooseTourCommand.Execute(selectedTour.Id);
            Close();
        }

        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            // CancelCommand is optional, and the dialog closes with false whether or not one is
            // set.
            CancelCommand?.Execute(null);
            Close(false);
        }
    }
}
