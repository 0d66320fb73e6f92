/*
 * Keeps the single-report wrappers whose Report is an InternalContactReport or an InterestReport.
 */
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Wrapper.Reports;
using System.Collections.Generic;
using System.Linq;
namespace MisaNor.Core.Filter.TravelReportSingleReports.ReportType
{
    public class CustomerContactReportFilter : BaseFilter<SingleReportWrapper>
    {
        public override string Name => "Kundenkontaktberichte";

        public override List<SingleReportWrapper> Filter(List<SingleReportWrapper> list)
        {
            // GetType equality matches these exact types only, not subclasses.
            return list.Where(item => item.Report.GetType() == typeof(InternalContactReport) ||
                              item.Report.GetType() == typeof(InterestReport)).ToList();
        }
    }
}
