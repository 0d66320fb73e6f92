/*
 * Holds two template selectors for bill lists, one for bill management and one for the bill
 * shopping cart. Each selector maps its own entry type and header type to a pair of template keys
 * and resolves the key from the application resources. Items of other types return null.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Wrapper.Orders.Management;

namespace MisaNor.UWP.Selectors.Orders
{
    /// <summary>
    /// Maps BillEntry to BillEntryTemplate and BillHeader to BillHeaderTemplate, testing entries
    /// first.
    /// </summary>
    public class BillManagementSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var entry = item as BillEntry;
            var header = item as BillHeader;

            var templateName = string.Empty;
            object templatePointer = null;

            if (entry != null)
            {
                templateName = "BillEntryTemplate";
            }
            else if (header != null)
            {
                templateName = "BillHeaderTemplate";
            }

            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);

            return templatePointer as DataTemplate;
        }
    }

    /// <summary>
    /// Maps BillShoppingCartEntry and BillShoppingCartHeader to their templates in the same way,
    /// testing entries first.
    /// </summary>
    public class BillShoppingCartSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var entry = item as BillShoppingCartEntry;
            var header = item as BillShoppingCartHeader;

            var templateName = string.Empty;
            object templatePointer = null;

            if (entry != null)
            {
                templateName = "BillShoppingCartEntryTemplate";
            }
            else if (header != null)
            {
                templateName = "BillShoppingCartHeaderTemplate";
            }

            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);

            return templatePointer as DataTemplate;
        }
    }
}
