using System;

namespace MisaNor.Core.Models.Reports
{
    /// <summary>
    /// Enum for specify catering type
    /// </summary>
    public enum CateringTypes
    {
        /// <summary>
        /// CateringCosts is the default value of an unset type.
        /// </summary>
        CateringCosts,
        TotalSubtract,
        Breakfast,
        Lunch,
        Dinner,
        Receipt
    }
}
