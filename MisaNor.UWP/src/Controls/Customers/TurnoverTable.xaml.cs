/*
 * Shows a customer's turnover, bonus turnover, bonus sum and bonus percentage for three years
 * each, in a grid whose year headers and cells are filled from code. The customer and the two
 * reference years are dependency properties. Each one calls InitTurnoverTable when it changes, and
 * so does the Loaded handler, so any input change rebuilds the grid. When the two years differ, an
 * extra leading column appears. The rows belonging to the later year start in that column, while
 * the rows of the earlier year stay under their own headers and show a placeholder there.
 */
using System;
using MisaNor.Core.Models.Customers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Customers {
    public sealed partial class TurnoverTable : UserControl {
        /// <summary>
        /// The null default keeps InitTurnoverTable from doing anything until a customer is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty CurrentCustomerProperty =
            DependencyProperty.Register("CurrentCustomer", typeof(Customer), typeof(TurnoverTable), new PropertyMetadata(null, PropertyChangedCallback));

        public Customer CurrentCustomer { get => (Customer)GetValue(CurrentCustomerProperty); set => SetValue(CurrentCustomerProperty, value); }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            if (dependencyObject is TurnoverTable control) {
                control.InitTurnoverTable();
            }
        }

        /// <summary>
        /// A default of 0 marks the year as unset. InitTurnoverTable returns while either year is
        /// 0, so the three properties can be set in any order.
        /// </summary>
        public static readonly DependencyProperty ActBonusYearProperty =
            DependencyProperty.Register("ActBonusYear", typeof(int), typeof(TurnoverTable), new PropertyMetadata(0, ActBonusYearChanged));

        public int ActBonusYear { get => (int)GetValue(ActBonusYearProperty); set => SetValue(ActBonusYearProperty, value); }

        private static void ActBonusYearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is TurnoverTable control) {
                control.InitTurnoverTable();
            }
        }

        /// <summary>
        /// The year of the turnover figures. Compared with ActBonusYear, it decides which rows move
        /// into the extra leading column.
        /// </summary>
        public static readonly DependencyProperty ActTurnoverYearProperty =
            DependencyProperty.Register("ActTurnoverYear", typeof(int), typeof(TurnoverTable), new PropertyMetadata(0, ActTurnoverYearPropertyChanged));

        public int ActTurnoverYear { get => (int)GetValue(ActTurnoverYearProperty); set => SetValue(ActTurnoverYearProperty, value); }

        private static void ActTurnoverYearPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is TurnoverTable control) {
                control.InitTurnoverTable();
            }
        }

        public TurnoverTable() {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds once more when the control is loaded, in addition to the property change
        /// callbacks.
        /// </summary>
        private void TurnoverTable_OnLoaded(object sender, RoutedEventArgs e) {
            InitTurnoverTable();
        }

        private void InitTurnoverTable() {
            // Returning early leaves the earlier texts in place, so setting the customer back to
            // null does not blank the grid.
            if (CurrentCustomer == null || ActTurnoverYear == 0 || ActBonusYear == 0) {
                return;
            }

            // This call both shows or collapses the leading column and reports whether the years
            // match, so it must run before any header or cell text is written.
            bool sameYear = SetBeforeAndAfterVisibility();
            int maxYear = Math.Max(ActTurnoverYear, ActBonusYear);

            // Counts how many years back from maxYear the next header is. With turnover year 5 and
            // bonus year 4, PlaceholderBefore, CurrentYear, PreviousYear and BeforeLastYear read
            // 5, 4, 3, 2. With both years at 5, the headers read 5, 4, 3 and the leading column is
            // hidden.
            int after = 0;

            if (!sameYear) {
                PlaceholderBefore.Text = (maxYear - after).ToString();
                after++;
            }

            CurrentYear.Text = (maxYear - after).ToString();
            after++;
            PreviousYear.Text = (maxYear - after).ToString();
            after++;
            BeforeLastYear.Text = (maxYear - after).ToString();

            // Both setters use the same sameYear value and assume the header layout just written.
            SetTurnover(sameYear);
            SetBonus(sameYear);
        }

        private bool SetBeforeAndAfterVisibility() {
            bool sameYear = ActBonusYear == ActTurnoverYear;

            // All five leading-column elements share one visibility, so the header and the four
            // data rows stay in step.
            PlaceholderBefore.Visibility = sameYear ? Visibility.Collapsed : Visibility.Visible;
            TurnoverBefore.Visibility = sameYear ? Visibility.Collapsed : Visibility.Visible;
            BonusTurnoverBefore.Visibility = sameYear ? Visibility.Collapsed : Visibility.Visible;
            BonusSumBefore.Visibility = sameYear ? Visibility.Collapsed : Visibility.Visible;
            BonusPercentageBefore.Visibility = sameYear ? Visibility.Collapsed : Visibility.Visible;

            return sameYear;
        }

        /// <summary>
        /// Fills the turnover and bonus-turnover rows. When the turnover year is the later one, its
        /// three values start in the leading column and the last cell gets the placeholder. When it
        /// is the earlier one, the leading cell gets the placeholder instead.
        /// </summary>
        private void SetTurnover(bool sameYear) {
            if (sameYear) {
                TurnoverTextBlock.Text = CurrentCustomer.Turnover.ToString();
                TurnoverPreTextBlock.Text = CurrentCustomer.PreviousYearTurnover.ToString();
                TurnoverBeforeTextBlock.Text = CurrentCustomer.BeforeLastTurnover.ToString();
                BonusTurnoverTextBlock.Text = CurrentCustomer.BonusTurnover.ToString();
                BonusTurnoverPreTextBlock.Text = CurrentCustomer.PreviousYearBonusTurnover.ToString();
                BonusTurnoverBeforeTextBlock.Text = CurrentCustomer.BeforeLastBonusTurnover.ToString();
            } else if (ActTurnoverYear > ActBonusYear) {
                // With turnover year 5 and bonus year 4, Turnover lands under header 5,
                // PreviousYearTurnover under 4, BeforeLastTurnover under 3, and the cell under 2
                // shows the placeholder.
                TurnoverBefore.Text = CurrentCustomer.Turnover.ToString();
                TurnoverTextBlock.Text = CurrentCustomer.PreviousYearTurnover.ToString();
                TurnoverPreTextBlock.Text = CurrentCustomer.BeforeLastTurnover.ToString();
                TurnoverBeforeTextBlock.Text = Placeholder;
                BonusTurnoverBefore.Text = CurrentCustomer.BonusTurnover.ToString();
                BonusTurnoverTextBlock.Text = CurrentCustomer.PreviousYearBonusTurnover.ToString();
                BonusTurnoverPreTextBlock.Text = CurrentCustomer.BeforeLastBonusTurnover.ToString();
                BonusTurnoverBeforeTextBlock.Text = Placeholder;
            } else if (ActTurnoverYear < ActBonusYear) {
                TurnoverBefore.Text = Placeholder;
                TurnoverTextBlock.Text = CurrentCustomer.Turnover.ToString();
                TurnoverPreTextBlock.Text = CurrentCustomer.PreviousYearTurnover.ToString();
                TurnoverBeforeTextBlock.Text = CurrentCustomer.BeforeLastTurnover.ToString();
                BonusTurnoverBefore.Text = Placeholder;
                BonusTurnoverTextBlock.Text = CurrentCustomer.BonusTurnover.ToString();
                BonusTurnoverPreTextBlock.Text = CurrentCustomer.PreviousYearBonusTurnover.ToString();
                BonusTurnoverBeforeTextBlock.Text = CurrentCustomer.BeforeLastBonusTurnover.ToString();
            }
        }

        /// <summary>
        /// Mirrors SetTurnover for the bonus sum and bonus percentage rows, with the bonus year
        /// deciding which way they shift.
        /// </summary>
        private void SetBonus(bool sameYear) {
            if (sameYear) {
                BonusSumTextBlock.Text = CurrentCustomer.BonusSum.ToString();
                BonusSumPrevTextBlock.Text = CurrentCustomer.BonusSumPreviousYear.ToString();
                BonusSumBeforeLastTextBlock.Text = CurrentCustomer.BonusSumBeforeLastYear.ToString();
                BonusPercentageTextBlock.Text = CurrentCustomer.BonusPercentage.ToString();
                BonusPercentagePrevTextBlock.Text = CurrentCustomer.BonusPercentagePreviousYear.ToString();
                BonusPercentageBeforeLastTextBlock.Text = CurrentCustomer.BonusPercentageBeforeLast.ToString();
            } else if (ActBonusYear > ActTurnoverYear) {
                BonusSumBefore.Text = CurrentCustomer.BonusSum.ToString();
                BonusSumTextBlock.Text = CurrentCustomer.BonusSumPreviousYear.ToString();
                BonusSumPrevTextBlock.Text = CurrentCustomer.BonusSumBeforeLastYear.ToString();
                BonusSumBeforeLastTextBlock.Text = Placeholder;
                BonusPercentageBefore.Text = CurrentCustomer.BonusPercentage.ToString();
                BonusPercentageTextBlock.Text = CurrentCustomer.BonusPercentagePreviousYear.ToString();
                BonusPercentagePrevTextBlock.Text = CurrentCustomer.BonusPercentageBeforeLast.ToString();
                BonusPercentageBeforeLastTextBlock.Text = Placeholder;
            } else if (ActBonusYear < ActTurnoverYear) {
                BonusSumBefore.Text = Placeholder;
                BonusSumTextBlock.Text = CurrentCustomer.BonusSum.ToString();
                BonusSumPrevTextBlock.Text = CurrentCustomer.BonusSumPreviousYear.ToString();
                BonusSumBeforeLastTextBlock.Text = CurrentCustomer.BonusSumBeforeLastYear.ToString();
                BonusPercentageBefore.Text = Placeholder;
                BonusPercentageTextBlock.Text = CurrentCustomer.BonusPercentage.ToString();
                BonusPercentagePrevTextBlock.Text = CurrentCustomer.BonusPercentagePreviousYear.ToString();
                BonusPercentageBeforeLastTextBlock.Text = CurrentCustomer.BonusPercentageBeforeLast.ToString();
            }
        }

        /// <summary>
        /// Shown in cells whose year falls outside the three years of data for that row.
        /// </summary>
        private const string Placeholder = "---";
    }
}
