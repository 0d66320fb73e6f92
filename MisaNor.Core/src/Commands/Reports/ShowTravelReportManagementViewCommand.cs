/*
 * Opens the travel report management view; the command parameter is ignored and no navigation
 * parameter is passed.
 */
using MisaNor.Core.ViewModels.Reports;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Reports
{
    public class ShowTravelReportManagementViewCommand : ViewDispatchingCommand
    {
        public ShowTravelReportManagementViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }


        public override void Execute(object parameter)
        {
            ShowViewModel<TravelReportManagementViewModel>();
        }
    }
}
