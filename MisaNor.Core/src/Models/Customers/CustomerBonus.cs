/*
 * Maps a bonus tier read from JSON: the greater_than amount, which is also the table key so each
 * amount appears once, and its max_percentage.
 */
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_bonus")]
    public class CustomerBonus
    {
        [PrimaryKey]
        [JsonProperty("greater_than")]
        public decimal SalesMax { get; set; }

        [JsonProperty("max_percentage")]
        public double BonusPercentage { get; set; }
    }
}
