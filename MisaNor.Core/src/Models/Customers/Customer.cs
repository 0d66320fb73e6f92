/*
 * Defines a customer record that is stored as a row of a SQLite table and serialized through a
 * custom Json.NET converter. It carries its address, conditions, groups, texts and tour
 * allocations as related objects. Each single related object is held twice: a key property that
 * sqlite-net stores as a column, and a navigation property that SQLiteNetExtensions fills from
 * that key. Lists of related objects are OneToMany navigation properties with no key column in
 * this class. Money amounts live in NodaMoney values that the table ignores, while paired decimal
 * properties store only the amount and wrap any incoming amount as euros. Identity depends on Id
 * alone, and the copy constructor builds a clone that gets new single related objects but shares
 * list elements with the source.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Tours;
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Customers;
using Newtonsoft.Json;
using NodaMoney;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Models.Synchronization;
using System.ComponentModel;
using MisaNor.Core.Models.Tree;

namespace MisaNor.Core.Models.Customers
{
    /// <summary>
    /// The Table attribute maps the class to the customers table. JsonConverter makes Json.NET pass
    /// every serialization and deserialization of a Customer through IdocJsonConverter instead of
    /// its default member mapping.
    /// </summary>
    [Table("customers")]
    [Endpoint("customers")]
    [JsonConverter(typeof(IdocJsonConverter))]
    [IdocSendRoot("customer", false, false)]
    [Name("Kunde")]
    public class Customer : ISynchronizable, INotifyPropertyChanged, ICustomerTreeMember
    {
        /// <summary>
        /// Backs Attributes so that its setter can raise PropertyChanged. It stays null until a
        /// list is assigned.
        /// </summary>
        private List<CustomerAttribute> _attributes;
        /// <summary>
        /// Always holds a value with no time of day, because the CreationDate setter truncates
        /// before storing.
        /// </summary>
        private DateTime _creationDate;

        /// <summary>
        /// Leaves every list and related object null. sqlite-net needs a parameterless constructor
        /// to create instances from rows.
        /// </summary>
        public Customer() { }

        /// <summary>
        /// The source's Attributes, ContactPersons, Texts and TourAllocation must not be null,
        /// because new List&lt;T&gt;(null) throws ArgumentNullException. Only the members assigned
        /// here are carried over. Others, for example GroupId, SalesRegionName and the contingent
        /// amounts, keep their defaults in the clone.
        /// </summary>
        public Customer(Customer copy)
        {
            Id = copy.Id;
            DocNum = copy.DocNum;
            Address = new Address(copy.Address);
            TmpId = copy.TmpId;
            MatchCodeFromSap = copy.MatchCodeFromSap;
            // An empty MatchCode falls back to the SAP value. For example, a source with MatchCode
            // "" and MatchCodeFromSap "MUELLER" gives a clone with MatchCode "MUELLER", while a
            // source with MatchCode "ABC" keeps "ABC".
            MatchCode = !string.IsNullOrEmpty(copy.MatchCode) ? copy.MatchCode : MatchCodeFromSap;
            OrderLockId = copy.OrderLockId;
            // Single related objects are rebuilt through their own copy constructors, so editing
            // the clone's OrderLock, PaymentCondition, SubGroup and the others leaves the source's
            // instances untouched.
            OrderLock = new CustomerOrderLock(copy.OrderLock);
            V_Scheck = copy.V_Scheck;
            BillInPackage = copy.BillInPackage;
            LoanCustomerFromInterface = copy.LoanCustomerFromInterface;
            Note = copy.Note;
            LanguageCode = copy.LanguageCode;
            TaxNumber = copy.TaxNumber;
            InternationalLocNr1 = copy.InternationalLocNr1;
            InternationalLocNr2 = copy.InternationalLocNr2;
            InternationalLocNrCheckNr = copy.InternationalLocNrCheckNr;
            UstIdNr = copy.UstIdNr;
            SapLanguageCode = copy.SapLanguageCode;
            Incoterms1 = copy.Incoterms1;
            Incoterms2 = copy.Incoterms2;
            Currency = copy.Currency;
            // Amounts are copied through the decimal properties, so each one is wrapped again by
            // Money.Euro and the clone's Money value is in euros whatever currency the source
            // held.
            BonusTurnoverValue = copy.BonusTurnoverValue;
            PreviousYearBonusTurnoverValue = copy.PreviousYearBonusTurnoverValue;
            BeforeLastBonusTurnoverValue = copy.BeforeLastBonusTurnoverValue;
            BeforeLastTurnoverValue = copy.BeforeLastTurnoverValue;
            BonusPercentage = copy.BonusPercentage;
            BonusPercentagePreviousYear = copy.BonusPercentagePreviousYear;
            BonusPercentageBeforeLast = copy.BonusPercentageBeforeLast;
            PaymentConditionId = copy.PaymentConditionId;
            PaymentCondition = new PaymentCondition(copy.PaymentCondition);
            ShippingConditionId = copy.ShippingConditionId;
            ShippingCondition = new ShippingCondition(copy.ShippingCondition);
            // The list is new but holds the same element objects. Adding or removing entries
            // affects only the clone, but changing an element is visible through both customers.
            // Assigning through the Attributes setter also raises PropertyChanged, which has no
            // subscribers on a fresh instance.
            Attributes = new List<CustomerAttribute>(copy.Attributes);
            ContactPersons  = new List<ContactPerson>(copy.ContactPersons);
            SubGroupId = copy.SubGroupId;
            SubGroup = new CustomerSubGroup(copy.SubGroup);
            DistrictId = copy.DistrictId;
            District = new District(copy.District);
            SalesRegionId = copy.SalesRegionId;
            SalesRegion = new Region(copy.SalesRegion);
            Texts = new List<CustomerTextAllocation>(copy.Texts);
            TourAllocation = new List<TourAllocation>(copy.TourAllocation);
            // Goes through the setter, so the value is normalized again to a local date with no
            // time.
            CreationDate = copy.CreationDate;
            SyncStatus = copy.SyncStatus;
            SyncError = copy.SyncError;
            ChangeReason = copy.ChangeReason;
            BonusGroup = copy.BonusGroup;

        }

        /// <summary>
        /// Two customers are equal when they are the same runtime type and have equal Id strings.
        /// Every other field is ignored, so an edited copy still equals its source.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            // The exact type check means that an instance of a derived class never equals a plain
            // Customer, even with the same Id.
            if (obj.GetType() != GetType()) return false;

            var other = obj as Customer;
            // string.Equals is ordinal and treats two null Ids as equal, so two unsaved customers
            // that both have a null Id compare equal.
            return other != null && string.Equals(other.Id, Id);

        }

        /// <summary>
        /// Consistent with Equals: equal Ids give equal hashes, and a null Id hashes to 0. Changing
        /// Id while the object sits in a HashSet or a dictionary key makes it unreachable there.
        /// </summary>
        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }

        /// <summary>
        /// Dieses dient zum "iterieren" in der Muttermasken-Schnittstelle
        /// </summary>
        [IdocProperty("meta.cursor", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string Cursor { get; set; }

        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public SynchronizationStatus SyncStatus
        {
            get;
            set;
        }

        public string SyncError
        {
            get;
            set;
        }

        [IdocProperty("IDOC.EDI_DC40.DOCNUM", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string DocNum
        {
            get;
            set;
        }

        /// <summary>
        /// Primary key of the customers table, so it must be set before insert, and a second insert
        /// with the same Id fails on the key constraint. SQLite does not enforce the declared
        /// length of 10. Equals and GetHashCode also depend on this value.
        /// </summary>
        [PrimaryKey]
        [MaxLength(10)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [IdocProperty("IDOC.E1KNA1M.KUNNR", false)]
        [IdocProperty("PARTN", false, typeof(RestWrapper.Orders.OrderContactPersonWrapper))]
        [IdocProperty("IDOC.E1KNA1M.KUNNR", false, typeof(CustomerRestWrapper))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        [ForDatabaseView(typeof(CustomerAttributesView))]
        [ForDatabaseView(typeof(CustomerTourAllocationView))]
        [ForDatabaseView(typeof(CustomerShippingView))]
        [ForDatabaseView(typeof(CustomerGroupView))]
        public string Id
        {
            get;
            set;
        }

        public string TmpId
        {
            get;
            set;
        }

        [MaxLength(10)]
        [IdocProperty("IDOC.E1KNA1M.SORTL", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string MatchCodeFromSap
        {
            get;
            set;
        }

        /// <summary>
        /// Kept apart from MatchCodeFromSap. The copy constructor fills it from MatchCodeFromSap
        /// when it is null or empty.
        /// </summary>
        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public string MatchCode
        {
            get;
            set;
        }


        /// <summary>
        /// Foreign key to CustomerOrderLock. HasOrderLock reads only this key, not the loaded
        /// OrderLock object.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.AUFSD", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(CustomerOrderLock))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public string OrderLockId
        {
            get;
            set;
        }

        /// <summary>
        /// Filled only by SQLiteNetExtensions relationship loading from OrderLockId, not by a plain
        /// sqlite-net query. IgnoreDataMember excludes it from data contract serialization.
        /// </summary>
        [IgnoreDataMember]
        [ManyToOne]
        public CustomerOrderLock OrderLock
        {
            get;
            set;
        }

        [Ignore]
        public bool HasOrderLock
        {
            // True for any non-null key, including an empty string, and it does not check that a
            // matching lock row exists.
            get { return OrderLockId != null; }
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNB1M.ZWELS", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string V_Scheck
        {
            get;
            set;
        }

        /// <summary>
        /// Computed and not stored. Contains is an ordinal, case-sensitive search, so "O" anywhere
        /// in the value gives true and "o" gives false.
        /// </summary>
        [Ignore]
        public bool IsV_Scheck => V_Scheck != null && V_Scheck.Contains("O");

        /// <summary>
        /// Also an ordinal search, so a value holding both "O" and "6" makes this property and
        /// IsV_Scheck true at the same time.
        /// </summary>
        [Ignore]
        public bool ValidDirectDebitAuthorisation => V_Scheck != null && V_Scheck.Contains("6");

        public bool BillInPackage
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.KONDA", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public int LoanCustomerFromInterface
        {
            get;
            set;
        }

        /// <summary>
        /// Not stored. It is true only for exactly 51, so 0 (the int default when nothing was set)
        /// and every other number give false.
        /// </summary>
        [Ignore]
        public bool LoanCustomer => LoanCustomerFromInterface == 51;

        [ChangesType(typeof(ExtendedCustomerInfo))]
        public string Note
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a column with a declared limit of 250 characters, which SQLite does not
        /// enforce. It is excluded from data contract serialization.
        /// </summary>
        [IgnoreDataMember]
        [MaxLength(250)]
        public string NoteBonusAgreement
        {
            get;
            set;
        }

        /// <summary>
        /// Declared as one character, while SapLanguageCode below is declared as two. Neither limit
        /// is enforced by SQLite.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.SPRAS", false)]
        [MaxLength(1)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string LanguageCode
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.STCD1", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string TaxNumber
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.BBBNR", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string InternationalLocNr1
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.BBSNR", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string InternationalLocNr2
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.BUBKZ", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string InternationalLocNrCheckNr
        {
            get;
            set;
        }

        /// <summary>
        /// Not stored. String concatenation treats null parts as empty, so "123", null and "4" give
        /// "1234", and all three null give "".
        /// </summary>
        [Ignore]
        public string InternationalLocNr => InternationalLocNr1 + InternationalLocNr2 + InternationalLocNrCheckNr;

        [IdocProperty("IDOC.E1KNA1M.STCEG", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string UstIdNr
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.SPRAS_ISO", false)]
        [MaxLength(2)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string SapLanguageCode
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.INCO1", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string Incoterms1
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.INCO2", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string Incoterms2
        {
            get;
            set;
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.WAERS", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string Currency
        {
            get;
            set;
        }


        /// <summary>
        /// Not a column. The amount is persisted through BonusTurnoverValue, so this value survives
        /// a database round trip only as a euro amount.
        /// </summary>
        [Ignore]
        public Money? BonusTurnover { get; set; }

        /// <summary>
        /// Stored decimal view of BonusTurnover. The getter returns the bare amount or null, and
        /// the setter wraps a value in euros or clears it. The other Money and decimal pairs below
        /// follow the same pattern.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZBONLFJ", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BonusTurnoverValue
        {
            get
            {
                if (BonusTurnover.HasValue)
                {

                    // Only the amount is returned and the currency is dropped, so a Money in
                    // another currency reads back as just its number.
                    return BonusTurnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // Every incoming amount is taken as euros. For example, assigning 1500 makes
                    // BonusTurnover a euro Money with amount 1500.
                    this.BonusTurnover = Money.Euro(value.Value);
                }
                else
                {
                    // Null clears the Money value, so reading the property back gives null rather
                    // than 0.
                    this.BonusTurnover = null;
                }
            }
        }

        [Ignore]
        public Money? PreviousYearBonusTurnover { get; set; }

        /// <summary>
        /// Previous-year counterpart of BonusTurnoverValue, backed by PreviousYearBonusTurnover.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZBONVJA", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? PreviousYearBonusTurnoverValue
        {
            get
            {
                if (PreviousYearBonusTurnover.HasValue)
                {

                    return PreviousYearBonusTurnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.PreviousYearBonusTurnover = Money.Euro(value.Value);
                }
                else
                {
                    this.PreviousYearBonusTurnover = null;
                }
            }
        }

        [Ignore]
        public Money? BeforeLastBonusTurnover { get; set; }

        /// <summary>
        /// Backed by BeforeLastBonusTurnover. The copy constructor copies it through this decimal
        /// property, so the copy is in euros.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZBONVVJ", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BeforeLastBonusTurnoverValue
        {
            get
            {
                if (BeforeLastBonusTurnover.HasValue)
                {

                    return BeforeLastBonusTurnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.BeforeLastBonusTurnover = Money.Euro(value.Value);
                }
                else
                {
                    this.BeforeLastBonusTurnover = null;
                }
            }
        }

        [Ignore]
        public Money? Turnover { get; set; }

        /// <summary>
        /// Backed by Turnover, using the same wrap-as-euro conversion as the bonus turnover pairs.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZUMSLFJ", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? TurnoverValue
        {
            get
            {
                if (Turnover.HasValue)
                {

                    return Turnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.Turnover = Money.Euro(value.Value);
                }
                else
                {
                    this.Turnover = null;
                }
            }
        }

        [Ignore]
        public Money? PreviousYearTurnover { get; set; }

        /// <summary>
        /// Backed by PreviousYearTurnover. A null value clears the Money value, just as in the
        /// other pairs.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZUMSVJA", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? PreviousYearTurnoverValue
        {
            get
            {
                if (PreviousYearTurnover.HasValue)
                {

                    return PreviousYearTurnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.PreviousYearTurnover = Money.Euro(value.Value);
                }
                else
                {
                    this.PreviousYearTurnover = null;
                }
            }
        }

        [Ignore]
        public Money? BeforeLastTurnover { get; set; }

        /// <summary>
        /// Backed by BeforeLastTurnover. The copy constructor reads and writes through this
        /// property.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZUMSVVJ", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BeforeLastTurnoverValue
        {
            get
            {
                if (BeforeLastTurnover.HasValue)
                {

                    return BeforeLastTurnover.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.BeforeLastTurnover = Money.Euro(value.Value);
                }
                else
                {
                    this.BeforeLastTurnover = null;
                }
            }
        }

        [Ignore]
        public Money? ContingentPlus { get; set; }

        /// <summary>
        /// Backed by ContingentPlus. It carries no ForDatabaseView attribute, unlike the turnover
        /// pairs above.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZKONTPL", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public decimal? ContingentPlusValue
        {
            get
            {
                if (ContingentPlus.HasValue)
                {

                    return ContingentPlus.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.ContingentPlus = Money.Euro(value.Value);
                }
                else
                {
                    this.ContingentPlus = null;
                }
            }
        }

        [Ignore]
        public Money? ContingentIs { get; set; }

        /// <summary>
        /// Backed by ContingentIs, and follows the same null and euro rules as ContingentPlusValue.
        /// </summary>
        [IgnoreDataMember]
        [IdocProperty("IDOC.E1KNA1M.ZE1KNA1.ZZKONTIS", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public decimal? ContingentIsValue
        {
            get
            {
                if (ContingentIs.HasValue)
                {

                    return ContingentIs.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.ContingentIs = Money.Euro(value.Value);
                }
                else
                {
                    this.ContingentIs = null;
                }
            }
        }

        [Ignore]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        public Money? BonusSum { get; set; }

        /// <summary>
        /// Stored amount of BonusSum. Both this property and the Money value carry ChangesType, so
        /// a change made through either one is tagged the same way.
        /// </summary>
        [IgnoreDataMember]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BonusSumValue
        {
            get
            {
                if (BonusSum.HasValue)
                {

                    return BonusSum.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.BonusSum = Money.Euro(value.Value);
                }
                else
                {
                    this.BonusSum = null;
                }
            }
        }

        [Ignore]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        public Money? BonusSumPreviousYear { get; set; }

        /// <summary>
        /// Stored amount of BonusSumPreviousYear. A null value clears it.
        /// </summary>
        [IgnoreDataMember]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BonusSumPreviousYearValue
        {
            get
            {
                if (BonusSumPreviousYear.HasValue)
                {

                    return BonusSumPreviousYear.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.BonusSumPreviousYear = Money.Euro(value.Value);
                }
                else
                {
                    this.BonusSumPreviousYear = null;
                }
            }
        }

        [Ignore]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        public Money? BonusSumBeforeLastYear { get; set; }

        /// <summary>
        /// Stored amount of BonusSumBeforeLastYear, converted with the same rules.
        /// </summary>
        [IgnoreDataMember]
        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public decimal? BonusSumBeforeLastYearValue
        {
            get
            {
                if (BonusSumBeforeLastYear.HasValue)
                {

                    return BonusSumBeforeLastYear.Value.Amount;
                }

                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    this.BonusSumBeforeLastYear = Money.Euro(value.Value);
                }
                else
                {
                    this.BonusSumBeforeLastYear = null;
                }
            }
        }

        /// <summary>
        /// Nullable, so a missing percentage stays null and is not read as 0. The copy constructor
        /// copies all three percentages directly, with no conversion.
        /// </summary>
        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public double? BonusPercentage
        {
            get;
            set;
        }

        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public double? BonusPercentagePreviousYear
        {
            get;
            set;
        }

        [ChangesType(typeof(ExtendedCustomerInfo))]
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public double? BonusPercentageBeforeLast
        {
            get;
            set;
        }

        /// <summary>
        /// Foreign key to PaymentCondition. The navigation property below is loaded from it.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.ZTERM", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(PaymentCondition))]
        public string PaymentConditionId
        {
            get;
            set;
        }

        /// <summary>
        /// Loaded from PaymentConditionId by SQLiteNetExtensions. Changing the key alone does not
        /// reload this object.
        /// </summary>
        [IgnoreDataMember]
        [ManyToOne]
        public PaymentCondition PaymentCondition
        {
            get;
            set;
        }

        /// <summary>
        /// Foreign key to ShippingCondition. CashOnDelivery parses this key as a number.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.VSBED", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(ShippingCondition))]
        [ForDatabaseView(typeof(CustomerShippingView))]
        public string ShippingConditionId
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [ManyToOne]
        public ShippingCondition ShippingCondition
        {
            get;
            set;
        }

        /// <summary>
        /// The only property whose setter raises PropertyChanged. Adding or removing items on the
        /// existing list raises nothing, and only assigning a whole new list notifies subscribers.
        /// </summary>
        [IgnoreDataMember]
        [OneToMany]
        public List<CustomerAttribute> Attributes
        {
            set
            {
                _attributes = value;
                OnPropertyChanged("Attributes");
            }
            get { return _attributes; }
        }

        /// <summary>
        /// Foreign key for the one-to-one Address relation. It is nullable so that a customer can
        /// exist without a saved address.
        /// </summary>
        [ChangesType(typeof(Address))]
        [ForeignKey(typeof(Address))]
        public int? AddressId
        {
            get;
            set;
        }

        /// <summary>
        /// Name is built from this object and returns an empty string while it is null.
        /// </summary>
        [IgnoreDataMember]
        [OneToOne]
        [IdocProperty(null, true)]
        [IdocProperty("IDOC.E1KNA1M", true, typeof(CustomerRestWrapper))]
        [ChangesType(typeof(Address))]
        public Address Address
        {
            set;
            get;
        }

        /// <summary>
        /// Loaded as a one-to-many relation. The copy constructor shares these contact objects
        /// between the source and the clone.
        /// </summary>
        [IgnoreDataMember]
        [OneToMany]
        [IdocProperty("IDOC.E1KNA1M.E1KNVKM", true)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public List<ContactPerson> ContactPersons
        {
            set;
            get;
        }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.KVGR1", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(CustomerSubGroup))]
        public string SubGroupId
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [ManyToOne]
        public CustomerSubGroup SubGroup { set; get; }

        /// <summary>
        /// Kept separate from SubGroupId, with its own CustomerGroup navigation property.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.KDGRP", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(CustomerGroup))]
        [ForDatabaseView(typeof(CustomerGroupView))]
        public string GroupId
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [ManyToOne]
        public CustomerGroup Group { set; get; }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.BZIRK", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(District))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public string DistrictId
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [ManyToOne]
        public District District { set; get; }

        /// <summary>
        /// Foreign key to Region. SalesRegionName below is a separate stored string, so changing
        /// this key does not update the name.
        /// </summary>
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.VKGRP", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        [ForeignKey(typeof(Region))]
        public string SalesRegionId
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [ManyToOne]
        public Region SalesRegion { set; get; }

        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.VKBUR", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string SalesRegionName
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [OneToMany]
        public List<CustomerTextAllocation> Texts
        {
            get;
            set;
        }

        [IgnoreDataMember]
        [OneToMany]
        public List<TourAllocation> TourAllocation
        {
            get;
            set;
        }

        /// <summary>
        /// Raised only by the Attributes setter. No other property of this class notifies.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Any exception thrown by a subscriber is caught and discarded, so a failing handler never
        /// aborts the Attributes setter that called this method.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            try
            {
                // Copying the delegate to a local first means that a subscriber removed between
                // the null check and the call cannot cause a NullReferenceException.
                System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                }
            }
            catch
            {

            }



        }

        /// <summary>
        /// Always exposes a date with the time set to midnight. Values are normalized on the way
        /// in, and the getter truncates again.
        /// </summary>
        [IdocProperty("IDOC.EDI_DC40.CREDAT", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public DateTime CreationDate
        {
            get
            {
                // _creationDate is already truncated by the setter, so this call keeps the
                // getter's result at midnight in every case.
                return _creationDate.Date;
            }
            set
            {
                // A UTC value is converted to local time before truncation, which can move it to
                // another day. For example, 23:30 UTC in a zone one hour ahead becomes 00:30 on
                // the next local day. Values of Local or Unspecified kind are kept unchanged.
                _creationDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                // Drops the time of day, so 14:45 and 08:00 on the same day store the same value.
                _creationDate = _creationDate.Date;
            }
        }


        /// <summary>
        /// Marked Ignore, so it is not a column and is lost when the customer is reloaded from the
        /// database.
        /// </summary>
        [Ignore]
        [IdocProperty("customer.change_type", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string ChangeType { set; get; }


        /// <summary>
        /// Also not a column, so it exists only on the in-memory instance.
        /// </summary>
        [Ignore]
        [IdocProperty("customer.customer_number", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string MwCustomerNumber { set; get; }

        /// <summary>
        /// Stored as a column, unlike ChangeType, and copied by the copy constructor.
        /// OptionalChangeReasonText below is stored but not copied.
        /// </summary>
        [IdocProperty("customer.reason", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string ChangeReason { set; get; }

        [IdocProperty("customer.opt_reason", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string OptionalChangeReasonText { set; get; }

        /// <summary>
        /// One-to-many relation loaded by SQLiteNetExtensions. It is excluded from data contract
        /// serialization.
        /// </summary>
        [IgnoreDataMember]
        [OneToMany]
        public List<Models.Articles.ArticleSalesStatistic> ArticleSalesStatistics { get; set; }

        [ForDatabaseView(typeof(CustomerManagementDbView))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public bool HideInManagementView
        {
            get;
            set;
        }

        /// <summary>
        /// sqlite-net stores enum values as integers by default, so renumbering CustomerDeleteFlag
        /// would change the meaning of rows already saved.
        /// </summary>
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        [ForDatabaseView(typeof(CustomerAddressView))]
        public CustomerDeleteFlag IsDeleted
        {
            get;
            set;
        }

        [ForDatabaseView(typeof(CustomerManagementDbView))]
        [IdocProperty("IDOC.E1KNA1M.E1KNVVM.KVGR2", false)]
        [IdocIgnoreProperty(typeof(RestWrapper.Orders.OrderRestWrapper))]
        public string BonusGroup { set; get; }

        /// <summary>
        /// Turns a null BonusGroup into an empty string. For example, null and "" both give "", and
        /// "B1" gives "B1".
        /// </summary>
        [Ignore]
        public string BonusGroupValue => !string.IsNullOrEmpty(BonusGroup) ? BonusGroup : string.Empty;

        /// <summary>
        /// Interpolation writes null parts as empty text, so Name1 "Meyer" with a null Name2 gives
        /// "Meyer " with a trailing space. A missing Address gives "".
        /// </summary>
        [Ignore]
        public string Name =>  Address != null ? $"{Address.Name1} {Address.Name2}" : string.Empty;

        [Ignore]
        public bool CashOnDelivery
        {
            get
            {
                int shippingCondition;
                // Any key that does not parse as an integer, including null, gives false. Parsing
                // allows surrounding whitespace and leading zeros, so "41", " 42" and "041" all
                // give true, while "43" gives false.
                return int.TryParse(ShippingConditionId, out shippingCondition) && (shippingCondition == 41 || shippingCondition == 42);
            }
        }

    }
}
