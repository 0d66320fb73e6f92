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
    /// Klasse für Kundenfilter nach Bonus Gruppe-Attribut
    /// </summary>
    public class CustomerBonusGroupFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name {
            get {
                // The label always reads "ohne" plus the description, even when the filter keeps
                // customers that do have a group.
                return "Bonus Gruppe-Attribute ohne " + CustomerAttributeValue.Description;
            }
        }

        /// <summary>
        /// Bonus Gruppe um den Filter mit Kunden-Attribut Status zu füllen
        /// </summary>
        public CustomerAttributeValue CustomerAttributeValue { get; set; }
        
        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerBonusGroupFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="customerAttributeValue">Bonus Gruppe-Wert</param>
        public CustomerBonusGroupFilter(CustomerAttributeValue customerAttributeValue)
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
            // Only the exact description "vorhanden" keeps customers that have a bonus group. Any
            // other description keeps those whose group is null or empty.
            if(CustomerAttributeValue.Description.Equals("vorhanden"))
            {
                // IsNullOrEmpty treats a null bonus group the same as an empty one, so both count
                // as having no group.
                return list.Where(item => !string.IsNullOrEmpty(item.Customer.BonusGroup)).ToList();
            } 

            else return list.Where(item => string.IsNullOrEmpty(item.Customer.BonusGroup)).ToList();     
        }

        /// <summary>
        /// ToString returns the label, so bindings that show the object itself display the readable
        /// filter name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
