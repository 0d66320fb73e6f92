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
    /// Klasse für Kundenfilter nach myService Erinnerung-Attribut
    /// </summary>
    public class CustomerMyServiceNoteFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // Reads the description on every call, so it follows later changes to
                // CustomerAttributeValue.
                return "myService Erinnerung-Attribute ohne " + CustomerAttributeValue.Description;
            }
        }
        
        /// <summary>
        /// myServciceValue um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerMyServiceNoteFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">myServiceValue</param>
        public CustomerMyServiceNoteFilter(CustomerAttributeValue customerAttributeValue)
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
            // The "ohne Wert" entry is matched through its Value, because the customers'
            // MyServiceNote holds that value and not the label.
            if(CustomerAttributeValue.Description.Equals("ohne Wert"))
            {
                return list.Where(item => item.MyServiceNote.Equals(CustomerAttributeValue.Value)).ToList();
            }
            else return list.Where(item => item.MyServiceNote.Equals(CustomerAttributeValue.Description)).ToList();
        }

        /// <summary>
        /// ToString yields Name, so a list showing the filter objects displays their labels.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
