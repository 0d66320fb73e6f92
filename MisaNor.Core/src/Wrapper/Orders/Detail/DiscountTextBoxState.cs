/*
 * Enumerates the four states a discount text box can be in.
 */
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Wrapper.Orders.Detail
{
    public enum DiscountTextBoxState
    {
        Enabled,
        Manually,
        Calculated,
        Locked
    }
}
