/*
 * Chooses templates for shopping-cart list rows: seminar articles, order articles, order headers,
 * section summaries, and section headers. Each item type maps to its own template key in the
 * application resources.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Seminars;

namespace MisaNor.UWP.Selectors.Orders
{
    public class ShoppingCartWrapperSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var orderArticle = item as OrderListArticle;
            var orderHeader = item as OrderListHeader;
            var orderSummary = item as OrderListSectionSummary;
            var orderSectionHeader = item as OrderListSectionHeader;
            var templateName = string.Empty;
            object templatePointer = null;

            var orderSeminarArticle = item as OrderSeminarListArticle;

            // The seminar check is a standalone if. The chain below still runs afterwards and
            // replaces SeminarListTemplate whenever the item also matches one of those types.
            if (orderSeminarArticle != null)
            {
                templateName = "SeminarListTemplate";
            }

            // Within this chain, article is tested before header, then summary, then section
            // header, so the first match wins.
            if (orderArticle != null)
            {
                templateName = "ShoppingCartListArticleTemplate";
            }
            else if (orderHeader != null)
            {
                templateName = "ShoppingCartListHeaderTemplate";
            }
            else if (orderSummary != null)
            {
                templateName = "ShoppingCartListSummaryTemplate";
            }
            else if (orderSectionHeader != null)
            {
                templateName = "ShoppingCartListSectionHeaderTemplate";
            }

            // The result is null if the key is not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);

            return templatePointer as DataTemplate;
        }
    }
}
