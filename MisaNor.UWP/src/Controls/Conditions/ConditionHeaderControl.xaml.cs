/*
 * Handles taps on a condition header row whose DataContext is a product or customer header.
 * Tapping the image asks the view model to toggle that header open or closed. Tapping elsewhere in
 * the grid selects the product or customer, as the entry control does. Any other DataContext, or a
 * header without a view model, throws.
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
	public sealed partial class ConditionHeaderControl : UserControl
	{
		public ConditionHeaderControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Set by an image tap so that, if the grid's Tapped handler fires for the same tap, it
		/// clears the flag and returns; otherwise a toggle would also change the selection.
		/// </summary>
		private bool _imageTapped = false;

		private void Image_OnTapped(object sender, TappedRoutedEventArgs e)
		{
			// The flag is set before the type checks, so it stays set even when this handler
			// throws.
			_imageTapped = true;

			var product = DataContext as ConditionHeader<IProductTreeMember>;
			var customer = DataContext as ConditionHeader<ICustomerTreeMember>;

			if ( product != null )
			{
				if ( product.ViewModel == null )
				{
					throw new Exception("product.ViewModel == null");
				}

				product.ViewModel.ToggleOpenCloseProduct(product);
				return;
			}

			if ( customer != null )
			{
				if ( customer.ViewModel == null )
				{
					throw new Exception("customer.ViewModel == null");
				}

				customer.ViewModel.ToggleOpenCloseCustomer(customer);
				return;
			}

			throw new Exception($"DataContext für Typ={DataContext.GetType().FullName} nicht bekannt.");
		}

		private void MainGrid_OnTapped(object sender,
									   TappedRoutedEventArgs e)
		{
			if ( _imageTapped )
			{
				_imageTapped = false;
				return;
			}

			var product = DataContext as ConditionHeader<IProductTreeMember>;
			var customer = DataContext as ConditionHeader<ICustomerTreeMember>;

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
