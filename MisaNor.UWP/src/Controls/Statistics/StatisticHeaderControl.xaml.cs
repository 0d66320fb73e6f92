/*
 * Handles taps on a statistics tree header whose DataContext is a product or a customer
 * StatisticHeader. A tap on the image asks the header's ViewModel to toggle that node open or
 * closed. A tap on the grid asks the ViewModel to switch to that product or customer. The two
 * handlers share the _imageTapped flag, so one image tap does not also count as a grid selection.
 * A missing ViewModel, or a DataContext of any other type, raises an exception.
 */
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Statistics;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Statistics
{
    public sealed partial class StatisticHeaderControl
    {
        public StatisticHeaderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the image handler and cleared by the grid handler, so it suppresses exactly one
        /// grid tap after each image tap.
        /// </summary>
        private bool _imageTapped = false;

        private void Image_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // The flag is set before the type checks, so it stays set even when one of the
            // exceptions below is thrown.
            _imageTapped = true;

            // At most one of these casts succeeds. The product check runs first, so it wins over
            // the customer check.
            var product = DataContext as StatisticHeader<IProductTreeMember>;
            var customer = DataContext as StatisticHeader<ICustomerTreeMember>;

            if (product != null)
            {
                if(product.ViewModel == null) throw new Exception("product.ViewModel == null");
                product.ViewModel.ToggleOpenCloseProduct(product);
            }
            else if (customer != null)
            {
                if(customer.ViewModel == null) throw new Exception("customer.ViewModel == null");
                customer.ViewModel.ToggleOpenCloseCustomer(customer);
            }
            else
            {
                throw new Exception(string.Format("DataContext für Typ={0} nicht bekannt.", DataContext.GetType().FullName));
            }
        }

        private void MainGrid_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            // This is the grid tap that belongs to an image tap. The flag is reset and nothing
            // else happens, so the next plain grid tap selects the item again.
            if (_imageTapped)
            {
                _imageTapped = false;
                return;
            }

            var product = DataContext as StatisticHeader<IProductTreeMember>;
            var customer = DataContext as StatisticHeader<ICustomerTreeMember>;

            if (product != null)
            {
                if(product.ViewModel == null) throw new Exception("product.ViewModel == null");
                product.ViewModel.ChangeProduct(product);
            }
            else if (customer != null)
            {
                if(customer.ViewModel == null) throw new Exception("customer.ViewModel == null");
                customer.ViewModel.ChangeCustomer(customer);
            }
            else
            {
                throw new Exception(string.Format("DataContext für Typ={0} nicht bekannt.", DataContext.GetType().FullName));
            }
        }
    }
}
