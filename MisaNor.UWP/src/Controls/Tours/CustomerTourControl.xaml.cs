/*
 * Handles the buttons of one customer entry in tour management, forwarding each one to the
 * TourManagementViewModel of the entry's CustomerTourWrapper. The move and arrow handlers read the
 * wrapper from the clicked button's DataContext with safe casts, so a mismatch does nothing. The
 * detail handler uses the control's own DataContext with direct casts.
 */
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Core.ViewModels.Tours;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Tours
{
    public sealed partial class CustomerTourControl : UserControl
    {
        public CustomerTourControl()
        {
            InitializeComponent();
        }

        private void MoveCustomer_Clicked(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var wrapper = btn?.DataContext as CustomerTourWrapper;
            var vm = wrapper?.ViewModel as TourManagementViewModel;

            vm?.ShowMoveableList(wrapper);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other handlers, these casts throw if the DataContext or its ViewModel has
            // another type, and indexing [0] needs at least one tour allocation.
            CustomerTourWrapper wrapper = (CustomerTourWrapper)DataContext;
            TourManagementViewModel viewModel = (TourManagementViewModel)wrapper.ViewModel;

            viewModel.TourDetailClicked(new TourWrapper(wrapper.Customer.TourAllocation[0].Tour, false));
        }

        private void ArrowUp_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var wrapper = btn?.DataContext as CustomerTourWrapper;
            var vm = wrapper?.ViewModel as TourManagementViewModel;

            // The move is forwarded only while the wrapper's ShowUp flag is set; the down handler
            // checks ShowDown in the same way.
            if (wrapper != null && wrapper.ShowUp)
            {
                vm?.MoveUp(wrapper);
            }
        }

        private void ArrowDown_OnClick(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var wrapper = btn?.DataContext as CustomerTourWrapper;
            var vm = wrapper?.ViewModel as TourManagementViewModel;

            if (wrapper != null && wrapper.ShowDown)
            {
                vm?.MoveDown(wrapper);
            }
        }
    }
}
