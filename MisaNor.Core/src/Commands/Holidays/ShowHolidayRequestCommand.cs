/*
 * Navigates to the detail view of a single holiday request, taking the request's id as the command
 * parameter and handing it on unchanged as the view model's Id.
 */
using MisaNor.Core.ViewModels.Holidays;
using Prinonor.Common.MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;

namespace MisaNor.Core.Commands.Holidays
{
    public class ShowHolidayRequestCommand : ViewDispatchingCommand<string>
    {
        public ShowHolidayRequestCommand(IMvxViewDispatcher viewDispatcher) : base(viewDispatcher)
        {
        }


        public override void Execute(string parameter)
        {
            NavigateTo<HolidayRequestDetailViewModel, HolidayRequestDetailViewModel.Parameter>(new HolidayRequestDetailViewModel.Parameter { Id = parameter });
        }
    }
}
