/*
 * Base for article list rows: an observable object with an overridable IsVisible flag.
 */
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Articles
{
    public class ArticleTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        public virtual bool IsVisible { get; set; }
    }
}
