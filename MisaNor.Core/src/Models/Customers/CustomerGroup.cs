/*
 * Represents a customer group with a key of at most two characters. It is a member of the customer
 * tree and is linked one-to-many to customers and to article sales statistics. Equality and
 * hashing use only Id and Name, so loaded relation lists never affect comparisons.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Runtime.Serialization;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_groups")]
    public class CustomerGroup : ICustomerTreeMember, IIdentifiable<string>
    {
        public CustomerGroup() { }

        public CustomerGroup(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public CustomerGroup(CustomerGroup copy)
        {
            Id = copy.Id;
            Name = copy.Name;
            // The copy gets a new list holding the same Customer objects: adding or removing
            // entries leaves the source alone, but the customers themselves are shared.
            // copy.Customers must be non-null, since the List constructor throws on null.
            // ArticleSalesStatistics is not copied.
            Customers = new List<Customer>(copy.Customers);
        }

        [PrimaryKey, MaxLength(2), JsonProperty("kdgrp"), ForDatabaseView(typeof(CustomerAddressView))]
        public string Id { get; set; }

        [JsonProperty("description"), ForDatabaseView(typeof(CustomerGroupView))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public string Name { get; set; }

        [IgnoreDataMember,OneToMany]
        public List<Customer> Customers { get; set; }

        [IgnoreDataMember, OneToMany]
        public List<ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        public override bool Equals(object obj)
        {
            var group = obj as CustomerGroup;
            if (group == null)
                return false;
            return Id == group.Id && Name == group.Name;
        }

        /// <summary>
        /// Null strings hash as 0, so a group with both fields null hashes to 17*23*23 = 8993.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                hash = hash * 23 + (Id?.GetHashCode() ?? 0);
                hash = hash * 23 + (Name?.GetHashCode() ?? 0);

                return hash;
            }
        }
    }
}
