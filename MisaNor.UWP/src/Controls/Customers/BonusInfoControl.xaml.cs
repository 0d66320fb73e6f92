/*
 * Shows and edits a customer's bonus percentage and bonus sum for the active year and the two
 * years before it. Setting Customer copies the model's values into the text boxes. Setting ActYear
 * labels the three rows by year and swaps the progress ring for the content. Edits flow back only
 * through OnLostFocus, which reparses every box into the same Customer object and clamps the
 * current percentage to the tier that the bonus sum reaches. The current percentage box stays
 * disabled until a bonus sum parses.
 */
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Customers;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Customers
{
    public sealed partial class BonusInfoControl: UserControl
    {
        public static readonly DependencyProperty CustomerProperty = DependencyProperty.Register("Customer", typeof(Customer), typeof(BonusInfoControl), new PropertyMetadata(null, PropertyChangedCallback));
        public Customer Customer
        {
            get => (Customer)GetValue(CustomerProperty);
            set => SetValue(CustomerProperty, value);
        }

        /// <summary>
        /// Runs only when the value actually changes. A null new value is ignored, so clearing
        /// Customer leaves the previous texts on screen.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is BonusInfoControl bonusInfoControl) || !(e.NewValue is Customer customer)) return;
            bonusInfoControl.SetCustomer(customer);
        }

        /// <summary>
        /// The callback fires only on a change from the default 0, so the labels and the content
        /// reveal wait until ActYear is set to another value.
        /// </summary>
        public static readonly DependencyProperty ActYearProperty = DependencyProperty.Register("ActYear", typeof(int), typeof(BonusInfoControl), new PropertyMetadata(0,ActYearChanged));
        public int ActYear
        {
            get => (int) GetValue(ActYearProperty);
            set => SetValue(ActYearProperty, value);
        }

        private static void ActYearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bonusInfoControl = d as BonusInfoControl;
            int actYear = (int)e.NewValue;
            bonusInfoControl?.SetActYear(actYear);
        }

        public BonusInfoControl()
        {
            InitializeComponent();
            
            BonusPercentageTextBox.IsEnabled = false;
        }

        private void SetActYear(int value)
        {
            // Labels the rows for value, value - 1 and value - 2; for example, 10 gives 10, 9 and
            // 8.
            BonusPercentageTextBlock.Text = "Bonusprozentsatz " + value + ":";
            BonusSumTextBlock.Text = "Bonussumme " + value + ":";
            BonusPercentagePreviousYearTextBlock.Text = "Bonusprozentsatz " + (value - 1) + ":";
            BonusSumPreviousYearTextBlock.Text = "Bonussumme " + (value - 1) + ":";
            BonusPercentageBeforeLastTextBlock.Text = "Bonusprozentsatz " + (value - 2) + ":";
            BonusSumBeforeLastYearTextBlock.Text = "Bonussumme " + (value - 2) + ":";
            
            // The previous-year boxes become read-only and leave the tab order. The before-last
            // boxes are not touched here.
            var enabled = false;
            BonusPercentagePreviousYearTextBox.IsEnabled = enabled;
            BonusSumPreviousYearTextBox.IsEnabled = enabled;
            BonusPercentagePreviousYearTextBox.IsTabStop = enabled;
            BonusSumPreviousYearTextBox.IsTabStop = enabled;

            Content.Visibility = Visibility.Visible;
            ProgressRing.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the Customer property, not the customer parameter. Sums with no value show as
        /// empty text, while percentages are always written.
        /// </summary>
        public void SetCustomer(Customer customer)
        {
            if (Customer == null) return;

            BonusPercentageTextBox.Text = Customer.BonusPercentage.ToString();
            BonusSumTextBox.Text = Customer.BonusSumValue != null? Customer.BonusSum.ToString() : string.Empty;
            BonusPercentagePreviousYearTextBox.Text = Customer.BonusPercentagePreviousYear.ToString();
            BonusSumPreviousYearTextBox.Text = Customer.BonusSumPreviousYearValue != null?  Customer.BonusSumPreviousYearValue.ToString() : string.Empty;
            BonusPercentageBeforeLastTextBox.Text = Customer.BonusPercentageBeforeLast.ToString();
            BonusSumBeforeLastYearTextBox.Text = Customer.BonusSumBeforeLastYearValue != null? Customer.BonusSumBeforeLastYearValue.ToString() : string.Empty;
        }

        /// <summary>
        /// Every box is reparsed on each focus loss, so an empty or unparseable box resets its
        /// Customer field to 0.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (Customer == null) return;
            // The percentage is stored here only when both it and the sum parse. If only the sum
            // fails, the sum block below zeroes the percentage.
            if (BonusPercentageTextBox.Text != null && double.TryParse(BonusPercentageTextBox.GetPlainText(), out double bonusPercentageValue))
            {
                if (BonusSumTextBox.Text != null && decimal.TryParse(BonusSumTextBox.GetPlainText().Trim(), out decimal bonusSumValue) )
                {
                    // Every tier whose SalesMax the sum reaches overwrites the maximum, so the
                    // last matching tier in list order wins. With tiers 1000→2 and 5000→3, a sum
                    // of 6000 gives 3 and a sum of 500 gives 0. The maximum also stays 0 when the
                    // DataContext is not the expected view model.
                    double maxBonusPercentage = 0;
                    if (DataContext is BaseUpdateCreateCustomerViewModel viewModel)
                    {
                        foreach (var c in viewModel.CustomerBonuses)
                        {
                            if (bonusSumValue >= c.SalesMax)
                            {
                                maxBonusPercentage = c.BonusPercentage;
                            }
                        }
                    }
                    
                    // Entering 4 against a maximum of 3 shows the warning, stores 3 and rewrites
                    // the box as "3 %".
                    if(bonusPercentageValue > maxBonusPercentage)
                    {
                        Mvx.IoCProvider.Resolve<IPopupCreator>().ShowSimplePopup(new PopupOptions("Vorsicht", "Der maximale Prozentsatz bei " + bonusSumValue + " € beträgt " + maxBonusPercentage + " %."), false);
                        Customer.BonusPercentage = maxBonusPercentage;
                        BonusPercentageTextBox.Text = maxBonusPercentage + " %";
                    }else
                    {
                        Customer.BonusPercentage = bonusPercentageValue;
                    }
                }
            }else
            {
                Customer.BonusPercentage = 0;
            }

            // A valid sum unlocks the percentage box. An invalid sum zeroes both sum and
            // percentage and locks the box again.
            if (BonusSumTextBox.Text != null && decimal.TryParse(BonusSumTextBox.GetPlainText().Trim(), out decimal bonusSum))
            {
                Customer.BonusSumValue = bonusSum;
                BonusPercentageTextBox.IsEnabled = true;
            }else
            {
                Customer.BonusSumValue = 0;
                Customer.BonusPercentage = 0;
                BonusPercentageTextBox.Text = "0";
                BonusPercentageTextBox.IsEnabled = false;
            }
            
            // Earlier years get no tier check, and each falls back to 0 independently.
            if (BonusPercentagePreviousYearTextBox.Text != null && double.TryParse(BonusPercentagePreviousYearTextBox.GetPlainText(), out double bonusPercentagePreviousYearValue))
            {
                Customer.BonusPercentagePreviousYear = bonusPercentagePreviousYearValue;
            }else
            {
                Customer.BonusPercentagePreviousYear = 0;
            }
            
            if (BonusSumPreviousYearTextBox.Text != null && decimal.TryParse(BonusSumPreviousYearTextBox.GetPlainText(), out decimal bonusSumPreviousYear))
            {
                Customer.BonusSumPreviousYearValue = bonusSumPreviousYear;
            }else
            {
                Customer.BonusSumPreviousYearValue = 0;
            }
            
            if (BonusPercentageBeforeLastTextBox.Text != null && double.TryParse(BonusPercentageBeforeLastTextBox.GetPlainText(), out double bonusPercentageBeforeLast))
            {
                Customer.BonusPercentageBeforeLast = bonusPercentageBeforeLast;
            }else
            {
                Customer.BonusPercentageBeforeLast = 0;
            }
            
            if (BonusSumBeforeLastYearTextBox.Text != null && decimal.TryParse(BonusSumBeforeLastYearTextBox.GetPlainText(), out decimal bonusSumBeforeLastYear))
            {
                Customer.BonusSumBeforeLastYearValue = bonusSumBeforeLastYear;
            }else
            {
                Customer.BonusSumBeforeLastYearValue = 0;
            }
        }
    }
}
