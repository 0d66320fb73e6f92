/*
 * Shows a popup with a single text field and returns what the user typed as an awaitable string.
 * ShowAsync sizes the popup, fills the field with the initial text, focuses it with its contents
 * selected and returns a task. OK or pressing Enter completes the task with the field text, or an
 * empty string if that text is null, and cancel completes it with null. The min and max setters
 * forward limits straight to the text control, and the soft-keyboard handler shrinks the grid so
 * the content stays above the keyboard.
 */
using System;
using System.Threading.Tasks;
using MisaNor.UWP.Controls.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class EnterAmountDialog : UserControl
    {
        #region privates

        private TaskCompletionSource<string> _taskCompletionSource;
        private readonly string _label;
        private string _text;
        private readonly object _placeAtMe;
        
        /// <summary>
        /// Write-only pass-throughs to the text control. They can be set any time after
        /// construction because InitializeComponent runs first.
        /// </summary>
        public string MaxValue
        {
            set
            {
                ContentText.MaxValue = value;
            }
        }
        public string MaxValueWarning
        {
            set
            {
                ContentText.MaxValueAlertString = value;
            }
        }
        public string MinValue
        {
            set
            {
                ContentText.MinValue = value;
            }
        }
        #endregion

        #region constructor

        public EnterAmountDialog(string label,string text, object placeAtMe)
        {
            InitializeComponent();
            _label = label;
            _text = text;
            _placeAtMe = placeAtMe;
        }

        #endregion

        #region methods

        public Task<string> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;

            _taskCompletionSource = new TaskCompletionSource<string>();
            ContentText.SelectTextOnFocus = true;
            ContentText.Focus(true);
            return _taskCompletionSource.Task;
        }

        public void Close(bool cancel=false)
        {
            // Null signals cancel, so callers can tell a cancelled dialog apart from a confirmed
            // empty entry.
            string result = cancel ? null : ContentText.Text ?? string.Empty;
            _taskCompletionSource.TrySetResult(result);

            // The popup is closed even when the task was already completed, for example by Enter
            // followed by an OK click.
            Main.IsOpen = false;
        }


        public void InitFields()
        {
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;

            MainGrid.Width = Window.Current.Bounds.Width;
            MainGrid.Height = Window.Current.Bounds.Height;

            ContentWrapper.Width = 300;
            ContentWrapper.Height = 140;

            ContentText.Text = _text;

            if (!string.IsNullOrWhiteSpace(_label))
            {
                Label.Text = _label;
                Label.Visibility = Visibility.Visible;
            }
        }
        #endregion

        #region handler

        private void Ok_Clicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void ContentBox_OnSoftKeyBoardEvent(object sender, SoftKeyBoardEventArgs e)
        {
            double heightToMinus = e.HasToPushUp ? e.SoftKeyboardHeight : 0;
            // Subtracts the keyboard height only when the keyboard must push content up, so an
            // 800-pixel window with a 300-pixel keyboard gives a 500-pixel grid. Otherwise the
            // grid returns to the full window height.
            MainGrid.Height = Window.Current.Bounds.Height - heightToMinus;
            
        }

        private void ContentText_OnLostFocusByEnter(object sender, EventArgs e)
        {
            Close();
        }
        #endregion
    }
}
