/*
 * Represents a subgroup with a key of at most two characters that belongs to one CustomerGroup
 * through GroupId. It holds its own customers and is a member of the customer tree.
 */
using Prinonor.Common.ObjectModel;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Models.Tree;

namespace MisaNor.Core.Models.Customers
{
    [Table("customer_subgroups")]
    public class CustomerSubGroup : ICustomerTreeMember, IIdentifiable<string>
    {
        public CustomerSubGroup() { }

        public CustomerSubGroup(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public CustomerSubGroup(CustomerSubGroup copy)
        {
            // A null source leaves every property at its default instead of throwing.
            if (copy == null) return;
            Id = copy.Id;
            Name = copy.Name;
            GroupId = copy.GroupId;
            // Group is copied through CustomerGroup's copy constructor, and Customers becomes a
            // new list of the same objects. Both the source's Group and Customers must be non-null
            // here, or these constructors throw.
            Group = new CustomerGroup(copy.Group);
            Customers = new List<Customer>(copy.Customers);
        }

        [PrimaryKey, MaxLength(2)]
        public string Id { get; set; }

        public string Name { get; set; }

        [ForeignKey(typeof(CustomerGroup))]
        public string GroupId { get; set; }

        [ManyToOne,IgnoreDataMember]
        public CustomerGroup Group { get; set; }

        [OneToMany, IgnoreDataMember]
        public List<Customer> Customers { get; set; }
    }
}
