/*
 * Lookup row for receipt types. Its rkart code is the primary key that `Receipt.ReceiptTypeId`
 * refers to.
 */
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Reports
{
    [Table("receipt_type")]
	public class ReceiptType
    {
        [PrimaryKey]
        [JsonProperty(PropertyName = "rkart")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }
}
