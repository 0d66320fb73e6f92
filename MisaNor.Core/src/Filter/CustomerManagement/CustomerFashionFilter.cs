#region

using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Customers;


#endregion

namespace MisaNor.Core.Filter.CustomerManagement
{
    /// <summary>
    /// Klasse für Kundenfilter nach Modeempfehlung-Attribut
    /// </summary>
    public class CustomerFashionFilter : BaseFilter<CustomerManagementWrapper>
    {
        /// <summary>
        /// Variable um den Filter mit Bezeichnung zu füllen
        /// </summary>
        public override string Name => "Kunden mit Modeempfehlung-Attribut " + FashionId;

         /// <summary>
        /// Modeempfehlungs-Id
        /// </summary>
        public string FashionId { get; set; }

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public CustomerFashionFilter()
        {
            FashionId = string.Empty;
        }

        /// <summary>
        /// Konstruktor, der die Filtereigenschaften setzt
        /// </summary>
        /// <param name="id">Modeempfehlungs-Id</param>
        public CustomerFashionFilter(string id)
        {
            // A null id becomes empty, so the Equals call in Filter always has a value on the
            // filter side.
            FashionId = id ?? string.Empty;
        }

        /// <summary>
        /// Methode für die Filterung der Kunden
        /// </summary>
        /// <param name="list">die unsortierte Liste der Kunden</param>
        /// <returns>die gefilterte Liste der Kunden</returns>
        public override List<CustomerManagementWrapper> Filter(List<CustomerManagementWrapper> list)
        {
            // "ohne Empfehlung" is a marker label, not a real id. It selects customers whose
            // fashion advice is empty.
            if (FashionId.Equals("ohne Empfehlung"))
            {
                return list.Where(item => item.FashionAdvice.Equals("")).ToList();
            }
            else return list.Where(item => item.FashionAdvice.Equals(FashionId)).ToList();
        }
    }
}
