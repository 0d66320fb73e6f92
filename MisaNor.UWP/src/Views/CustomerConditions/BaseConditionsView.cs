/*
 * Base page for condition views. It exposes the base view model as BaseConditionsViewModel and
 * forwards clicks in the article list to ProductItemClicked. The click handler is virtual so
 * derived views can override it.
 */
using MisaNor.Core.ViewModels.CustomerConditions;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Conditions;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Conditions;

namespace MisaNor.UWP.Views.CustomerConditions
{
	public class BaseConditionsView : BasePage
	{
		public new BaseConditionsViewModel ViewModel
		{
			get => (BaseConditionsViewModel) base.ViewModel;
			set => base.ViewModel = value;
		}


		protected virtual void ArticleListView_OnItemClick(object sender, ItemClickEventArgs e)
		{
			ListView listView = sender as ListView;
			if (listView == null)
			{
				return;
			}

			// The list is switched to Single selection only for the view-model call and is left in
			// None mode afterwards. A clicked item that is not a ConditionEntry of product tree
			// members reaches ProductItemClicked as null.
			listView.SelectionMode = ListViewSelectionMode.Single;
			ConditionEntry<IProductTreeMember> product = e.ClickedItem as ConditionEntry<IProductTreeMember>;
			ViewModel.ProductItemClicked(product);
			listView.SelectionMode = ListViewSelectionMode.None;
		}
	}
}
