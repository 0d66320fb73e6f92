/*
 * Stores one phone number of an address as a row, copies its fields from a TeleAddressWrapper, and
 * keys it by address id plus position.
 */
using MisaNor.Core.RestWrapper.Common;
using SQLite;

namespace MisaNor.Core.Models.Common
{
    [Table("phone_address_allocations")]
    public class PhoneAddressAllocation
    {
        [PrimaryKey]
        public string Id
        {
            // The key is always rebuilt from AddressId and Index: 12 and 0 give "12_0", and a null
            // AddressId gives "_0". Assigned values are dropped.
            get => $"{AddressId}_{Index}";
            set { }
        }
        public int? AddressId { get; set; }
        public int Index { get; set; }
        public string Consnumber { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string Extension { get; set; }
        public string R3User { get; set; }
        public PhoneAddressAllocation()
        {
        }

        public PhoneAddressAllocation(Address address, TeleAddressWrapper teleAddressWrapper, int index)
        {
            AddressId = address.Id;

            Country = teleAddressWrapper.Country;
            Telephone = teleAddressWrapper.Telephone;
            Extension = teleAddressWrapper.Extension;
            R3User = teleAddressWrapper.R3;
            Consnumber = teleAddressWrapper.Consnumber;
            Index = index;
        }


    }
}
