using MisaNor.Core.Extensions;
using MisaNor.Core.Services.Articles;
using Prinonor.Common.Debugging;
using MvvmCross.ViewModels;
using NodaMoney;
using System;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Statistics;

namespace MisaNor.Core.Wrapper.Statistics
{
    /// <summary>
    /// Wrapper arround a Entry
    /// </summary>
    public class StatisticEntryWrapper : MvxNotifyPropertyChanged
    {
        private readonly string _stmtThis;
        private readonly string _stmtLast;
        private readonly string _stmtBeforeLast;
        private readonly ISalesStatisticsService _service;
        private bool _skipCalc;
        private CancellationToken _cancellationToken;
        private Money _netAmount;
        private Money _netAmountPrv;
        private Money _netAmountBfr;
        private DateTime _start;
        private DateTime _end;
        private readonly object _sumLock = new object();

        /// <summary>
        /// true if receiving data
        /// </summary>
        public bool IsLoading { get; private set; }
        /// <summary>
        /// Quartal #1 / #2 Monat : Jan / Feb
        /// </summary>
        public string TimeSpan { get; set; }
        /// <summary>
        /// Identifier
        /// </summary>
        public int Identifier { get; set; }
        /// <summary>
        /// Year
        /// </summary>
        public int ActYear { get; set; }
        /// <summary>
        /// Quartals Wrapper
        /// </summary>
        public StatisticEntryWrapper Quartal { get; set; }
        /// <summary>
        /// Netto Beträge im Zeitraum akt Jahr
        /// </summary>
        public Money NetAmount { get => _netAmount;
            set { _netAmount=value; RaisePropertyChanged(() => NetAmount); } }
        /// <summary>
        /// Netto Beträge im Zeitraum Vorjahr
        /// </summary>
        public Money NetAmountPrv
        {
            get => _netAmountPrv;
            set
            {
                _netAmountPrv = value; RaisePropertyChanged(() => NetAmountPrv);
            }
        }
        /// <summary>
        /// Netto Beträge im Zeitraum Vorvorjahr
        /// </summary>
        public Money NetAmountBfr
        {
            get => _netAmountBfr; set
            {
                _netAmountBfr = value;
                RaisePropertyChanged(() => NetAmountBfr);
            }
        }
        /// <summary>
        /// Differenz Nettobetrag Akt zu Vorraum
        /// </summary>
        public Money DifferencePrv => Money.Euro((NetAmount.Amount) - (NetAmountPrv.Amount));
        /// <summary>
        /// Differenz Nettobetrag Akt zu Vorlyraum
        /// </summary>
        public Money DifferenceBfr => Money.Euro((NetAmount.Amount) -(NetAmountBfr.Amount));
        /// <summary>
        /// Differenz Nettobetrag Vorraum zu Vorlyraum
        /// </summary>
        public Money DifferencePrvBfr => Money.Euro((NetAmountPrv.Amount) - (NetAmountBfr.Amount));
        /// <summary>
        /// Prozentuale Differenz Nettobetrag Akt zu Vorjahr
        /// </summary>
        public decimal PercentalDifferencePrv
        {
            get
            {
                // Returns zero instead of dividing when the current amount is zero, which would
                // otherwise throw; an unchanged amount also gives zero. The percentage is taken
                // relative to the current year, e.g. 1000 now and 800 before gives 200 / 1000 *
                // 100 = 20.00.
                if (NetAmount.Amount==decimal.Zero || DifferencePrv == new Money(0))
                    return decimal.Zero;
                else
                    return Math.Round(DifferencePrv / NetAmount * 100,2);
            }
        }
        /// <summary>
        /// Prozentuale Differenz Nettobetrag Akt zu Vorlyear
        /// </summary>
        public decimal PercentalDifferenceBfr
        {
            get
            {
                // Same zero guard as above, comparing the current year with the year before last;
                // the base is again the current amount.
                if (NetAmount.Amount == decimal.Zero || DifferenceBfr == new Money(0))
                    return decimal.Zero;
                else
                    return Math.Round(DifferenceBfr /NetAmount * 100,2);
            }
        }
        /// <summary>
        /// Prozentuale Differenz Nettobetrag Vorrjahr zu Vorvorjahr
        /// </summary>
        public decimal PercentalDifferencePrvBfr
        {
            get
            {
                // Here the base is the previous year, so a zero previous-year amount yields zero;
                // 500 previous and 400 before gives 100 / 500 * 100 = 20.00.
                if (NetAmountPrv.Amount == decimal.Zero || DifferencePrvBfr == new Money(0))
                    return decimal.Zero;
                else
                    return Math.Round(DifferencePrvBfr / NetAmountPrv * 100, 2);
            }
        }
        /// <summary>
        /// The differences and percentages are computed properties, so they must be re-announced
        /// whenever any of the three amounts changes; after cancellation no notifications are
        /// raised.
        /// </summary>
        private void RecalcDiffecerences()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                Logger.Info("cancelled");
                return;
            }
            RaisePropertyChanged(() => PercentalDifferenceBfr);
            RaisePropertyChanged(() => PercentalDifferencePrv);
            RaisePropertyChanged(() => PercentalDifferencePrvBfr);
            RaisePropertyChanged(() => DifferenceBfr);
            RaisePropertyChanged(() => DifferencePrv);
            RaisePropertyChanged(() => DifferencePrvBfr);
        }
        /// <summary>
        /// Konstruktor for Quartal Entry
        /// </summary>
        /// <param name="cancellationToken"></param>
        public StatisticEntryWrapper(CancellationToken cancellationToken)
        {
            IsLoading = false;
            _cancellationToken = cancellationToken;
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="stmtThis">SQL - Statement for actual Year</param>
        /// <param name="stmtLast">SQL - Statement for last Year</param>
        /// <param name="stmtBeforeLast">SQL - Statement for before last Year</param>
        /// <param name="service">Service for Query Data</param>
        /// <param name="skipCalc">Skip calculation -> for test</param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public StatisticEntryWrapper(string stmtThis, string stmtLast, string stmtBeforeLast, ISalesStatisticsService service, bool skipCalc,DateTime start,DateTime end,CancellationToken cancellationToken)
        {
            IsLoading = true;
            _stmtThis = stmtThis;
            _stmtLast = stmtLast;
            _stmtBeforeLast = stmtBeforeLast;
            _service = service;
            _skipCalc = skipCalc;
            _cancellationToken = cancellationToken;
            this._start = start;
            this._end = end;
        }
        private async Task CalculateMoneyAsync(SalesStatisticsViewModel vm)
        {
            // With skipCalc set the amounts are never queried and stay at their default value, and
            // IsLoading stays true.
            if (_skipCalc)
            {
                Logger.Info("_skipCalc is true. Not Calculating");
                Logger.Debug("_skipCalc is true. Not Calculating");
                Logger.Debug(nameof(_stmtThis));
                Logger.Debug(nameof(_stmtLast));
                Logger.Debug(nameof(_stmtBeforeLast));
                return;
            }

            if (_service == null)
            {
                return;
            }

            if(_cancellationToken.IsCancellationRequested)
            {
                Logger.Info("cancelled");
                return;
            }

            // The three queries run one after another for the same period shifted back by zero,
            // one and two years; each result is published, pushed into the quarter total and the
            // view model notified before the next query starts.
            var thisMoney =  Money.Euro( await _service.SendStmt(_start, _end, _stmtThis,_cancellationToken));
            NetAmount = thisMoney;
            // A monthly entry with a Quartal set adds its amount to that quarter, so the quarter
            // total is the sum of its months as they arrive.
            Quartal?.AddAmount(NetAmount);
            RecalcDiffecerences();
            
            // Cancellation is checked between the queries; an entry cancelled part way keeps the
            // amounts already loaded and IsLoading stays true.
            if (_cancellationToken.IsCancellationRequested)
            {
                Logger.Info("cancelled");
                return;
            }

            if (vm!=null)
                await vm.SalesArticleLoaded(_cancellationToken).ConfigureAwait(false);

            var lastMoney =  Money.Euro( await _service.SendStmt(_start.AddYears(-1), _end.AddYears(-1), _stmtLast,_cancellationToken));
            NetAmountPrv = lastMoney;
            Quartal?.AddAmountPrv(NetAmountPrv);
            RecalcDiffecerences();

            if (_cancellationToken.IsCancellationRequested)
            {
                Logger.Info("cancelled");
                return;
            }

            if (vm!=null)
                await vm.SalesArticleLoaded(_cancellationToken).ConfigureAwait(false);

            var beforeLastMoney = Money.Euro( await _service.SendStmt(_start.AddYears(-2), _end.AddYears(-2), _stmtBeforeLast,_cancellationToken));
            NetAmountBfr = beforeLastMoney;
            Quartal?.AddAmountBfr(NetAmountBfr);
            RecalcDiffecerences();

            // IsLoading only becomes false after all three years have loaded; an early return by
            // cancellation or a missing service leaves it true.
            IsLoading = false;
            if (vm!=null)
                await vm.SalesArticleLoaded(_cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// calculate Money - Task fire and forget
        /// </summary>
        /// <param name="vm">ViewModel to Notify when finishing</param>
        public void CalculateMoney(SalesStatisticsViewModel vm)
        {
            try
            {
                // The task is not awaited, so these catch blocks only see exceptions thrown before
                // the first await; later failures are left to FireAndForget.
                CalculateMoneyAsync(vm).FireAndForget();
            }
            catch (OperationCanceledException)
            {
                // Task was cancelled? Thats ok.
                Logger.Info("cancelled");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Add the given Money to Netto Before Nettoverkaufspreis
        /// </summary>
        /// <param name="netAmountBfr"></param>
        private void AddAmountBfr(Money netAmountBfr)
        {
            // Amounts are rebuilt as Euro from the raw decimals, so every value added is treated
            // as Euro whatever currency it held.
            lock (_sumLock)
                NetAmountBfr = Money.Euro(NetAmountBfr.Amount + netAmountBfr.Amount);
            RecalcDiffecerences();
        }
        /// <summary>
        /// Add the given Money to Netto Last Year
        /// </summary>
        /// <param name="netAmountPrv"></param>
        private void AddAmountPrv(Money netAmountPrv)
        {
            lock (_sumLock)
                NetAmountPrv= Money.Euro(NetAmountPrv.Amount + netAmountPrv.Amount);
            RecalcDiffecerences();
        }
        /// <summary>
        /// Add the given Money to Netto  this year
        /// </summary>
        /// <param name="netAmount"></param>
        private void AddAmount(Money netAmount)
        {
            lock (_sumLock)
                NetAmount = Money.Euro(NetAmount.Amount + netAmount.Amount);
            RecalcDiffecerences();
        }
    }
}
