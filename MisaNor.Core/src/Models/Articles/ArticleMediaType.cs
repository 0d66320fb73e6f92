/*
 * Media kinds of an article; SmallImage is value 0 and so the default.
 */
namespace MisaNor.Core.Models.Articles
{
    public enum ArticleMediaType
    {
        SmallImage,
        LargeImage,
        Video,
        Pdf
    }
}
