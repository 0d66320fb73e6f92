/*
 * Builds a popup time picker from a StoreTimePickerComponent. The constructor adds one
 * TimePickerElement column for each of hours, minutes and seconds that the component enables.
 * ShowAsync stretches the popup over the window, places the content panel according to the
 * component's docking option, opens it and returns a task that Close completes. The OK and Cancel
 * buttons go through the component's CloseTimePicker rather than closing the popup directly. When
 * the hour value reaches 24, minute scrolling is locked and minutes are set to zero. The columns
 * call back into this control to move focus on Tab and to lift the panel above the on-screen
 * keyboard.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MisaNor.Core.TimePicker.Models;
using MvvmCross.WeakSubscription;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.Foundation;

namespace MisaNor.UWP.TimePicker.Controls
{
    public sealed partial class TimePickerControl
    {
        public StoreTimePickerComponent StoreTimePickerComponent { get; set; }
        public DependencyObject ClickedItem { get; set; }

        #region Settings

        /// <summary>
        /// Each column stays null when its Show flag is false, which is why the other members reach
        /// them through null checks; the columns are added in hours, minutes, seconds order, which
        /// fixes their order on screen.
        /// </summary>
        private readonly TimePickerElement _hours;
        private readonly TimePickerElement _minutes;
        private readonly TimePickerElement _seconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimePickerControl"/> class.
        /// </summary>
        public TimePickerControl(StoreTimePickerComponent timePickerComponent)
        {
            StoreTimePickerComponent = timePickerComponent;
            InitializeComponent();

            if (StoreTimePickerComponent.ShowHours)
            {
                _hours = new TimePickerElement(StoreTimePickerComponent.TimePickerDateTime.Hours,
                    StoreTimePickerComponent.Strings.HoursText){ParentControl = this};
                // Only the hours list is observed, because the hour alone decides whether minutes
                // may scroll; MvvmCross's weak subscription means the model's event does not by
                // itself keep this control alive.
                StoreTimePickerComponent.TimePickerDateTime.Hours.WeakSubscribe(nameof(
                    StoreTimePickerComponent.TimePickerDateTime.Hours.SelectedItem), HoursOnPropertyChanged);
                Content.Children.Add(_hours);
            }

            if (StoreTimePickerComponent.ShowMinutes)
            {
                _minutes = new TimePickerElement(StoreTimePickerComponent.TimePickerDateTime.Minutes,
                    StoreTimePickerComponent.Strings.MinutesText){ParentControl = this};
                Content.Children.Add(_minutes);
            }

            if (StoreTimePickerComponent.ShowSeconds)
            {
                _seconds = new TimePickerElement(StoreTimePickerComponent.TimePickerDateTime.Seconds,
                    StoreTimePickerComponent.Strings.SecondsText){ParentControl = this};
                Content.Children.Add(_seconds);
            }            
        }

        #endregion

        /// <summary>
        /// Sizes and aligns ContentWrapper for the component's DockedOptions, using the current
        /// window bounds. ShowAsync calls it after Main has been sized and before the popup opens.
        /// Bars along an edge or across the centre are 380 high, side panels are 450 wide, and the
        /// panel anchored at an item is 450 by 380.
        /// </summary>
        private void InitDocking()
        {
            var width = Window.Current.Bounds.Width;
            var height = Window.Current.Bounds.Height;

            switch (StoreTimePickerComponent.DockedOptions)
            {
                // Unknown leaves the size and alignment from the XAML or the caller untouched.
                case DockedOptions.Unknown:
                    break;

                case DockedOptions.Fullscreen:
                    ContentWrapper.Width = width;
                    ContentWrapper.Height = height;
                    break;

                case DockedOptions.DockedBottom:

                    ContentWrapper.Width = width;
                    ContentWrapper.Height = 380;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Bottom;
                    Buttons.HorizontalAlignment = HorizontalAlignment.Right;
                    Buttons.VerticalAlignment = VerticalAlignment.Bottom;

                    break;

                case DockedOptions.DockedCenter:

                    ContentWrapper.Width = width;
                    ContentWrapper.Height = 380;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Center;
                    Buttons.HorizontalAlignment = HorizontalAlignment.Right;
                    Buttons.VerticalAlignment = VerticalAlignment.Bottom;

                    break;

                case DockedOptions.DockedLeft:

                    ContentWrapper.Width = 450;
                    ContentWrapper.Height = height;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Left;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Stretch;
                    Buttons.HorizontalAlignment = HorizontalAlignment.Center;
                    Buttons.VerticalAlignment = VerticalAlignment.Bottom;
                    break;

                case DockedOptions.DockedRight:

                    ContentWrapper.Width = 450;
                    ContentWrapper.Height = height;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Right;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Stretch;
                    Buttons.HorizontalAlignment = HorizontalAlignment.Center;
                    Buttons.VerticalAlignment = VerticalAlignment.Bottom;
                    break;

                case DockedOptions.DockedTop:
                    ContentWrapper.Width = width;
                    ContentWrapper.Height = 380;
                    ContentWrapper.HorizontalAlignment = HorizontalAlignment.Stretch;
                    ContentWrapper.VerticalAlignment = VerticalAlignment.Top;
                    Buttons.HorizontalAlignment = HorizontalAlignment.Right;
                    Buttons.VerticalAlignment = VerticalAlignment.Bottom;
                    break;

                case DockedOptions.DockedAtItem:

                    // The panel is placed by its top-left margin so that it starts just below the
                    // tapped element, centred on that element's left edge and kept within the
                    // window. With no tapped element it keeps the alignment and margin it already
                    // has.
                    ContentWrapper.Width = 450;
                    ContentWrapper.Height = 380;

                    if (StoreTimePickerComponent.TappedElement != null)
                    {
                        ContentWrapper.HorizontalAlignment = HorizontalAlignment.Left;
                        ContentWrapper.VerticalAlignment = VerticalAlignment.Top;

                        // The transform gives the tapped element's top-left corner in Main's
                        // coordinates, which the popup margin uses.
                        var transform = StoreTimePickerComponent.TappedElement.TransformToVisual(Main);
                        var translatePoint = transform.TransformPoint(new Point(0, 0));

                        // This falls back to 30 when the tapped element is not a Control, for
                        // example a TextBlock.
                        double elementHeight = (StoreTimePickerComponent.TappedElement as Control)?.ActualHeight ?? 30.0;
                            
                        //correct the x maker of the dialog if needed
                        double correctX = (translatePoint.X - (ContentWrapper.Width / 2));
                        //correct the y maker of the dialog if it's over the bottom or over the top
                        double correctY = translatePoint.Y + elementHeight;

                        //check if x is out of the window and calculate a new coordinate
                        if (correctX < 0)
                        { //means that it's over the left
                            correctX = 0;
                        }else if (correctX + ContentWrapper.Width > width)
                        { //means that its over the right, so we calculate a new point that will fix it
                            correctX = width - ContentWrapper.Width;
                        }
                        //check if y is out of the window and calculate a new coortinate
                        if (correctY < 0)
                        { //means that it's over the top
                            correctY = 0;
                        }else if (correctY + ContentWrapper.Height > height){ //means that it's over the bottom
                            // Example: window 1000 by 800, element at (100, 700) and 30 high.
                            // correctX is 100 - 225 = -125, which is clamped to 0. correctY is
                            // 730, and 730 + 380 exceeds 800, so the panel flips above the element
                            // to 700 - 380 - 30 = 290.
                            correctY = translatePoint.Y - ContentWrapper.Height - elementHeight;
                        }


                        ContentWrapper.Margin = new Thickness(correctX, correctY, 0, 0);
                    }

                    break;
                default:
                    // Any DockedOptions value not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }

            // The button row takes the panel's width, and both buttons get a fixed width of 100.
            Buttons.Width = ContentWrapper.Width;

            OkBtn.Width = 100;
            CancelBtn.Width = 100;
        }

        /// <summary>
        /// The show timepicker.
        /// </summary>
        /// <returns>
        /// The <see cref="Task{TResult}"/>.
        /// </returns>
        public Task<bool> ShowAsync()
        {
            // The popup and its background cover the whole window, so taps outside the content
            // panel land on the popup and not on the page beneath it.
            var width = Window.Current.Bounds.Width;
            var height = Window.Current.Bounds.Height;

            Width = width;
            Height = height;
            Main.Width = width;
            Main.Height = height;
            Background.Width = width;
            Background.Height = Height;

            InitDocking();

            // Open
            Main.IsOpen = true;

            // This applies the hour rule to the starting value before the user changes anything.
            CheckScrollable();

            // Each call creates a fresh completion source. The task finishes only through Close,
            // and always with true, so whether OK or Cancel was pressed has to be read from the
            // component, not from this result.
            _taskCompletionSource = new TaskCompletionSource<bool>();

            return _taskCompletionSource.Task;
        }

        private TaskCompletionSource<bool> _taskCompletionSource;

        /// <summary>
        /// Closes the time picker.
        /// </summary>
        public void Close()
        {
            // TrySetResult returns false once the task is already complete, so a repeated Close
            // leaves the popup's state alone.
            if (_taskCompletionSource.TrySetResult(true)) Main.IsOpen = false;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            StoreTimePickerComponent.CloseTimePicker();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the Cancel path passes true to CloseTimePicker; OK uses the parameterless call.
            StoreTimePickerComponent.CloseTimePicker(true);
        }

        private void HoursOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedItem")
            {
                CheckScrollable();
            }
        }

        private void ContentWrapper_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // Taps whose original source is a TextBlock leave focus where it is; any other tap
            // inside the panel clears focus from every column that exists.
            if (e.OriginalSource is TextBlock)
            {
                return;
            }

            _hours?.DismissFocus();
            _minutes?.DismissFocus();
            _seconds?.DismissFocus();
        }

        /// <summary>
        /// Moves focus to the next existing column when sender is hours or minutes: hours goes to
        /// minutes, or to seconds if there are no minutes, and minutes goes to seconds. Seconds has
        /// no successor. The element calls this on Tab before dropping its own focus.
        /// </summary>
        public void ChangeTab(TimePickerElement sender)
        {
            if (sender.Equals(_hours))
            {
                if (_minutes != null)
                {
                    _minutes.SetFocus();
                }
                else
                {
                    _seconds?.SetFocus();
                }
            }

            if (sender.Equals(_minutes))
            {
                _seconds?.SetFocus();
            }
        }

        private Thickness _oldMargin;

        /// <summary>
        /// A positive keyboard height saves the current margin and shifts the panel if its bottom
        /// falls below the part of the window the keyboard leaves free; zero restores the saved
        /// margin.
        /// </summary>
        public void SetSoftKeyboardPosition(int keyboardHeight)
        {
            if (keyboardHeight > 0)
            {
                _oldMargin = ContentWrapper.Margin;

                double elementBottom = _oldMargin.Top + ContentWrapper.ActualHeight;
                double availableHeight = Window.Current.Bounds.Height - keyboardHeight;

                if (elementBottom > availableHeight)
                {
                    double newTopPosition = elementBottom - keyboardHeight;

                    var availableSpace = _oldMargin.Top - newTopPosition;
                    // topPosition works out to elementBottom - keyboardHeight. Example: top 500,
                    // actual height 380, window 1000, keyboard 300 gives a bottom of 880, which is
                    // past the available 700, so the new top is 580. Math.Abs keeps the top margin
                    // non-negative.
                    var topPosition = _oldMargin.Top - availableSpace;
                    
                    ContentWrapper.Margin = new Thickness(_oldMargin.Left, Math.Abs(topPosition), 0, 0);
                }
            }
            else
            {
                ContentWrapper.Margin = _oldMargin;
            }
        }

        /// <summary>
        /// Returns early if any link from the component to the selected hour is null. An hour of 23
        /// leaves minutes scrollable; an hour of 24 or more locks them and forces them to 0.
        /// </summary>
        private void CheckScrollable()
        {
            if (StoreTimePickerComponent?.TimePickerDateTime?.Hours?.SelectedValue == null) return;

            var scrollable = StoreTimePickerComponent.TimePickerDateTime.Hours.SelectedValue < 24;

            StoreTimePickerComponent.TimePickerDateTime.Minutes.Scrollable = scrollable;
            
            if (!scrollable)
            {
                StoreTimePickerComponent.TimePickerDateTime.Minutes.SelectedValue = 0;
            }
        }
    }
}
