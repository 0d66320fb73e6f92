/*
 * Shows a modal date-picking popup and hands the outcome back as an awaitable bool. The
 * constructor stores the initial, minimum, maximum and optional valid dates. ShowAsync copies
 * these and the holiday and weekend flags into the picker, opens the popup and returns a task. OK
 * completes that task with true only when the current user already has single reports for the
 * chosen date, and cancel completes it with false. Either completion also closes the popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class DatePickerDialog : UserControl
    {
        #region privates

        private string _headerLabel;
        private string _format;
        private string _dateLabel;
        private string _errorMessage;
        private readonly DateTime _date;
        private readonly DateTime _minDate;
        private readonly DateTime _maxDate;

        private List<DateTime> _validDates;

        /// <summary>
        /// Created anew on each ShowAsync call and completed by the OK or cancel handler, which
        /// resumes the caller awaiting the returned task.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        #endregion

        #region getter/setter


        public string HeaderLabel
        {
            get { return _headerLabel; }
            set
            {
                _headerLabel = value;
                Header.Text = value;
            }
        }

        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }

        public string DateLabel
        {
            get { return _dateLabel; }
            set
            {
                _dateLabel = value;
                LabelBlock.Text = DateLabel;
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                // Null or blank messages collapse the label. The text is only overwritten for
                // non-blank values, so the previous message stays in the hidden label.
                ErrorMessageLabel.Visibility = string.IsNullOrWhiteSpace(_errorMessage) ? Visibility.Collapsed : Visibility.Visible;
                if (!string.IsNullOrWhiteSpace(_errorMessage))
                {
                    ErrorMessageLabel.Text = _errorMessage;
                }
            }
        }

        /// <summary>
        /// These flags are read only inside InitFields, so they take effect only when set before
        /// ShowAsync.
        /// </summary>
        public bool IncludeHolidays { get; set; }
        public bool IncludeWeekends { get; set; }

        #endregion

        #region construtor

        public DatePickerDialog(DateTime date, DateTime minDate, DateTime maxDate, List<DateTime> validDates = null)
        {
            _validDates = validDates;
            _date = date;
            _minDate = minDate;
            _maxDate = maxDate;
            InitializeComponent();
        }
        #endregion

        #region methods

        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            // Sizes the backdrop to the whole window and the content panel to one third of its
            // width, so a 1200-pixel-wide window gives a 400-pixel panel. The sizes are read once,
            // when the dialog is shown.
            Rect1.Height = Window.Current.Bounds.Height;
            Rect1.Width = Window.Current.Bounds.Width;
            Rect2.Width = Window.Current.Bounds.Width;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 3;
            // The values passed to the constructor reach the picker only here, not at
            // construction.
            Picker.ValidDates = _validDates;
            Picker.Date = _date;
            Picker.MinDate = _minDate;
            Picker.MaxDate = _maxDate;
            Picker.IncludeHolidays = IncludeHolidays;
            Picker.IncludeWeekends = IncludeWeekends;
        }

        #endregion

        #region handler

        public DateTime Date
        {
            get { return Picker.Date; }
        }
        private async void OkClicked(object sender, RoutedEventArgs e)
        {
            var singleReportService = Mvx.IoCProvider.Resolve<ISingleReportService>();
            var user = Mvx.IoCProvider.Resolve<IUserService>().CurrentUser;
            var date = Date;
            // Gets the number of single reports the current user has for the picked date. Only a
            // positive count lets the dialog close with true.
            var amount = await singleReportService.GetAmountOfSingleReportsforDate(date, user);
            if (amount > 0)
            {
                // TrySetResult returns false once the task is already completed, so a repeated
                // click does not close or complete the dialog a second time.
                if (_taskCompletionSource.TrySetResult(true))
                {
                    Main.IsOpen = false;
                }
            }
            else
            {
                // With no reports the task stays pending and the popup stays open, so the user can
                // pick another date or cancel.
                Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(new PopupOptions("Vorsicht", "Für den ausgewählten Tag liegen noch keine Einzelberichte vor."), false);
            }
            
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // Cancel completes the task with false, with the same guard against completing it
            // twice.
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        #endregion
    }
}
