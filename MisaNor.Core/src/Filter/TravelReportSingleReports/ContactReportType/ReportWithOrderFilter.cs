/*
 * Splits single-report wrappers by whether the wrapped report is a CustomerContactReport with an
 * Order. One filter keeps those whose Order is null, plus reports of every other type. The other
 * keeps only CustomerContactReports with a non-null Order, so each wrapper lands in exactly one
 * result. The exact-type check makes subclasses count as other types.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;

namespace MisaNor.Core.Filter.TravelReportSingleReports.ContactReportType
{
    public class ReportWithOrderFilter : BaseFilter<SingleReportWrapper>
    {
        public override string Name => "Berichte mit Auftrag";

        public override List<SingleReportWrapper> Filter(List<SingleReportWrapper> list)
        {
            var reportList = new List<SingleReportWrapper>();

            foreach (var singleReport in list)
            {
                // GetType equality matches only the exact type, not derived ones.
                if (singleReport.Report.GetType() == typeof(CustomerContactReport))
                {
                    if ((singleReport.Report as CustomerContactReport).Order == null)
                    {
                        reportList.Add(singleReport);
                    }
                }
                else
                {
                    // Reports of any other type are kept unconditionally.
                    reportList.Add(singleReport);
                }
            }

            return reportList;
        }
    }

    public class ReportWithoutOrderFilter : BaseFilter<SingleReportWrapper>
    {
        public override string Name => "Berichte ohne Auftrag";

        public override List<SingleReportWrapper> Filter(List<SingleReportWrapper> list)
        {
            // The type check runs first, so the cast in the second Where always succeeds.
            return list.Where(wrapper => wrapper.Report.GetType() == typeof(CustomerContactReport))
                                 .Where(wrapper => (wrapper.Report as CustomerContactReport).Order != null)
                                 .ToList();
        }
    }
}
