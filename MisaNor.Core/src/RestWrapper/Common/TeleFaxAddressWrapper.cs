/*
 * Plain data holders for fax and phone communication entries. Each property is marked Ignore, so
 * sqlite-net creates no column for it, and carries an IdocProperty tag naming the idoc field it
 * maps to.
 */
using SQLite;
using MisaNor.Core.Annotations;

namespace MisaNor.Core.RestWrapper.Common
{
    public class TeleFaxAddressWrapper
    {
        [Ignore]
        [IdocProperty(idoc: "COUNTRY")]
        public string Country { get; set; }

        [Ignore]
        [IdocProperty(idoc: "FAX")]
        public string Fax { get; set; }

        [Ignore]
        [IdocProperty(idoc: "EXTENSION")]
        public string Extension { get; set; }

        [Ignore]
        [IdocProperty(idoc: "CONSNUMBER")]
        public string Consnumber { get; set; }
    }

    /// <summary>
    /// Like the fax wrapper, this class maps Consnumber to the CONSNUMBER key.
    /// </summary>
    public class PhoneUsage
    {
        [Ignore]
        [IdocProperty(idoc: "COMM_TYPE")]
        public string CommType { get; set; }


        [Ignore]
        [IdocProperty(idoc: "CONSNUMBER")]
        public string Consnumber { get; set; }


        [Ignore]
        [IdocProperty(idoc: "COMM_USAGE")]
        public string CommUsage { get; set; }
    }
}
