/*
 * Holds one E1ADRMAS address record as consumed by AddressRestWrapper.Migrate. Type and ObjectId
 * pick the local customer, and Address carries the address fields. Phonenumbers, Faxnumbers and
 * PhoneUsages are cross-linked by Consnumber to choose the default phone, mobile and fax.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.RestWrapper.Common
{
    [JsonConverter(typeof(IdocJsonConverter))]
    public class RestAddressWrapper
    {
        #region Properties

        /// <summary>
        /// Migrate skips records where Type or ObjectId is null and imports only Type KNA1.
        /// </summary>
        [IdocProperty("IDOC.E1ADRMAS.OBJ_TYPE")][MaxLength(10)] public string Type { get; set; }

        [IdocProperty("IDOC.E1ADRMAS.OBJ_ID")][MaxLength(70)] public string ObjectId { get; set; }

        [IdocProperty("IDOC.E1ADRMAS.E1BPAD1VL.TITLE")]
        [MaxLength(4)]
        public string SalutationKey { get; set; }

        [IdocProperty("IDOC.E1ADRMAS.E1BPADTEL", true, flatten: true)]
        public List<TeleAddressWrapper> Phonenumbers { get; set; }

        /// <summary>
        /// The CommType (TEL or FAX) and CommUsage of each usage select default entries among
        /// Phonenumbers and Faxnumbers; its list position becomes the allocation position.
        /// </summary>
        [IdocProperty("IDOC.E1ADRMAS.E1BPADUSE", true, flatten: true)]
        public List<PhoneUsage> PhoneUsages { get; set; }

        [IdocProperty("IDOC.E1ADRMAS.E1BPADFAX", true, flatten: true)]
        public List<TeleFaxAddressWrapper> Faxnumbers { get; set; }

        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }

        [IdocProperty("cursor")]
        public string Cursor { get; set; }

        [IdocProperty("IDOC.E1ADRMAS.E1BPAD1VL", true)]
        public Address Address { get; set; }

        #endregion

    }

    public class TeleAddressWrapper
    {
        /// <summary>
        /// Ignore keeps SQLite-net from mapping these properties as columns.
        /// </summary>
        [Ignore][IdocProperty("COUNTRY")] public string Country { get; set; }
        [Ignore][IdocProperty("TELEPHONE")] public string Telephone { get; set; }
        [Ignore][IdocProperty("EXTENSION")] public string Extension { get; set; }
        /// <summary>
        /// This is the key that a PhoneUsage's Consnumber is matched against.
        /// </summary>
        [Ignore][IdocProperty("CONSNUMBER")] public string Consnumber { get; set; }
        [Ignore][IdocProperty("R_3_USER")] public string R3 { get; set; }


    }
}
