/*
 * Shows turnover column headings for three consecutive years. The bindable ActYear property drives
 * them: each change writes the chosen year, the year before it and the year before that into the
 * CurrentYear, PreviousYear and BeforeLastYear text elements.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Statistics
{
    public sealed partial class StatisticsTurnoverControl
    {
        /// <summary>
        /// Defaults to 0, and the callback runs only when the value changes. Until ActYear is set
        /// to a nonzero value, the texts keep whatever the layout gives them.
        /// </summary>
        public static readonly DependencyProperty ActYearProperty =
            DependencyProperty.Register("ActYear", typeof (int), typeof (StatisticsTurnoverControl), new PropertyMetadata(0, ActYearChanged));

        public int ActYear
        {
            get { return (int)GetValue(ActYearProperty); }
            set { SetValue(ActYearProperty, value); }
        }

        private static void ActYearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as StatisticsTurnoverControl;
            var year = (int) e.NewValue;

            if (control == null) return;
            control.SetActYear(year);
        }

        public StatisticsTurnoverControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The texts are worked out from the value. For example, 10 gives "10", "9" and "8", and 0
        /// would give "0", "-1" and "-2".
        /// </summary>
        private void SetActYear(int value)
        {
            CurrentYear.Text = value.ToString();
            PreviousYear.Text = (value - 1).ToString();
            BeforeLastYear.Text = (value - 2).ToString();
        }
    }
}
