/*
 * Chooses templates for customer tour lists. CustomerTourWrapper items get
 * CustomerTourWrapperTemplate and CustomerTourHeader items get CustomerTourHeaderTemplate, both
 * looked up in the application resources.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models;
using MisaNor.Core.Wrapper.Tours;

namespace MisaNor.UWP.Selectors.Tours
{
    class CustomerTourTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var wrapper = item as CustomerTourWrapper;
            var header = item as CustomerTourHeader;
            var templateName = string.Empty;
            object resourcePointer = null;

            // Wrappers are tested before headers, so an item that matches both types gets the
            // wrapper template.
            if (wrapper != null)
            {
                templateName = "CustomerTourWrapperTemplate";
            }
            else if (header != null)
            {
                templateName = "CustomerTourHeaderTemplate";
            }

            // The result is null if the key is not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out resourcePointer);

            return resourcePointer as DataTemplate;
        }
    }
}
