/*
 * Code-behind for the effective conditions page. Clicking a discount row that has an underlying
 * discount and is not the effective one prunes the condition pages from the frame's back stack and
 * then hands the row to the view model.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Views.CustomerConditions;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class EffectiveConditionsView : BasePage
    {
        public new EffectiveConditionsViewModel ViewModel
        {
            get => (EffectiveConditionsViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }

        public EffectiveConditionsView()
        {
            this.InitializeComponent();
        }

        private void ListViewBase_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Effective rows and rows without a Discount do nothing; for example, a row with
            // EffectiveDiscount true is ignored even though it was clicked.
            if (e.ClickedItem is DiscountWrapper wrapper &&
                !wrapper.EffectiveDiscount
                && (wrapper.Discount != null))
            {
                var previousViews = new List<Type>
                {
                    typeof(EffectiveConditionsView),
                    typeof(CustomerConditionsView),
                    typeof(CustomerGroupConditionsView)
                };

                var backStack = Frame.BackStack;

                // The back stack is pruned before the view model reacts to the click, so any
                // navigation it starts happens on the already reduced stack.
                BackstackHelper.RemoveViews(backStack, previousViews);
                ViewModel.DiscountWrapperClicked(wrapper);
            }
        }
    }
}
