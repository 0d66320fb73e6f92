/*
 * Links an indication to a user in SQLite. The constructor stores the indication's local Id as
 * text and takes the user key from DistrictId, the User primary key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Users
{
    [Table("user_message_allocation")]
    public class UserMessageAllocation
    {
        [ForeignKey(typeof(Indication))]
        public string IndicationId { get; set; }
        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        public UserMessageAllocation(Indication indication, User user)
        {
            IndicationId = indication.Id.ToString();
            UserId = user.DistrictId;
        }

        public UserMessageAllocation()
        {
        }
    }
}
