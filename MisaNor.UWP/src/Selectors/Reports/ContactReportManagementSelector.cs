/*
 * Chooses contact report templates. ContactReportManagementEntry items get the entry template, and
 * every other item, including null, gets the header template from the application resources.
 */
using MisaNor.Core.Wrapper.Reports.Management;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Reports
{
    public class ContactReportManagementSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var appResourceKey = item is ContactReportManagementEntry ? "ContactReportManagementEntryTemplate" : "ContactReportManagementHeaderTemplate";
            object resourcePointer = null;
            
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(appResourceKey, out resourcePointer);

            return resourcePointer as DataTemplate;
        }
    }
}
