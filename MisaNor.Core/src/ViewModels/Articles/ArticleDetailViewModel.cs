/*
 * Shows one article with its images, prices, product hierarchy and favourite state, and lets the
 * user step to the neighbouring article in a related list. Prepare stores the ids from navigation,
 * then Initialize loads the media, then the article, then runs InitView, which fills the related
 * list, hierarchy, prices, position and favourite flag. Stepping to a neighbour does not swap the
 * article in place: it navigates to a new instance of this view model carrying only the
 * neighbour's id. The related list can come from PendingArticles on the shared article service,
 * which going back clears. The view must attach FireInitComplete and FireInitializeFavoriteButton
 * before Initialize runs, because both are invoked without a null check.
 */
using MisaNor.Core.Commands;
using MisaNor.Core.Commands.Articles;
using MisaNor.Core.Commands.CustomerConditions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Utils;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Pdf;
using MisaNor.Core.Wrapper.Articles;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using NodaMoney;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MisaNor.Core.ViewModels.Articles
{
    public class ArticleDetailViewModel : BaseNavigationViewModel, MvvmCross.ViewModels.IMvxViewModel<ArticleDetailViewModel.Parameter>
    {
        private readonly IArticleService _articleService;
        private readonly IArticleMediaService _articleMediaService;
        private readonly ICustomerConditionService _customerConditionService;

        /// <summary>
        /// When empty, the article history is shown for the article alone instead of being filtered
        /// by customer.
        /// </summary>
        private string _customerId;
        /// <summary>
        /// True from construction until the very end of Initialize, including the popup path for a
        /// missing article.
        /// </summary>
        public bool Initializing { get; private set; }

        /// <summary>
        /// The related articles that stepping moves through. It stays null until InitView runs, so
        /// both navigation flags stay false when the article could not be loaded.
        /// </summary>
        private List<Article> _allArticles;
        /// <summary>
        /// Position of Article within _allArticles, set by SetCurrentIndex and moved by the swipe
        /// methods.
        /// </summary>
        private int _currentIndex = 0;
        public bool PreviousArticleExists { get { return _allArticles != null && _currentIndex > 0; } }
        /// <summary>
        /// With 3 articles, index 2 gives 2 &lt; 2, which is false, so the last article has no
        /// next.
        /// </summary>
        public bool NextArticleExists { get { return _allArticles != null && _currentIndex < _allArticles.Count - 1; } }

        /// <summary>
        /// Navigation payload. Both values default to empty strings, and an empty CustomerId means
        /// unfiltered history.
        /// </summary>
        public class Parameter
        {
            public string Id { get; set; } = string.Empty;
            public string CustomerId { get; set;} = string.Empty;
        }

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
        private List<ArticleVideoWrapper> _videos;
        public List<ArticleVideoWrapper> Videos
        {
            get => _videos;
            set
            {
                _videos = value;
                RaisePropertyChanged(() => Videos);
            }
        }
        private List<string> _pdfs;
        public List<string> Pdfs
        {
            get => _pdfs;
            set
            {
                _pdfs = value;
                RaisePropertyChanged(() => Pdfs);
            }
        }
        private Article _article;
        private Article _prevArticle;
        private Article _nextArticle;
        private string _productHierachy;
        private Money _validRetailPrice;
        private Money _validGrossPrice;
        private Money _validNetPrice;
        private bool _isFavoriteArticle;
        private bool _swipeModeEnabled;
        public Article Article
        {
            get => _article;
            set {
                _article = value;
                RaisePropertyChanged(() => Article);
                RaisePropertyChanged(() => ShowEmptyArticleInfoNote);
            }
        }
        /// <summary>
        /// True when there is no article, or when the six text fields joined together are empty or
        /// only whitespace. Null fields join as empty, so Intro " " with the rest null gives " ",
        /// and the note shows.
        /// </summary>
        public bool ShowEmptyArticleInfoNote
        {
            get => _article != null ? string.IsNullOrEmpty(_article.Intro + _article.Body + _article.Usage + _article.Ingredients + _article.Inci + _article.PackagingText) || string.IsNullOrWhiteSpace(_article.Intro + _article.Body + _article.Usage + _article.Ingredients + _article.Inci + _article.PackagingText) : true;
        }
        public Article PrevArticle
        {
            get => _prevArticle;
            set
            {
                _prevArticle = value;
                RaisePropertyChanged(() => PrevArticle);
            }
        }
        public Article NextArticle
        {
            get => _nextArticle;
            set
            {
                _nextArticle = value;
                RaisePropertyChanged(() => NextArticle);
            }
        }
        public string ProductHierachy
        {
            get => _productHierachy;
            set
            {
                _productHierachy = value;
                RaisePropertyChanged(() => ProductHierachy);
            }
        }
        public Money ValidRetailPrice
        {
            get => _validRetailPrice;
            set
            {
                _validRetailPrice = value;
                RaisePropertyChanged(() => ValidRetailPrice);
            }
        }
        public Money ValidGrossPrice
        {
            get => _validGrossPrice;
            set
            {
                _validGrossPrice = value;
                RaisePropertyChanged(() => ValidGrossPrice);
            }
        }
        public Money ValidNetPrice
        {
            get => _validNetPrice;
            set
            {
                _validNetPrice = value;
                RaisePropertyChanged(() => ValidNetPrice);
            }
        }
        public bool IsFavoriteArticle
        {
            get => _isFavoriteArticle;
            set
            {
                _isFavoriteArticle = value;
                RaisePropertyChanged(() => IsFavoriteArticle);
            }
        }
        public bool SwipeModeEnabled
        {
            get => _swipeModeEnabled;
            set
            {
                _swipeModeEnabled = value;
                RaisePropertyChanged(() => SwipeModeEnabled);
            }
        }
        /// <summary>
        /// Raised after the favourite state is first set or toggled, so the view can redraw the
        /// button.
        /// </summary>
        public EventHandler FireInitializeFavoriteButton;
        public EventHandler FireInitComplete;
        /// <summary>
        /// Returns true only when a next article exists. The index moves here, but the article
        /// itself opens as a new navigated instance.
        /// </summary>
        public bool OnSwipeNext()
        {
            if (_allArticles != null && _currentIndex < _allArticles.Count - 1)
            {
                _currentIndex++;
                Logger.Log($"Swipe Next:_currentIndex={_currentIndex}");
                LoadAndSetArticle(_currentIndex);
                return true;
            }
            return false;
        }
        public bool OnSwipePrev()
        {
            if (_allArticles != null && _currentIndex > 0)
            {
                _currentIndex--;
                Logger.Log($"Swipe Prev:_currentIndex={_currentIndex}");
                LoadAndSetArticle(_currentIndex);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the PDF viewer for the given path.
        /// </summary>
        public void ShowPdf(string path)
        {
            NavigateTo<PdfViewModel, PdfViewModel.Parameter>(new PdfViewModel.Parameter()
            {
                Path = path
            });
        }

        private MvxCommand _onShowPreviousArticleViewClickCommand;
        public ICommand OnShowPreviousArticleViewClickCommand
        {
            get
            {
                // The command is created on first access and then reused. The other command
                // properties follow the same pattern.
                _onShowPreviousArticleViewClickCommand = _onShowPreviousArticleViewClickCommand ?? new MvxCommand(ShowPreviousArticleViewClickCommand);
                return _onShowPreviousArticleViewClickCommand;
            }
        }
        private void ShowPreviousArticleViewClickCommand()
        {
            OnSwipePrev();
        }

        private MvxCommand _onShowNextArticleViewClickCommand;
        public ICommand OnShowNextArticleViewClickCommand
        {
            get
            {
                _onShowNextArticleViewClickCommand = _onShowNextArticleViewClickCommand ?? new MvxCommand(ShowNextArticleViewClickCommand);
                return _onShowNextArticleViewClickCommand;
            }
        }
        private void ShowNextArticleViewClickCommand()
        {
            OnSwipeNext();
        }

        private MvxCommand _onArticleHistoryViewClickCommand;
        public ICommand OnArticleHistoryViewClickCommand
        {
            get
            {
                _onArticleHistoryViewClickCommand = _onArticleHistoryViewClickCommand ?? new MvxCommand(ShowArticleHistoryViewCommand);
                return _onArticleHistoryViewClickCommand;
            }
        }
        private void ShowArticleHistoryViewCommand()
        {
            // With no customer id, the history covers the article alone; otherwise it is filtered
            // by that customer. Nothing happens while Article is null.
            if (string.IsNullOrEmpty(_customerId) && Article != null)
                Mvx.IoCProvider.IoCConstruct<ShowArticleHistoryCommand>().WithArticleId(Article.Id).Execute();
            else
            {
                if (Article != null)  Mvx.IoCProvider.IoCConstruct<ShowArticleHistoryCommand>().WithArticleId(Article.Id).WithCustomerId(_customerId).Execute();
            }
        }

        private MvxCommand _favoriteArticleClickCommand;
        public ICommand FavoriteArticleClickCommand
        {
            get
            {
                _favoriteArticleClickCommand = _favoriteArticleClickCommand ?? new MvxCommand(DoFavoriteArticleClickCommand);
                return _favoriteArticleClickCommand;
            }
        }
        /// <summary>
        /// Toggles the favourite on the service for the current user. The local flag flips only
        /// after the awaited call returns, and then the view is told to redraw the button.
        /// </summary>
        private async void DoFavoriteArticleClickCommand()
        {
            if (IsFavoriteArticle)
            {
                await _articleService.DeleteArticleAsFavourite(Article, UserService.CurrentUser);
                IsFavoriteArticle = false;
            }
            else
            {
                await _articleService.MarkArticleAsFavourite(Article, UserService.CurrentUser);
                IsFavoriteArticle = true;
            }
            FireInitializeFavoriteButton.Invoke(this, EventArgs.Empty);
        }

        private MvxCommand _onConditionsClickCommand;
        public ICommand OnConditionsClickCommand
        {
            get
            {
                _onConditionsClickCommand = _onConditionsClickCommand ?? new MvxCommand(ShowConditionsViewCommand);
                return _onConditionsClickCommand;
            }
        }
        private void ShowConditionsViewCommand()
        {
            // Opens the customer conditions for the article's product, not for the article id.
            if (Article != null) Command.Create<ShowCustomerConditionsViewCommand>().ForProduct(Article.ProductId).Execute();
        }
        private List<ArticleMedia> _allMedia;
        /// <summary>
        /// Separator and prefix used to build the four-line hierarchy text.
        /// </summary>
        private const string Newline = "\r\n";
        private const string Arrow = "> ";
        /// <summary>
        /// Opens the media gallery at the tapped image. A source that is not a known image name
        /// makes FindIndex return Images.Count, which fails the check below. For example, with
        /// Images ["a.jpg","b.jpg"], "b.jpg" opens index 1, while "c.jpg" returns 2 and opens
        /// nothing.
        /// </summary>
        public void ShowGallery(object source)
        {
            int index = FindIndex(source as string);
            if (index < Images.Count)
            {
                NavigateTo<ArticleMediaFlipViewModel, ArticleMediaFlipViewModel.Parameter>(new ArticleMediaFlipViewModel.Parameter()
                {
                    Index = index,
                    ArticleId = Article.Id
                });
            }
        }

        /// <summary>
        /// Builds text such as "&gt; Section\r\n&gt; Group\r\n&gt; SubGroup\r\n&gt; Product",
        /// walking up from the product. A null link anywhere in that chain throws. The error is
        /// logged, and ProductHierachy keeps its earlier value.
        /// </summary>
        private void CreateArticleHierachy()
        {
            try
            {
                ProductHierachy = Arrow + Article.Product.SubGroup.Group.Section.Name + Newline +
                                 Arrow + Article.Product.SubGroup.Group.Name + Newline +
                                 Arrow + Article.Product.SubGroup.Name + Newline +
                                 Arrow + Article.Product.Name;
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
                Logger.Log($"ArticleDetailViewModel::MISSING PRODUCTHIERACHY", Severity.error);
            }
        }

        /// <summary>
        /// Returns the first position whose name equals imageName exactly, or Images.Count as a
        /// not-found marker. A null name never matches.
        /// </summary>
        private int FindIndex(string imageName)
        {
            for (int i = 0; i < Images.Count; i++)
            {
                if (Images[i].Equals(imageName))
                    return i;
            }

            return Images.Count;
        }

        /// <summary>
        /// The three prices are fetched one after another. The properties are set only once all
        /// three have returned. InitView calls this without awaiting it, so the prices can arrive
        /// after Initialize has finished.
        /// </summary>
        private async void GetValidPrice()
        {
            Money netPrice = await _articleService.PriceForArticle<NetPriceDuration>(Article);
            Money retailPrice = await _articleService.PriceForArticle<RecommendedRetailPriceDuration>(Article);
            Money grossPrice = await _articleService.PriceForArticle<GrossPriceDuration>(Article);

            ValidRetailPrice = retailPrice;
            ValidGrossPrice = grossPrice;
            ValidNetPrice = netPrice;
        }

        /// <summary>
        /// Scans the whole list, so if an id appears twice the last match wins. If the article is
        /// not in the list, _currentIndex keeps its earlier value, 0 on a fresh instance.
        /// </summary>
        private void SetCurrentIndex()
        {
            for (int i = 0; i < _allArticles.Count; i++)
            {
                if (_allArticles.ElementAt(i).Id.Equals(Article.Id))
                {
                    _currentIndex = i;
                }
            }
        }

        /// <summary>
        /// Logs and does nothing for an out-of-range index or a missing list. Otherwise it
        /// navigates to a new detail view that gets only the Id, so the customer filter is not
        /// carried over.
        /// </summary>
        private void LoadAndSetArticle(int index)
        {
            if (!(_allArticles != null && index >= 0 && index < _allArticles.Count))
            {
                Logger.Log($"_allArticles={_allArticles}, _allArticles.Count={(_allArticles != null ? _allArticles.Count : 0)}, index={index}", Severity.warn);
                return;
            }
            var a = _allArticles[index];
            NavigateTo<ArticleDetailViewModel, ArticleDetailViewModel.Parameter>(new ArticleDetailViewModel.Parameter()
            {
                Id = a.Id
            });
        }

        /// <summary>
        /// Article id from Prepare, used by Initialize to load both the media and the article.
        /// </summary>
        private string _id = string.Empty;

        public ArticleDetailViewModel(IArticleService articleService,
           IUserService userService,
           IPopupCreator popupCreator,
           IArticleMediaService articleMediaService,
           ICustomerConditionService customerConditionService,
           IMvxNavigationService mvxNavigationService)
           : base(popupCreator, userService, mvxNavigationService)
        {
            Initializing = true;
            _articleService = articleService;
            _articleMediaService = articleMediaService;
            _customerConditionService = customerConditionService;
        }

        /// <summary>
        /// Called with the navigation parameter before Initialize, which relies on both values
        /// stored here.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            _customerId = parameter.CustomerId;
            _id = parameter.Id;
        }
        public override async Task Initialize()
        {
            await base.Initialize();
            // Media are loaded before the article, and _allMedia is kept for CheckForMissingMedia.
            _allMedia = await _articleMediaService.GetArticleMediaeForArticle(_id);
            Images = new List<string>();
            Videos = new List<ArticleVideoWrapper>();
            Pdfs = new List<string>();
            foreach (var media in _allMedia)
            {
                // Only small images go into the gallery. Each URL is stripped of special
                // characters and given a ".jpg" suffix, the same form that ShowGallery matches
                // against.
                if (media.MediaType == ArticleMediaType.SmallImage)
                {
                    Images.Add(StringBuilder.CleanUrlFromSpecialCharacters(media.Url) + ".jpg");
                }
            }
            // If no article is found, InitView is skipped, so the list, prices and favourite state
            // stay unset and a popup is shown instead.
            Article = await _articleService.GetArticleById(_id);
            if (Article != null)
            {
                await InitView();
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(message: "Zu diesem Artikel liegen keine Daten vor.", title: "Vorsicht"), shouldDismissPrevious: false);
            }
            // Raised on both paths so the empty-info note is refreshed once loading is done.
            await RaisePropertyChanged(() => ShowEmptyArticleInfoNote);
            FireInitComplete.Invoke(this, EventArgs.Empty);
            Initializing = false;
        }

        private async Task InitView()
        {
            // A list already set on the service takes priority. Otherwise the articles of the same
            // material group are fetched.
            _allArticles = _articleService.PendingArticles ?? await _articleService.GetArticlesByMaterialGroup(Article.MaterialGroup);
            Title = Article.Name;
            CreateArticleHierachy();
            GetValidPrice();
            SetCurrentIndex();
            // The article counts as a favourite when the current user's article list contains its
            // id.
            int isFavorite = UserService.CurrentUser.Articles.FindIndex(a => a.Id.Equals(Article.Id));
            IsFavoriteArticle = (isFavorite >= 0);
            SubTitle = Article.Subline;
            // Raised after SetCurrentIndex, because both flags depend on the list and the index.
            await RaisePropertyChanged(() => NextArticleExists);
            await RaisePropertyChanged(() => PreviousArticleExists);
            FireInitializeFavoriteButton.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Needs _allMedia from Initialize, so it must run after Initialize. It shows a loading
        /// state while checking, and on failure sets a notification and returns false.
        /// </summary>
        public async Task<bool> CheckForMissingMedia()
        {
            IsLoading = true;
            LoadingMessage = "Lade Medien ...";
            bool result = await _articleMediaService.CheckMissingMedia(_allMedia);
            IsLoading = false;
            if (!result)
            {
                Notification = "Die Medien zu diesem Artikel konnten nicht geladen werden.";
            }
            return result;
        }

        protected override void DoGoBackCommand()
        {
            // Cleared when leaving, so a later detail view loads its related list by material
            // group instead of reusing this one.
            _articleService.PendingArticles = null;
            base.DoGoBackCommand();
        }
    }
}
