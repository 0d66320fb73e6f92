using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.RestWrapper.Orders;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Wrapper-Klasse für das Extrahieren des Kundensatzes aus einem Idoc
    /// Erbt von Customer
    /// </summary>
    [JsonConverter(typeof(IdocJsonConverter))]
    [SynchronizableIgnore]
    [Table("customers")]
    public class CustomerRestWrapper : Models.Customers.Customer
    {

        /// <summary>
        /// Prüfungsmerkmal für das Iteriereungs für den Syncstatus
        /// </summary>
        [Ignore]
        public bool IncStep { get; set; } = false;

        /// <summary>
        /// Löschvormerkung wird bei Kunden verwendet die nicht mehr benötigt werden. 
        /// Wird hier ignored da das Synchronisationsverhalten für eine geanuere Unterscheidung für Kundendatensätze sorgt
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.LOEVM", bubbleUpWhenNotFound: false)]
        public string DeleteFlag { get; set; }
        /// <summary>
        /// Modefrage: Im IDoc definiert als KATR1
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR1", bubbleUpWhenNotFound: false)]
        public string AttributeFashion { get; set; }
        /// <summary>
        /// Blöffrage: Im IDoc definiert als KATR2
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR2", bubbleUpWhenNotFound: false)]
        public string AttributeB2b { get; set; }
        /// <summary>
        /// MyService : Im IDoc definiert als KATR3
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR3", bubbleUpWhenNotFound: false)]
        public string AttributeMyService { get; set; }
        /// <summary>
        /// MyServiceAD : Im IDoc definiert als KATR 6
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR6", bubbleUpWhenNotFound: false)]
        public string AttributeMyServiceAd { get; set; }
        /// <summary>
        /// Im IDoc definiert als KATR5
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR5",bubbleUpWhenNotFound:false)]
        public string BillingInPackageAttribute { get; set; }
        /// <summary>
        /// MyServiceMeldung: Im IDoc definiert als KATR7
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR7", bubbleUpWhenNotFound: false)]
        public string AttributeMyServiceNotification { get; set; }
        /// <summary>
        /// Newsletter : Im IDoc definiert als KATR8
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR8", bubbleUpWhenNotFound: false)]
        public string AttributeNewsletter { get; set; }
        /// <summary>
        /// Verkaufsstop: Im IDoc definiert als KATR10
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.KATR10", bubbleUpWhenNotFound: false)]
        public string AttributeState { get; set; }
        /// <summary>
        /// Die zugeordneten Partnerrollen
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.E1KNVPM", true)]
        public List<CustomerPartnerroleAssignment> PartnerRoles { get; set; }
        /// <summary>
        /// Die Standardtexte, im Code oft als Text-ID bekannt - Der Name kommt daher, dass es im Idoc genau diese "Standardtexte" waren
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.E1KNVVH", true)]
        public List<CustomerTextRestWrapper> TextWrappers { get; set; }

        /// <summary>
        /// Ist in Prinero eigentlich nicht vorhanden, KAnzei TK: Ist im IDoc KNA1=>KNB1=>ALTKN
        /// </summary>
        [Ignore]
        [IdocProperty("IDOC.E1KNA1M.E1KNB1M.ALTKN", bubbleUpWhenNotFound:false)]
        public string OldId { get; set; }

        /// <summary>
        /// Wird benötigt, damit das Post-/Putverhalten für den Kunden funktioniert 
        /// </summary>
        [Ignore]
        [IdocProperty("customer.address", true)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public RestAddressWrapper AddressWrapper { get; set; }
        /// <summary>
        /// Wird benötigt, damit das Post-/Putverhalten für den Kunden funktioniert 
        /// </summary>
        [Ignore]
        [IdocProperty("customer.address2", true)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public List<RestAddress2Wrapper> Address2Wrapper { get; set; }
    }

    /// <summary>
    /// Enthält Standardtexte, im Code oft als Text-ID bekannt - Der Name kommt daher, dass es im Idoc genau diese "Standardtexte" waren
    /// Dient dazu, synchronisierte Standardtexte der Kunden in eine parsebare Form abzubilden
    /// </summary>
    public class CustomerTextRestWrapper
    {
        /// <summary>
        /// AK: n.A. Enthält die ID des Textes
        /// </summary>
        [Ignore]
        [IdocProperty("TDID", bubbleUpWhenNotFound: false)]
        public string Id { get; set; }
        /// <summary>
        /// AK: n.A. Enthält die einzelnen Zeilen des kompletten Textes
        /// </summary>
        [Ignore]
        [IdocProperty("E1KNVVL", true)]
        public List<CustomerTextLineRestWrapper> TextLineWrappers { get; set; }
    }

    /// <summary>
    /// Enthält die einzelnen Textzeilen eines Textes
    /// CustomerTextRouter
    /// </summary>
    public class CustomerTextLineRestWrapper
    {
        /// <summary>
        /// AK : n.A. Enthält den Modus (im Falle von Alcinas "Standardtexten" immer "/")
        /// </summary>
        [Ignore]
        [IdocProperty("TDFORMAT",bubbleUpWhenNotFound: false)]
        public string Format { get; set; }
        /// <summary>
        /// Die Textzeile
        /// </summary>
        [Ignore]
        [IdocProperty("TDLINE", bubbleUpWhenNotFound: false)]
        public string Line { get; set; }
    }
}
