#region

using System;
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Wrapper.Customers;
using MisaNor.Core.Wrapper.Statistics;

#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach Newsletter-Attribut
    /// </summary>
    public class CustomerNewsletterFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // The label is built from the description each time it is read.
                return "Newsletter-Attribute ohne " + CustomerAttributeValue.Description;
            }
        }
        
        /// <summary>
        /// Newsletter um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerNewsletterFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">Newsletter</param>
        public CustomerNewsletterFilter(CustomerAttributeValue customerAttributeValue)
        {
            CustomerAttributeValue = customerAttributeValue;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // The "ohne Wert" entry matches on its Value, since customers without a newsletter
            // value store that and not the label.
            if(CustomerAttributeValue.Description.Equals("ohne Wert"))
            {
                return list.Where(item => item.Newsletter.Equals(CustomerAttributeValue.Value)).ToList();
            }
            else return list.Where(item => item.Newsletter.Equals(CustomerAttributeValue.Description)).ToList();
        }

        /// <summary>
        /// ToString returns the label so the filter appears under its readable name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
