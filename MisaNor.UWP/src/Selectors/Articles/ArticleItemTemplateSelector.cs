/*
 * Chooses list item templates for article lists. ArticleWrapper items get ArticleWrapperTemplate
 * and ArticleHeader items get ArticleHeaderTemplate, both looked up by key in the application
 * resources.
 */
using MisaNor.Core.Wrapper.Articles;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Articles
{
    public class ArticleItemTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var articleWrapper = item as ArticleWrapper;
            var articleHeader = item as ArticleHeader;
            var templateName = string.Empty;
            object resourcePointer = null;

            if (articleWrapper != null)
            {
                templateName = "ArticleWrapperTemplate";
            }
            else if (articleHeader != null)
            {
                templateName = "ArticleHeaderTemplate";
            }

            // Because TryGetValue and an as-cast are used, an unknown key or a resource that is
            // not a DataTemplate yields null rather than an exception.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out resourcePointer);

            return resourcePointer as DataTemplate;
        }
    }
}
