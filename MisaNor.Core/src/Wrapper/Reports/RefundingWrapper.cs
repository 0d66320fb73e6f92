using MisaNor.Core.Models.Reports;
using MvvmCross.ViewModels;
using NodaMoney;
using System.Collections.Generic;

namespace MisaNor.Core.Wrapper.Reports
{
    #region using directives
    #endregion

    /// <summary>
    /// The wrapper that stores all reporting items
    /// for refunding the costs.
    /// </summary>
    public class RefundingWrapper
    {
        #region properties
        /// <summary>
        /// Gets or sets all <see cref="RefundingItem"/>s separated post and phone only.
        /// </summary>
        public List<RefundingItem> Values { get; set; }

        /// <summary>
        /// Gets or sets the total value from <see cref="CateringCosts"/> and appended <see cref="Values"/>.
        /// </summary>
        public Money TotalRefunding { get; set; }

        /// <summary>
        /// Gets or sets the total values from all <see cref="Receipt"/>s for <see cref="Receipt.CateringType"/>.
        /// </summary>
        public Money CateringCosts { get; set; }
        #endregion

        /// <summary>
        /// Initializes the new instance of the <see cref="RefundingWrapper"/>-class.
        /// </summary>
        public RefundingWrapper()
        {
            // The list starts empty so callers can add items without a null check; the Money
            // totals stay at their default until set.
            Values = new List<RefundingItem>();
        }

    }
}
