/*
 * Chooses templates for the order management list. It recognizes four item kinds: order entries,
 * section summaries, section headers, and order headers. Each kind has its own template key, which
 * is resolved from the application resources.
 */
using MisaNor.Core.Wrapper.Orders.Management;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Orders
{
    public class OrderManagementSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var entry = item as OrderManagementEntry;
            var summary = item as OrderManagementSectionSummary;
            var sectionHeader = item as OrderManagementSectionHeader;
            var orderHeader = item as OrderManagementHeader;

            var templateName = string.Empty;
            object templatePointer = null;

            // The branches are tested in the order entry, summary, section header, order header,
            // so the first matching type decides the template.
            if (entry != null)
            {
                templateName = "OrderEntryTemplate";
            }
            else if (summary != null)
            {
                templateName = "OrderSummaryTemplate";
            }
            else if (sectionHeader != null)
            {
                templateName = "OrderSectionHeaderTemplate";
            }
            else if (orderHeader != null)
            {
                templateName = "OrderHeaderTemplate";
            }

            // The result is null if the key is not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);

            return templatePointer as DataTemplate;
        }
    }
}
