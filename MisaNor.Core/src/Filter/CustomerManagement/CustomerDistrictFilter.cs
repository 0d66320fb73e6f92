#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Customers;

#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach Bezirkszuordnung
    /// </summary>
    public class CustomerDistrictFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => "Kunden in Bezirk " + DistrictId;

        /// <summary>
        /// Id des Bezirks
        /// </summary>
        public string DistrictId { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerDistrictFilter()
        {
            DistrictId = string.Empty;
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="id">Id des Bezirks</param>
        public CustomerDistrictFilter(string id)
        {
            // A null id becomes empty, so the Equals call in Filter always has a string to compare
            // against.
            DistrictId = id ?? string.Empty;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // The comparison is exact and case-sensitive, and an empty DistrictId matches only
            // customers whose district is also empty.
            return list.Where(item => item.Customer.DistrictId.Equals(DistrictId)).ToList();
        }
    }
}
