/*
 * Code-behind for the seminar summary in the shopping cart, with bed booking dates and counts. The
 * from and until date boxes both start with today as their earliest date. Picking a from date
 * moves the until box's minimum to the next day, and also moves the until date itself when it
 * falls on or before the new from date. The three amount boxes write 0 into the bound item when
 * they are cleared or hold "0".
 */
using System;
using MisaNor.Core.Models.Orders;
using MisaNor.UWP.Controls.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.UWP.Calendar.Controls;

namespace MisaNor.UWP.Controls.Seminars
{
    public sealed partial class SeminarSummaryControl
    {
        public SeminarSummaryControl()
        {
            InitializeComponent();
        }

        public SeminarSummaryControl(ShoppingCartItemSeminar item)
        {
            InitializeComponent();

            ShoppingCartItem = item;
        }

        /// <summary>
        /// Holds the cart item. The second constructor sets it, and its default is null.
        /// </summary>
        public static readonly DependencyProperty ShoppingCartItemProperty =
            DependencyProperty.Register(nameof(ShoppingCartItem), typeof(ShoppingCartItemSeminar),
                typeof(SeminarSummaryControl), new PropertyMetadata(null));

        public ShoppingCartItemSeminar ShoppingCartItem
        {
            get => (ShoppingCartItemSeminar) GetValue(ShoppingCartItemProperty);
            set => SetValue(ShoppingCartItemProperty, value);
        }

        private void BedsFromDateBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            BedsFromDateBox.MinDate = DateTime.Now;
        }

        private void BedsUntilDateBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            BedsUntilDateBox.MinDate = DateTime.Now;
        }

        private void BedsFromDateBox_OnValueChanged(Core.Calendar.Events.CalendarEventArgs args)
        {
            BedsUntilDateBox.MinDate = args.Date.AddDays(1);

            if (!(base.DataContext is ShoppingCartItemSeminar item)) return;
            // Only pushes the end date when it is not already after the new start. A start of the
            // 10th with an end of the 10th gives CompareTo 0, so the end becomes the 11th, while
            // an end of the 12th is kept.
            if (item.BedsUntil.Date.CompareTo(args.Date.Date) > 0) return;

            item.BedsUntil = args.Date.AddDays(1);
            BedsUntilDateBox.Date = args.Date.AddDays(1);
        }

        private void AmountSingleTextBox_OnTextChanged(object sender, EventArgs e)
        {
            if (!(base.DataContext is ShoppingCartItemSeminar item)) return;
            if (!(sender is ExtendedTextBox sb)) return;

            // Only empty text and "0" are handled here, and any other value is left to the
            // binding.
            if (string.IsNullOrEmpty(sb.Text) || sb.Text == "0") item.AmountSingleBeds = 0;
        }

        private void AmountDoubleTextBox_OnTextChanged(object sender, EventArgs e)
        {
            if (!(base.DataContext is ShoppingCartItemSeminar item)) return;
            if (!(sender is ExtendedTextBox sb)) return;

            if (string.IsNullOrEmpty(sb.Text) || sb.Text == "0") item.AmountDoubleBed = 0;
        }

        private void AmountNightsTextBox_OnTextChanged(object sender, EventArgs e)
        {
            if (!(base.DataContext is ShoppingCartItemSeminar item)) return;
            if (!(sender is ExtendedTextBox sb)) return;

            if (string.IsNullOrEmpty(sb.Text) || sb.Text == "0") item.AmountNights = 0;
        }
    }
}
