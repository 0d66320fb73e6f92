/*
 * Customer group conditions page. It mirrors the customer conditions page for products and adds a
 * second list for customer groups. That list is kept in step with SelectedCustomer, scrolled to on
 * request, and its clicks are forwarded to CustomerItemClicked. The view model reaches the
 * condition list control on load.
 */
using System;
using System.ComponentModel;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Views.CustomerConditions
{
	public sealed partial class CustomerGroupConditionsView : BaseConditionsView
	{
		public new CustomerGroupConditionsViewModel ViewModel
		{
			get => (CustomerGroupConditionsViewModel) base.ViewModel;
			set => base.ViewModel = value;
		}

		public CustomerGroupConditionsView()
		{
			this.InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// The view model is handed over as it is at load time. A later assignment is not
			// passed on by this handler.
			ConditionListControl.ConditionViewModel = ViewModel;
		}

		private void ViewModelOnScrollToProduct(object sender, EventArgs eventArgs)
        {
            // The product arrives as the sender. Anything else is logged as a warning and dropped.
            ConditionWrapper<IProductTreeMember> product = sender as ConditionWrapper<IProductTreeMember>;

            if (product == null)
            {
                Logger.Log("product == null", Severity.Warn);
                return;
            }

            ArticleListView.ScrollIntoView(product, ScrollIntoViewAlignment.Leading);
        }

        private void ViewModelOnScrollToCustomer(object sender, EventArgs eventArgs)
        {
            // Same pattern for the customer list: the group arrives as the sender, and
            // non-matching values are logged and dropped.
            ConditionWrapper<ICustomerTreeMember> customer = sender as ConditionWrapper<ICustomerTreeMember>;

            if (customer == null)
            {
                Logger.Log("customer == null", Severity.Warn);
                return;
            }

            CustomerListView.ScrollIntoView(customer, ScrollIntoViewAlignment.Leading);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the two selection properties are handled, each mapped to its own list. For
            // example, if SelectedCustomer is not in CustomerGroups, IndexOf yields -1, the
            // customer list's selection is cleared, and ScrollIntoView is still called.
            if (args.PropertyName == "SelectedProduct")
            {
                if (ViewModel.SelectedProduct != null)
                {
                    int i = ViewModel.Products.IndexOf(ViewModel.SelectedProduct);
                    ArticleListView.SelectedIndex = i;
                    ArticleListView.ScrollIntoView(ViewModel.SelectedProduct);
                }
                else
                {
                    ArticleListView.SelectedItem = null;
                }
            }
            else if (args.PropertyName == "SelectedCustomer")
            {
                if (ViewModel.SelectedCustomer != null)
                {
                    int i = ViewModel.CustomerGroups.IndexOf(ViewModel.SelectedCustomer);
                    CustomerListView.SelectedIndex = i;
                    CustomerListView.ScrollIntoView(ViewModel.SelectedCustomer);
                }
                else
                {
                    CustomerListView.SelectedItem = null;
                }
            }
        }

        private void CustomerList_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Unlike the base article handler, this neither checks the sender nor changes
            // SelectionMode. A non-matching item is passed on as null.
            ConditionEntry<ICustomerTreeMember> customer = e.ClickedItem as ConditionEntry<ICustomerTreeMember>;
            ViewModel.CustomerItemClicked(customer);
        }
	}
}
