/*
 * Stores a district's id and name in SQLite, with a one-to-many link to article sales statistics
 * that data-contract serialization skips. Equality and hashing depend only on Id and Name, so the
 * statistics list never affects them.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Articles;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Prinonor.Common.ObjectModel;


namespace MisaNor.Core.Models.Users
{
    [Table("districts")]
    public class District : IIdentifiable<string>
    {
        public District() 
        {
        }

        public District(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Copying from null leaves Id and Name null instead of throwing. The statistics list is
        /// not copied.
        /// </summary>
        public District(District copy)
        {
            if(copy == null)
                return;

            Id = copy.Id;
            Name = copy.Name;
        }

        [PrimaryKey, ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Id { get; set; }
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Name { get; set; }

        [SQLiteNetExtensions.Attributes.OneToMany]
        [IgnoreDataMember]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }


        public override bool Equals(object obj)
        {
            if (obj is District other)
                return Id == other.Id &&
                       Name == other.Name;

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 17;
            // Each field folds into the running hash as hash*23 plus its own hash, and a null
            // field adds 0. For example, with both fields null the result is (17*23+0)*23+0 =
            // 8993.
            hashCode = hashCode * 23 + (Id?.GetHashCode() ?? 0);
            hashCode = hashCode * 23 + (Name?.GetHashCode() ?? 0);
            return hashCode;
        }
    }
}
