/*
 * Defines a contact person record stored in the SQLite table contactpersons, with IdocProperty
 * tags linking most fields to named segment fields. Address and Customer are related rows that
 * SQLiteNetExtensions resolves through the AddressId and CustomerId foreign keys. Name is read
 * through the loaded Address. Equality compares the keys, the text fields, the address and all
 * twenty-eight TimeSpan fields. The hash uses only the three keys, so equal records hash alike.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.Customers;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Customers
{
    [Table("contactpersons")]
    [Name("Ansprechpartner")]
    public class ContactPerson : ISynchronizable
    {
        /// <summary>
        /// Nullable with AutoIncrement, so a record that has not been inserted can hold no Id.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        [IdocProperty("PARNR", false)]
        public string PartnerId { get; set; }

        /// <summary>
        /// Ignore keeps Parge out of the table, so it lives only in memory while still tagged for
        /// the IdocProperty mapping.
        /// </summary>
        [IdocProperty("PARGE")]
        [Ignore]
        public int Parge { get; set; }

        /// <summary>
        /// Refers to a ContactPersonFunction row. There is no navigation property for it, and the
        /// Function string below is stored separately.
        /// </summary>
        [ForeignKey(typeof(ContactPersonFunction))]
        public int FunctionId { get; set; }

        [ForeignKey(typeof(Common.Address))]
        public int? AddressId { get; set; }

        /// <summary>
        /// Filled by SQLiteNetExtensions from AddressId when relations are loaded. It has two
        /// IdocProperty tags, and the second is scoped to CustomerRestWrapper.
        /// </summary>
        [ManyToOne]
        [IdocProperty(null, true)]
        [IdocProperty(null, true, typeof(CustomerRestWrapper))]
        public Common.Address Address { get; set; }

        [ForeignKey(typeof(Customer))]
        public string CustomerId { get; set; }

        [ManyToOne]
        public Customer Customer { get; set; }

        /// <summary>
        /// Not stored, and it needs Address to be set. With Name1 "A" and Name2 null it yields "A
        /// ", because concatenation treats null as empty.
        /// </summary>
        [Ignore]
        public string Name => Address.Name1 + " " + Address.Name2;

        [IdocProperty("PAFKT")]
        public string Function { get; set; }

        [IdocProperty("UEPAR")]
        public string Superior { get; set; }

        [IdocProperty("ABTNR")]
        public string Office { get; set; }

        [IdocProperty("PARAU")]
        public string Notes { get; set; }

        public string DocNum { get; set; }

        public string Cursor { get; set; }

        /// <summary>
        /// A stored column with no IdocProperty tag, as are DocNum, Cursor and SyncError.
        /// </summary>
        public SynchronizationStatus SyncStatus { get; set; }

        public string SyncError { get; set; }

        /// <summary>
        /// Each of the twenty-eight TimeSpan properties from here down pairs with one tag of the
        /// same letters, and Equals compares every one of them.
        /// </summary>
        [IdocProperty("MOAB1")]
        public TimeSpan MoAb1 { get; set; }

        [IdocProperty("MOBI1")]
        public TimeSpan MoBi1 { get; set; }

        [IdocProperty("MOAB2")]
        public TimeSpan MoAb2 { get; set; }

        [IdocProperty("MOBI2")]
        public TimeSpan MoBi2 { get; set; }

        [IdocProperty("DIAB1")]
        public TimeSpan DiAb1 { get; set; }

        [IdocProperty("DIBI1")]
        public TimeSpan DiBi1 { get; set; }

        [IdocProperty("DIAB2")]
        public TimeSpan DiAb2 { get; set; }

        [IdocProperty("DIBI2")]
        public TimeSpan DiBi2 { get; set; }

        [IdocProperty("MIAB1")]
        public TimeSpan MiAb1 { get; set; }

        [IdocProperty("MIBI1")]
        public TimeSpan MiBi1 { get; set; }

        [IdocProperty("MIAB2")]
        public TimeSpan MiAb2 { get; set; }

        [IdocProperty("MIBI2")]
        public TimeSpan MiBi2 { get; set; }

        [IdocProperty("DOAB1")]
        public TimeSpan DoAb1 { get; set; }

        [IdocProperty("DOBI1")]
        public TimeSpan DoBi1 { get; set; }

        [IdocProperty("DOAB2")]
        public TimeSpan DoAb2 { get; set; }

        [IdocProperty("DOBI2")]
        public TimeSpan DoBi2 { get; set; }

        [IdocProperty("FRAB1")]
        public TimeSpan FrAb1 { get; set; }

        [IdocProperty("FRBI1")]
        public TimeSpan FrBi1 { get; set; }

        [IdocProperty("FRAB2")]
        public TimeSpan FrAb2 { get; set; }

        [IdocProperty("FRBI2")]
        public TimeSpan FrBi2 { get; set; }

        [IdocProperty("SAAB1")]
        public TimeSpan SaAb1 { get; set; }

        [IdocProperty("SABI1")]
        public TimeSpan SaBi1 { get; set; }

        [IdocProperty("SAAB2")]
        public TimeSpan SaAb2 { get; set; }

        [IdocProperty("SABI2")]
        public TimeSpan SaBi2 { get; set; }

        [IdocProperty("SOAB1")]
        public TimeSpan SoAb1 { get; set; }

        [IdocProperty("SOBI1")]
        public TimeSpan SoBi1 { get; set; }

        [IdocProperty("SOAB2")]
        public TimeSpan SoAb2 { get; set; }

        [IdocProperty("SOBI2")]
        public TimeSpan SoBi2 { get; set; }

        /// <summary>
        /// Starts at 17 and folds in Id, PartnerId and CustomerId with factor 23, counting nulls as
        /// 0. With all three null: 17*23=391, 391*23=8993, 8993*23=206839. Equals compares all
        /// three, so equal records share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 17;
            hash = hash * 23 + Id.GetHashCode();
            hash = hash * 23 + (PartnerId?.GetHashCode() ?? 0);
            hash = hash * 23 + (CustomerId?.GetHashCode() ?? 0);

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ContactPerson other)) return false;

            // Address is compared only when this record has one. If this Address is null, the
            // check passes whatever other.Address holds.
            var addressEquals = true;
            if (Address != null)  addressEquals = Address.Equals(other.Address);

            // Parge, FunctionId, Function, AddressId, DocNum, Cursor, SyncStatus and SyncError are
            // not compared, so records that differ only there count as equal.
            return addressEquals
                   && Id == other.Id
                   && PartnerId == other.PartnerId
                   && CustomerId == other.CustomerId
                   && Notes == other.Notes
                   && Office == other.Office
                   && Superior == other.Superior
                   && MoAb1 == other.MoAb1
                   && MoAb2 == other.MoAb2
                   && MoBi1 == other.MoBi1
                   && MoBi2 == other.MoBi2
                   && DiAb1 == other.DiAb1
                   && DiAb2 == other.DiAb2
                   && DiBi1 == other.DiBi1
                   && DiBi2 == other.DiBi2
                   && MiAb1 == other.MiAb1
                   && MiAb2 == other.MiAb2
                   && MiBi1 == other.MiBi1
                   && MiBi2 == other.MiBi2
                   && DoAb1 == other.DoAb1
                   && DoAb2 == other.DoAb2
                   && DoBi1 == other.DoBi1
                   && DoBi2 == other.DoBi2
                   && FrAb1 == other.FrAb1
                   && FrAb2 == other.FrAb2
                   && FrBi1 == other.FrBi1
                   && FrBi2 == other.FrBi2
                   && SaAb1 == other.SaAb1
                   && SaAb2 == other.SaAb2
                   && SaBi1 == other.SaBi1
                   && SaBi2 == other.SaBi2
                   && SoAb1 == other.SoAb1
                   && SoAb2 == other.SoAb2
                   && SoBi1 == other.SoBi1
                   && SoBi2 == other.SoBi2;
        }
    }
}
