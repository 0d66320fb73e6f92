/*
 * Stores a titled message with a start and expiration date in SQLite under an auto-incremented id.
 * Both date setters convert UTC values to local time and leave local or unspecified values
 * unchanged.
 */
using SQLite;
using System;

namespace MisaNor.Core.Models.Users
{
    [Table("user_messages")]
    public class UserMessage
    {
        private DateTime _startDate;
        private DateTime _expirationDate;
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime StartDate
        {
            get => _startDate;
            set => _startDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }
        public DateTime ExpirationDate
        {
            get => _expirationDate;
            set => _expirationDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }
    }
}
