/*
 * Provides a full-window loading overlay whose look is driven by dependency properties. The
 * message texts fill the labels and pick a white or transparent content background. A cancel
 * command shows the cancel button. Progress values switch the bar between hidden, indeterminate
 * and determinate. ShowAsync opens the popup sized to the window and subscribes to window resizes
 * so the popup and its background keep matching it. The returned task reports only whether this
 * call opened the popup, not when it closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;


namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class LoadingDialog
    {
        private TaskCompletionSource<bool> _taskCompletionSource;

        #region DependencyProperties

        #region LoadingMessage

        public string LoadingMessage
        {
            get => (string)GetValue(LoadingMessageProperty);
            set => SetValue(LoadingMessageProperty, value);
        }

        public static readonly DependencyProperty LoadingMessageProperty =
            DependencyProperty.Register(nameof(LoadingMessage), typeof(string), typeof(LoadingDialog),
                new PropertyMetadata(null, LoadingMessageChanged));

        /// <summary>
        /// The background turns white when the new message has non-whitespace text and transparent
        /// otherwise; only this message is checked, so clearing it makes the background transparent
        /// even while a sub message is set.
        /// </summary>
        private static void LoadingMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loadingDialog = d as LoadingDialog;
            var newVal = e.NewValue as string;
            if (loadingDialog == null) return;
            loadingDialog.LoadingText.Text = newVal ?? string.Empty;
            loadingDialog.Content.Background =
                string.IsNullOrWhiteSpace(newVal) ? (Brush)new SolidColorBrush(Colors.Transparent) : new SolidColorBrush(Colors.White);
        }

        #endregion

        #region SubLoadingMessage

        public string SubLoadingMessage
        {
            get => (string)GetValue(SubLoadingMessageProperty);
            set => SetValue(SubLoadingMessageProperty, value);
        }

        public static readonly DependencyProperty SubLoadingMessageProperty =
            DependencyProperty.Register(nameof(SubLoadingMessage), typeof(string), typeof(LoadingDialog),
                new PropertyMetadata(null, SubLoadingMessageChanged));

        private static void SubLoadingMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loadingDialog = d as LoadingDialog;
            var newVal = e.NewValue as string;
            if (loadingDialog == null) return;
            loadingDialog.SubLoadingText.Text = newVal ?? string.Empty;
            // Stays white while either message has visible text, for example a blank sub message
            // with a non-blank main message keeps it white.
            loadingDialog.Content.Background =
                string.IsNullOrWhiteSpace(newVal) && string.IsNullOrWhiteSpace(loadingDialog.LoadingMessage)
                    ? (Brush)new SolidColorBrush(Colors.Transparent)
                    : new SolidColorBrush(Colors.White);
        }

        #endregion

        #region CancelCommand

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(LoadingDialog),
                new PropertyMetadata(null, CancelCommandChanged));

        private static void CancelCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loadingDialog = d as LoadingDialog;
            var newVal = e.NewValue as ICommand;
            if (loadingDialog == null) return;
            // The cancel button is visible only while a non-null command is assigned.
            loadingDialog.CancelButton.Visibility = newVal != null ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Progress

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }


        /// <summary>
        /// Because the default is 0, the callback first runs when a different value is set.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register(nameof(Progress), typeof(double), typeof(LoadingDialog),
                new PropertyMetadata(0d, ProgressPropertyChanged));

        private static void ProgressPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loadingDialog = d as LoadingDialog;
            var newVal = (double)e.NewValue;
            if (loadingDialog == null) return;
            // Any positive value reveals a collapsed bar. Traced: 40 shows it at 40, while 0 or a
            // negative value makes it indeterminate without changing visibility.
            if (newVal > 0 && loadingDialog.ProgressBar.Visibility == Visibility.Collapsed)
            {
                loadingDialog.ProgressBar.Visibility = Visibility.Visible;
            }

            // Comparing the difference to double.Epsilon amounts to an exact equality test, so
            // only a value of exactly 100 hides the bar; 99.9 keeps it shown.
            if (Math.Abs(newVal - 100) < double.Epsilon &&
                loadingDialog.ProgressBar.Visibility == Visibility.Visible)
            {
                loadingDialog.ProgressBar.Visibility = Visibility.Collapsed;
            }

            loadingDialog.ProgressBar.IsIndeterminate = newVal <= 0;
            loadingDialog.ProgressBar.Value = newVal;
        }
        #endregion

        #region ShowProgressBar

        public bool ShowProgressBar
        {
            get => (bool)GetValue(ShowProgressBarProperty);
            set => SetValue(ShowProgressBarProperty, value);
        }

        public static readonly DependencyProperty ShowProgressBarProperty =
            DependencyProperty.Register(nameof(ShowProgressBar), typeof(bool), typeof(LoadingDialog),
                new PropertyMetadata(false, ShowProgressBarPropertyChanged));

        private static void ShowProgressBarPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loadingDialog = d as LoadingDialog;
            var newVal = (bool)e.NewValue;
            if (loadingDialog == null) return;
            // Sets visibility directly; a later Progress change can show or hide the bar again
            // regardless of this flag.
            loadingDialog.ProgressBar.Visibility = newVal ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #endregion

        public LoadingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// False when the popup part has not been created.
        /// </summary>
        public bool IsOpen => Main != null && Main.IsOpen;

        public async Task<bool> ShowAsync()
        {
            // A call while already open returns false without resizing or subscribing again;
            // otherwise the popup and background are sized to the current window bounds before
            // opening.
            if (IsOpen) return false;
            Window.Current.SizeChanged += CurrentOnSizeChanged;
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;
            Background.Height = Window.Current.Bounds.Height;
            Background.Width = Window.Current.Bounds.Width;
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return true;
        }

        /// <summary>
        /// Keeps the popup and its background covering the whole window after each resize.
        /// </summary>
        private void CurrentOnSizeChanged(object sender, Windows.UI.Core.WindowSizeChangedEventArgs e)
        {
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;
            Background.Height = Window.Current.Bounds.Height;
            Background.Width = Window.Current.Bounds.Width;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Runs the command with a null parameter only if it reports that it can execute;
            // otherwise the click does nothing.
            if (CancelCommand != null && CancelCommand.CanExecute(null))
                CancelCommand.Execute(null);
        }
    }
}
