/*
 * Chooses the container style for several list types, including shopping-cart, order, tour, user,
 * bill, statistic and contingent items. A series of as-casts is followed by a prioritized if/else
 * chain that picks a style key, and the key is resolved from the application resources.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Wrapper;
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.Core.Wrapper.Orders.Detail;
using MisaNor.Core.Wrapper.Orders.Management;
using MisaNor.Core.Wrapper.Seminars;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.Core.Wrapper.Users;

namespace MisaNor.UWP.Selectors.ListView
{
    public class ListViewContainerSelector : StyleSelector
    {
        protected override Windows.UI.Xaml.Style SelectStyleCore(object item, DependencyObject container)
        {
            var orderArticle = item as OrderListArticle;
            var seminarArticle = item as OrderSeminarListArticle;
            var wrapper = item as ICloseable;
            var orderSummary = item as OrderListSectionSummary;
            var tourWrapper = item as CustomerTourWrapper;
            var userWrapper = item as UserManagementUser;
            var orderEntry = item as OrderManagementEntry;
            var orderSummaryEntry = item as OrderManagementSectionSummary;
            var articleWrapper = item as ArticleWrapper;
            var billEntry = item as BillEntry;
            var articleStatistic = item as ArticleSalesStatistic;
            var customerContingentWrapper = item as UserContingentManagementWrapper;

            // The article style is the fallback, used for any item that matches no branch below.
            var styleName = "ShoppingCartContainerStyleArticle";
            object stylePointer = null;

            // Since && binds tighter than ||, IsVisible applies only to OrderListArticle. This
            // branch sets the same key as the default, but it stops the later branches from
            // running. For example, an item of these types that also implements ICloseable still
            // gets the article style, whatever its ShowPrineroRed is.
            if ((orderArticle != null && orderArticle.IsVisible
                || tourWrapper != null || orderEntry != null || articleWrapper != null || userWrapper != null
                 || seminarArticle != null || billEntry != null || articleStatistic != null) 
                 || customerContingentWrapper != null)
            {
                styleName = "ShoppingCartContainerStyleArticle";
            }
            else if (orderSummary != null && orderSummary.IsVisible)
            {
                styleName = "ShoppingCartContainerStyleSummary";
            }
            else if (wrapper != null)
            {
                // ShowPrineroRed chooses between header and summary styles for closeable items.
                styleName = wrapper.ShowPrineroRed ? "ShoppingCartContainerStyleHeader" : "ShoppingCartContainerStyleSummary";
            }
            else if (orderSummaryEntry != null)
            {
                styleName = "ShoppingCartContainerStyleSummary";
            }

            // The result is null if the key is not found or the resource is not a Style.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(styleName, out stylePointer);

            return stylePointer as Windows.UI.Xaml.Style;
        }
    }

}
