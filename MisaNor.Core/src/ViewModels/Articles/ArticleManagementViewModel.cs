/*
 * View model for a searchable, filterable list of article templates. Init loads the templates,
 * gives them to a FilterFunctions instance and applies any search text and filters restored from
 * saved state. FilterAndSearch runs the text search first, then each filter in turn, and publishes
 * the result. Whenever a filter or search is active, that result is also stored on the article
 * service as PendingArticles; going back clears it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MisaNor.Core.Filter;
using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Articles;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Articles
{
    public class ArticleManagementViewModel : BaseNavigationViewModel
    {
        private readonly IArticleService _articleService;

        //filter and search
        private List<BaseFilter<ArticleTemplate>> _filters;
        /// <summary>
        /// True only when at least one filter is set. FilterAndSearch raises its change
        /// notification, since this property has no setter.
        /// </summary>
        public bool FiltersVisible => Filters != null && Filters.Any();
        public List<BaseFilter<ArticleTemplate>> Filters
        {
            get => _filters;
            set
            {
                _filters = value;
                RaisePropertyChanged(() => Filters);
            }
        }

        /// <summary>
        /// Created by the first Init, and needed by FilterAndSearch and FilterVisibility.
        /// </summary>
        private FilterFunctions<ArticleTemplate> _filterFunctions;

        //data
        private ObservableCollection<ArticleTemplate> _articleTemplates;
        public ObservableCollection<ArticleTemplate> ArticleTemplates
        {
            get => _articleTemplates;
            set
            {
                _articleTemplates = value;
                RaisePropertyChanged(() => ArticleTemplates);
            }
        }
        
        // search bar
        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }
        /// <summary>
        /// Search text still to be applied, coming either from the state bundle or from a search
        /// issued before Init.
        /// </summary>
        private string _lcSearch;

        public ArticleManagementViewModel(IArticleService articleService,
            IPopupCreator popupCreator,
            IUserService userService,
            IMvxNavigationService navigationService
        ) : base(popupCreator, userService, navigationService)
        {
            _articleService = articleService;
            
            // default title
            Title = "Artikelübersicht";
        }

        /// <summary>
        /// IsLoading stays true across the load. This lets ReloadFromBundle leave a restored search
        /// for Init to apply.
        /// </summary>
        public async void Init()
        {
            base.Init();
            IsLoading = true;

            // load articles
            var res = await _articleService.GetArticleTemplates(false, true);
            var tmp = new ObservableCollection<ArticleTemplate>(res);

            var filterAndSearch = true;

            if (_filterFunctions == null)
                _filterFunctions = new FilterFunctions<ArticleTemplate>();

            _filterFunctions.SetUnfilteredItems(tmp);

            if (!string.IsNullOrWhiteSpace(_lcSearch))
            {
                _filterFunctions.ActiveSearchString = _lcSearch;
                SearchString = _lcSearch;
            }

            // With no filters yet, an empty list is used and only the search runs. Filters that
            // are already present are reapplied through ApplyFilter, which also searches, so the
            // later FilterAndSearch call is skipped.
            if (Filters == null)
                // init filters for this list
                Filters = new List<BaseFilter<ArticleTemplate>>();
            else
            {
                filterAndSearch = false;
                ApplyFilter(Filters);
            }
            
            if (filterAndSearch)
                FilterAndSearch();
            
            IsLoading = false;
        }

        public void ApplyFilter(List<BaseFilter<ArticleTemplate>> filters)
        {
            Filters = filters;
            FilterAndSearch(true);
        }
        
        /// <summary>
        /// The search result replaces ArticleTemplates first. Each filter then narrows a copy of it
        /// in list order, so with two filters an item must pass both.
        /// </summary>
        public void FilterAndSearch(bool filterAll = false)
        {
            if (_filterFunctions != null)
                ArticleTemplates = _filterFunctions.Search(_filterFunctions.FilterByArticleTemplate, true, filterAll);

            var tmp = new ObservableCollection<ArticleTemplate>(ArticleTemplates);

            // _filters must not be null here; Init sets it before filtering.
            foreach (var filter in _filters)
            {
                tmp = filter.Filter(tmp.ToList()).ToObservableCollection();
            }

            ArticleTemplates = tmp;
            
            RaisePropertyChanged(() => FiltersVisible);

            // PendingArticles is null when no filter and no search are active. Otherwise it holds
            // the BaseArticle of each ArticleWrapper in the result, skipping other kinds of
            // template.
            _articleService.PendingArticles =
                !FiltersVisible && (_filterFunctions == null || !_filterFunctions.IsFilterActive)
                    ? null
                    : tmp.OfType<ArticleWrapper>().Select(item => item.BaseArticle).ToList();
        }

        
        /// <summary>
        /// The search string and the filters are written into the bundle before the base class
        /// saves its own state.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<ArticleTemplate>.SaveSearchStringToBundle(_filterFunctions, bundle);
            bundle = _filters.SaveFiltersToBundle(bundle);
            base.SaveStateToBundle(bundle);
        }

        /// <summary>
        /// When not loading, the restored search goes through DoFilterCommand, which applies it at
        /// once or keeps it for Init. During a load it stays in _lcSearch for Init to pick up.
        /// </summary>
        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);

            _lcSearch = FilterFunctions<ArticleTemplate>.ReloadSearchStringFromBundle(state);
            
            if (!IsLoading && !string.IsNullOrWhiteSpace(_lcSearch))
            {
                DoFilterCommand(_lcSearch);
                SearchString = _lcSearch;
            }
            
            Filters = Filters.ReloadFilterByStrings(state);
        }
        
        private MvxCommand<string> _filterCommand;
        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }
        private void DoFilterCommand(string key)
        {
            // Before Init has loaded the articles, the key is held for Init to apply.
            if (_filterFunctions == null)
            {
                _lcSearch = key;
                return;
            }

            _filterFunctions.ActiveSearchString = key;
            
            FilterAndSearch();
        }

        /// <summary>
        /// Shows the result of Filter(false, null) directly, without the search step or the filter
        /// list. It requires Init to have created _filterFunctions.
        /// </summary>
        public void FilterVisibility()
        {
            ArticleTemplates = _filterFunctions.Filter(false, null);
        }

        protected override void DoGoBackCommand()
        {
            _articleService.PendingArticles = null;
            base.DoGoBackCommand();
        }
    }
}
