/*
 * Extension that maps a customer attribute's value string to a CustomerState.
 */
namespace MisaNor.Core.Models.Customers
{
    public static class CustomerStateHelper
    {
        public static CustomerState AttributeToState(this CustomerAttribute value)
        {
            if (value == null) return CustomerState.Unkown;
            // Matching is exact and case-sensitive: "A", "B", "B+" and "C" map to their states. A
            // null value, "b" or anything else yields Unkown, as does a null attribute.
            switch (value.Value)
            {
                case "A":
                    return CustomerState.A;
                case "B":
                    return CustomerState.B;
                case "B+":
                    return CustomerState.Bplus;
                case "C":
                    return CustomerState.C;
                default:
                    return CustomerState.Unkown;
            }
        }
    }
}
