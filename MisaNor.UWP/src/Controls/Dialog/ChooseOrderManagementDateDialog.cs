/*
 * Hosts a date picker in a popup and lets a caller await the user's choice. ShowAsync sizes the
 * layout to the current window, applies any year limits and opens the popup. It then hands back a
 * task that OK completes with true and Cancel with false, after which the chosen value is read
 * from Date. Header, label and error text are pushed straight into named elements as their
 * properties are set.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChooseOrderManagementDateDialog : UserControl
    {
        private string _headerLabel;
        private string _format;
        private string _dateLabel;
        private string _errorMessage;

        /// <summary>
        /// The parameterless constructor leaves both limits at default(DateTime), which InitFields
        /// treats as no limit, so the picker's own range stays untouched.
        /// </summary>
        private readonly DateTime _minDate;
        private readonly DateTime _maxDate;

        /// <summary>
        /// Each ShowAsync call creates a new one, and the OK and Cancel handlers complete it.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        public ChooseOrderManagementDateDialog()
        {
            InitializeComponent();
        }

        public string HeaderLabel
        {
            get => _headerLabel;
            set
            {
                _headerLabel = value;
                Header.Text = value;
            }
        }

        public string Format
        {
            get => _format;
            set
            {
                _format = value;
            }
        }

        public string DateLabel
        {
            get => _dateLabel;
            set
            {
                _dateLabel = value;
                LabelBlock.Text = DateLabel;
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                // A null or blank message hides the label; its previous text is not cleared, only
                // hidden.
                ErrorMessageLabel.Visibility = string.IsNullOrWhiteSpace(_errorMessage) ? Visibility.Collapsed : Visibility.Visible;
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    ErrorMessageLabel.Text = _errorMessage;
                }
            }
        }

        public bool IncludeHolidays { get; set; }
        public bool IncludeWeekends { get; set; }

        public ChooseOrderManagementDateDialog(DateTime minDate, DateTime maxDate)
        {
            _minDate = minDate;
            _maxDate = maxDate;

            InitializeComponent();
        }

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            // Rect1 covers the whole window and the content panel takes a third of its width, e.g.
            // a 1200-pixel-wide window gives a 400-pixel panel.
            Rect1.Height = Window.Current.Bounds.Height;
            Rect1.Width = Window.Current.Bounds.Width;

            Rect2.Width = Window.Current.Bounds.Width;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 3;

            if (_maxDate != default(DateTime))
            {
                Picker.MaxYear = _maxDate;
            }
            if (_minDate != default(DateTime))
            {
                Picker.MinYear = _minDate;
            }
            // With the day column hidden, only month and year are offered for selection.
            Picker.DayVisible = false;
        }

        /// <summary>
        /// The .Date here drops the time of day from the picker's value.
        /// </summary>
        public DateTime Date => Picker.Date.Date;

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            // TrySetResult returns false once the task is already completed, so a second click
            // leaves the popup state alone.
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
    }
}
