/*
 * Stores a region's id and name in SQLite, linked one-to-many to article sales statistics that
 * data-contract serialization skips. Like District, its equality and hash code use only Id and
 * Name.
 */
using MisaNor.Core.Models.Articles;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Prinonor.Common.ObjectModel;

namespace MisaNor.Core.Models.Users
{
    [Table("regions")]
    public class Region : IIdentifiable<string>
    {
        public Region()
        {
        }

        public Region(string id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// A null source leaves both fields null rather than throwing, and the statistics list is
        /// never copied.
        /// </summary>
        public Region(Region copy)
        {
            if(copy == null)
                return;

            Id = copy.Id;
            Name = copy.Name;
        }

        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }

        [SQLiteNetExtensions.Attributes.OneToMany]
        [IgnoreDataMember]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        public override bool Equals(object obj)
        {
            if (obj is Region other)
                return Id == other.Id &&
                       Name == other.Name;

            return false;
        }

        public override int GetHashCode()
        {
            var hashCode = 17;
            // Same scheme as District: hash*23 plus each field's hash, with null contributing 0.
            hashCode = hashCode * 23 + (Id?.GetHashCode() ?? 0);
            hashCode = hashCode * 23 + (Name?.GetHashCode() ?? 0);
            return hashCode;
        }
    }
}
