using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.ViewModels.Reports;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using System.Collections.Generic;

namespace MisaNor.Core.Wrapper.Reports.Management
{
    /// <summary>
    /// The travel reporting entry template to show at a management travel report view.
    /// </summary>
    public class TravelReportManagementEntry : TravelReportManagementTemplate
    {
        // service to manage the view presentation
        private readonly IMvxViewDispatcher _dispatcher;

        // entry model
        private TravelReport _travelReport;

        #region properties

        /// <summary>
        /// Gets or sets the travel report.
        /// </summary>
        public TravelReport TravelReport
        {
            get => _travelReport;
            set
            {
                _travelReport = value;
                RaisePropertyChanged(() => TravelReport);
            }
        }

        #endregion

        /// <summary>
        /// Initializes the new instance of the <see cref="TravelReportManagementEntry"/>-class.
        /// </summary>
        /// <param name="travelReport">The travel report value.</param>
        public TravelReportManagementEntry(TravelReport travelReport)
        {
            // The dispatcher is resolved from the IoC container, so this needs MvvmCross to be set
            // up first.
            TravelReport = travelReport;
            _dispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
        }


        /// <summary>
        /// Shows the travel report detail view.
        /// </summary>
        public void ShowTravelReportDetailView()
        {
            // Only reports whose sync status is Ok open the detail view; any other status does
            // nothing.
            if (TravelReport.SyncStatus == SynchronizationStatus.Ok)
            {
                // The id is passed as a string under the key "travelReportId", which the receiving
                // view model has to read.
                _dispatcher.ShowViewModel(new MvxViewModelRequest(
                    typeof(TravelReportManagementViewModel),
                    new MvxBundle(new Dictionary<string, string> { { "travelReportId", TravelReport.Id.ToString() } }),
                    null));
            }
        }


        /// <inheritdoc />
        public override bool IsVisible { get; set; }
    }
}
