using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Orders;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    /// <summary>
    /// Repräsentiert ein Element der Liste "invoices"
    /// </summary>
    [SynchronizableIgnore]
    [Table("bills")]
    public class BillRestWrapper : Bill
    {
        /// <summary>
        /// Enthält im E1EDK02 die Referenzen
        /// </summary>
        [IdocProperty("IDOC.E1EDK02", isCollection: true)]
        [Ignore]
        public List<BillReferenceWrapper> BillReferenceWrappers { get; set; }

        /// <summary>
        /// Enthält im E1EDP01 die ShoppingCart Elemente zu den Mengenwerten
        /// </summary>
        [IdocProperty("IDOC.E1EDP01", isCollection: true)]
        [Ignore]
        public List<ShoppingCartRestWrapper<BillHistoryShoppingCartItem>> ShoppingCartRestWrappers { get; set; }

        /// <summary>
        /// Enthält welche Partner hier die Rechnung haben. AG, RE, WE, RG. Aus dem E1EDKA1 siehe z.B. <source>invoices_c5e3251a-a838-428a-b5fd-b6cf1d637697.json</source>
        /// </summary>
        [IdocProperty("IDOC.E1EDKA1", isCollection: true)]
        [Ignore]
        public List<BillPartnerRoleRestWrapper> Assignments { get; set; }

        /// <summary>
        /// Enthält die Summenangaben
        /// </summary>
        [IdocProperty("IDOC.E1EDS01", isCollection: true)]
        [Ignore]
        public List<BillSumReferenceWrapper> BillSums { get; set; }

        /// <summary>
        /// Enthält Sonstige Informationen, z.B. den Typ der Rechnung
        /// </summary>
        [IdocProperty("IDOC.E1EDK14", isCollection: true)]
        [Ignore]
        public List<BillInformations> Informations { get; set; }
    }
}
