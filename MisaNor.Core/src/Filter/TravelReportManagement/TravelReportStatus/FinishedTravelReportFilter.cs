/*
 * Two filters divide travel reports by SyncStatus, each returning a new list.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;

namespace MisaNor.Core.Filter.TravelReportManagement.TravelReportStatus
{
    public class FinishedTravelReportFilter : BaseFilter<TravelReport>
    {
        public override string Name => "Abgeschlossene Reiseberichte";

        public override List<TravelReport> Filter(List<TravelReport> travelReportList)
        {
            // Keeps every report whose status is anything other than Ok.
            return travelReportList.Where(item => item.SyncStatus != SynchronizationStatus.Ok).ToList();
        }
    }

    public class OpenTravelReportFilter : BaseFilter<TravelReport>
    {
        public override string Name => "Offene Reiseberichte";

        public override List<TravelReport> Filter(List<TravelReport> travelReportList)
        {
            // Keeps only reports whose status is Ok; together with the other filter, each report
            // lands in exactly one result.
            return travelReportList.Where(item => item.SyncStatus == SynchronizationStatus.Ok).ToList();
        }
    }
}
