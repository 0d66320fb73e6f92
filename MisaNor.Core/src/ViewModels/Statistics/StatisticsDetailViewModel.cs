/*
 * Shows the article sales statistics for one period and lets the user re-sort them by column.
 * Prepare stores the navigation parameter. Initialize uses its Identifier both to load the
 * statistics and to build the German title: -1 means the whole year, 1 to 12 the months and 13 to
 * 16 the quarters. Initialize then sorts by article id. Later, the sort command re-sorts the
 * current list by the column name it receives. One Is...Selected flag marks the active sort
 * column, and IsAscending flips on every sort, so repeated clicks alternate the direction.
 */
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Statistics
{
    public class StatisticsDetailViewModel : BaseNavigationViewModel, IMvxViewModel<StatisticsDetailViewModel.Parameter>
    {
        private const string TitlePrefix = "Umsatzdetails";
        private CancellationTokenSource _cancellationTokenSource;
        private readonly ISalesStatisticsService _salesStatisticsService;
        private List<Models.Articles.ArticleSalesStatistic> _articleSalesStatistics;
        /// <summary>
        /// After a sort, true means the shown list is ascending, and the next sort, on any column,
        /// will be descending.
        /// </summary>
        private bool _isAscending;
        /// <summary>
        /// These eight flags mark the active sort column. After each sort at most one of them is
        /// true, and none is true when the column name is unknown.
        /// </summary>
        private bool _isArticleDescriptionSelected;
        private bool _isCustomerSelected;
        private bool _isCustomerIdSelected;
        private bool _isAmountSelected;
        private bool _isNetPriceSelected;
        private bool _isPercentalDiscountSelected;
        private bool _isDateSelected;
        private bool _isArticleIdSelected;
        /// <summary>
        /// The default Parameter has Identifier 0. That value matches no title case, so Title is
        /// not set when Prepare has not supplied a parameter.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public List<Models.Articles.ArticleSalesStatistic> ArticleSalesStatistics
        {
            get => _articleSalesStatistics;
            set
            {
                _articleSalesStatistics = value;
                RaisePropertyChanged(() => ArticleSalesStatistics);
            }
        }

        public bool IsAscending
        {
            get => _isAscending;
            set
            {
                _isAscending = value;
                RaisePropertyChanged(() => IsAscending);
            }
        }

        public bool IsArticleDescriptionSelected
        {
            get => _isArticleDescriptionSelected;
            set
            {
                _isArticleDescriptionSelected = value;
                RaisePropertyChanged(() => IsArticleDescriptionSelected);
            }
        }

        public bool IsCustomerSelected
        {
            get => _isCustomerSelected;
            set
            {
                _isCustomerSelected = value;
                RaisePropertyChanged(() => IsCustomerSelected);
            }
        }

        public bool IsCustomerIdSelected
        {
            get => _isCustomerIdSelected;
            set
            {
                _isCustomerIdSelected = value;
                RaisePropertyChanged(() => IsCustomerIdSelected);
            }
        }

        public bool IsAmountSelected
        {
            get => _isAmountSelected;
            set
            {
                _isAmountSelected = value;
                RaisePropertyChanged(() => IsAmountSelected);
            }
        }

        public bool IsNetPriceSelected
        {
            get => _isNetPriceSelected;
            set
            {
                _isNetPriceSelected = value;
                RaisePropertyChanged(() => IsNetPriceSelected);
            }
        }

        public bool IsPercentalDiscountSelected
        {
            get => _isPercentalDiscountSelected;
            set
            {
                _isPercentalDiscountSelected = value;
                RaisePropertyChanged(() => IsPercentalDiscountSelected);
            }
        }

        public bool IsDateSelected
        {
            get => _isDateSelected;
            set
            {
                _isDateSelected = value;
                RaisePropertyChanged(() => IsDateSelected);
            }
        }

        public bool IsArticleIdSelected
        {
            get => _isArticleIdSelected;
            set
            {
                _isArticleIdSelected = value;
                RaisePropertyChanged(() => IsArticleIdSelected);
            }
        }

        private MvxCommand<string> _clickButtonSortCommand;

        public IMvxCommand ClickButtonSortCommand
        {
            get
            {
                // The command is created lazily on the first get and then reused.
                _clickButtonSortCommand = _clickButtonSortCommand ?? new MvxCommand<string>(DoClickButtonSortCommand);
                return _clickButtonSortCommand;
            }
        }

        /// <summary>
        /// Clicks are ignored until Initialize has loaded the statistics. The string argument must
        /// equal the nameof of one of the Is...Selected properties; any other value leaves every
        /// flag false and keeps the current order.
        /// </summary>
        public async void DoClickButtonSortCommand(string selected)
        {
            if (ArticleSalesStatistics == null)
                return;
            ArticleSalesStatistics = await SortArticleSalesStatistics(ArticleSalesStatistics, selected);
        }
        public StatisticsDetailViewModel(IPopupCreator popupCreator, IUserService userService, ISalesStatisticsService salesStatisticsService,
            IMvxNavigationService navigationService)
            : base(popupCreator, userService, navigationService)
        {
            _salesStatisticsService = salesStatisticsService;
        }

        /// <summary>
        /// MvvmCross calls Prepare before Initialize, so NavigationParameter is already set when
        /// Initialize reads Identifier.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            _cancellationTokenSource = new CancellationTokenSource();
            // IsLoading stays true for the whole load, including the title lookup and the first
            // sort.
            IsLoading = true;
            var identifier = NavigationParameter.Identifier;

            SubTitle = _salesStatisticsService.GetCustomerProductSubtitle();
            // The same Identifier selects both the statistics period and the title text below.
            var stats = await _salesStatisticsService.GetSalesStatisticsForPendingValues(identifier);

            var actYear = await UserService.GetActualYear(ActYearType.Statistics);
            // For example, identifier 14 with an actual year of 2024 gives "Umsatzdetails Quartal
            // 2 2024". Values outside -1 and 1 to 16 leave Title unchanged.
            switch (identifier)
            {
                case -1:
                    Title = $"{TitlePrefix} Gesamt {actYear}";
                    break;

                case 1:
                    Title = $"{TitlePrefix} Januar {actYear}";
                    break;

                case 2:
                    Title = $"{TitlePrefix} Februar {actYear}";
                    break;

                case 3:
                    Title = $"{TitlePrefix} März {actYear}";
                    break;

                case 4:
                    Title = $"{TitlePrefix} April {actYear}";
                    break;

                case 5:
                    Title = $"{TitlePrefix} Mai {actYear}";
                    break;

                case 6:
                    Title = $"{TitlePrefix} Juni {actYear}";
                    break;

                case 7:
                    Title = $"{TitlePrefix} Juli {actYear}";
                    break;

                case 8:
                    Title = $"{TitlePrefix} August {actYear}";
                    break;

                case 9:
                    Title = $"{TitlePrefix} September {actYear}";
                    break;

                case 10:
                    Title = $"{TitlePrefix} Oktober {actYear}";
                    break;

                case 11:
                    Title = $"{TitlePrefix} November {actYear}";
                    break;

                case 12:
                    Title = $"{TitlePrefix} Dezember {actYear}";
                    break;

                case 13:
                    Title = $"{TitlePrefix} Quartal 1 {actYear}";
                    break;

                case 14:
                    Title = $"{TitlePrefix} Quartal 2 {actYear}";
                    break;

                case 15:
                    Title = $"{TitlePrefix} Quartal 3 {actYear}";
                    break;

                case 16:
                    Title = $"{TitlePrefix} Quartal 4 {actYear}";
                    break;
            };
            // IsAscending starts as false, so this first sort orders by article id ascending and
            // leaves IsAscending true.
            ArticleSalesStatistics = await SortArticleSalesStatistics(stats, nameof(IsArticleIdSelected));
            IsLoading = false;
        }

        public class Parameter
        {
            /// <summary>
            /// The setter is internal, so only code in this assembly can set the period.
            /// </summary>
            public int Identifier { get; internal set; }
        }

        /// <summary>
        /// Clears every column flag so that the switch in the sort can set exactly one of them.
        /// </summary>
        private void SetAllSelectedFalse()
        {
            IsArticleIdSelected = false;
            IsArticleDescriptionSelected = false;
            IsCustomerSelected = false;
            IsCustomerIdSelected = false;
            IsAmountSelected = false;
            IsNetPriceSelected = false;
            IsPercentalDiscountSelected = false;
            IsDateSelected = false;
        }

        /// <summary>
        /// Returns a new ordered list and does not reorder the input in place. The flags and
        /// IsAscending are changed inside the task body.
        /// </summary>
        private Task<List<Models.Articles.ArticleSalesStatistic>> SortArticleSalesStatistics(List<Models.Articles.ArticleSalesStatistic> all, string selected)
        {
            return Task.Factory.StartNew(() =>
            {
                SetAllSelectedFalse();
                // Keys are boxed as object and compared with the default comparer. A null
                // description or customer name sorts before all others in ascending order.
                Func<Models.Articles.ArticleSalesStatistic, object> keySelector;

                switch (selected)
                {
                    case nameof(IsArticleIdSelected):
                        IsArticleIdSelected = true;
                        keySelector = c => c.ArticleId;
                        break;

                    case nameof(IsArticleDescriptionSelected):
                        IsArticleDescriptionSelected = true;
                        keySelector = c => c.Article?.Description;
                        break;

                    case nameof(IsCustomerSelected):
                        IsCustomerSelected = true;
                        keySelector = c => c.Customer?.Name;
                        break;

                    case nameof(IsCustomerIdSelected):
                        IsCustomerIdSelected = true;
                        keySelector = c => c.CustomerId;
                        break;

                    case nameof(IsAmountSelected):
                        IsAmountSelected = true;
                        keySelector = c => c.OrderedAmount;
                        break;

                    case nameof(IsNetPriceSelected):
                        IsNetPriceSelected = true;
                        keySelector = c => c.NetAmountValue;
                        break;

                    case nameof(IsPercentalDiscountSelected):
                        IsPercentalDiscountSelected = true;
                        keySelector = c => c.GrossReduction;
                        break;

                    case nameof(IsDateSelected):
                        IsDateSelected = true;
                        keySelector = c => c.BillingDate;
                        break;

                    default:
                        // A constant key leaves the original order unchanged, because OrderBy and
                        // OrderByDescending are stable. IsAscending still flips in this case.
                        keySelector = c => true;
                        SetAllSelectedFalse();
                        break;
                }

                // The direction depends only on the previous sort, not on the column. For example,
                // after an ascending sort by article id, a click on date sorts by date descending,
                // and the next click on date sorts it ascending.
                if (IsAscending)
                {
                    IsAscending = false;
                    all = all.OrderByDescending(keySelector).ToList();
                }
                else
                {
                    IsAscending = true;
                    all = all.OrderBy(keySelector).ToList();
                }
                
                return all;
            });
        }
    }
}
