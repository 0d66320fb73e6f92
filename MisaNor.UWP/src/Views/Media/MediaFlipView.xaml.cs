/*
 * Shows the view model's image files as full-size bitmaps in a flip view and opens it at the view
 * model's current index. On load, the item source is built before the selection is set, so the
 * index refers to items that already exist.
 */
using MisaNor.Core.ViewModels.Media;
using MisaNor.UWP.Common.BasePages;
using System;
using System.Collections.Generic;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace MisaNor.UWP.Views.Media
{
    public sealed partial class MediaFlipView : BasePage
    {
        public new MediaFlipViewModel ViewModel {
            get => (MediaFlipViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }

        public MediaFlipView()
        {
            InitializeComponent();
        }

        private void MediaFlipView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The order matters: CurrentIndex is only meaningful once ItemsSource holds the images
            // built by SetImageSource.
            SetImageSource(); FlipView.SelectedIndex = ViewModel.CurrentIndex;
        }

        private void SetImageSource()
        {
            var imagesSource = new List<BitmapImage>();
            foreach (var image in ViewModel.Images)
            {
                var folder = ApplicationData.Current.LocalFolder;

                // Images are looked up by name under the app's local folder, for example "a.jpg"
                // becomes "<LocalFolder>\Resources\images\a.jpg".
                var path = folder.Path + "\\Resources\\images\\" + image;
                var bitmapImage = new BitmapImage(new Uri(path));
                imagesSource.Add(bitmapImage);
            }
            // When FlipView is null, the built list is dropped and the view shows nothing.
            if (FlipView != null) FlipView.ItemsSource = imagesSource;
        }
    }
}
