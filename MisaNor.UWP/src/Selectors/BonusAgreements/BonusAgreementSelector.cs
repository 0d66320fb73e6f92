/*
 * Chooses list templates for bonus agreement lists. BonusAgreementEntry items get
 * BonusEntryTemplate and BonusAgreementHeader items get BonusHeaderTemplate, both read from the
 * application resources.
 */
using MisaNor.Core.Wrapper.BonusAgreement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Selectors.BonusAgreements
{
    public class BonusAgreementSelector : DataTemplateSelector
    {
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            var templateName = string.Empty;
            object templatePointer = null;

            var entry = item as BonusAgreementEntry;
            var header = item as BonusAgreementHeader;

            // Entries are tested before headers, so an item that matches both types gets the entry
            // template.
            if (entry != null)
            {
                templateName = "BonusEntryTemplate";
            }
            else if (header != null)
            {
                templateName = "BonusHeaderTemplate";
            }

            // A missing resource or one of another type gives null instead of throwing.
            Windows.UI.Xaml.Application.Current.Resources.TryGetValue(templateName, out templatePointer);
            
            return templatePointer as DataTemplate;
        }
    }
}
