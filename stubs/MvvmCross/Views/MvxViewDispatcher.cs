// Stand-in for MvvmCross 6 (MvvmCross.Views: IMvxViewDispatcher): shows a requested view model by handing the request
// to the navigation service.
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxViewDispatcher
    {
        Task<bool> ShowViewModel(MvxViewModelRequest request);
    }

    public class MvxViewDispatcher : IMvxViewDispatcher
    {
        private readonly IMvxNavigationService _navigationService;

        public MvxViewDispatcher(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public async Task<bool> ShowViewModel(MvxViewModelRequest request)
        {
            await _navigationService.Navigate(request);
            return true;
        }
    }
}
