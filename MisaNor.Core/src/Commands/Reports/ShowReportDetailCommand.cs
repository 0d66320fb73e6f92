/*
 * Opens the edit view that matches a single report's concrete type, passing the report's id and,
 * if ForTravelReport was called, the id of the travel report it belongs to.
 */
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using Prinonor.Common;
using MisaNor.Core.Models.Reports;

namespace MisaNor.Core.Commands.Reports
{
    public class ShowReportDetailCommand : ViewDispatchingCommand<SingleReportWrapper>
    {
        private TravelReport _travelReport;

        public ShowReportDetailCommand ForTravelReport(TravelReport travelReport)
        {
            _travelReport = travelReport;
            return this;
        }

        public override void Execute(SingleReportWrapper reportWrapper)
        {
            var report = reportWrapper?.Report;
            // Fails when either the wrapper or its Report is null, because the null-conditional
            // above turns both cases into a null report.
            Prinonor.Common.SimpleContracts.RequiresNotNull(report, nameof(report));


            if(report is CustomerContactReport)
            {
                var customerContactReport = report as CustomerContactReport;

                // Only the customer contact view also gets the customer id. A missing travel
                // report or report id is sent as -1: with no travel report set and report.Id 7,
                // ReportId is -1 and SingleReportId is 7.
                NavigateTo<NewCustomerContactReportViewModel, NewCustomerContactReportViewModel.Parameter>(new NewCustomerContactReportViewModel.Parameter()
                {
                    CustomerId = customerContactReport.CustomerId,
                    ReportId = _travelReport?.Id ?? -1,
                    SingleReportId = report.Id ?? -1
                });
            }
            if (report is InterestReport)
            {
                NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(new NewInterestReportViewModel.Parameter()
                {
                    ReportId = _travelReport?.Id ?? -1,
                    SingleReportId = report.Id ?? -1
                });
            }
            if(report is InternalContactReport)
            {
                NavigateTo<NewInternalContactReportViewModel, NewInternalContactReportViewModel.Parameter>(new NewInternalContactReportViewModel.Parameter()
                {
                    ReportId = _travelReport?.Id ?? -1,
                    SingleReportId = report.Id ?? -1
                });
            }
        }
    }
}
