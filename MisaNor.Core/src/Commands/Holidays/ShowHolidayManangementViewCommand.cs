/*
 * Navigates to the holiday management view, passing a flag that limits the list to open requests;
 * the flag is set beforehand by a chaining call.
 */
using MisaNor.Core.ViewModels.Holidays;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Holidays
{
    public class ShowHolidayManangementViewCommand :
ViewDispatchingCommand
    {
        private bool _onlyOpenRequests;

        public ShowHolidayManangementViewCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }

        /// <summary>
        /// Returns this so the call chains into Execute; the flag stays on the instance for any
        /// later execution.
        /// </summary>
        public ShowHolidayManangementViewCommand OnlyOpenRequests(bool onlyOpenRequests)
        {
            _onlyOpenRequests = onlyOpenRequests;
            return this;
        }

        public override void Execute(object parameter)
        {
            NavigateTo<HolidayManagementViewModel, HolidayManagementViewModel.Parameter>(new HolidayManagementViewModel.Parameter() { OnlyOpenRequests = _onlyOpenRequests });
        }
    }
}
