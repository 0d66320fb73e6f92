/*
 * Handles a button in a customer tour entry that opens the detail view of the customer's first
 * allocated tour.
 */
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Core.ViewModels.Tours;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Tours
{
    public sealed partial class CustomerMultipleTourControl : UserControl
    {
        public CustomerMultipleTourControl()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Direct casts: the DataContext must be a CustomerTourWrapper whose ViewModel is a
            // TourManagementViewModel, and the customer needs at least one tour allocation,
            // otherwise this throws.
            CustomerTourWrapper wrapper = (CustomerTourWrapper)DataContext;
            TourManagementViewModel viewModel = (TourManagementViewModel)wrapper.ViewModel;

            viewModel.TourDetailClicked(new TourWrapper(wrapper.Customer.TourAllocation[0].Tour, false));
        }
    }
}
