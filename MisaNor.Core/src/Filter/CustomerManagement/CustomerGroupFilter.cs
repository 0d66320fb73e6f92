#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Customers;

#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach Gruppenzuordnung
    /// </summary>
    public class CustomerGroupFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// A public field, unlike the string properties of the other filters, and not defaulted, so
        /// it stays null after the parameterless constructor.
        /// </summary>
        public string GroupName;
        
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name
        {
            get
            {   
                // Only an empty, non-null name counts as "no group". A null name falls through and
                // produces "Kunden mit Gruppe " with nothing after it.
                if(GroupName != null && GroupName.Equals(""))
                {
                    return "Kunden ohne Gruppenzuordnung";
                }
                else return "Kunden mit Gruppe " + GroupName;
            }
        }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerGroupFilter()
        {
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="name">Gruppenname</param>
        public CustomerGroupFilter(string name)
        {
            GroupName = name;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // An empty GroupName matches customers whose group name is empty, which agrees with
            // the "ohne Gruppenzuordnung" label.
            return list.Where(customer => customer.Customer.Group.Name.Equals(GroupName)).ToList();
        }
    }
}
