/*
 * Holds one tier of valuta terms: a lower and an upper Euro amount plus a number of days. The
 * Money values are not stored; the decimal proxies hold the amounts in the table and in JSON, and
 * setting a proxy creates Euro Money.
 */
using Prinonor.Common.ObjectModel;
using NodaMoney;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Orders
{
    [Table("terms_of_valuta_date_values")]
    public class ValutaEndDate
    {
        [PrimaryKey]
        public string Id
        {
            // The key is composed from the bounds and MaxDays, joined by underscores. The empty
            // setter discards assigned values, so the key always follows them.
            get { return string.Format("{0}_{1}_{2}",StartsWithValue,EndsWith,MaxDays); }
            set {}
        }

        [Ignore]
        public Money StartsWith { get; set; }
        
        [JsonProperty("bigger_than")]
        public decimal StartsWithValue
        {
            get { return StartsWith.Amount; }
            set { StartsWith=Money.Euro(value); }
        }
        
        [Ignore]
        public Money EndsWith { get; set; }
        
        [JsonProperty("smaller_than")]
        public decimal EndsWithValue
        {
            get { return EndsWith.Amount; }
            set { EndsWith=Money.Euro(value);}
        }
        
        [JsonProperty("date_in_days")]
        public uint MaxDays { get; set; }
    }
}
