/*
 * Collapsible section header for an article list. It holds a title and an open flag that raises
 * change notifications, while visibility and the ShowPrineroRed flag are plain settable values
 * without notifications.
 */
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.Articles
{
    public class ArticleHeader : ArticleTemplate, ICloseable
    {
        private bool _isOpen;

        public string Title { get; set; } 
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;

                RaisePropertyChanged(() => IsOpen);
            }
        }

        public bool ShowPrineroRed { get; set; }
        public override bool IsVisible { get; set; }

        /// <summary>
        /// A new header starts open, visible and with ShowPrineroRed set; IsOpen is assigned
        /// through its property, so its change notification fires during construction.
        /// </summary>
        public ArticleHeader(string title)
        {
            Title = title;
            IsOpen = true;
            IsVisible = true;
            ShowPrineroRed = true;
        }

        /// <summary>
        /// Copies title, open state and visibility, but always sets ShowPrineroRed to true instead
        /// of copying it.
        /// </summary>
        public ArticleHeader(ArticleHeader toCopy)
        {
            Title = toCopy.Title;
            IsOpen = toCopy.IsOpen;
            IsVisible = toCopy.IsVisible;
            ShowPrineroRed = true;
        }
    }
}
