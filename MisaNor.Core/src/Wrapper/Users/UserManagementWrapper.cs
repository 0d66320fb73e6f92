/*
 * Computes one district's monthly, quarterly and yearly turnover for the current year and the two
 * before it, then adds the figures into a shared header total. StartCalculation first reads the
 * twelve monthly results from the persistence service under district-and-month keys. When
 * January's entry is missing, it fetches statements for CustomerIds, recalculates every month and
 * fills fresh wrappers. Quarters and the year sum are then derived from the months and the months
 * are written back, after which SetLoaded clears IsLoading, refreshes bindings, adds the figures
 * to Header and reports completion to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Persistence;
using MisaNor.Core.ViewModels.Users;
using Prinonor.Common.Debugging;
using MvvmCross;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserManagementWrapper : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Only the parameterized constructors set this; the parameterless one keeps the default
        /// token, which is never cancelled.
        /// </summary>
        private readonly CancellationToken _cancellationToken;

        /// <summary>
        /// Each period wrapper is null until InitWrappers runs or StartCalculation loads it from
        /// the persistence service.
        /// </summary>
        public UserManagementTurnoverWrapper TurnoverSum { get; set; }
        public UserManagementTurnoverWrapper TurnoverJanuary { get; set; }
        public UserManagementTurnoverWrapper TurnoverFebruary { get; set; }
        public UserManagementTurnoverWrapper TurnoverMarch { get; set; }
        public UserManagementTurnoverWrapper TurnoverApril { get; set; }
        public UserManagementTurnoverWrapper TurnoverMay { get; set; }
        public UserManagementTurnoverWrapper TurnoverJune { get; set; }
        public UserManagementTurnoverWrapper TurnoverJuly { get; set; }
        public UserManagementTurnoverWrapper TurnoverAugust { get; set; }
        public UserManagementTurnoverWrapper TurnoverSeptember { get; set; }
        public UserManagementTurnoverWrapper TurnoverOctober { get; set; }
        public UserManagementTurnoverWrapper TurnoverNovember { get; set; }
        public UserManagementTurnoverWrapper TurnoverDecember { get; set; }
        public UserManagementTurnoverWrapper TurnoverQ1 { get; set; }
        public UserManagementTurnoverWrapper TurnoverQ2 { get; set; }
        public UserManagementTurnoverWrapper TurnoverQ3 { get; set; }
        public UserManagementTurnoverWrapper TurnoverQ4 { get; set; }
        /// <summary>
        /// Customer id list passed unchanged to SendStmts; a blank value means StartCalculation
        /// skips all work.
        /// </summary>
        public string CustomerIds { get; set; }

        private int _actYear;
        
        public int ActYear
        {
            get => _actYear;
            set
            {
                _actYear = value;
                RaisePropertyChanged(() => ActYear);
            }
        }

        /// <summary>
        /// True from the parameterized constructors and from StartCalculation until SetLoaded runs.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public UserManagementHeader Header { get; set; }
        
        /// <summary>
        /// Replaces every period wrapper with a fresh instance and drops any cached values; it is
        /// called before recalculation so that CalculateTurnovers and Sum have objects to fill.
        /// </summary>
        public void InitWrappers()
        {
            TurnoverSum = new UserManagementTurnoverWrapper();
            
            TurnoverJanuary = new UserManagementTurnoverWrapper();
            TurnoverFebruary = new UserManagementTurnoverWrapper();
            TurnoverMarch = new UserManagementTurnoverWrapper();

            TurnoverApril = new UserManagementTurnoverWrapper();
            TurnoverMay = new UserManagementTurnoverWrapper();
            TurnoverJune = new UserManagementTurnoverWrapper();
            
            TurnoverJuly = new UserManagementTurnoverWrapper();
            TurnoverAugust = new UserManagementTurnoverWrapper();
            TurnoverSeptember = new UserManagementTurnoverWrapper();
            
            TurnoverOctober = new UserManagementTurnoverWrapper();
            TurnoverNovember = new UserManagementTurnoverWrapper();
            TurnoverDecember = new UserManagementTurnoverWrapper();
            
            TurnoverQ1 = new UserManagementTurnoverWrapper();
            TurnoverQ2 = new UserManagementTurnoverWrapper();
            TurnoverQ3 = new UserManagementTurnoverWrapper();
            TurnoverQ4 = new UserManagementTurnoverWrapper();
        }

        public string DistrictId { get; set; }
        
        /// <summary>
        /// Not loading and no district; CustomerIds stays null, so StartCalculation on this
        /// instance only reports loaded.
        /// </summary>
        public UserManagementWrapper()
        {
            IsLoading = false;
            DistrictId = null;
        }

        /// <summary>
        /// Starts in the loading state but without CustomerIds, so StartCalculation returns right
        /// after the blank check unless CustomerIds is set first.
        /// </summary>
        public UserManagementWrapper(string district, UserManagementHeader header, CancellationToken cancellationToken)
        {
            Header = header;
            DistrictId = district;
            IsLoading = true;
            _cancellationToken = cancellationToken;
        }
        
        public UserManagementWrapper(string district, UserManagementHeader header, string customerIds, CancellationToken cancellationToken)
        {
            Header = header;
            DistrictId = district;
            CustomerIds = customerIds;
            IsLoading = true;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Adds each of the three amounts across the list, writes the totals into wrapper as euro
        /// values and returns that same instance; for months of 100, 200 and 300, the quarter
        /// turnover becomes 600. Amounts are added whatever their currency, and wrapper and every
        /// element must be non-null.
        /// </summary>
        UserManagementTurnoverWrapper Sum(UserManagementTurnoverWrapper wrapper, List<UserManagementTurnoverWrapper> wrappers)
        {
            decimal turnover = 0, turnoverPrev = 0, turnoverBefore = 0;
            
            foreach (var uw in wrappers)
            {
                turnover += uw.Turnover.Amount;
                turnoverPrev += uw.PreviousYearTurnover.Amount;
                turnoverBefore += uw.BeforeLastTurnover.Amount;
            }

            wrapper.Turnover = Money.Euro(turnover);
            wrapper.PreviousYearTurnover = Money.Euro(turnoverPrev);
            wrapper.BeforeLastTurnover = Money.Euro(turnoverBefore);

            return wrapper;
        }

        /// <summary>
        /// Sums statement values for one month in the current, previous and year-before-last UTC
        /// year, using the predicates from SalesStatisticsService.GetTimeExpression; a month with
        /// no matching statements yields zero. With the current year Y and month 3, the statements
        /// selected for Y, Y-1 and Y-2 fill Turnover, PreviousYearTurnover and BeforeLastTurnover.
        /// </summary>
        UserManagementTurnoverWrapper CalculateTurnovers(UserManagementTurnoverWrapper wrapper, List<DateValuePair> all, int month)
        {
            var currentYearStmts = all.Where(SalesStatisticsService.GetTimeExpression(month, DateTime.UtcNow.Year));
            var prevYearStmts = all.Where(SalesStatisticsService.GetTimeExpression(month, DateTime.UtcNow.AddYears(-1).Year));
            var beforeLastYearStmts = all.Where(SalesStatisticsService.GetTimeExpression(month, DateTime.UtcNow.AddYears(-2).Year));

            decimal currentTurnover = currentYearStmts.Sum(stmtTest => stmtTest.Value);
            decimal prevTurnover = prevYearStmts.Sum(stmtTest => stmtTest.Value);
            decimal beforeTurnover = beforeLastYearStmts.Sum(stmtTest => stmtTest.Value);

            wrapper.Turnover = Money.Euro(currentTurnover);
            wrapper.PreviousYearTurnover = Money.Euro(prevTurnover);
            wrapper.BeforeLastTurnover = Money.Euro(beforeTurnover);

            return wrapper;
        }

        /// <summary>
        /// Order matters: IsLoading clears first, then all properties are re-raised so bindings see
        /// the replaced wrapper objects, then the figures are added to Header, and only then is the
        /// view model told this item finished.
        /// </summary>
        private void SetLoaded(UserManagementViewModel vm)
        {
            IsLoading = false;
            
            RaiseAllPropertiesChanged();
            AddToHeader();

            vm.ItemLoaded(_cancellationToken);
        }

        /// <summary>
        /// This is async void, so callers cannot await it or catch its exceptions; completion is
        /// signalled only through SetLoaded calling vm.ItemLoaded.
        /// </summary>
        public async void StartCalculation(UserManagementViewModel vm, ISalesStatisticsService service)
        {
            IsLoading = true;

            // Blank ids skip loading and calculation but still go through SetLoaded, so the view
            // model hears back.
            if (string.IsNullOrWhiteSpace(CustomerIds))
            {
                Logger.Info($"{DistrictId}::CustomerIds is empty. Skipping calculation.");
                SetLoaded(vm);
                return;
            }
            
            // Cache keys combine the district and the month number; for example, district D7 gives
            // D7_1 for January through D7_12 for December.
            string key01 = $"{DistrictId}_{1}", key02 = $"{DistrictId}_{2}", key03 = $"{DistrictId}_{3}", key04 = $"{DistrictId}_{4}",
                key05 = $"{DistrictId}_{5}", key06 = $"{DistrictId}_{6}", key07 = $"{DistrictId}_{7}", key08 = $"{DistrictId}_{8}",
                key09 = $"{DistrictId}_{9}", key10 = $"{DistrictId}_{10}", key11 = $"{DistrictId}_{11}", key12 = $"{DistrictId}_{12}";
            // Months are read from the cache first; a missing entry comes back null, which the
            // January check below relies on.
            var persistenceService = Mvx.IoCProvider.Resolve<IPersistenceService>();
            TurnoverJanuary = (UserManagementTurnoverWrapper)persistenceService.GetData(key01);
            TurnoverFebruary = (UserManagementTurnoverWrapper)persistenceService.GetData(key02);
            TurnoverMarch = (UserManagementTurnoverWrapper)persistenceService.GetData(key03);
            TurnoverApril = (UserManagementTurnoverWrapper)persistenceService.GetData(key04);
            TurnoverMay = (UserManagementTurnoverWrapper)persistenceService.GetData(key05);
            TurnoverJune = (UserManagementTurnoverWrapper)persistenceService.GetData(key06);
            TurnoverJuly = (UserManagementTurnoverWrapper)persistenceService.GetData(key07);
            TurnoverAugust = (UserManagementTurnoverWrapper)persistenceService.GetData(key08);
            TurnoverSeptember = (UserManagementTurnoverWrapper)persistenceService.GetData(key09);
            TurnoverOctober = (UserManagementTurnoverWrapper)persistenceService.GetData(key10);
            TurnoverNovember = (UserManagementTurnoverWrapper)persistenceService.GetData(key11);
            TurnoverDecember = (UserManagementTurnoverWrapper)persistenceService.GetData(key12);

            // January's entry alone decides between using the cached months and a fresh
            // calculation of all twelve.
            if (persistenceService.GetData(key01) == null)
            {
                // The statement list is fetched once and reused for all twelve months.
                var statements = await service.SendStmts(CustomerIds, _cancellationToken);

                // A cancellation after the fetch skips calculating and persisting but still
                // reports loaded.
                if (_cancellationToken.IsCancellationRequested)
                {
                    SetLoaded(vm);
                    return;
                }
                
                // The fresh wrappers replace the null or cached values left by the reads above,
                // and include the quarter and sum wrappers filled below.
                InitWrappers();

                TurnoverJanuary = CalculateTurnovers(TurnoverJanuary, statements, 1);
                TurnoverFebruary = CalculateTurnovers(TurnoverFebruary, statements, 2);
                TurnoverMarch = CalculateTurnovers(TurnoverMarch, statements, 3);
                TurnoverApril = CalculateTurnovers(TurnoverApril, statements, 4);
                TurnoverMay = CalculateTurnovers(TurnoverMay, statements, 5);
                TurnoverJune = CalculateTurnovers(TurnoverJune, statements, 6);
                TurnoverJuly = CalculateTurnovers(TurnoverJuly, statements, 7);
                TurnoverAugust = CalculateTurnovers(TurnoverAugust, statements, 8);
                TurnoverSeptember = CalculateTurnovers(TurnoverSeptember, statements, 9);
                TurnoverOctober = CalculateTurnovers(TurnoverOctober, statements, 10);
                TurnoverNovember = CalculateTurnovers(TurnoverNovember, statements, 11);
                TurnoverDecember = CalculateTurnovers(TurnoverDecember, statements, 12);
            }
            
            // Each quarter is the sum of its three months and is computed on every run, whether
            // the months came from the cache or from calculation.
            TurnoverQ1 = Sum(TurnoverQ1, new List<UserManagementTurnoverWrapper>(new[] { TurnoverJanuary, TurnoverFebruary, TurnoverMarch }));
            TurnoverQ2 = Sum(TurnoverQ2, new List<UserManagementTurnoverWrapper>(new[] { TurnoverApril, TurnoverMay, TurnoverJune }));
            TurnoverQ3 = Sum(TurnoverQ3, new List<UserManagementTurnoverWrapper>(new[] { TurnoverJuly, TurnoverAugust, TurnoverSeptember })); 
            RaisePropertyChanged(() => TurnoverQ3);
            TurnoverQ4 = Sum(TurnoverQ4, new List<UserManagementTurnoverWrapper>(new[] { TurnoverOctober, TurnoverNovember, TurnoverDecember }));
            RaisePropertyChanged(() => TurnoverQ4);

            // The yearly total sums the twelve months directly rather than the quarters; decimal
            // addition gives the same figures either way.
            TurnoverSum = Sum(TurnoverSum, new List<UserManagementTurnoverWrapper>(
                new[] {
                    TurnoverJanuary, TurnoverFebruary, TurnoverMarch, TurnoverApril,
                    TurnoverMay, TurnoverJune, TurnoverJuly, TurnoverAugust, 
                    TurnoverSeptember, TurnoverOctober, TurnoverNovember, TurnoverDecember
                }
            ));

            // All twelve months are written back on every run, cached or freshly calculated, under
            // the same keys read above; quarters and the sum are not stored and are rebuilt each
            // time.
            persistenceService.PersistData(key01, TurnoverJanuary);
            persistenceService.PersistData(key02, TurnoverFebruary);
            persistenceService.PersistData(key03, TurnoverMarch);
            persistenceService.PersistData(key04, TurnoverApril);
            persistenceService.PersistData(key05, TurnoverMay);
            persistenceService.PersistData(key06, TurnoverJune);
            persistenceService.PersistData(key07, TurnoverJuly);
            persistenceService.PersistData(key08, TurnoverAugust);
            persistenceService.PersistData(key09, TurnoverSeptember);
            persistenceService.PersistData(key10, TurnoverOctober);
            persistenceService.PersistData(key11, TurnoverNovember);
            persistenceService.PersistData(key12, TurnoverDecember);

            SetLoaded(vm);
        }

        /// <summary>
        /// Adds every period of this district into the matching period of the shared Header through
        /// the header's AddToWrapper. A missing header is logged as an error, and a cancelled token
        /// adds nothing, so a cancelled district leaves the totals untouched.
        /// </summary>
        void AddToHeader()
        {
            if (Header == null)
            {
                Logger.Log("Header == null", Prinonor.Common.Debugging.Severity.Error);
                return;
            }

            if (_cancellationToken.IsCancellationRequested)
                return;
            
            Header.AddToWrapper(Header.TurnoverSum, TurnoverSum);
            
            Header.AddToWrapper(Header.TurnoverJanuary, TurnoverJanuary);
            Header.AddToWrapper(Header.TurnoverFebruary, TurnoverFebruary);
            Header.AddToWrapper(Header.TurnoverMarch, TurnoverMarch);
            Header.AddToWrapper(Header.TurnoverApril, TurnoverApril);
            Header.AddToWrapper(Header.TurnoverMay, TurnoverMay);
            Header.AddToWrapper(Header.TurnoverJune, TurnoverJune);
            Header.AddToWrapper(Header.TurnoverJuly, TurnoverJuly);
            Header.AddToWrapper(Header.TurnoverAugust, TurnoverAugust);
            Header.AddToWrapper(Header.TurnoverSeptember, TurnoverSeptember);
            Header.AddToWrapper(Header.TurnoverOctober, TurnoverOctober);
            Header.AddToWrapper(Header.TurnoverNovember, TurnoverNovember);
            Header.AddToWrapper(Header.TurnoverDecember, TurnoverDecember);
            Header.AddToWrapper(Header.TurnoverQ1, TurnoverQ1);
            Header.AddToWrapper(Header.TurnoverQ2, TurnoverQ2);
            Header.AddToWrapper(Header.TurnoverQ3, TurnoverQ3);
            Header.AddToWrapper(Header.TurnoverQ4, TurnoverQ4);
        }

        /// <summary>
        /// Adds the three amounts of wrapperTurnover into headerTurnover in place and stores them
        /// as euro; for example, a header of 1000 plus a district of 250 leaves 1250. Does nothing
        /// once this object's token is cancelled, and subclasses can override it.
        /// </summary>
        public virtual void AddToWrapper(UserManagementTurnoverWrapper headerTurnover, UserManagementTurnoverWrapper wrapperTurnover)
        {
            if (_cancellationToken.IsCancellationRequested)
                return;
            
            var turnover = headerTurnover.Turnover.Amount + wrapperTurnover.Turnover.Amount;
            var prev = headerTurnover.PreviousYearTurnover.Amount + wrapperTurnover.PreviousYearTurnover.Amount;
            var beforeLast = headerTurnover.BeforeLastTurnover.Amount + wrapperTurnover.BeforeLastTurnover.Amount;
            
            headerTurnover.Turnover = Money.Euro(turnover);
            headerTurnover.PreviousYearTurnover = Money.Euro(prev);
            headerTurnover.BeforeLastTurnover = Money.Euro(beforeLast);
        }
    }
}
