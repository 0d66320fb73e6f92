/*
 * Stores one usage entry of an address phone, copied from a PhoneUsage and keyed by address id and
 * index, as in PhoneAddressAllocation.
 */
using MisaNor.Core.RestWrapper.Common;
using SQLite;

namespace MisaNor.Core.Models.Common
{
    [Table("phone_use_allocations")]
    public class PhoneUseAllocation
    {
        [PrimaryKey]
        public string Id
        {
            // Follows the same "AddressId_Index" key rule, and the setter drops any assigned
            // value.
            get => $"{AddressId}_{Index}";
            set { }
        }
        public int? AddressId { get; set; }
        public int Index { get; set; }
        public string CommType { get; set; }
        /// <summary>
        /// Derived on each read from CommUsage through CommUsageTypeHelper, with no stored value of
        /// its own.
        /// </summary>
        public CommUsageType Type => CommUsageTypeHelper.CommTypeFromString(CommUsage);
        public string Consnumber { get; set; }
        public string CommUsage { get; set; }

        public PhoneUseAllocation()
        {
        }

        public PhoneUseAllocation(Address address, PhoneUsage phoneUsage, int index)
        {
            AddressId = address.Id;

            CommType = phoneUsage.CommType;
            Consnumber = phoneUsage.Consnumber;
            CommUsage = phoneUsage.CommUsage;
            Index = index;
        }
    }
}
