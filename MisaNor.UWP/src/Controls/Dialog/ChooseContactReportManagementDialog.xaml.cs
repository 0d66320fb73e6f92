/*
 * Shows a popup that asks for a date range and at least one of three contact report types.
 * ShowAsync resets the pickers, opens the popup and returns a task that completes with true on a
 * valid OK or false on Cancel. The caller then reads DateFrom, DateTo and the three flags.
 * ShowAsync must run before either button is clicked, because both handlers complete the task it
 * creates.
 */
using System;
using System.Threading.Tasks;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChooseContactReportManagementDialog
    {
        #region Private Fields
        private TaskCompletionSource<bool> _taskCompletionSource;
        private readonly DateTime _minDate;
        private readonly DateTime _maxDate;
        private string _errorMessage;
        #endregion
        #region Properties
        public DateTime DateFrom => PickerFrom.Date.Date;
        /// <summary>
        /// Widens the picked day to its last second: the date is cut to midnight, one day is added
        /// and one second is taken off, so the range ends at 23:59:59 of the picked day.
        /// </summary>
        public DateTime DateTo => PickerTo.Date.Date.AddDays(1).AddSeconds(-1);
        public bool ShowInterestedPersonReports => BoxInterestedPersonReport.IsChecked.Value;
        public bool ShowCustomerContactReports => BoxCustomerContactReport.IsChecked.Value;
        public bool ShowInternalContactReports => BoxInternalContactReport.IsChecked.Value;
        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                // Blank or whitespace text hides the label, and the label text is only written for
                // a non-blank message.
                ErrorMessageLabel.Visibility = string.IsNullOrWhiteSpace(_errorMessage) ? Windows.UI.Xaml.Visibility.Collapsed : Windows.UI.Xaml.Visibility.Visible;
                if (!string.IsNullOrWhiteSpace(_errorMessage)) ErrorMessageLabel.Text = _errorMessage;
            }
        }
        #endregion
        #region Constructors
        public ChooseContactReportManagementDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The bounds are only stored here and are applied to the pickers in InitFields.
        /// </summary>
        public ChooseContactReportManagementDialog(DateTime minDate, DateTime maxDate)
        {
            _minDate = minDate;
            _maxDate = maxDate;
            InitializeComponent();
        }
        #endregion
        #region Public methods
        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            Rect1.Height = Windows.UI.Xaml.Window.Current.Bounds.Height;
            Rect1.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            Rect2.Width = Windows.UI.Xaml.Window.Current.Bounds.Width;
            PickerFrom.MaxYear = _maxDate;
            PickerFrom.MinYear = _minDate;
            // The default range runs from seven days before the current UTC time up to that time.
            PickerFrom.Date = DateTime.UtcNow.AddDays(-7);
            PickerTo.MaxYear = _maxDate;
            PickerTo.MinYear = _minDate;
            PickerTo.Date = DateTime.UtcNow;
        }
        #endregion

        private void OkClicked(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // With no type ticked, the popup stays open and shows the error. Otherwise
            // TrySetResult succeeds only once per task, so only the first completion closes the
            // popup.
            if (!ShowCustomerContactReports && !ShowInterestedPersonReports && !ShowInternalContactReports)
            {
                ErrorMessage = "Es muss mindestens ein Typ von Kontaktberichten ausgewählt werden.";
            }
            else if (_taskCompletionSource.TrySetResult(true))
            {
                Main.IsOpen = false;
            }
        }

        private void CancelClicked(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }
    }
}
