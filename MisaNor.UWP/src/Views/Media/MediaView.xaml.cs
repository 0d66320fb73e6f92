/*
 * Fills three hub sections of a media page with thumbnail grids for images, videos and PDFs, all
 * read from the app's local folder. Taps on those thumbnails go to the view model or to a video
 * player. Each section builds its grid in its own Loaded handler, finding the grid by name inside
 * the section with FindChildControl. Every grid item pairs a bitmap with the file name that the
 * matching click handler passes on. Images use the file itself, videos a separate preview image,
 * and PDFs a render of their first page.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Media;
using MisaNor.UWP.Common.BasePages;
using Prinonor.Common.MvvmCross.UWP.Controls;
using Prinonor.Common.MvvmCross.UWP.Extensions;
using Windows.Data.Pdf;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

namespace MisaNor.UWP.Views.Media
{
    public sealed partial class MediaView : BasePage
    {
        public new MediaViewModel ViewModel {
            get => (MediaViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public MediaView()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // A data context that is not a BitmapFilenameWrapper becomes null here, and the click
            // is then ignored.
            var dataContext = ((FrameworkElement)sender).DataContext as Wrapper.BitmapFilenameWrapper;
            if (dataContext != null) ViewModel.ShowGallery(dataContext.FileName);
        }

        private async void ButtonVideo_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the image and PDF handlers, this uses a direct cast with no null check.
            var datacontext = (Wrapper.BitmapFilenameWrapper)((FrameworkElement)sender).DataContext;
            // The player gets this page's view model as its data context, not the clicked item.
            var player = new Controls.Articles.ArticleVideoPlayer
            {
                DataContext = this.ViewModel
            };
            await player.ShowAsync(datacontext.FileName);
        }

        private void ButtonPdf_OnClick(object sender, RoutedEventArgs e)
        {
            var dataContext = ((FrameworkElement)sender).DataContext as Wrapper.BitmapFilenameWrapper;
            if (dataContext != null) ViewModel.ShowPdf(dataContext.FileName);
        }

        private void ImageHubSection_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeGridView();
        }

        private void VideoHubSection_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializeVideoGrid();
        }

        private void PdfHubSection_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitializePdfGrid();
        }

        /// <summary>
        /// Shows each image file at full resolution as its own thumbnail and keeps its name for
        /// ShowGallery.
        /// </summary>
        private void InitializeGridView()
        {
            // If no grid is found, the list below is still built but never shown.
            var gridView = ImageHubSection.FindChildControl<GridView>("imagegridview") as GridView;
            var bitmapImages = new List<Wrapper.BitmapFilenameWrapper>();
            foreach (var image in ViewModel.Images)
            {
                var folder = ApplicationData.Current.LocalFolder;

                var path = folder.Path + "\\Resources\\images\\" + image;
                var bitmapImage = new BitmapImage(new Uri(path));
                bitmapImages.Add(new Wrapper.BitmapFilenameWrapper(bitmapImage, image));
            }

            if (gridView != null) gridView.ItemsSource = bitmapImages;
        }

        private void InitializeVideoGrid()
        {
            var gridView = VideoHubSection.FindChildControl<GridView>("videogridview") as GridView;
            var bitmapImages = new List<Wrapper.BitmapFilenameWrapper>();
            foreach (var image in ViewModel.Videos)
            {
                var folder = ApplicationData.Current.LocalFolder;

                // The thumbnail comes from ImageName in the videos folder, while the wrapper keeps
                // VideoName. A click therefore plays the video, not the preview image.
                var path = folder.Path + "\\Resources\\videos\\" + image.ImageName;
                var bitmapImage = new BitmapImage(new Uri(path));
                bitmapImages.Add(new Wrapper.BitmapFilenameWrapper(bitmapImage, image.VideoName));
            }

            if (gridView != null) gridView.ItemsSource = bitmapImages;
        }

        /// <summary>
        /// Runs as async void from the Loaded handler, so it returns to the caller at the first
        /// await. PDFs are opened and rendered one after another, and the grid gets its items only
        /// after every PDF has been processed.
        /// </summary>
        private async void InitializePdfGrid()
        {
            var gridView = this.PdfHubSection.FindChildControl<GridView>("pdfgridview") as GridView;
            var bitmapImages = new List<Wrapper.BitmapFilenameWrapper>();
            foreach (var pdf in ViewModel.Pdfs)
            {
                var folder = ApplicationData.Current.LocalFolder;

                var path = folder.Path + "\\Resources\\pdfs\\" + pdf;

                var file = await StorageFile.GetFileFromPathAsync(path);

                var pdfDocument = await Windows.Data.Pdf.PdfDocument.LoadFromFileAsync(file);

                // Only the first page, index 0, is rendered as the PDF's thumbnail.
                var page = pdfDocument.GetPage((uint)0);
                // The page image is held in memory; no temporary file is written.
                var stream = new InMemoryRandomAccessStream();

                await page.RenderToStreamAsync(stream);

                var imageSource = new BitmapImage();
                imageSource.SetSource(stream);

                // The wrapper keeps the PDF's file name so that ButtonPdf_OnClick can pass it to
                // ShowPdf.
                bitmapImages.Add(new Wrapper.BitmapFilenameWrapper(imageSource,pdf));
            }
            if (gridView != null)
            {
                gridView.ItemsSource = bitmapImages;
            }
        }
    }
}
