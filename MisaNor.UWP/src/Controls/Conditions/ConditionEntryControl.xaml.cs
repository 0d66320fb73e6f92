/*
 * Forwards a tap on a condition entry row to the view model of the bound entry. A product entry
 * changes the selected product and a customer entry changes the selected customer. Any other
 * DataContext, or an entry without a view model, throws.
 */
using System;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Conditions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Conditions
{
	public sealed partial class ConditionEntryControl : UserControl
	{
		public ConditionEntryControl()
		{
			InitializeComponent();
		}

		private void MainGrid_OnTapped(object sender, TappedRoutedEventArgs e)
		{
			// Both casts are tried because the DataContext may be either kind of entry; the
			// product case is checked first.
			var product = DataContext as ConditionEntry<IProductTreeMember>;
			var customer = DataContext as ConditionEntry<ICustomerTreeMember>;

			if ( product != null )
			{
				if ( product.ViewModel == null )
				{
					throw new Exception("product.ViewModel == null");
				}

				product.ViewModel.ChangeProduct(product, false);
				return;
			}

			if ( customer != null )
			{
				if ( customer.ViewModel == null )
				{
					throw new Exception("customer.ViewModel == null");
				}

				customer.ViewModel.ChangeCustomer(customer);
				return;
			}

			throw new Exception($"DataContext für Typ={DataContext.GetType().FullName} nicht bekannt.");
		}
	}
}
