/*
 * Caches bill type references from JSON, storing the incoming "code" as the primary key together
 * with its description and sign.
 */
using SQLite;
using Newtonsoft.Json;


namespace MisaNor.Core.Models.Orders
{
    [Table("bill_type_references")]
    public class BillTypeReferences
    {

        [PrimaryKey]
        [JsonProperty("code")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }
    }
}
