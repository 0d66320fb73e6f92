/*
 * Stores a payment term read from JSON: an amount range in euros, given by bigger_than and
 * smaller_than, together with a day count from date_in_days.
 */
using NodaMoney;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.Orders
{
    [Table("terms_of_payment_date_values")]
    public class PaymentConditionEndDate
    {
        [JsonProperty("date_in_days")]
        public uint MaxDays { get; set; }

        [Ignore]
        public Money StartsWith { get; set; }
        [JsonProperty("bigger_than")]
        public decimal StartsWithValue
        {
            get => StartsWith.Amount;
            set => StartsWith = Money.Euro(value);
        }

        [Ignore]
        public Money EndsWith { get; set; }
        [JsonProperty("smaller_than")]
        public decimal EndsWithValue
        {
            get => EndsWith.Amount;
            set => EndsWith = Money.Euro(value);
        }

        [PrimaryKey]
        public string Id
        {
            // The key is recomputed from StartsWithValue, the EndsWith money value and MaxDays,
            // joined by underscores. Assigned values are discarded.
            get => string.Format("{0}_{1}_{2}", StartsWithValue, EndsWith, MaxDays);
            set {}
        }
    }
}
