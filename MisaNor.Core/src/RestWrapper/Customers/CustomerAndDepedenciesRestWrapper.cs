using System;
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Wrapper-Klasse zum extrahieren aller nötigen Daten einer Kunden-Synchronisation
    /// </summary>
    [JsonConverter(typeof(IdocJsonConverter))]
    public class CustomerAndDepedenciesRestWrapper
    {
        /// <summary>
        /// Sprich: base64-String des Idocs. Mit der Annotationsklasse <see cref="IdocProperty"/> kann auf diese Eigenschaft mit Hilfe
        /// des IDOC-Converters zugegriffen werden
        /// </summary>
        [IdocProperty("IDOC", true)]
        public CustomerRestWrapper Customer { get; set; }
        /// <summary>
        /// Hier stehen alle Nicht-Version1-Kundendatensätze drin
        /// </summary>
        [IdocProperty("dependencies", true)]
        public List<CustomerRestWrapper> Dependencies { get; set; }
        /// <summary>
        /// Der Cursor für den paginierten Aufruf
        /// </summary>
        [IdocProperty("cursor", false)] public string Cursor { get; set; }
    }
}
