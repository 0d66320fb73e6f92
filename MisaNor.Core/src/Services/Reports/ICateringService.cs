/*
 * Declares catering calculations in NodaMoney amounts. GetAdditionalMealAllowance returns a Money
 * value, which GetTotalRefunding takes back as input along with the same options. Catering
 * conditions are loaded for a given date.
 */
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;
using NodaMoney;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Reports
{
    public interface ICateringService
    {
        Money GetAdditionalMealAllowance(CateringOptions options);
        RefundingWrapper GetTotalRefunding(CateringOptions options, Money additionalMealAllowance);
        Task<CateringConditions> GetCateringConditions(DateTime date, CancellationToken cancellationToken = default(CancellationToken));
    }
}
