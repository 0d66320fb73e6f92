/*
 * Customer conditions page. It keeps its article list in step with the view model's
 * SelectedProduct and scrolls to a product when asked. Once loaded, it hands its view model to the
 * condition list control. It also opens a discount dialog for the selected customer and product
 * and passes any resulting discount back to the view model.
 */
using System;
using System.ComponentModel;
using MisaNor.Core.Models.Products;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.UWP.Controls.Conditions;
using Prinonor.Common.Debugging;
using Mad;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Views.CustomerConditions
{
	public sealed partial class CustomerConditionsView : BaseConditionsView
	{
		public new CustomerConditionsViewModel ViewModel
		{
			get => (CustomerConditionsViewModel) base.ViewModel;
			set => base.ViewModel = value;
		}

		public CustomerConditionsView()
		{
			this.InitializeComponent();
			ShowsSimpleSavingDialog = true;
		}

		private void ViewModelOnScrollToProduct(object sender, EventArgs eventArgs)
		{
            // The product arrives as the sender, not in eventArgs. Any other sender is logged as a
            // warning and ignored.
            ConditionWrapper<IProductTreeMember> product = sender as ConditionWrapper<IProductTreeMember>;

            if (product == null)
            {
                Logger.Log("product == null", Severity.Warn);
                return;
            }
            
            ArticleListView.ScrollIntoView(product, ScrollIntoViewAlignment.Leading);
		}

	    private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedProduct")
            {
                if (ViewModel.SelectedProduct != null)
                {
                    // IndexOf returns -1 when the selected product is not in Products, and a
                    // SelectedIndex of -1 clears the list's selection before the scroll.
                    int i = ViewModel.Products.IndexOf(ViewModel.SelectedProduct);
                    ArticleListView.SelectedIndex = i;
                    ArticleListView.ScrollIntoView(ViewModel.SelectedProduct);
                }
                else
                {
                    ArticleListView.SelectedItem = null;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The control receives the view model as it is at load time. A view model assigned
            // later is not passed on by this handler.
            ConditionListControl.ConditionViewModel = ViewModel;
        }

		/// <summary>
		/// The handler is async void, so nothing awaits it. Exceptions from the dialog or the
		/// update therefore have to be caught and logged here.
		/// </summary>
		private async void AddPercentalDiscount_Clicked(object sender, EventArgs e)
		{
			try
			{
				// Both selections are needed to build the dialog. If either is missing, the user
				// sees an error message and no dialog opens.
				if (ViewModel.SelectedCustomer == null || ViewModel.SelectedProduct == null)
				{
					Logger.Log($"ViewModel.SelectedCustomer={ViewModel.SelectedCustomer}, ViewModel.SelectedProduct={ViewModel.SelectedProduct}", Severity.Warn);
					ViewModel.ShowErrorMessage("Fehler", "Kondition konnte nicht verarbeitet werden. Bitte versuchen Sie es später erneut.");
					return;
				}

				AddOrUpdateDiscountDialog dialog = new AddOrUpdateDiscountDialog(ViewModel.SelectedCustomer.Item, ViewModel.SelectedProduct.Item);
				DiscountWrapper discount = await dialog.ShowAsync();

				// A null result means the dialog produced no discount, so nothing is updated.
				if (discount != null)
				{
					ViewModel.ShowWarningAndUpdateDiscount(discount);
				}
			}
			catch (Exception exception)
			{
				Logger.Log(exception);
			}
		}
	}
}
