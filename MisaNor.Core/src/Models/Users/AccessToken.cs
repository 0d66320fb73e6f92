/*
 * Stores an access token in SQLite and maps it from JSON. Expiry times that arrive as UTC are
 * converted to local time when assigned.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace MisaNor.Core.Models.Users
{
    [Table("access_token")]
    public class AccessToken
    {
        private DateTime _expiresAt;

        [PrimaryKey]
        public int Id
        {
            // Id always reads 0 and discards writes, so every saved token has the same primary key
            // value.
            get => 0;
            set { }
        }
        public string DistrictId { get; set; }

        [JsonProperty(PropertyName = "accesstoken")]
        public string Token { get; set; }

        [JsonProperty(PropertyName = "expires_at")]
        public DateTime ExpiresAt
        {
            get => _expiresAt;
            set => _expiresAt = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }
        public string Hash { get; set; }
    }
}
