/*
 * Shows a popup that fills the window and plays a video from the app's local data folder, and
 * hands the caller a task that finishes when the user leaves. ShowAsync opens the popup, sizes the
 * player and starts PlayVideo without awaiting it. It then creates the completion source and
 * awaits its task. The back button stops playback and completes that task with false, which also
 * closes the popup.
 */
using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Articles
{
    public sealed partial class ArticleVideoPlayer : UserControl
    {
        /// <summary>
        /// Replaced on each ShowAsync call; its task is what the caller awaits, and
        /// BackButton_OnClick completes it.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        #region Constructor

        public ArticleVideoPlayer()
        {
            this.InitializeComponent();
          
        }

        #endregion

        #region Public Methods

        public async Task<bool> ShowAsync(string value)
        {
            Main.IsOpen = true;

            // Sized from the window bounds at the moment the popup opens.
            VideoPlayer.Height = Window.Current.Bounds.Height;
            VideoPlayer.Width = Window.Current.Bounds.Width;

            Controls.Width = Window.Current.Bounds.Width;

            PageTitle.Text = value;
            PlayVideo(value);
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return await _taskCompletionSource.Task;
        }

        #endregion

        #region Private Methods

        private async void PlayVideo(string videoName)
        {
            var directory = ApplicationData.Current.LocalFolder;
            // For a video name of "intro.mp4", this resolves to the local folder path followed by
            // \Resources\videos\intro.mp4.
            string path = $"{directory.Path}\\Resources\\videos\\{videoName}";
            var file = await StorageFile.GetFileFromPathAsync(path);
            var stream = await file.OpenAsync(FileAccessMode.Read);
            MyMediaPlayer.SetSource(stream, file.ContentType);
            MyMediaPlayer.Play();
        }

        private void ButtonPlay_OnClick(object sender, EventArgs e)
        {
            MyMediaPlayer.Play();
        }

        private void ButtonPause_OnClick(object sender, EventArgs e)
        {
            MyMediaPlayer.Pause();
        }

        private void ButtonStop_OnClick(object sender, EventArgs e)
        {
            MyMediaPlayer.Stop();
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            MyMediaPlayer.Stop();
            // TrySetResult returns false once the task is already completed, so a repeated back
            // tap does not close the popup again.
            if(_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        #endregion
    }
}
