/*
 * Links an admin id to a user key in a SQLite table, using an auto-incremented nullable id as the
 * row key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Users
{
    [Table("admin_user_allocations")]
    public class AdminUserAllocations
    {
        [PrimaryKey, AutoIncrement] public int? Id { get; set; }
        public string AdminId { get; set; }
        [ForeignKey(typeof(User))]
        public string UserId { get; set; }
    }
}
