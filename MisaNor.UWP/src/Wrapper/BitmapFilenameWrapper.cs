/*
 * Pairs a loaded bitmap with a file name so both can travel together as one item.
 */
using Windows.UI.Xaml.Media.Imaging;

namespace MisaNor.UWP.Wrapper
{
    public class BitmapFilenameWrapper
    {
        #region Properties

        public BitmapImage Image { get; set; }
        public string FileName { get; set; }

        #endregion

        #region *structors

        /// <summary>
        /// Leaves Image and FileName null until they are set.
        /// </summary>
        public BitmapFilenameWrapper()
        {

        }

        public BitmapFilenameWrapper(BitmapImage image, string name)
        {
            Image = image;
            FileName = name;
        }

        #endregion
    }
}
