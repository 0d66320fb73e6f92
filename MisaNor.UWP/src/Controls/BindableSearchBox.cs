/*
 * Extends the platform SearchBox with bindable dependency properties so a view model can drive the
 * query text and filtering. The constructor hooks the text-change and submit events: typing pushes
 * the text into SearchString and runs FilterCommand only while Immediate is true, while submitting
 * always does both. SearchString also flows the other way, into QueryText, through its change
 * callback. BoxEnabled is mirrored into IsEnabled, and ShowBorder switches the border thickness
 * between 1 and 0.
 */
using System.Windows.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;


namespace MisaNor.UWP.Controls
{
    public class BindableSearchBox : SearchBox
    {

        /// <summary>
        /// Registered under the name FilterCommand, matching its CLR wrapper, so XAML bindings to
        /// FilterCommand resolve; it has no change callback because the command is only read when a
        /// query fires.
        /// </summary>
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("FilterCommand", typeof(ICommand), typeof(BindableSearchBox), new PropertyMetadata(null));


        public ICommand FilterCommand
        {
            get { return (ICommand)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// Default true; the callback runs only when the value actually changes, so the initial
        /// true never touches IsEnabled.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("BoxEnabled", typeof(bool), typeof(BindableSearchBox), new PropertyMetadata(true, PropertyChangedCallback));

        public bool BoxEnabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var control = dependencyObject as BindableSearchBox;
            if (control == null) return;

            control.IsEnabled = control.BoxEnabled;

            //  Clear the search if disabled
            if (!control.BoxEnabled)
            {
                control.QueryText = "";
            }
        }



        /// <summary>
        /// Carries the query text both ways: the event handlers below write user edits into it, and
        /// values set from outside are copied into QueryText by SearchStringChanged.
        /// </summary>
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register("SearchString", typeof(string), typeof(BindableSearchBox), new PropertyMetadata(string.Empty, SearchStringChanged));

        public string SearchString
        {
            get { return (string)GetValue(SearchStringProperty); }
            set { SetValue(SearchStringProperty, value); }
        }

        /// <summary>
        /// Null, empty and whitespace values are ignored, so setting SearchString to an empty
        /// string leaves the visible query text unchanged.
        /// </summary>
        private static void SearchStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as BindableSearchBox;
            var textValue = e.NewValue as string;
            if (control == null || string.IsNullOrWhiteSpace(textValue)) return;

            control.QueryText = textValue;
        }


        /// <summary>
        /// When true (the default), every text change updates SearchString and runs FilterCommand;
        /// when false, only submitting the query does.
        /// </summary>
        public static readonly DependencyProperty ImmediateProperty = DependencyProperty.Register("Immediate", typeof(bool), typeof(BindableSearchBox), new PropertyMetadata(true));

        public bool Immediate
        {
            get { return (bool)GetValue(ImmediateProperty); }
            set { SetValue(ImmediateProperty, value); }
        }


        /// <summary>
        /// Like BoxEnabled, the default true does not invoke the callback, so the template's own
        /// border applies until the value first changes.
        /// </summary>
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register("ShowBorder", typeof(bool), typeof(BindableSearchBox), new PropertyMetadata(true, ShowBorderChanged));

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        private static void ShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as BindableSearchBox;
            var showBorder = (bool)e.NewValue;
            if (control == null) return;

            control.BorderThickness = showBorder ? new Thickness(1) : new Thickness(0);
        }


        public BindableSearchBox()
        {
            // This is a local value, so it takes precedence over any Height coming from a style.
            Height = 35;
            // Both handlers are attached once in the constructor and are never detached.
            this.QueryChanged += SearchBox_OnQueryChanged;
            this.QuerySubmitted += SearchBox_OnQuerySubmitted;
        }

        /// <summary>
        /// SearchString is set before the command runs, the reverse of the order used in
        /// OnQuerySubmitted; both steps get the same args.QueryText.
        /// </summary>
        void SearchBox_OnQueryChanged(SearchBox sender, SearchBoxQueryChangedEventArgs args)
        {
            if (Immediate)
            {
                SearchString = args.QueryText;
                DoFilterCommand(args.QueryText);
            }
        }

        /// <summary>
        /// Runs regardless of Immediate, so with Immediate false this is the only place the filter
        /// is applied and SearchString is updated.
        /// </summary>
        void SearchBox_OnQuerySubmitted(SearchBox sender, SearchBoxQuerySubmittedEventArgs args)
        {
            DoFilterCommand(args.QueryText);
            SearchString = args.QueryText;
        }


        /// <summary>
        /// Public, so callers can rerun the filter with any text. It does nothing when no command
        /// is bound, and it calls Execute without consulting CanExecute, passing the filter string
        /// as the parameter.
        /// </summary>
        public void DoFilterCommand(string filter)
        {
            if (FilterCommand == null) return;

            FilterCommand.Execute(filter);
        }


    }
}
