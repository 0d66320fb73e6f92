/*
 * Lists the states a customer can have: Unkown, A, B, Bplus and C.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Customers
{
    public enum CustomerState
    {
        Unkown,
        A,
        B,
        Bplus,
        C
    }
}
