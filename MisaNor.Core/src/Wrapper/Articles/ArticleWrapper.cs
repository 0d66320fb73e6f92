/*
 * Wraps an Article for list display, adding an optional ArticleHeader that controls visibility,
 * three Money prices, a favourite flag and a command that opens the article's detail page. Each
 * settable property raises a change notification so bound views refresh. IsVisible is derived from
 * the header: entries without a header are visible, and entries under a header show only while
 * that header is open.
 */
using System.Windows.Input;
using MvvmCross; 
using MvvmCross.Commands;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.ViewModels.Articles;
using MvvmCross.Navigation;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Articles
{
    public class ArticleWrapper : ArticleTemplate
    {
        #region Members

        private ArticleHeader _header;
        /// <summary>
        /// With a header, the entry follows its IsOpen state, so one header can collapse every
        /// entry that points to it.
        /// </summary>
        public override bool IsVisible
        {
            get => Header == null || Header.IsOpen;
        }

        public ArticleHeader Header
        {
            get => _header;
            set
            {
                _header = value;

                RaisePropertyChanged(() => Header);
            }
        }

        private Article _baseArticle;
        public Article BaseArticle
        {
            get => _baseArticle;
            set
            {
                _baseArticle = value;

                RaisePropertyChanged(() => BaseArticle);
            }
        }
        
        private Money _validRetailPrice;
        public Money ValidRetailPrice 
        { 
            get { return _validRetailPrice; }
            set
            {
                _validRetailPrice = value; 
                RaisePropertyChanged(() => ValidRetailPrice);
            }
        }
        
        private Money _validGrossPrice;
        public Money ValidGrossPrice
        { 
            get { return _validGrossPrice; }
            set
            {
                _validGrossPrice = value; 
                RaisePropertyChanged(() => ValidGrossPrice);
            }
        }

        private Money _validNetPrice;
        public Money ValidNetPrice
        {
            get => _validNetPrice;
            set
            {
                _validNetPrice = value;

                RaisePropertyChanged(() => ValidNetPrice);
            }
        }

        private bool _isFavorite;
        public bool IsFavorite
        {
            get => _isFavorite;
            set
            {
                _isFavorite = value;

                RaisePropertyChanged(() => IsFavorite);
            }
        }

        /// <summary>
        /// Both read-only values check for a missing base article and return false or an empty
        /// string instead of reading through null.
        /// </summary>
        public bool ShowDiscountIcon => BaseArticle != null && BaseArticle.SalesStateId == "SV";
        public string Special => BaseArticle != null ? BaseArticle.Special : string.Empty;

        #endregion

        /// <summary>
        /// Leaves every property at its default, with no header, base article or prices.
        /// </summary>
        public ArticleWrapper() {}

        /// <summary>
        /// A header, if present, is copied through the ArticleHeader copy constructor so the copy gets its own
        /// header object, while the base article is shared by reference with the source entry.
        /// </summary>
        public ArticleWrapper(ArticleWrapper toCopy)
        {
            IsVisible = toCopy.IsVisible;

            Header = toCopy.Header != null ? new ArticleHeader(toCopy.Header) : null;
            BaseArticle = toCopy.BaseArticle;
            ValidRetailPrice = toCopy.ValidRetailPrice;
            ValidGrossPrice = toCopy.ValidGrossPrice;
            ValidNetPrice = toCopy.ValidNetPrice;
            IsFavorite = toCopy.IsFavorite;
        }

        #region Commands

        private MvxCommand _showArticleDetailsCommand;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand ShowArticleDetailsCommand
        {
            get
            {
                _showArticleDetailsCommand = _showArticleDetailsCommand ?? new MvxCommand(DoShowArticleDetailsCommand);
                return _showArticleDetailsCommand;
            }
        }

        /// <summary>
        /// Resolves the navigation service from the MvvmCross IoC container at click time, because
        /// the wrapper receives no services through its constructors. Only the article Id is passed
        /// on, so BaseArticle must be set before the command runs.
        /// </summary>
        private void DoShowArticleDetailsCommand()
        {
            IMvxNavigationService navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            navigation.Navigate<ArticleDetailViewModel, ArticleDetailViewModel.Parameter>(
                new ArticleDetailViewModel.Parameter { Id = BaseArticle.Id });
        }

        #endregion
    }
}
