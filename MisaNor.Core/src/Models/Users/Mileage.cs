/*
 * Stores the latest mileage per car license plate in SQLite, mapped from JSON. The plate is the
 * primary key, so one row exists per car. UTC change times are stored as local time.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace MisaNor.Core.Models.Users
{
    [Table("user_mileages")]
    public class Mileage
    {
        private DateTime _changedAt;
        [PrimaryKey]
        [JsonProperty("car_number")]
        public string License { get; set; }
        [JsonProperty("last_changed_by")]
        public string ChangedBy { get; set; }
        [JsonProperty("last_changed_at")]
        public DateTime ChangedAt
        {
            get => _changedAt;
            set => _changedAt = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }
        [JsonProperty("mileage")]
        public int Value { get; set; }
    }
}
