/*
 * Narrows a list of monthly report wrappers to those whose TotalKilometres lies within the
 * inclusive range KilometresFrom to KilometresTo, and shows that range as the filter's display
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Wrapper.Reports;

namespace MisaNor.Core.Filter.MonthlyReportManagement.MonthlyKilometres
{
    public class MonthlyKilometresFilter : BaseFilter<MonthlyReportWrapper>
    {
        public int KilometresFrom { get; set; }
        public int KilometresTo { get; set; }

        /// <summary>
        /// Built on each read, so the name always reflects the current bound values.
        /// </summary>
        public override string Name
        {
            get
            {
                return "Kilometer: " + KilometresFrom + " km - " + KilometresTo + " km";
            }
        }

        public MonthlyKilometresFilter()
        {
        }

        public MonthlyKilometresFilter(int from, int to)
        {
            KilometresFrom = from;
            KilometresTo = to;
        }

        public override List<MonthlyReportWrapper> Filter(List<MonthlyReportWrapper> list)
        {
            // Both bounds are inclusive: with 100 and 500, totals of 100 and 500 pass and 501 does
            // not; if KilometresFrom exceeds KilometresTo nothing passes. A new list is returned.
            return list.Where(item => KilometresFrom <= item.TotalKilometres &&
                                                KilometresTo >= item.TotalKilometres).ToList();
        }
    }
}
