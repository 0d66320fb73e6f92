/*
 * Shows a summary of one consultant-use shopping cart item, held in a bindable ShoppingCartItem
 * property that either constructor can fill. When a CalendarTextBox in the layout loads, its
 * earliest selectable date is set to the moment of loading.
 */
using System;
using MisaNor.Core.Models.Orders;
using MisaNor.UWP.Calendar.Controls;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Seminars
{
    public sealed partial class SeminarConsultantUseSummaryControl
    {
        /// <summary>
        /// Registered with a null default, so the parameterless constructor leaves ShoppingCartItem
        /// empty until a caller or a binding sets it.
        /// </summary>
        public static readonly DependencyProperty ShoppingCartItemProperty =
            DependencyProperty.Register("ShoppingCartItem", typeof (ShoppingCartItemConsultantUse), typeof(SeminarConsultantUseSummaryControl), new PropertyMetadata(null));

        public ShoppingCartItemConsultantUse ShoppingCartItem
        {
            get { return (ShoppingCartItemConsultantUse)GetValue(ShoppingCartItemProperty); }
            set { SetValue(ShoppingCartItemProperty, value); }
        }

        public SeminarConsultantUseSummaryControl()
        {
            InitializeComponent();
        }

        public SeminarConsultantUseSummaryControl(ShoppingCartItemConsultantUse item)
        {
            // The component is initialized before the item is assigned, so the layout exists when
            // the property takes its value.
            InitializeComponent();
            ShoppingCartItem = item;
        }

        /// <summary>
        /// Ignores any sender that is not a CalendarTextBox. DateTime.Now includes the current time
        /// of day, not just today's date.
        /// </summary>
        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            var tb = sender as CalendarTextBox;
            if (tb == null) return;
            tb.MinDate = DateTime.Now;
        }
    }
}
