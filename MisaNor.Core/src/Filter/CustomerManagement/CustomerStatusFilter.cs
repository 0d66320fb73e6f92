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
    /// Klasse für Kundenfilter nach Kundenstatus-Attribut
    /// </summary>
    public class CustomerStatusFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // The label always reads "Kundenstatus ohne" plus the description.
                return "Kundenstatus ohne " + CustomerAttributeValue.Description;
            }
        }
        
        /// <summary>
        /// Kundenstatus um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }
        
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerStatusFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">Kundenstatus-Wert</param>
        public CustomerStatusFilter(CustomerAttributeValue customerAttributeValue)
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
            // Status uses its own marker, "ohne Status", not "ohne Wert". In that case customers
            // are matched through the entry's Value.
            if(CustomerAttributeValue.Description.Equals("ohne Status"))
            {
                return list.Where(item => item.CustomerState.Equals(CustomerAttributeValue.Value)).ToList();
            }
            else return list.Where(item => item.CustomerState.Equals(CustomerAttributeValue.Description)).ToList();
        }

        /// <summary>
        /// ToString gives the label for display.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
