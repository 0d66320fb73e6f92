/*
 * View model for paging through an article's large images. Prepare receives the article id and
 * starting index. Initialize then loads the article for the title and its media, keeps only large
 * images, turns each URL into a name made of its alphanumeric characters plus ".jpg", clamps the
 * index to the last image and finally raises FireAfterInit.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Utils;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Articles
{
    public class ArticleMediaFlipViewModel : BaseNavigationViewModel, IMvxViewModel<ArticleMediaFlipViewModel.Parameter>
    {
        private readonly IArticleService _articleService;
        private readonly IArticleMediaService _articleMediaService;

        /// <summary>
        /// Raised at the end of Initialize without a null check, so a handler must be attached
        /// before Initialize runs.
        /// </summary>
        public System.EventHandler FireAfterInit;

        #region properties

        private List<string> _images;

        public List<string> Images
        {
            get => _images;
            set
            {
                _images = value;
                RaisePropertyChanged(() => Images);
            }
        }

        private string _articleId = string.Empty;

        private int _currentIndex;

        public int CurrentIndex
        {
            get => _currentIndex;
            set
            {
                _currentIndex = value;
                RaisePropertyChanged(() => CurrentIndex);
            }
        }
        #endregion

        #region ctor

        public ArticleMediaFlipViewModel(IArticleService articleService,
            IPopupCreator popupCreator,
            IUserService userService,
            IArticleMediaService articleMediaService,
            IMvxNavigationService mvxNavigationService) : base(popupCreator, userService, mvxNavigationService)
        {
            _articleService = articleService;
            _articleMediaService = articleMediaService;

            Images = new List<string>();
        }

        public void Prepare(Parameter parameter)
        {
            _articleId = parameter.ArticleId;
            CurrentIndex = parameter.Index;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            var article = await _articleService.GetArticleById(_articleId);
            Title = article.Name;

            var mediae = await _articleMediaService.GetArticleMediaeForArticle(_articleId);

            foreach (var media in mediae)
            {
                if (media.MediaType == ArticleMediaType.LargeImage)
                    Images.Add(StringBuilder.CleanUrlFromSpecialCharacters(media.Url) + ".jpg");
            }

            // Keeps the index on an existing image, e.g. index 5 with 3 images becomes 2. With no
            // images it becomes -1.
            if (CurrentIndex >= Images.Count)
            {
                CurrentIndex = Images.Count - 1;
            }


            FireAfterInit(this, System.EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Navigation parameter read by Prepare.
        /// </summary>
        public class Parameter
        {
            public int Index { get; set; }
            public string ArticleId { get; set; }
        }
    }
}
