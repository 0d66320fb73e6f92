/*
 * Displays a list of customer detail wrappers and marks the surrounding navigation view model as
 * changed on key input.
 */
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Customers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Customers
{
    public sealed partial class CustomerDetailsList: UserControl
    {
        
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(List<CustomerDetailsWrapper>), typeof(CustomerDetailsList), new PropertyMetadata(null, PropertyChangedCallback));

        public List<CustomerDetailsWrapper> Items
        {
            get => (List<CustomerDetailsWrapper>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }
        /// <summary>
        /// Hands the same List instance to ItemsSource. List&lt;T&gt; raises no change
        /// notifications, so only assigning a new list refreshes the view, not editing the list in
        /// place.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var customerDetailsList = dependencyObject as CustomerDetailsList;
            if (customerDetailsList == null) return;
            customerDetailsList.DetailList.ItemsSource = customerDetailsList.Items;
        }

        public CustomerDetailsList()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any key press counts as a change, even one that edits nothing, but only when the
        /// DataContext is a BaseNavigationViewModel.
        /// </summary>
        private void UIElement_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if(DataContext is BaseNavigationViewModel viewModel)viewModel.DataHasChanged=true;
        }
    }
}
