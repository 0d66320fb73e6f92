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
    /// Klasse für Kundenfilter nach myServiceWm-Attribut
    /// </summary>
    public class CustomerMyServiceWmFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // The label always starts with "ohne", in both branches of Filter.
                return "myServiceWm-Attribute ohne " + CustomerAttributeValue.Description;
            }
        }
        
        /// <summary>
        /// myServciceWmValue um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerMyServiceWmFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">myServiceWmValue</param>
        public CustomerMyServiceWmFilter(CustomerAttributeValue customerAttributeValue)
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
            // "ohne Wert" stands for a missing value. Customers carry Value for it, so that is
            // what is compared.
            if(CustomerAttributeValue.Description.Equals("ohne Wert"))
            {
                return list.Where(item => item.MyServiceWm.Equals(CustomerAttributeValue.Value)).ToList();
            }
            else return list.Where(item => item.MyServiceWm.Equals(CustomerAttributeValue.Description)).ToList();
        }

        /// <summary>
        /// ToString mirrors Name for display in bound lists.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
