/*
 * Models a postal address with coordinates, stored in the locations table. Field attributes give
 * each address part a column length and the external names it is mapped under for each wrapper or
 * report type, and they mark which fields belong to CustomerManagementDbView. The copy constructor
 * and both equality methods work over the same address fields. Equals also compares coordinates,
 * while EqualsMwItem ignores them.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.DatabaseViews.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.RestWrapper.Common;
using MisaNor.Core.RestWrapper.Orders;
using MisaNor.Core.RestWrapper.Reports;
using SQLite;

namespace MisaNor.Core.Models.Common
{
    [Table("locations")]
    public class Location
    {
        [PrimaryKey, AutoIncrement, ForDatabaseView(typeof(CustomerManagementDbView))]
        public int? Id { get; set; }

        /// <summary>
        /// The untyped IdocProperty comes first. Each later one pairs a name with one type, so the
        /// same field is listed under several names.
        /// </summary>
        [IdocProperty("STRAS"),
         IdocProperty("STREET", false, typeof(RestAddressWrapper)),
         IdocProperty("STREET", false, typeof(RestAddress2Wrapper)),
         IdocProperty("street", false, typeof(InterestedPerson)),
         IdocProperty("street", false, typeof(SingleReport)),
         IdocProperty("street", false, typeof(TravelReport)),
         IdocProperty("street", false, typeof(SingleReportRestWrapper)),
         ForDatabaseView(typeof(CustomerManagementDbView)), MaxLength(35)]
        public string Street { get; set; }

        [IdocProperty("HOUSE_NO"),
         IdocProperty("HAUSN", false, typeof(OrderRestWrapper)),
         IdocProperty("house_no", false, typeof(SingleReport)),
         IdocProperty("house_no", false, typeof(TravelReport)),
         IdocProperty("house_no", false, typeof(SingleReportRestWrapper)),
         IdocProperty("house_no", false, typeof(InterestedPerson)),
         ForDatabaseView(typeof(CustomerManagementDbView)),
         MaxLength(6)]
        public string Number { get; set; }

        [IdocProperty("PSTLZ"),
         IdocProperty("POSTL_COD1", false, typeof(RestAddressWrapper)),
         IdocProperty("POSTL_COD1", false, typeof(RestAddress2Wrapper)),
         IdocProperty("zipcode", false, typeof(SingleReport)),
         IdocProperty("zipcode", false, typeof(SingleReportRestWrapper)),
         IdocProperty("zipcode", false, typeof(TravelReport)),
         IdocProperty("zipcode", false, typeof(InterestedPerson)),
         ForDatabaseView(typeof(CustomerManagementDbView)), MaxLength(9)]
        public string PostalCode { get; set; }

        [IdocProperty("ORT01"),
         IdocProperty("CITY", false, typeof(RestAddressWrapper)),
         IdocProperty("CITY", false, typeof(RestAddress2Wrapper)),
         IdocProperty("city", false, typeof(InterestedPerson)),
         IdocProperty("city", false, typeof(SingleReport)),
         IdocProperty("city", false, typeof(TravelReport)),
         IdocProperty("city", false, typeof(SingleReportRestWrapper)),
         ForDatabaseView(typeof(CustomerManagementDbView)), MaxLength(35)]
        public string City { get; set; }

        /// <summary>
        /// IdocIgnoreProperty lists the four types that get names for Street and City but none for
        /// this field.
        /// </summary>
        [IdocProperty("PFACH"),
         IdocIgnoreProperty(new[] { typeof(InterestedPerson),
             typeof(SingleReport),
             typeof(SingleReportRestWrapper),
             typeof(TravelReport) }), MaxLength(35)]
        public string PoBox { get; set; }

        [IdocProperty("PSTL2"),
         IdocProperty("STRAS", false, typeof(RestAddressWrapper)),
         IdocIgnoreProperty(new[] { typeof(InterestedPerson),
             typeof(SingleReport),
             typeof(SingleReportRestWrapper),
             typeof(TravelReport) }),
         MaxLength(9)]
        public string PoboxPostalCode { get; set; }

        [IdocProperty("LAND1"),
         IdocProperty("COUNTRYISO", false, typeof(RestAddressWrapper)),
         IdocProperty("LANGUCPISO", false, typeof(RestAddress3Wrapper)),
         IdocIgnoreProperty(new[] { typeof(InterestedPerson),
             typeof(SingleReport),
             typeof(SingleReportRestWrapper),
             typeof(TravelReport) }),
         MaxLength(3)]
        public string CountryCode { get; set; }

        /// <summary>
        /// Ignored by SQLite, so it is not stored, and the copy constructor does not carry it over.
        /// </summary>
        [Ignore]
        public CustomerState? CustomerState { get; set; }

        [Ignore]
        public string StreetWithNumber
        {
            // Joins the two parts with one space: Street "Main" and Number "5" give "Main 5". A
            // null Number gives "Main " with a trailing space.
            get => Street + " " + Number;
            // Assignments are dropped, so the value always follows Street and Number.
            set {}
        }

        /// <summary>
        /// Latitude, Longitude and LocationCalculated have no IdocProperty names and appear only in
        /// the view mapping.
        /// </summary>
        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public double Latitude { get; set; }

        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public double Longitude { get; set; }

        [ForDatabaseView(typeof(CustomerManagementDbView))]
        public bool LocationCalculated { get; set; }


        public Location()
        {
        }

        /// <summary>
        /// Copies the address parts and coordinates. LocationCalculated, CustomerState and Id are
        /// not copied, so they start at false, null and null. A null loc throws.
        /// </summary>
        public Location(Location loc)
        {
            Street = loc.Street;
            PostalCode = loc.PostalCode;
            City = loc.City;
            Number = loc.Number;
            PoBox = loc.PoBox;
            PoboxPostalCode = loc.PoboxPostalCode;
            CountryCode = loc.CountryCode;
            Latitude = loc.Latitude;
            Longitude = loc.Longitude;
        }


        public override bool Equals(object obj)
        {
            // Any object that is not a Location, including null, counts as unequal.
            if (!(obj is Location l))
            {
                return false;
            }

            // Strings compare by ordinal value, and null equals null. A difference below
            // Double.Epsilon can only be zero, so coordinates must match exactly: 48.1 against
            // 48.1000001 is unequal, and NaN never matches.
            return
                string.Equals(Street, l.Street) 
                && string.Equals(PostalCode, l.PostalCode) 
                && string.Equals(City, l.City) 
                && string.Equals(PoBox, l.PoBox) 
                && string.Equals(PoboxPostalCode, l.PoboxPostalCode) 
                && string.Equals(CountryCode, l.CountryCode) 
                && string.Equals(Number, l.Number) 
                && Math.Abs(Latitude - l.Latitude) < Double.Epsilon
                && Math.Abs(Longitude - l.Longitude) < Double.Epsilon;
        }


        /// <summary>
        /// Makes the same address comparison as Equals but leaves out coordinates, so records that
        /// differ only in Latitude or Longitude count as equal here. A null argument gives false.
        /// </summary>
        public bool EqualsMwItem(Location location)
        {
            if (location == null) return false;

            return
                string.Equals(Street, location.Street)
                && string.Equals(PostalCode, location.PostalCode)
                && string.Equals(City, location.City)
                && string.Equals(PoBox, location.PoBox)
                && string.Equals(PoboxPostalCode, location.PoboxPostalCode)
                && string.Equals(CountryCode, location.CountryCode)
                && string.Equals(Number, location.Number);
        }
    }
}
