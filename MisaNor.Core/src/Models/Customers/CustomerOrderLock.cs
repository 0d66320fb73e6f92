/*
 * Maps an order lock code, read from the JSON aufsd field, with its description. The copy
 * constructor duplicates both strings and needs a non-null source.
 */
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_order_lock")]
    public class CustomerOrderLock : IIdentifiable<string>
    {
        [PrimaryKey]
        [JsonProperty("aufsd")]
        public string Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        public CustomerOrderLock()
        {

        }

        public CustomerOrderLock(CustomerOrderLock copy)
        {
            Description = copy.Description;
            Id = copy.Id;
        }
    }
}
