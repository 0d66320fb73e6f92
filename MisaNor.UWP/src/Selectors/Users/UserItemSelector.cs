/*
 * Chooses templates for the user management list. Visible users, headers and summaries each map to
 * their own key in the application resources.
 */
using MisaNor.Core.Wrapper.Articles;
using MisaNor.Core.Wrapper.Users;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Users
{
    public class UserItemSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var user = item as UserManagementUser;
            var header = item as UserManagementHeader;
            var summary = item as UserManagementSummary;

            var templateName = string.Empty;
            object templatePointer = null;

            // A UserManagementUser with IsVisible false skips this branch. The header and summary
            // casts are then tested, and if neither matches, no user template is selected for it.
            if (user != null && user.IsVisible)
            {
                templateName = "UserManagementListUserTemplate";
            }
            else if (header != null)
            {
                templateName = "UserManagementListHeaderTemplate";
            }
            else if (summary != null)
            {
                templateName = "UserManagementListSummaryTemplate";
            }

            // The result is null if the key is not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);
            
            return templatePointer as DataTemplate;
        }
    }
}
