/*
 * Pairs an image name with a video name as plain settable strings; the parameterless constructor
 * leaves both null.
 */
namespace MisaNor.Core.Wrapper.Articles
{
    public class ArticleVideoWrapper
    {
        public string ImageName { get; set; }
        public string VideoName { get; set; }

        public ArticleVideoWrapper()
        {

        }

        public ArticleVideoWrapper(string image, string video)
        {
            ImageName = image;
            VideoName = video;
        }
    }
}
