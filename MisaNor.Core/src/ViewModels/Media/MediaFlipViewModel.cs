/*
 * Holds the image list and starting position for a view that pages through images. The constructor
 * fills a fixed list of five file names, and navigation hands in the position through Parameter
 * before the view binds.
 */
using System.Collections.Generic;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;

namespace MisaNor.Core.ViewModels.Media
{
    public class MediaFlipViewModel : BaseNavigationViewModel, IMvxViewModel<MediaFlipViewModel.Parameter>
    {
        private List<string> _images;
        private int _currentIndex;

        public List<string> Images
        {
            get => _images;
            set
            {
                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                _currentIndex = value;
                RaisePropertyChanged(() => CurrentIndex);
            }
        }

        public class Parameter
        {
            /// <summary>
            /// The setter is internal, so only code in this assembly, such as MediaViewModel, can
            /// set the position the view opens on.
            /// </summary>
            public int Index { internal set; get; }
        }

        public MediaFlipViewModel(IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            // The list is fixed here, so an index passed in from another view model is applied to
            // this list, not to the caller's list.
            Images = new List<string>()
            {
                "F17341-1.jpg",
                "F17342-1.jpg",
                "F17343-1.jpg",
                "F17344-1.jpg",
                "F17345-1.jpg"
            };
        }

        public void Prepare(Parameter parameter)
        {
            // No range check is made, so an index beyond the five entries is stored as given.
            CurrentIndex = parameter.Index;
        }
    }
}
