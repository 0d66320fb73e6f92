/*
 * Picks the first of two free types that is not None, and falls back to None when both are None.
 */
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Extensions.Models.Orders
{
    public static class FreeTypeExtensions
    {
        public static FreeType GetFreeType(this FreeType first, FreeType second)
        {
            if (first != FreeType.None)
            {
                return first;
            }
            if (second != FreeType.None)
            {
                return second;
            }
            return first;
        }
    }
}
