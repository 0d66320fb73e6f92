/*
 * Code-behind for an article detail page that shows the article's images, videos and PDFs in three
 * hub sections, each holding a grid of thumbnails. On navigation to the page it trims the frame's
 * back stack and subscribes to two view-model events, and it unsubscribes when the page is left.
 * When the view model reports that init is complete, the three grids are located, all sections are
 * collapsed, and each section with a non-empty list is shown again and filled with
 * BitmapFilenameWrapper items. These items pair a thumbnail with a file name built under the local
 * app folder. Clicking an item hands its file name to the view model or to a video player dialog.
 */
using Prinonor.Common.Debugging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Extensions;
using MisaNor.Core.ViewModels.Articles;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Articles;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Wrapper;
using Windows.Data.Pdf;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using Prinonor.Common.MvvmCross.UWP.Controls;

namespace MisaNor.UWP.Views.Articles
{
    public sealed partial class ArticleDetailView
    {
        #region fields

        /// <summary>
        /// Reference point for the drag: the mask's vertical offset is measured from this point
        /// while _maniStarted is set.
        /// </summary>
        Point _initialpoint;
        bool _maniStarted;
        Storyboard _storyboard;
        private GridView _pdfGridView;
        private GridView _videoGridView;
        private GridView _imageGridView;

        #endregion fields

        #region ViewModel

        /// <summary>
        /// Hides the base property with a typed cast; the getter throws InvalidCastException if the
        /// base holds another view-model type.
        /// </summary>
        public new ArticleDetailViewModel ViewModel
        {
            get => (ArticleDetailViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        #endregion ViewModel

        public ArticleDetailView()
        {
            InitializeComponent();
            ShowsSimpleLoadingDialog = true;
        }

        /// <summary>
        ///     Mask-Drag-Funktionalität
        /// </summary>
        private void Mask_OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // Pointer moves are ignored unless a drag has started.
            if (!_maniStarted)
                return;

            var point = e.GetCurrentPoint((UIElement)sender).Position;
            // Offset relative to the start point: starting at Y 100 and moving to Y 160 sets Act's
            // top to 60, and moving above the start gives a negative top.
            var stepY = point.Y - _initialpoint.Y;

            Canvas.SetTop(Act, stepY);
        }

        private void ButtonImage_OnClick(object sender, RoutedEventArgs e)
        {
            // Elements whose DataContext is not a wrapper are ignored.
            if (((FrameworkElement)sender).DataContext is BitmapFilenameWrapper bitmapWrapper)
                ViewModel.ShowGallery(bitmapWrapper.FileName);
        }

        private async void ButtonVideo_OnClick(object sender, RoutedEventArgs e)
        {
            var datacontext = ((FrameworkElement)sender).DataContext;
            var bitmapWrapper = (BitmapFilenameWrapper)datacontext;
            // For video items the wrapper's FileName holds the VideoName, not the thumbnail's
            // ImageName, so the player receives the video file.
            await new ArticleVideoPlayer()
            {
                DataContext = this.ViewModel
            }.ShowAsync(bitmapWrapper.FileName);
        }

        private void ButtonPdf_OnClick(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is BitmapFilenameWrapper bitmapWrapper)
                ViewModel.ShowPdf(bitmapWrapper.FileName);
        }

        /// <summary>
        /// Declared async void, so callers return before the thumbnails exist. A PDF that fails to
        /// load or render is logged and skipped, so the grid can hold fewer items than
        /// ViewModel.Pdfs.
        /// </summary>
        private async void InitializePdfGrid()
        {
            var pdfwrapperList = new List<BitmapFilenameWrapper>();

            foreach (var pdf in ViewModel.Pdfs)
            {
                try
                {
                    var folder = ApplicationData.Current.LocalFolder;
                    // For example, "a.pdf" resolves to LocalFolder\Resources\pdfs\a.pdf.
                    var imagePath = folder.Path + "\\Resources\\pdfs\\" + pdf;
                    var imageFile = await StorageFile.GetFileFromPathAsync(imagePath);
                    var pdfDocument = await PdfDocument.LoadFromFileAsync(imageFile);
                    // Only the first page becomes the thumbnail; a document without pages throws
                    // here and lands in the catch.
                    var pdfPage = pdfDocument.GetPage(0);

                    var stream = new InMemoryRandomAccessStream();
                    await pdfPage.RenderToStreamAsync(stream);

                    var bitmapImage = new BitmapImage();
                    // The rendered page is read back from the in-memory stream into the bitmap.
                    bitmapImage.SetSource(stream);

                    pdfwrapperList.Add(new BitmapFilenameWrapper(bitmapImage, pdf));
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message);
                    Logger.Log(ex.StackTrace);
                }
            }

            // The grid is filled only after every PDF has been tried; it stays untouched if the
            // lookup in InitializeHubs found no grid.
            if (_pdfGridView != null)
            {
                _pdfGridView.ItemsSource = pdfwrapperList;
            }
        }

        private void InitializeImageGrid()
        {
            var imagewrapperList = new List<BitmapFilenameWrapper>();

            foreach (var image in ViewModel.Images)
            {
                var folder = ApplicationData.Current.LocalFolder;
                var imagePath = folder.Path + "\\Resources\\images\\" + image;
                // No file check is made here; the bitmap resolves the path from the Uri itself.
                var bitmapImage = new BitmapImage(new Uri(imagePath));
                imagewrapperList.Add(new BitmapFilenameWrapper(bitmapImage, image));
            }

            if (_imageGridView != null)
            {
                _imageGridView.ItemsSource = imagewrapperList;
            }
        }

        private void InitializeVideoGrid()
        {
            var videowrapperList = new List<BitmapFilenameWrapper>();

            foreach (var video in ViewModel.Videos)
            {
                var folder = ApplicationData.Current.LocalFolder;
                // The thumbnail comes from ImageName under the videos folder, while the stored
                // name is VideoName, which ButtonVideo_OnClick uses.
                var imagePath = folder.Path + "\\Resources\\videos\\" + video.ImageName;
                var bitmapImage = new BitmapImage(new Uri(imagePath));
                videowrapperList.Add(new BitmapFilenameWrapper(bitmapImage, video.VideoName));
            }
            if (_videoGridView != null)
            {
                _videoGridView.ItemsSource = videowrapperList;
            }
        }


        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Pairs with the subscriptions in OnNavigatedTo, so returning to the page does not
            // attach the handlers twice.
            ViewModel.FireInitializeFavoriteButton -= FireChangeFavoriteButton;
            ViewModel.FireInitComplete -= InitializeHubsAfterInit;
            base.OnNavigatedFrom(e);
        }

        private void FireChangeFavoriteButton(object sender, EventArgs eventArgs)
        {
            // Each state sets a different symbol and text, and the margin changes with them: 5
            // when favorited, 30 otherwise.
            if (ViewModel.IsFavoriteArticle)
            {
                FavoriteButton.SymbolName = Symbol.Favorite;
                FavoriteButton.Text = "Als Favorit entfernen";
                FavoriteButton.Margin = new Thickness(5, 0, 0, 0);
            }
            else
            {
                FavoriteButton.SymbolName = Symbol.OutlineStar;
                FavoriteButton.Text = "Favorisieren";
                FavoriteButton.Margin = new Thickness(30, 0, 0, 0);
            }

            FavoriteButton.ClickCommand = ViewModel.FavoriteArticleClickCommand;

            // The cache reset is skipped while the view model is still initializing, so it runs
            // only on a later toggle.
            if(!ViewModel.Initializing)
            {
                //colors of MainHub not changed after changing favorite button => must empty frame cache
                ResetPageCache();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            var pageStack = Frame.BackStack;
            // A one-entry type list, so RemoveViews is applied to ArticleDetailView entries in the
            // back stack.
            var types = new List<Type>();

            types.Add(typeof(ArticleDetailView));

            BackstackHelper.RemoveViews(pageStack, types);

            ViewModel.FireInitializeFavoriteButton += FireChangeFavoriteButton;
            ViewModel.FireInitComplete += InitializeHubsAfterInit;
        }

        private void InitializeHubsAfterInit(object sender, EventArgs e)
        {
            // The task is started without being awaited in the event handler.
            InitializeHubs().FireAndForget();
        }

        private async Task InitializeHubs()
        {
            // The grids are looked up on every init; the Initialize*Grid methods null-check these
            // fields before assigning items.
            _pdfGridView = ControlHelper.FindChildControl<GridView>(PdfHubSection, "pdfgridview") as GridView;
            _videoGridView = ControlHelper.FindChildControl<GridView>(VideoHubSection, "videogridview") as GridView;
            _imageGridView = ControlHelper.FindChildControl<GridView>(ImageHubSection, "imagegridview") as GridView;

            //disable hubs the first time they are called to enable render of grids and for performance reasons
            VideoHubSection.Visibility = Visibility.Collapsed;
            // All three sections are collapsed first; only those with content are made visible
            // again below.
            ImageHubSection.Visibility = Visibility.Collapsed;
            PdfHubSection.Visibility = Visibility.Collapsed;

            // Sections are filled in the order images, videos, PDFs.
            InitializeImageHub();
            InitializeVideoHub();
            InitializePdfHub();
        }

        private void InitializeVideoHub()
        {
            // A null or empty list leaves the section collapsed and its grid untouched.
            if(ViewModel.Videos is null || ViewModel.Videos.Count == 0)
            {
                return;
            }
            VideoHubSection.Visibility = Visibility.Visible;
            InitializeVideoGrid();
        }

        private void InitializeImageHub()
        {
            if (ViewModel.Images is null || ViewModel.Images.Count == 0)
            {
                return;
            }
            ImageHubSection.Visibility = Visibility.Visible;
            InitializeImageGrid();
        }

        private void InitializePdfHub()
        {
            if (ViewModel.Pdfs is null || ViewModel.Pdfs.Count == 0)
            {
                return;
            }
            PdfHubSection.Visibility = Visibility.Visible;
            // The section becomes visible before the asynchronous PDF rendering has finished.
            InitializePdfGrid();
        }
    }
}
