#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Customers;

#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach Tourenzuordnung
    /// </summary>
    public class CustomerTourFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => string.IsNullOrWhiteSpace(TourId) ? "Kunden ohne Tourenzuordnung" : "Kunden in Tour " + TourId;

        /// <summary>
        /// Id der Tour
        /// </summary>
        public string TourId { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerTourFilter()
        {
            TourId = string.Empty;
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="id">Id der Tour</param>
        public CustomerTourFilter(string id)
        {
            // A null id becomes empty, so both the label and Filter can use it without a null
            // check.
            TourId = id ?? string.Empty;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // The whole CustomerTourIdentifiers value must equal TourId, so a customer whose
            // identifiers differ in any way from the single id is not matched.
            return list.Where(item => item.CustomerTourIdentifiers.Equals(TourId)).ToList();
        }

    }
}
