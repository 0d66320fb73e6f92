/*
 * Shows turnover figures for a user as a table headed by three consecutive years. Setting ActYear
 * fills the headers with that year and the two years before it. CurrentUser is stored for binding
 * and triggers no code of its own.
 */
using MisaNor.Core.Models.Users;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Users
{
    public sealed partial class TurnoverTable : UserControl
    {
        public static readonly DependencyProperty CurrentUserProperty =
            DependencyProperty.Register("CurrentUser", typeof(User), typeof(TurnoverTable), new PropertyMetadata(null));

        public User CurrentUser
        {
            get => (User)GetValue(CurrentUserProperty);
            set => SetValue(CurrentUserProperty, value);
        }

        /// <summary>
        /// The default is 0. Because the callback fires only on a change, the headers stay unset
        /// until a non-zero year is assigned.
        /// </summary>
        public static readonly DependencyProperty ActYearProperty =
            DependencyProperty.Register("ActYear", typeof(int), typeof(TurnoverTable), new PropertyMetadata(0, ActYearChanged));

        public int ActYear
        {
            get => (int)GetValue(ActYearProperty);
            set => SetValue(ActYearProperty, value);
        }

        private static void ActYearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as TurnoverTable;
            var value = (int)e.NewValue;

            control?.SetActYear(value);
        }

        public TurnoverTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// For a value n, the headers read n, n−1 and n−2 from left to right.
        /// </summary>
        private void SetActYear(int value)
        {
            CurrentYear.Text = value.ToString();
            PreviousYear.Text = (value - 1).ToString();
            BeforeLastYear.Text = (value - 2).ToString();
        }
    }
}
