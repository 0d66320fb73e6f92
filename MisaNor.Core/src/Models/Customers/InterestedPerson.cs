/*
 * Stores a prospective customer with its address, creating user and sync fields. The Endpoint
 * attributes pick the REST call from SyncStatus: Inserted posts to interestedpersons, and Updated
 * puts to interestedpersons/{id}. Both delete statuses send a delete to interestedpersons/{id},
 * with {id} filled from Id. JSON goes through IdocJsonConverter, which uses the IdocProperty
 * names.
 */
using System;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Common;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Customers
{
    [Table("interested_persons")]
    [JsonConverter(typeof(IdocJsonConverter))]
    [IdocSendRoot]
    [Name("Interessent")]
    [Endpoint(HttpMethod.Put, "interestedpersons/{id}", SynchronizationStatus.Updated)]
    [Endpoint(HttpMethod.Delete, "interestedpersons/{id}", SynchronizationStatus.DeleteAfterOk)]
    [Endpoint(HttpMethod.Delete, "interestedpersons/{id}", SynchronizationStatus.DeleteAfterUpdate)]
    [Endpoint(HttpMethod.Post, "interestedpersons", SynchronizationStatus.Inserted)]
    public class InterestedPerson : ISynchronizable
    {
        [PrimaryKey]
        [EndpointVariable("id")]
        [IdocProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Joins Name1 and Name2 with a space, and returns an empty string when no address is
        /// loaded. With Name1 "Nord" and a null Name2, the result is "Nord " because null
        /// concatenates as empty.
        /// </summary>
        public string Name => Address != null ? Address.Name1 + " " + Address.Name2 : "";

        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        /// <summary>
        /// Nested under address in the IDoc JSON and kept out of data-contract serialization;
        /// AddressId holds the key for the one-to-one link.
        /// </summary>
        [OneToOne]
        [IdocProperty("address", true)]
        [IgnoreDataMember]
        public Address Address { get; set; } 

        private DateTime _creationDate;
        public DateTime CreationDate
        {
            get => _creationDate.Date;
            set
            {
                // Same normalization as CustomerChanges.CreatedAt: a UTC value is turned into
                // local time, then only the date is kept. The getter returns the date again.
                _creationDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _creationDate = _creationDate.Date;
            }
        }

        [ForeignKey(typeof(User))]
        [IdocProperty("created_by")]
        public string CreatingUserId { get; set; }

        [ManyToOne]
        public User CreatingUser { get; set; }

        [IdocProperty("version")]
        public string DocNum { get; set; }

        [IdocProperty("cursor")]
        public string Cursor { get; set; }

        [EndpointNeedsValue]
        public SynchronizationStatus SyncStatus { get; set; }

        public string SyncError { get; set; }

        [IdocProperty("deleted_at")]
        public string DeletedAt { get; set; }
    }
}
