/*
 * Declares an address IDoc layout built on E1ADR3MAS segments. It has separate C and P object type
 * and id fields, plus telephone, fax and mail sub-segment lists read into small wrapper classes.
 * Newtonsoft deserializes RestAddress3Wrapper through IdocJsonConverter, and the IdocProperty
 * paths give the location of each value.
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
    public class RestAddress3Wrapper
    {
        /// <summary>
        /// MaxLength sets the SQLite-net column length for these type and id strings.
        /// </summary>
        [IdocProperty("IDOC.E1ADR3MAS.OBJ_TYPE_C")][MaxLength(10)] public string TypeC { get; set; }
        [IdocProperty("IDOC.E1ADR3MAS.OBJ_TYPE_P")][MaxLength(10)] public string TypeP { get; set; }

        [IdocProperty("IDOC.E1ADR3MAS.OBJ_ID_P")][MaxLength(70)] public string ObjectIdP { get; set; }
        [IdocProperty("IDOC.E1ADR3MAS.OBJ_ID_C")][MaxLength(70)] public string ObjectIdC { get; set; }

        /// <summary>
        /// DocNum comes from the EDI_DC40 control record, and cursor comes from a top-level key
        /// outside the IDOC tree.
        /// </summary>
        [IdocProperty("IDOC.EDI_DC40.DOCNUM")] public string DocNum { get; set; }
        [IdocProperty("cursor")] public string Cursor { get; set; }

        [IdocProperty("IDOC.E1ADR3MAS.E1BPAD3VL", true)] public Address Address { get; set; }
        [IdocProperty("IDOC.E1ADR3MAS.E1BPADTEL", true)] public List<RestAddress3TelWrapper> TelWrappers { get; set; }
        [IdocProperty("IDOC.E1ADR3MAS.E1BPADFAX", true)] public List<RestAddress3FaxWrapper> FaxWrappers { get; set; }
        [IdocProperty("IDOC.E1ADR3MAS.E1BPADSMTP", true)] public List<RestAddress3MailWrapper> MailWrappers { get; set; }
    }

    public class RestAddress3TelWrapper
    {
        [IdocProperty("COUNTRY")] public string Country { get; set; }
        [IdocProperty("TELEPHONE")] public string Phone { get; set; }
        [IdocProperty("EXTENSION")] public string Extension { get; set; }
        /// <summary>
        /// Qualifier is read from R_3_USER, the same field that TeleAddressWrapper exposes as R3.
        /// </summary>
        [IdocProperty("R_3_USER")] public string Qualifier { get; set; }
        [IdocProperty("CONSNUMBER")] public string ConsNumber { get; set; }
    }

    public class RestAddress3FaxWrapper
    {
        [IdocProperty("COUNTRY")] public string Country { get; set; }
        [IdocProperty("FAX")] public string Fax { get; set; }
        [IdocProperty("EXTENSION")] public string Extension { get; set; }
        [IdocProperty("CONSNUMBER")] public string ConsNumber { get; set; }
    }

    public class RestAddress3MailWrapper
    {
        [IdocProperty("STD_NO")] public string DefaultKey { get; set; }
        [IdocProperty("E_MAIL")] public string Mail { get; set; }
    }
}
