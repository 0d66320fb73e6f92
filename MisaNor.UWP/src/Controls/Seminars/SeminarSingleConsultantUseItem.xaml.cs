/*
 * Code-behind for one consultant-use entry in a seminar. It hides the module grid when the bound
 * SingleConsultantUseItem has no article wrappers, and it stops past dates from being picked in
 * the calendar box.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models.Orders;

namespace MisaNor.UWP.Controls.Seminars
{
    public sealed partial class SeminarSingleConsultantUseItem
    {
        public SeminarSingleConsultantUseItem()
        {
            InitializeComponent();
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid stays visible whenever the DataContext is not a SingleConsultantUseItem,
            // and is collapsed only when it is one with zero ArticleWrappers.
            if (base.DataContext is SingleConsultantUseItem item && !(item.ArticleWrappers.Count > 0))
                ModuleGrid.Visibility = Visibility.Collapsed;
            else
                ModuleGrid.Visibility = Visibility.Visible;
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is UWP.Calendar.Controls.CalendarTextBox calenderTextBox)) return;

            // The bound is the current moment, taken when the box loads.
            calenderTextBox.MinDate = DateTime.Now;
        }
    }
}
