/*
 * Shows a full-window popup that asks for one or two text inputs and lets the caller await the
 * user's choice. The constructor stores labels and defaults. ShowAsync copies them into the
 * controls through InitFields, opens the popup and returns a task that OkClicked completes with
 * true and CancelClicked with false. The mandatory flags are checked only when OK is pressed.
 */
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Prinonor.Common.Debugging;
using MisaNor.UWP.Controls.Text;

#pragma warning disable 1591

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class InputMessageDialog
    {
        private readonly string _header;

        private readonly string _firstLabel;

        private readonly string _secondLabel;

        private readonly string _defaultFirstContent;

        private readonly string _defaultSecondContent;

        public int MaxLengthFirstContent { get; set; }

        public int MaxLengthSecondContent { get; set; }

        /// <summary>
        /// Passing null as secondLabel hides the second label and box; the default texts are copied
        /// into the boxes on each ShowAsync, not here.
        /// </summary>
        public InputMessageDialog(string header, string firstLabel, string defaultFirstText = "", string secondLabel = null, string defaultSecondText = "")
        {
            _header = header;
            _firstLabel = firstLabel;
            _secondLabel = secondLabel;
            _defaultFirstContent = defaultFirstText;
            _defaultSecondContent = defaultSecondText;
            InitializeComponent();
        }

        private TaskCompletionSource<bool> _taskCompletionSource;

        private bool _firstBoxIsMandatory;

        private bool _secondBoxIsMandatory;

        /// <summary>
        /// Mirrors the flag onto FirstContentBox, which the constructor's InitializeComponent
        /// creates, so this can be set any time after construction.
        /// </summary>
        public bool FirstBoxIsMandatory
        {
            get => _firstBoxIsMandatory;
            set
            {
                _firstBoxIsMandatory = value;
                FirstContentBox.IsMandatory = value;
            }
        }

        public bool SecondBoxIsMandatory
        {
            get => _secondBoxIsMandatory;
            set
            {
                _secondBoxIsMandatory = value;
                SecondContentBox.IsMandatory = value;
            }
        }

        public string FirstContent => FirstContentBox.Text;

        public string SecondContent => SecondContentBox.Text;

        /// <summary>
        /// InitFields runs first, so text typed during an earlier showing is replaced by the
        /// defaults; the fresh completion source means each returned task belongs to this showing
        /// only.
        /// </summary>
        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;
            MainGrid.Width = Window.Current.Bounds.Width;
            MainGrid.Height = Window.Current.Bounds.Height;
            // Sizes follow the window at the moment of showing: in a 1200 by 800 window the
            // wrapper is 400 high and the content 400 wide.
            ContentWrapper.Height = Window.Current.Bounds.Height / 2;
            // A limit of zero or less leaves the box's existing MaxLength untouched.
            if (MaxLengthFirstContent > 0) FirstContentBox.MaxLength = MaxLengthFirstContent;
            if (MaxLengthSecondContent > 0) SecondContentBox.MaxLength = MaxLengthSecondContent;

            Content.Width = Window.Current.Bounds.Width / 3;
            Header.Text = _header;

            FirstLabelBlock.Text = _firstLabel;
            FirstContentBox.Text = _defaultFirstContent;
            SecondLabelBlock.Text = _secondLabel;
            SecondContentBox.Text = _defaultSecondContent;

            SecondLabelBlock.Visibility = _secondLabel != null ? Visibility.Visible : Visibility.Collapsed;
            SecondContentBox.Visibility = _secondLabel != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            // && binds tighter than ||, so OK is refused when either box is mandatory and empty or
            // whitespace; the popup stays open and the task stays pending.
            if (SecondBoxIsMandatory && string.IsNullOrWhiteSpace(SecondContent) ||
                FirstBoxIsMandatory && string.IsNullOrWhiteSpace(FirstContent))
            {
                Logger.Log("OK nicht möglich, da Pflichtfeld nicht ausgefüllt ist");
                return;
            }

            // TrySetResult succeeds only once per completion source, so clicks after the task has
            // finished leave the popup alone.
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

        private void ContentBox_OnSoftKeyBoardEvent(object sender, SoftKeyBoardEventArgs e)
        {
            ContentWrapper.VerticalAlignment = e.HasToPushUp ? VerticalAlignment.Top : VerticalAlignment.Center;
        }
    }
}
#pragma warning restore 1591
