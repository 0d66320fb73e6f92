/*
 * Groups regions, districts, users, cars and admin user allocations for interchange. The
 * constructor creates all five lists empty, so a new instance has no null list to guard against.
 */
using System.Collections.Generic;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Models.Database.Interchange
{
    public class UserData
    {
        public List<Region> Regions { get; set; }
        public List<District> Districts { get; set; }
        public List<User> Users { get; set; }

        public List<Car> Cars { get; set; }

        public List<AdminUserAllocations> AdminUserAllocations { get; set; }

        public UserData()
        {
            Regions = new List<Region>();
            Districts = new List<District>();
            Users = new List<User>();
            Cars = new List<Car>();
            AdminUserAllocations = new List<AdminUserAllocations>();
        }
    }
}
