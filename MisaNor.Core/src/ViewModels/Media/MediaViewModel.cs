/*
 * Backs a media page with bindable lists of images, videos and PDF paths, and routes taps either
 * to the image flip view or to the PDF view. ShowGallery turns a tapped image name into its
 * position in Images through FindIndex and passes that position on as the flip view's parameter.
 * Init only shows a notice popup whose button closes this view model.
 */
using System.Collections.Generic;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Core.Wrapper.Articles;

namespace MisaNor.Core.ViewModels.Media
{
    public class MediaViewModel : BaseNavigationViewModel
    {
        private List<string> _images;
        private List<ArticleVideoWrapper> _videos;
        private List<string> _pdfs;

        public MediaViewModel(IPopupCreator popupCreator, IUserService userService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            Title = "Medien";
        }

        public List<string> Images
        {
            get => _images;
            set
            {
                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        public List<ArticleVideoWrapper> Videos
        {
            get => _videos;
            set
            {
                _videos = value;
                RaisePropertyChanged(() => Videos);
            }
        }

        public List<string> Pdfs
        {
            get => _pdfs;
            set
            {
                _pdfs = value;
                RaisePropertyChanged(() => Pdfs);
            }
        }

        public void ShowGallery(object source)
        {
            // A source that is not a string becomes null, which matches no entry and so yields
            // Images.Count.
            int index = FindIndex(source as string);
            // FindIndex returns Images.Count when nothing matches, so this check skips navigation.
            // With three images and an unknown name, index is 3 and nothing opens.
            if (index < Images.Count)
            {
                NavigateTo<MediaFlipViewModel, MediaFlipViewModel.Parameter>(new MediaFlipViewModel.Parameter()
                {
                    Index = index
                });
            }
        }

        public void ShowPdf(string path)
        {
            NavigateTo<PdfViewModel, PdfViewModel.Parameter>(new PdfViewModel.Parameter()
            {
                Path = path
            });
        }

        private int FindIndex(string imageName)
        {
            // A linear search that returns the first match, so with duplicate names the earlier
            // position wins.
            for (int i = 0; i < Images.Count; i++)
            {
                if (Images[i].Equals(imageName)) return i;
            }

            return Images.Count;
        }

        public async void Init(string id)
        {
            // The popup's confirm action closes this view model, so dismissing the notice also
            // leaves the page.
            PopupCreator.ShowSimplePopup(
                new PopupOptions("In Arbeit", "Die Funktion ist in der aktuellen Version noch nicht verfügbar.", "OK",
                    null, () => Close(this), null));
        }
    }
}
