#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Customers;

#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach B2B-Registrierung
    /// </summary>
    public class CustomerB2bFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => "Kunden mit B2B-Registrierungs-Attribut " + B2bId;

        /// <summary>
        /// B2B-Registrierungs-Id
        /// </summary>
        public string B2bId { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerB2bFilter()
        {
            B2bId = string.Empty;
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="id">B2B-Registrierungs-Id</param>
        public CustomerB2bFilter(string id)
        {
            // A null id becomes empty, so Filter and Name can call methods on it without a null
            // check.
            B2bId = id ?? string.Empty;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // The marker text "ohne B2B-Registrierung" must match the selected label exactly, with
            // the same case and spelling, or customers without a registration are never found.
            if (B2bId.Equals("ohne B2B-Registrierung"))
            {
                // Customers without a registration carry an empty B2b value, so the marker is
                // turned into a match on "".
                return list.Where(item => item.B2b.Equals("")).ToList();
            }
            else return list.Where(item => item.B2b.Equals(B2bId)).ToList();
        }
    }
}
