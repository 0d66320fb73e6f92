/*
 * Two filters select single-report wrappers by the exact runtime type of Report. They use GetType
 * equality, so derived types never match. Each returns a new list.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;

namespace MisaNor.Core.Filter.TravelReportSingleReports.ReportType
{
    public class InterestReportFilter : BaseFilter<SingleReportWrapper>
    {
        public override string Name => "Interessentenberichte";

        public override List<SingleReportWrapper> Filter(List<SingleReportWrapper> list)
        {
            // Keeps InternalContactReport and CustomerContactReport instances.
            return list.Where(item => item.Report.GetType() == typeof(InternalContactReport) ||
                                                item.Report.GetType() == typeof(CustomerContactReport)).ToList();
        }
    }

    public class InternalContactReportFilter : BaseFilter<SingleReportWrapper>
    {
        public override string Name => "Interne Kontaktberichte";

        public override List<SingleReportWrapper> Filter(List<SingleReportWrapper> list)
        {
            // Keeps CustomerContactReport and InterestReport instances, so a CustomerContactReport
            // passes both filters.
            return list.Where(item => item.Report.GetType() == typeof(CustomerContactReport) ||
                                                item.Report.GetType() == typeof(InterestReport)).ToList();
        }
    }
}
