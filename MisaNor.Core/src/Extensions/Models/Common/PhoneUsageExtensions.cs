/*
 * Reads and writes phone numbers held in a list of address allocations, using a second list of use
 * allocations to pick the entry. First and mobile entries are found through the consnumber of the
 * first use allocation of type Default or MbDefault. The second entry is the first address
 * allocation whose consnumber no use allocation references. Setters change the matched entry in
 * place and return the same list, which stays unchanged when nothing matches. NextConsnumber
 * derives a new three-digit key from both lists together.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Common;

namespace MisaNor.Core.Extensions.Models.Common
{
    public static class PhoneUsageExtensions
    {
        public static string FirstPhoneNumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            return addressAllocations.PhonenumberForCommType(useAllocations, CommUsageType.Default);
        }

        public static string SecondPhoneNumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            // A null for either list means no number rather than an exception.
            if (useAllocations == null || addressAllocations == null)
            {
                return null;
            }
            // The second phone is the first address entry that no use allocation references. For
            // example, address consnumbers 001 and 002 with a use only on 001 give the telephone
            // of 002.
            var useConsnumbers = useAllocations.Select(item => item.Consnumber).ToList();
            return addressAllocations.FirstOrDefault(item => !useConsnumbers.Contains(item.Consnumber))?.Telephone;
        }

        public static string MobilePhoneNumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            return addressAllocations.PhonenumberForCommType(useAllocations, CommUsageType.MbDefault);     
        }

        public static List<PhoneAddressAllocation> SetFirstPhonenumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, string phoneNumber)
        {
            return SetPhonenumberForCommType(addressAllocations, useAllocations, phoneNumber, CommUsageType.Default);
        }

        public static List<PhoneAddressAllocation> SetSecondPhonenumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, string phoneNumber)
        {
            // The found entry is changed in place, and the returned list is the same instance that
            // was passed in.
            var phoneAddressAllocationSecond = PhoneAddressAllocationForSecondPhone(addressAllocations, useAllocations);
            if (phoneAddressAllocationSecond == null)
            {
                return addressAllocations;
            }
            phoneAddressAllocationSecond.Telephone = phoneNumber;
            return addressAllocations;
        }

        public static List<PhoneAddressAllocation> SetMobilePhonenumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, string phoneNumber)
        {
            return SetPhonenumberForCommType(addressAllocations, useAllocations, phoneNumber, CommUsageType.MbDefault);
        }

        public static PhoneAddressAllocation PhoneAddressAllocationForFirstPhone(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            return addressAllocations.PhoneAddressAllocationForCommType(useAllocations, CommUsageType.Default);
        }
        
        public static PhoneAddressAllocation PhoneAddressAllocationForSecondPhone(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            if (useAllocations == null || addressAllocations == null)
            {
                return null;
            }
            var useConsnumbers = useAllocations.Select(item => item.Consnumber).ToList();
            return addressAllocations.FirstOrDefault(item => !useConsnumbers.Contains(item.Consnumber));
        }
        
        public static PhoneAddressAllocation PhoneAddressAllocationForMobilePhone(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            return addressAllocations.PhoneAddressAllocationForCommType(useAllocations, CommUsageType.MbDefault);
        }

        public static string NextConsnumber(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations)
        {
            var consnumbersPhoneAddress = addressAllocations?.Select(item => item.Consnumber).ToList();
            var consnumbersPhoneUse = useAllocations?.Select(item => item.Consnumber);

            var consnumbers = new List<string>();
            if (consnumbersPhoneAddress != null)
            {
                consnumbers.AddRange(consnumbersPhoneAddress);
            }

            if (consnumbersPhoneUse != null)
            {
                consnumbers.AddRange(consnumbersPhoneUse);
            }
            // Keys from both lists are merged and de-duplicated, then sorted as strings. The last
            // key is the highest number only when all keys have the same width, since "9" sorts
            // after "010".
            consnumbers = consnumbers.Distinct().OrderBy(item => item).ToList();
            var lastCons = consnumbers.LastOrDefault();
            var currentNumber = 000;
            var nextConsnumber = "001";
            // Only the last key is parsed, so "002" becomes 3 and is padded to "003". An empty
            // list or a non-numeric last key keeps the "001" default. From 999 on the result has
            // four or more digits, because PadLeft never shortens a string.
            if (int.TryParse(lastCons, out currentNumber))
            {
                currentNumber++;
                nextConsnumber = currentNumber.ToString().PadLeft(3, '0');
            }
            return nextConsnumber;
        }

        private static PhoneAddressAllocation PhoneAddressAllocationForCommType(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, CommUsageType type)
        {
            if (useAllocations == null || addressAllocations == null)
            {
                return null;
            }
            // Only the first use allocation of the requested type counts. A missing or blank
            // consnumber yields null instead of matching address entries with empty keys.
            var consnumber = useAllocations.FirstOrDefault(item => item.Type == type)?.Consnumber;
            if (string.IsNullOrWhiteSpace(consnumber))
            {
                return null;
            }
            return addressAllocations.FirstOrDefault(item => item.Consnumber == consnumber);     
        }

        private static List<PhoneAddressAllocation> SetPhonenumberForCommType(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, string phoneNumber, CommUsageType type)
        {
            // When no entry matches, the list comes back unchanged, so the caller cannot tell
            // whether the number was stored.
            var phoneAddressAllocationForCommType = PhoneAddressAllocationForCommType(addressAllocations, useAllocations, type);
            if (phoneAddressAllocationForCommType == null)
            {
                return addressAllocations;
            }
            phoneAddressAllocationForCommType.Telephone = phoneNumber;
            return addressAllocations;  
        }

        private static string PhonenumberForCommType(this List<PhoneAddressAllocation> addressAllocations, List<PhoneUseAllocation> useAllocations, CommUsageType type)
        {
            return PhoneAddressAllocationForCommType(addressAllocations, useAllocations, type)?.Telephone;
        }
    }
}
