/*
 * Wraps a picker component in a text box that shows the chosen time as text and opens the picker
 * when tapped. Each dependency property's change callback forwards its value into the private
 * _timePicker, and the DateTime and TimeSpan callbacks also rewrite Text through the matching
 * SetText overload. The constructor creates that component first, then seeds the properties from a
 * picker resolved through the MvvmCross IoC container, so the callbacks push those values in. When
 * the picker reports a value, ValueChanged writes it back into DateTime and TimeSpan, then
 * notifies the bound command and the TimeChanged event.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using MisaNor.Core.TimePicker;
using MisaNor.Core.TimePicker.Events;
using MisaNor.Core.TimePicker.Models;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;
using Prinonor.Common.MvvmCross.UWP.Extensions;
using MvvmCross;

namespace MisaNor.UWP.TimePicker.Controls
{
    public class TimePickerTextBox : Windows.UI.Xaml.Controls.TextBox
    {
        /// <summary>
        /// Created once in the constructor and never replaced; every change callback below forwards
        /// into it and returns early while it is null.
        /// </summary>
        private readonly ITimePicker _timePicker; 

        #region Dependency Properties
        #region DateTime
        /// <summary>
        /// WinRT calls OnTimeChanged only when the effective value changes, so assigning the
        /// current value again neither updates the picker nor reformats Text.
        /// </summary>
        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            nameof(DateTime), typeof(DateTime), typeof(TimePickerTextBox),
            new PropertyMetadata(DateTime.MinValue, OnTimeChanged));

        public DateTime DateTime
        {
            get => (DateTime) GetValue(DateTimeProperty);
            set => SetValue(DateTimeProperty, value);
        }

        /// <summary>
        /// The picker gets the new time before formatting, so the text follows the picker's current
        /// ShowHours, ShowMinutes and ShowSeconds flags.
        /// </summary>
        static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;

            var value = (DateTime)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.Time = value;
            element.SetText(value);
        }
        #endregion

        #region TimeSpan
        public static readonly DependencyProperty TimeSpanProperty = DependencyProperty.Register(
            nameof(TimeSpan), typeof(TimeSpan), typeof(TimePickerTextBox),
            new PropertyMetadata(TimeSpan.FromMinutes(0), TimeSpanChanged));

        public TimeSpan TimeSpan
        {
            get => (TimeSpan) GetValue(TimeSpanProperty);
            set => SetValue(TimeSpanProperty, value);
        }

        /// <summary>
        /// When DateTime and TimeSpan both change in a row, whichever changes last decides what
        /// Text shows.
        /// </summary>
        static void TimeSpanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;

            var value = (TimeSpan)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.TimeSpan = value;
            element.SetText(value);
        }
        #endregion

        #region Culture
        public static readonly DependencyProperty CultureProperty = DependencyProperty.Register(
            nameof(Culture), typeof(CultureInfo), typeof(TimePickerTextBox),
            new PropertyMetadata(null, CultureChanged));

        public CultureInfo Culture
        {
            get => (CultureInfo) GetValue(CultureProperty);
            set => SetValue(CultureProperty, value);
        }

        /// <summary>
        /// A null culture is not forwarded, so clearing Culture leaves the picker on its previous
        /// culture, while SetText(DateTime) then formats with a null provider, which .NET treats as
        /// the current culture.
        /// </summary>
        static void CultureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = e.NewValue as CultureInfo;

            if (element == null || value == null || element._timePicker == null) return;

            element._timePicker.Culture = value;
        }
        #endregion

        #region Show Time Elements
        #region ShowHours
        /// <summary>
        /// Together with ShowMinutes and ShowSeconds this decides which parts SetText writes, but
        /// toggling it does not refresh Text until the next time or duration change.
        /// </summary>
        public static readonly DependencyProperty ShowHoursProperty = 
            DependencyProperty.Register(
                nameof(ShowHours), typeof(bool), typeof(TimePickerTextBox),
                new PropertyMetadata(true, ShowHoursChanged));

        public bool ShowHours
        {
            get => (bool) GetValue(ShowHoursProperty);
            set => SetValue(ShowHoursProperty, value);
        }

        static void ShowHoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = (bool)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.ShowHours = value;
        }
        #endregion

        #region ShowMinutes
        public static readonly DependencyProperty ShowMinutesProperty =
            DependencyProperty.Register(
                nameof(ShowMinutes), typeof(bool), typeof(TimePickerTextBox),
                new PropertyMetadata(true, ShowMinutesChanged));

        public bool ShowMinutes
        {
            get => (bool) GetValue(ShowMinutesProperty);
            set => SetValue(ShowMinutesProperty, value);
        }

        static void ShowMinutesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = (bool)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.ShowMinutes = value;
        }
        #endregion

        #region ShowSeconds
        public static readonly DependencyProperty ShowSecondsProperty =
            DependencyProperty.Register(
                nameof(ShowSeconds), typeof(bool), typeof(TimePickerTextBox),
                new PropertyMetadata(true, ShowSecondsChanged));

        public bool ShowSeconds
        {
            get => (bool) GetValue(ShowSecondsProperty);
            set => SetValue(ShowSecondsProperty, value);
        }

        static void ShowSecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = (bool)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.ShowSeconds = value;
        }
        #endregion
        #endregion

        #region TimeChanged
        /// <summary>
        /// Has no change callback; ValueChanged reads it when a value arrives, so it can be bound
        /// or replaced at any time.
        /// </summary>
        public static readonly DependencyProperty TimeChangedCommandProperty =
            DependencyProperty.Register(nameof(TimeChangedCommand), typeof(ICommand),
                typeof(TimePickerTextBox), new PropertyMetadata(null));

        public ICommand TimeChangedCommand
        {
            get => (ICommand) GetValue(TimeChangedCommandProperty);
            set => SetValue(TimeChangedCommandProperty, value);
        }

        public event TimePickerEventHandler TimeChanged;
        #endregion

        #region Colors
        public static readonly DependencyProperty ColorsProperty = 
            DependencyProperty.Register(
                nameof(Colors), typeof(TimePickerColors), typeof(TimePickerTextBox),
                new PropertyMetadata(null, ColorsChanged));

        public TimePickerColors Colors
        {
            get => (TimePickerColors) GetValue(ColorsProperty);
            set => SetValue(ColorsProperty, value);
        }

        /// <summary>
        /// Null colors are skipped, so unbinding Colors keeps whatever the picker last received;
        /// StringsChanged skips null the same way.
        /// </summary>
        static void ColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = e.NewValue as TimePickerColors;

            if (element == null || value == null || element._timePicker == null) return;

            element._timePicker.Colors = value;
        }
        #endregion

        #region Strings
        public static readonly DependencyProperty StringsProperty =
            DependencyProperty.Register(
                nameof(Strings), typeof(TimePickerStrings), typeof(TimePickerTextBox),
                new PropertyMetadata(null, StringsChanged));

        public TimePickerStrings Strings
        {
            get => (TimePickerStrings) GetValue(StringsProperty);
            set => SetValue(StringsProperty, value);
        }

        static void StringsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = e.NewValue as TimePickerStrings;

            if (element == null || value == null || element._timePicker == null) return;

            element._timePicker.Strings = value;
        }
        #endregion

        #region Docked Options
        public static readonly DependencyProperty DockedOptionsProperty = DependencyProperty.Register(
            nameof(DockedOptions), typeof(DockedOptions), typeof(TimePickerTextBox),
            new PropertyMetadata(DockedOptions.Unknown, DockedOptionsChanged));

        public DockedOptions DockedOptions
        {
            get => (DockedOptions) GetValue(DockedOptionsProperty);
            set => SetValue(DockedOptionsProperty, value);
        }

        /// <summary>
        /// Unknown, the registered default, acts as "not set" and is never forwarded to the picker.
        /// </summary>
        static void DockedOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = (DockedOptions)e.NewValue;

            if (element == null || value == DockedOptions.Unknown || element._timePicker == null) return;

            element._timePicker.DockedOptions = value;
        }
        #endregion

        #region Include24Hours
        public static readonly DependencyProperty Include24HoursProperty =
            DependencyProperty.Register(
                nameof(Include24Hours), typeof(bool), typeof(TimePickerTextBox),
                new PropertyMetadata(false, Include24HoursChanged));

        public bool Include24Hours
        {
            get => (bool) GetValue(Include24HoursProperty);
            set => SetValue(Include24HoursProperty, value);
        }

        static void Include24HoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = (bool)e.NewValue;

            if (element == null || element._timePicker == null) return;

            element._timePicker.Include24Hours = value;
        }
        #endregion

        #region OnlyShowTextInMinutes
        /// <summary>
        /// Without a change callback, flipping this flag only affects Text on the next SetText
        /// call, which follows a DateTime or TimeSpan change.
        /// </summary>
        public static readonly DependencyProperty OnlyShowTextInMinutesProperty =
            DependencyProperty.Register(nameof(OnlyShowTextInMinutes),
                typeof(bool), typeof(TimePickerTextBox), new PropertyMetadata(false));

        /// <summary>
        /// Only show time in minutes
        /// </summary>
        public bool OnlyShowTextInMinutes
        {
            get => (bool) GetValue(OnlyShowTextInMinutesProperty);
            set => SetValue(OnlyShowTextInMinutesProperty, value);
        }
        #endregion

        #region HeaderText
        public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(
            nameof(HeaderText), typeof(string), typeof(TimePickerTextBox),
            new PropertyMetadata(null, HeaderTextChanged));

        public string HeaderText
        {
            get => (string) GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        static void HeaderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimePickerTextBox;
            var value = e.NewValue as string;

            // Null, empty or whitespace-only headers are not forwarded, so the picker keeps its
            // previous header.
            if (element == null || string.IsNullOrWhiteSpace(value) || element._timePicker == null) return;

            element._timePicker.HeaderText = value;
        }
        #endregion
        #endregion

        /// <summary>
        /// The component must exist before any property is assigned, or every change callback would
        /// return on its null check. If no ITimePicker is registered, the constructor returns
        /// before seeding and before attaching the Tapped handler, so tapping then does not open
        /// the picker.
        /// </summary>
        public TimePickerTextBox()
        {
			_timePicker = new StoreTimePickerComponent();

            if(!Mvx.IoCProvider.TryResolve<ITimePicker>(out var timePicker)) return;

            // The Show flags are set before DateTime and TimeSpan so their SetText calls use them;
            // Culture comes after both, so text written here uses the culture held at that moment.
            // Values equal to a property's current value raise no callback and are not pushed into
            // _timePicker.
            Colors = timePicker.Colors;
            DockedOptions = timePicker.DockedOptions;
            Strings = timePicker.Strings;
            ShowHours = timePicker.ShowHours;
            ShowMinutes = timePicker.ShowMinutes;
            ShowSeconds = timePicker.ShowSeconds;
            DateTime = timePicker.Time;
            TimeSpan = timePicker.TimeSpan;
            Culture = timePicker.Culture;
            Include24Hours = timePicker.Include24Hours;
            HeaderText = timePicker.HeaderText;

            // The final true registers for Tapped even when the TextBox has already marked the
            // event handled, so taps still reach OpenTimePicker.
            AddHandler(UIElement.TappedEvent, new TappedEventHandler(TextBoxTapped),true);
        }

        private void TextBoxTapped(object sender, TappedRoutedEventArgs e)
        {
            OpenTimePicker();
        }

        /// <summary>
        /// Base focus handling is not called; the DismissFocus extension runs instead, and the time
        /// changes through the tapped picker.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            this.DismissFocus();
        }

        /// <summary>
        /// The cast holds because the constructor assigns a StoreTimePickerComponent; the picker
        /// gets this box as TappedElement before opening, and ValueChanged is handed over as the
        /// callback for the chosen value.
        /// </summary>
        private void OpenTimePicker()
        {
            ((StoreTimePickerComponent)_timePicker).TappedElement = this;
            _timePicker.ShowTimePicker(ValueChanged);
        }

        /// <summary>
        /// Writing DateTime and TimeSpan runs their change callbacks, which push the values back
        /// into the picker and rewrite Text, except for a property whose value is unchanged. The
        /// command and the event each receive a fresh TimePickerEventArgs with the same time and
        /// duration.
        /// </summary>
        private void ValueChanged(TimePickerEventArgs args)
        {
            DateTime = args.Time;
            TimeSpan = args.TimeSpan;

            if (TimeChangedCommand != null)
            {
                TimeChangedCommand.Execute(new TimePickerEventArgs(args.Time,args.TimeSpan));
            }

            if (TimeChanged != null)
            {
                TimeChanged(new TimePickerEventArgs(args.Time,args.TimeSpan));
            }
        }

        /// <summary>
        /// Builds a custom format from the picker's flags, joining parts with colons. With hours
        /// and minutes but not seconds the format is "HH:mm", so 14:05:40 shows "14:05"; with only
        /// minutes and seconds it is "mm:ss", giving "05:40". With all three flags off the format
        /// is empty, which DateTime.ToString treats like the general "G" pattern.
        /// </summary>
        public void SetText(DateTime date)
        {
            if(_timePicker == null) return;

            var output = _timePicker.ShowHours ? "HH" : "";

            // Prints total minutes since midnight, rounded: 14:05:40 is 845.67 minutes and shows
            // "846".
            if (OnlyShowTextInMinutes)
            {
                Text = date.TimeOfDay.TotalMinutes.ToString("0");
            }
            else
            {
                if (_timePicker.ShowMinutes)
                {
                    output += output.Length > 0 ? ":mm" : "mm";
                }

                if (_timePicker.ShowSeconds)
                {
                    output += output.Length > 0 ? ":ss" : "ss";
                }
                Text = date.ToString(output, Culture);
            }



        }

        /// <summary>
        /// Formats from the TimeSpan property, which inside TimeSpanChanged already holds the new
        /// value. Hours come from TotalHours truncated to an int, so they do not wrap at 24: 1 day
        /// 2:03:04 gives 26.05 hours and shows "26:03:04". Minutes and seconds use the Minutes and
        /// Seconds components.
        /// </summary>
        public void SetText(TimeSpan time)
        {
            if (_timePicker == null) return;

            if (OnlyShowTextInMinutes)
            {
                // 1:30:40 is 90.67 total minutes, printed as "91".
                Text = TimeSpan.TotalMinutes.ToString("0");
            }
            else
            {
                var output = _timePicker.ShowHours ? ((int) TimeSpan.TotalHours).ToString("00") : "";

                if (_timePicker.ShowMinutes)
                {
                    var text = TimeSpan.Minutes.ToString("00");
                    output += output.Length > 0 ? ":" + text : text;
                }

                if (_timePicker.ShowSeconds)
                {
                    var text = TimeSpan.Seconds.ToString("00");
                    output += output.Length > 0 ? ":" + text : text;
                }

                Text = output;
            }
        }
    }

}
