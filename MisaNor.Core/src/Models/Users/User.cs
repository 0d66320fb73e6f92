/*
 * Represents a user row in SQLite, mapped from JSON, with relations to a personal customer,
 * address, region, district, car and admin allocations. It also links to articles many-to-many
 * through ArticleUserAllocation. Sync bookkeeping comes through ISynchronizable. IsSalesManager
 * and Name are computed on every read and are not stored as columns.
 */
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;


namespace MisaNor.Core.Models.Users
{
    [Table("users")]
    [Name("Benutzer")]
    public class User : ISynchronizable
    {
        public User()
        {
            // Articles starts as an empty list so callers can add to it without a null check.
            // Admins is not initialized and stays null.
            Articles = new List<Article>();
        }

        /// <summary>
        /// Copy constructor; Articles and Admins become new lists, but the entities inside them are
        /// shared. A null Articles on the source throws here; a null Admins stays null.
        /// </summary>
        public User(User user)
        {
            // HolidayDecider, IsDemographyFondTwo, DocNum, Cursor, SyncStatus and SyncError are
            // not copied and keep their default values in the new instance.
            PersonId = user.PersonId;
            PersonalCustomerId = user.PersonalCustomerId;
            PersonalCustomer = user.PersonalCustomer;
            Articles = new List<Models.Articles.Article>(user.Articles);
            Address = user.Address;
            AddressId = user.AddressId;
            SalesManagerId = user.SalesManagerId;
            Region = user.Region;
            RegionId = user.RegionId;
            DistrictId = user.DistrictId;
            District = user.District;
            CarId = user.CarId;
            Car = user.Car;
            Admins = user.Admins != null ? new List<AdminUserAllocations>(user.Admins) : null;
            Index = user.Index;
        }

        [JsonProperty("personnelNumber")]
        public string PersonId { get; set; }

        [ForeignKey(typeof(Customer))]
        [JsonProperty("customerNumber")]
        public string PersonalCustomerId { get; set; }

        /// <summary>
        /// Inserting or deleting a user also inserts or deletes its article links.
        /// </summary>
        [ManyToMany(typeof(ArticleUserAllocation), CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
        public List<Article> Articles { get; set; }

        [OneToOne]
        public Customer PersonalCustomer { get; set; }

        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        [ManyToOne]
        [IgnoreDataMember]
        public Address Address { get; set; }

        /// <summary>
        /// True only when SalesManagerId equals DistrictId and contains no "z" in either case. For
        /// example, "D12" with "D12" gives true, "Z12" with "Z12" gives false, and a null sales
        /// manager gives false.
        /// </summary>
        [Ignore]
        public bool IsSalesManager => SalesManagerId != null && SalesManagerId.Equals(DistrictId) && !SalesManagerId.ToLower().Contains("z");
        [JsonProperty("salesManager")]
        public string SalesManagerId { get; set; }
        public bool IsDemographyFondTwo { get; set; }

        [ForeignKey(typeof(Region))]
        public string RegionId { get; set; }

        [ManyToOne]
        public Region Region { get; set; }

        /// <summary>
        /// DistrictId is both the primary key and the foreign key to District, so each district has
        /// at most one user row.
        /// </summary>
        [PrimaryKey, ForeignKey(typeof(District))]
        [JsonProperty("district")]
        public string DistrictId { get; set; }

        [ManyToOne]
        [JsonIgnore]
        public District District { get; set; }

        [ForeignKey(typeof(Car))]
        public int? CarId { get; set; }

        [OneToOne]
        public Car Car { get; set; }

        [Ignore]
        public string Name
        {
            get
            {
                // Joins Name1 and Name2 with a single space. Without an address it returns an
                // empty string, not null.
                return Address != null ? Address.Name1 + " " + Address.Name2 : string.Empty;
            }
        }
        [OneToMany]
        public List<AdminUserAllocations> Admins { get; set; }
        public string HolidayDecider { get; set; }
        public int Index { get; set; }
        
        public string DocNum { get; set; }

        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }

        public string SyncError { get; set; }
    }
}
