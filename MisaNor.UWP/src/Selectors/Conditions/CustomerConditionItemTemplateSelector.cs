/*
 * Chooses templates for customer-condition lists whose headers and entries are generic over either
 * product-tree or customer-tree members. Headers of either kind share the
 * CustomerConditionGroupHeader template, and entries of either kind share
 * CustomerConditionCustomer, so the tree type does not change the layout.
 */
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Conditions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Conditions
{
    public class CustomerConditionItemTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var articleHeader = item as ConditionHeader<Core.Models.Products.IProductTreeMember>;
            var customerHeader = item as ConditionHeader<Core.Models.Customers.ICustomerTreeMember>;
            var customerEntry = item as ConditionEntry<Core.Models.Customers.ICustomerTreeMember>;
            var articleEntry = item as ConditionEntry<Core.Models.Products.IProductTreeMember>;
            
            var templateName = string.Empty;
            object templatePointer = null;

            // Headers are tested before entries, so an item that matches a header cast and an
            // entry cast gets the group header template.
            if (articleHeader != null || customerHeader != null)
            {
                templateName = "CustomerConditionGroupHeader";
            }
            else if (customerEntry != null || articleEntry != null)
            {
                templateName = "CustomerConditionCustomer";
            }

            // The key is looked up in the application resources; the result is null if the key is
            // not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);

            return templatePointer as DataTemplate;
        }
    }
}
