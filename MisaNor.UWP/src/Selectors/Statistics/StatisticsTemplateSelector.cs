/*
 * Chooses statistic row templates for items generic over product-tree or customer-tree members.
 * Headers of either kind share StatisticHeaderControl and entries of either kind share
 * StatisticEntryControl, so both statistic trees render with the same two templates.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Statistics;

namespace MisaNor.UWP.Selectors.Statistics
{
    public class StatisticsTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var productHeader = item as StatisticHeader<IProductTreeMember>;
            var customerHeader = item as StatisticHeader<ICustomerTreeMember>;
            var customerEntry = item as StatisticEntry<ICustomerTreeMember>;
            var productEntry = item as StatisticEntry<IProductTreeMember>;
            var styleName = string.Empty;
            object stylePointer = null;

            // Headers are tested before entries, so an item that matches both a header cast and an
            // entry cast gets the header template.
            if (productHeader != null || customerHeader != null)
            {
                styleName = "StatisticHeaderControl";
            }
            else if (customerEntry != null || productEntry != null)
            {
                styleName = "StatisticEntryControl";
            }

            // The key is resolved as a DataTemplate; the result is null if the key is not found or
            // the resource is of another type.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(styleName, out stylePointer);

            return stylePointer as DataTemplate;
        }
    }
}
