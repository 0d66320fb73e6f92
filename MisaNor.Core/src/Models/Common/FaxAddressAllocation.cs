/*
 * Stores one fax entry of an address as a row in fax_address_allocations, copied from a
 * TeleFaxAddressWrapper together with its position index.
 */
using System;
using MisaNor.Core.RestWrapper.Common;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Common
{
    [Table("fax_address_allocations")]
    public class FaxAddressAllocation
    {
        [PrimaryKey]
        public string Id
        {
            // The key is derived from AddressId and Index, so 12 and 0 give "12_0"; the empty
            // setter lets the column be assigned without effect.
            get => $"{AddressId}_{Index}";
            set { }
        }

        public int? AddressId { get; set; }
        public int Index { get; set; }
        public string Consnumber { get; set; }

        public string Country { get; set; }
        public string Fax { get; set; }
        public string Extension { get; set; }

        public FaxAddressAllocation()
        { }

        public FaxAddressAllocation(Address address, TeleFaxAddressWrapper teleAddressWrapper, int index)
        {
            AddressId = address.Id;
            Country = teleAddressWrapper.Country;
            Fax = teleAddressWrapper.Fax;
            Extension = teleAddressWrapper.Extension;
            Consnumber = teleAddressWrapper.Consnumber;
            Index = index;
        }
    }
}
