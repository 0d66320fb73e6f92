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
    /// Klasse für Kundenfilter nach myService-Attribut
    /// </summary>
    public class CustomerMyServiceFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // The label prefixes "ohne" to the description, whichever branch Filter takes.
                return "myService-Attribute ohne " + CustomerAttributeValue.Description;
            }
        }
        
        /// <summary>
        /// myServciceValue um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerMyServiceFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">myServiceValue</param>
        public CustomerMyServiceFilter(CustomerAttributeValue customerAttributeValue)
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
            // For the "ohne Wert" entry, the stored Value is what customers hold rather than the
            // displayed description, so the match uses Value.
            if(CustomerAttributeValue.Description.Equals("ohne Wert"))
            {
                return list.Where(item => item.MyService.Equals(CustomerAttributeValue.Value)).ToList();
            }
            else return list.Where(item => item.MyService.Equals(CustomerAttributeValue.Description)).ToList();
        }

        /// <summary>
        /// The label doubles as the display text wherever the object is shown directly.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
