/*
 * Reports how much of a user's personal-customer contingent is left; the value is computed on each
 * read and raises no change notification.
 */
using MisaNor.Core.Models.Users;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserContingentManagementWrapper
    {
        public User User { get; set; }

        public Money ContingentLeft
        {
            get
            {
                // Needs a personal customer with both amounts present, so ContingentPlus 500 and
                // ContingentIs 320 give 180; in every other case the result is a zero amount.
                if (User.PersonalCustomer != null && User.PersonalCustomer.ContingentPlus.HasValue &&
                    User.PersonalCustomer.ContingentIs.HasValue)
                {
                    return Money.Subtract(User.PersonalCustomer.ContingentPlus.Value,
                        User.PersonalCustomer.ContingentIs.Value);
                }
                else
                    return new Money(0L);
            }
        }

        public UserContingentManagementWrapper(User user)
        {
            User = user;
        }
    }
}
