/*
 * Chooses detail templates for seminar cart items. Seminar items get SeminarSummaryDetailTemplate
 * and consultant-use items get ConsultantUseSummaryDetailTemplate, both looked up in the
 * application resources.
 */
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Wrapper.Seminars;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.Seminars
{
    public class SeminarCartDetailSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var templateName = string.Empty;
            object templatePointer = null;

            var seminarItem = item as ShoppingCartItemSeminar;
            var consultantItem = item as ShoppingCartItemConsultantUse;

            if (seminarItem != null)
            {
                templateName = "SeminarSummaryDetailTemplate";
            }

            // The two checks are separate ifs, so an item that matches both casts ends with the
            // consultant-use template.
            if (consultantItem != null)
            {
                templateName = "ConsultantUseSummaryDetailTemplate";
            }

            // The result is null if the key is not found or the resource is not a DataTemplate.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);
            
            return templatePointer as DataTemplate;
        }
    }
}
