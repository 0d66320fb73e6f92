/*
 * Stores a customer or contact address as one SQLite row in the addresses table. The row holds
 * names, phone numbers, e-mail, birthday, a linked Location and the sync fields Cursor, SyncStatus
 * and SyncError. The stacked Idoc attributes on each property give it a field name per listed
 * type, and IdocIgnoreProperty excludes certain types. JSON handling is handed to
 * IdocJsonConverter by the class-level converter attribute. The copy constructor builds a keyless
 * duplicate, and the two equality methods compare contents rather than identity.
 * CommUsageTypeHelper converts between CommUsageType values and their fixed text codes in both
 * directions.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.RestWrapper.Customers;
using MisaNor.Core.RestWrapper.Orders;
using MisaNor.Core.RestWrapper.Reports;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using ForeignKeyAttribute = SQLiteNetExtensions.Attributes.ForeignKeyAttribute;

namespace MisaNor.Core.Models.Common
{
    /// <summary>
    /// Only the EMail setter raises PropertyChanged, so a binding to any other property gets no
    /// change notification from this class.
    /// </summary>
    [Table("addresses")]
    [Newtonsoft.Json.JsonConverter(typeof(IdocJsonConverter))]
    [IdocSendRoot("address2")]
    [Name("Adresse")]
    public class Address : ISynchronizable, INotifyPropertyChanged
    {
        /// <summary>
        /// Phone is limited to 25 characters and named TELF1 by default and phone for the report
        /// and interested-person types, while OrderRestWrapper is listed as ignoring it.
        /// </summary>
        [IdocProperty("TELF1")]
        [IdocProperty("phone", Type = typeof(SingleReport))]
        [IdocProperty("phone", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("phone", Type = typeof(InterestedPerson))]
        [MaxLength(25)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Phone { get; set; }

        [IdocProperty("TELF2")]
        [IdocProperty("mobile_phone", Type = typeof(SingleReport))]
        [IdocProperty("mobile_phone", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("mobile_phone", Type = typeof(InterestedPerson))]
        [MaxLength(25)]
        public string SecondPhone { get; set; }

        /// <summary>
        /// MobilePhone has no Idoc attributes, unlike SecondPhone, so it gets no mapped name, yet
        /// it is still copied by the copy constructor and checked by both equality methods.
        /// </summary>
        [MaxLength(25)]
        public string MobilePhone { get; set; }

        [IdocProperty("TELFX")]
        [IdocProperty("fax", Type = typeof(SingleReport))]
        [IdocProperty("fax", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("fax", Type = typeof(InterestedPerson))]
        [MaxLength(25)]
        public string Fax { get; set; }

        /// <summary>
        /// EMail keeps its value in _email so that the setter can raise PropertyChanged; besides
        /// its default name it carries separate names for the customer wrapper, the second address
        /// wrapper, the report types and InterestedPerson.
        /// </summary>
        [IdocProperty("E1BPADSMTP.E_MAIL")]
        [IdocProperty("E_MAIL", Type = typeof(CustomerRestWrapper))]
        [IdocProperty("E_MAIL", Type = typeof(RestAddress2Wrapper))]
        [IdocProperty("email", Type = typeof(SingleReport))]
        [IdocProperty("email", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("email", Type = typeof(InterestedPerson))]
        [MaxLength(241)]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string EMail
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged(nameof(EMail));
            }
        }

        /// <summary>
        /// FullName, CoName and HouseNr2 are marked Ignore, so SQLite keeps no column for them;
        /// they live only in memory and are neither copied nor compared.
        /// </summary>
        [Ignore]
        [IdocProperty("FULLNAME")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper), typeof(TravelReport), typeof(InterestedPerson), typeof(SingleReportRestWrapper))]
        public string FullName { get; set; }

        [Ignore]
        [IdocProperty("C_O_NAME")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper), typeof(TravelReport), typeof(InterestedPerson), typeof(SingleReportRestWrapper))]
        public string CoName { get; set; }

        [Ignore]
        [IdocProperty("HOUSE_NO2")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper), typeof(TravelReport), typeof(InterestedPerson), typeof(SingleReportRestWrapper))]
        public string HouseNr2 { get; set; } 
        /// <summary>
        /// DocNum has no attributes, so it is a plain column, and it is not taken over by the copy
        /// constructor or compared by either equality method.
        /// </summary>
        public string DocNum { get; set; }

        /// <summary>
        /// Id is nullable; the copy constructor sets it to null so that a duplicate never carries
        /// the key of the row it came from.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public int? Id { get; set; }

        [IdocProperty("ANRED")]
        [MaxLength(15)]
        [IdocProperty("salutation", Type = typeof(SingleReport))]
        [IdocProperty("salutation", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("salutation", Type = typeof(InterestedPerson))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public string Salutation { get; set; }

        /// <summary>
        /// The per-type names differ between Name1 and Name2: for ContactPerson, Name1 is NAMEV
        /// while Name2 is NAME1, and for the second and third address wrappers they become
        /// FIRSTNAME and LASTNAME.
        /// </summary>
        [IdocProperty("NAME1")]
        [IdocProperty("name1", Type = typeof(SingleReport))]
        [IdocProperty("name1", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("name1", Type = typeof(InterestedPerson))]
        [IdocProperty("NAME", Type = typeof(RestAddressWrapper))]
        [IdocProperty("NAMEV",Type = typeof(ContactPerson))]
        [IdocProperty("FIRSTNAME", Type = typeof(RestAddress2Wrapper))]
        [IdocProperty("FIRSTNAME", Type = typeof(RestAddress3Wrapper))]
        [MaxLength(35)]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Name1 { get; set; }

        [IdocProperty("NAME2")]
        [IdocProperty("name2", Type = typeof(SingleReport))]
        [IdocProperty("name2", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("name2", Type = typeof(InterestedPerson))]
        [IdocProperty("NAME_2", Type = typeof(RestAddressWrapper))]
        [IdocProperty("NAME1", Type = typeof(ContactPerson))]
        [IdocProperty("LASTNAME", Type = typeof(RestAddress2Wrapper))]
        [IdocProperty("LASTNAME", Type = typeof(RestAddress3Wrapper))]
        [MaxLength(35)]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Name2 { get; set; }

        [IdocProperty("NAME3")]
        [IdocProperty("name3", Type = typeof(SingleReport))]
        [IdocProperty("name3", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("name3", Type = typeof(InterestedPerson))]
        [IdocProperty("NAME_3", Type = typeof(RestAddressWrapper))]
        [MaxLength(35)]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Name3 { get; set; }

        [IdocProperty("NAME4")]
        [IdocProperty("name4", Type = typeof(SingleReport))]
        [IdocProperty("name4", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("name4", Type = typeof(InterestedPerson))]
        [IdocProperty("NAME_4", Type = typeof(RestAddressWrapper))]
        [MaxLength(35)]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string Name4 { get; set; }

        [IdocProperty("sex", Type = typeof(SingleReport))]
        [IdocProperty("sex", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("sex", Type = typeof(InterestedPerson))]
        public string Sex { get; set; }

        /// <summary>
        /// _birthday only ever holds a date without a time part, because the setter truncates it
        /// and the getter truncates again.
        /// </summary>
        private DateTime _birthday;

        /// <summary>
        /// The customer wrapper's GBDAT mapping gives a Format of yyyy-MM-dd and a ParseFormat of
        /// yyyyMMdd, while the report and interested-person mappings give only the Format.
        /// </summary>
        [IdocProperty("GBDAT")]
        [IdocProperty("GBDAT", Type = typeof(CustomerRestWrapper), Format = "yyyy-MM-dd", ParseFormat = "yyyyMMdd")]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        [IdocProperty("birthday", Type = typeof(SingleReport), Format = "yyyy-MM-dd")]
        [IdocProperty("birthday", Type = typeof(InterestedPerson), Format = "yyyy-MM-dd")]
        [IdocProperty("birthday", Type = typeof(SingleReportRestWrapper), Format = "yyyy-MM-dd")]
        public DateTime Birthday
        {
            get => _birthday.Date;
            set
            {
                // A UTC value is first moved to local time so the kept day is the local calendar
                // day; a time late in the UTC day can fall on the next day in a zone ahead of UTC.
                // Local and Unspecified values are taken unchanged.
                _birthday = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _birthday = _birthday.Date;
            }
        }

        [IdocProperty("FAMST")]
        [IdocProperty("family_state", Type = typeof(SingleReport))]
        [IdocProperty("family_state", Type = typeof(SingleReportRestWrapper))]
        [IdocProperty("family_state", Type = typeof(InterestedPerson))]
        [IdocIgnoreProperty(typeof(OrderRestWrapper))]
        public string FamilyState { get; set; }

        /// <summary>
        /// LocationId is the foreign key column through which the ManyToOne relation on Location is
        /// resolved.
        /// </summary>
        [ForeignKey(typeof(Location))]
        public int? LocationId { get; set; }

        /// <summary>
        /// IgnoreDataMember keeps Location out of data-contract serialization, and CascadeDelete on
        /// the relation makes cascading deletes of this address also remove the linked Location.
        /// </summary>
        [IdocProperty(null, true)]
        [IdocProperty(null, true, Type = typeof(RestAddressWrapper))]
        [IdocProperty(null, true, Type = typeof(RestAddress2Wrapper))]
        [IdocProperty(null, true, Type = typeof(RestAddress3Wrapper))]
        [IdocProperty(null, true, Type = typeof(InterestedPerson))]
        [IdocProperty(null, true, Type = typeof(SingleReport))]
        [IdocProperty(null, true, Type = typeof(TravelReport))]
        [IdocProperty(null, true, Type = typeof(SingleReportRestWrapper))]
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeDelete)]
        [IgnoreDataMember]
        public Location Location { get; set; }

        /// <summary>
        /// Cursor, SyncStatus and SyncError are sync bookkeeping and are neither copied by the copy
        /// constructor nor compared for equality.
        /// </summary>
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }

        private string _email;

        /// <summary>
        /// The parameterless constructor lets SQLite and deserializers create instances before
        /// filling properties.
        /// </summary>
        public Address() { }

        /// <summary>
        /// Builds a keyless duplicate: Id is cleared, Location is replaced by a new Location built
        /// from the source's, and the name, contact and personal fields are copied. The
        /// null-conditional reads let a null source leave every string null, and the guard then
        /// keeps Birthday at its default instead of dereferencing null.
        /// </summary>
        public Address([System.Diagnostics.CodeAnalysis.NotNull] Address address)
        {
            Id = null;
            Salutation = address?.Salutation;
            Name1 = address?.Name1;
            Name2 = address?.Name2;
            Name3 = address?.Name3;
            Name4 = address?.Name4;
            Location = new Location(address?.Location);
            Phone = address?.Phone;
            SecondPhone = address?.SecondPhone;
            MobilePhone = address?.MobilePhone;
            Fax = address?.Fax;
            // EMail goes through its setter, so PropertyChanged is raised here too, but no handler
            // can be subscribed yet and nothing is invoked.
            EMail = address?.EMail;
            Sex = address?.Sex;
            FamilyState = address?.FamilyState;
            if (address != null)
            {
                Birthday = address.Birthday;
            }
        }

        #region Equals

        /// <summary>
        /// Value equality over the fields the copy constructor copies, plus Location; Id, DocNum
        /// and the sync fields are ignored. The four phone and fax fields use
        /// CompareStringIgnoringWhitespace, while names, e-mail, sex and family state need exact,
        /// case-sensitive matches. Any argument that is not an Address, including null, gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Address a)) return false;

            return (string.Equals(Salutation, a.Salutation) &&
                    string.Equals(Name1, a.Name1) &&
                    string.Equals(Name2, a.Name2) &&
                    string.Equals(Name3, a.Name3) &&
                    string.Equals(Name4, a.Name4) &&
                    Phone.CompareStringIgnoringWhitespace(a.Phone) &&
                    SecondPhone.CompareStringIgnoringWhitespace(a.SecondPhone) &&
                    MobilePhone.CompareStringIgnoringWhitespace(a.MobilePhone) &&
                    Fax.CompareStringIgnoringWhitespace(a.Fax) &&
                    string.Equals(EMail, a.EMail) &&
                    string.Equals(Sex, a.Sex) &&
                    string.Equals(FamilyState, a.FamilyState) &&
                    DateTime.Equals(Birthday.Date, a.Birthday.Date) &&
                    Equals(Location, a.Location));
        }

        /// <summary>
        /// Same field comparison as Equals but without Location, so two addresses that differ only
        /// in location still match; a null argument returns false.
        /// </summary>
        public bool EqualsMwItem([CanBeNull] Address toCompare)
        {
            return (toCompare != null &&
                    string.Equals(Salutation, toCompare.Salutation) &&
                    string.Equals(Name1, toCompare.Name1) &&
                    string.Equals(Name2, toCompare.Name2) &&
                    string.Equals(Name3, toCompare.Name3) &&
                    string.Equals(Name4, toCompare.Name4) &&
                    Phone.CompareStringIgnoringWhitespace(toCompare.Phone) &&
                    SecondPhone.CompareStringIgnoringWhitespace(toCompare.SecondPhone) &&
                    MobilePhone.CompareStringIgnoringWhitespace(toCompare.MobilePhone) &&
                    Fax.CompareStringIgnoringWhitespace(toCompare.Fax) &&
                    string.Equals(EMail, toCompare.EMail) &&
                    string.Equals(Sex, toCompare.Sex) &&
                    string.Equals(FamilyState, toCompare.FamilyState) &&
                    DateTime.Equals(Birthday.Date, toCompare.Birthday.Date));
        }

        #endregion Equals

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke skips the call when no handler is subscribed.
        /// </summary>
        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public static class CommUsageTypeHelper
    {
        /// <summary>
        /// Upper-cases the input before matching, so the codes are recognised in any letter case;
        /// null, empty, whitespace-only and unrecognised text all give Unkown.
        /// </summary>
        public static CommUsageType CommTypeFromString(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return CommUsageType.Unkown;
            }

            switch (value.ToUpper())
            {
                case "AD_DEFAULT":
                    return CommUsageType.Default;

                case "AD_HOME":
                    return CommUsageType.Home;

                case "AD_NMBDEFA":
                    return CommUsageType.NmbDefault;

                case "AD_MBDEFAU":
                    return CommUsageType.MbDefault;

                default:
                    return CommUsageType.Unkown;
            }
        }

        /// <summary>
        /// Inverse of CommTypeFromString: each known value returns its upper-case code and Unkown
        /// returns null. Any enum value not listed, such as a cast integer, falls out of the switch
        /// and throws ArgumentException.
        /// </summary>
        public static string CommTypeToString(this CommUsageType type)
        {
            switch (type)
            {
                case CommUsageType.Default:
                    return "AD_DEFAULT";

                case CommUsageType.Home:
                    return "AD_HOME";

                case CommUsageType.NmbDefault:
                    return "AD_NMBDEFA";

                case CommUsageType.MbDefault:
                    return "AD_MBDEFAU";

                case CommUsageType.Unkown:
                    return null;
            }

            throw new ArgumentException($"unkown type {type}");
        }
    }
}
