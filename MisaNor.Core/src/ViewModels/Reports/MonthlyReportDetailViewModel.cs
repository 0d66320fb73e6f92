/*
 * Loads one monthly report and turns its daily travel reports and receipts into the totals a
 * detail screen binds to: kilometres, fuel litres, mileage readings, per-receipt-type sums,
 * catering and grand totals. Initialize drives the sequence: it fetches the report, builds one
 * zeroed wrapper per receipt type, adds each receipt into its matching wrapper and the running
 * total, then derives catering and group sums. The order matters, because receipts can only land
 * in wrappers that already exist, and the group sums read wrapper totals that must already be
 * filled. The per-type money properties are computed on read from the wrapper list and have no
 * change notification of their own, so the final RaiseAllPropertiesChanged is what refreshes them.
 */
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Wrapper.Reports;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Services.Users;
using MisaNor.Core.Models.Users;
using NodaMoney;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Prinonor.MvvmCross.Plugins.Popup;
using MisaNor.Core.ViewModels.Navigation;

namespace MisaNor.Core.ViewModels.Reports
{
    /// <summary>
    /// Receives a Parameter through Prepare before Initialize runs, following the MvvmCross
    /// navigation lifecycle; Title, the popup creator, the user service and the navigation service
    /// are handled by the base class.
    /// </summary>
    public class MonthlyReportDetailViewModel : BaseNavigationViewModel, IMvxViewModel<MonthlyReportDetailViewModel.Parameter>
    {
        /// <summary>
        /// Supplies the report itself, including its daily reports, receipts and user.
        /// </summary>
        private readonly IMonthlyReportService _monthlyReportService;
        /// <summary>
        /// Used here only to fetch the list of receipt types that seeds ReceiptWrapper.
        /// </summary>
        private readonly ITravelReportService _travelReportService;

        /// <summary>
        /// Starts as an empty Parameter, so if Prepare were never called the report would be
        /// requested with MonthlyReportId 0.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        private Money _cateringWrapperMoney;
        /// <summary>
        /// Sum of CateringCosts over all daily reports, recomputed from zero by
        /// CalculateCateringExpenditures.
        /// </summary>
        public Money CateringWrapperMoney
        {
            get { return _cateringWrapperMoney; }
            set
            {
                _cateringWrapperMoney = value;
                RaisePropertyChanged(() => CateringWrapperMoney);
            }
        }

        private Money _cateringDeductionWrapperMoney;
        /// <summary>
        /// Sum of CateringDeduction over all daily reports; added to the catering costs to form
        /// SumCatering.
        /// </summary>
        public Money CateringDeductionWrapperMoney
        {
            get { return _cateringDeductionWrapperMoney; }
            set
            {
                _cateringDeductionWrapperMoney = value;
                RaisePropertyChanged(() => CateringDeductionWrapperMoney);
            }
        }

        /// <summary>
        /// Total of the wrapper whose receipt type Id is 20010, or zero when no such wrapper exists
        /// or ReceiptWrapper is null. The wrapper properties below follow the same pattern with
        /// their own Id, looking the wrapper up twice per read.
        /// </summary>
        public Money GasolineWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20010") != null) return GetWrapperForId("20010").TotalExpenses;
                return new Money(0);
            }
        }
        public Money CarRepairWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20020") != null) return GetWrapperForId("20020").TotalExpenses;
                return new Money(0);
            }
        }
        public Money CarCareWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20030") != null) return GetWrapperForId("20030").TotalExpenses;
                return new Money(0);
            }
        }
        public Money OvernightWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20040") != null) return GetWrapperForId("20040").TotalExpenses;
                return new Money(0);
            }
        }
        public Money TaxiWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20070") != null) return GetWrapperForId("20070").TotalExpenses;
                return new Money(0);
            }
        }
        public Money ParkingWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20080") != null) return GetWrapperForId("20080").TotalExpenses;
                return new Money(0);
            }
        }
        public Money ShippingWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20090") != null) return GetWrapperForId("20090").TotalExpenses;
                return new Money(0);
            }
        }
        /// <summary>
        /// Returns the sum of the 20100 and 20110 totals only when wrappers for both Ids exist; if
        /// either one is missing, the result is zero rather than the other total alone.
        /// </summary>
        public Money OfficeAndOfficeWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20100") != null && GetWrapperForId("20110") != null) return Money.Add(GetWrapperForId("20100").TotalExpenses, GetWrapperForId("20110").TotalExpenses);
                return new Money(0);
            }
        }
        public Money GiftWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20120") != null) return GetWrapperForId("20120").TotalExpenses;
                return new Money(0);
            }
        }
        public Money MealWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20130") != null) return GetWrapperForId("20130").TotalExpenses;
                return new Money(0);
            }
        }
        public Money AdditionalCostsWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20140") != null) return GetWrapperForId("20140").TotalExpenses;
                return new Money(0);
            }
        }
        public Money AdditionalCostsVklWrapperMoney
        {
            get
            {
                if (GetWrapperForId("20150") != null) return GetWrapperForId("20150").TotalExpenses;
                return new Money(0);
            }
        }
        /// <summary>
        /// TotalKilometres times 0.30 as money; for example 1,000 km gives 300. Computed on each
        /// read and refreshed by RaiseAllPropertiesChanged.
        /// </summary>
        public Money MoneyValueTotalKilometres
        {
            get
            {
                return new Money(TotalKilometres * 0.30);
            }
        }
        /// <summary>
        /// Same factor applied to the private kilometres, so 250 private km gives 75.
        /// </summary>
        public Money MoneyValuePrivateKilometres
        {
            get
            {
                return new Money(TotalPrivateKilometres * 0.30);
            }
        }

        private MonthlyReport _monthlyReport;
        public MonthlyReport MonthlyReport
        {
            get { return _monthlyReport; }
            set
            {
                _monthlyReport = value;
                RaisePropertyChanged(() => MonthlyReport);
            }
        }

        private User _user;
        public User User
        {
            get { return _user; }
            set
            {
                _user = value;
                RaisePropertyChanged(() => User);
            }
        }

        /// <summary>
        /// Remains false when the user has no car, so mileage readings are only looked up for a car
        /// whose IsPrivateCar is false.
        /// </summary>
        private bool _showCompanyCarInformation;
        public bool ShowCompanyCarInformation
        {
            get { return _showCompanyCarInformation; }
            set
            {
                _showCompanyCarInformation = value;
                RaisePropertyChanged(() => ShowCompanyCarInformation);
            }
        }

        private int _milesStart;
        /// <summary>
        /// Starting mileage of the first car on the earliest daily report that lists any car; zero
        /// when that car entry is null.
        /// </summary>
        public int MilesStart
        {
            get { return _milesStart; }
            set
            {
                _milesStart = value;
                RaisePropertyChanged(() => MilesStart);
            }
        }

        private int _milesEnd;
        /// <summary>
        /// Ending mileage of the first car on the latest daily report that lists any car.
        /// </summary>
        public int MilesEnd
        {
            get { return _milesEnd; }
            set
            {
                _milesEnd = value;
                RaisePropertyChanged(() => MilesEnd);
            }
        }

        private int _totalKilometres;
        /// <summary>
        /// Accumulated with += in CalculateMonthlyReportValues, so it relies on starting at zero
        /// for a fresh instance.
        /// </summary>
        public int TotalKilometres
        {
            get { return _totalKilometres; }
            set
            {
                _totalKilometres = value;
                RaisePropertyChanged(() => TotalKilometres);
            }
        }

        private int _totalPrivateKilometres;
        public int TotalPrivateKilometres
        {
            get { return _totalPrivateKilometres; }
            set
            {
                _totalPrivateKilometres = value;
                RaisePropertyChanged(() => TotalPrivateKilometres);
            }
        }

        private int _totalBusinessKilometres;
        public int TotalBusinessKilometres
        {
            get { return _totalBusinessKilometres; }
            set
            {
                _totalBusinessKilometres = value;
                RaisePropertyChanged(() => TotalBusinessKilometres);
            }
        }


        private double _totalLiters;
        /// <summary>
        /// Only receipts with a positive GasolineLiters value add to this total.
        /// </summary>
        public double TotalLiters
        {
            get { return _totalLiters; }
            set
            {
                _totalLiters = value;
                RaisePropertyChanged(() => TotalLiters);
            }
        }

        private Money _sumCar;
        /// <summary>
        /// Combined totals of receipt type Ids 20010, 20020 and 20030, filled by CalculateSums.
        /// </summary>
        public Money SumCar
        {
            get { return _sumCar; }
            set
            {
                _sumCar = value;
                RaisePropertyChanged(() => SumCar);
            }
        }

        private Money _sumCatering;
        public Money SumCatering
        {
            get { return _sumCatering; }
            set
            {
                _sumCatering = value;
                RaisePropertyChanged(() => SumCatering);
            }
        }

        private Money _sumReceipts;
        /// <summary>
        /// Combined totals of every receipt type outside the car group, except Id 20040.
        /// </summary>
        public Money SumReceipts
        {
            get { return _sumReceipts; }
            set
            {
                _sumReceipts = value;
                RaisePropertyChanged(() => SumReceipts);
            }
        }

        private Money _totalExpenses;
        /// <summary>
        /// Set to zero at the start of Initialize, then grows by each receipt's value and finally
        /// by SumCatering, so it ends as all receipts plus catering.
        /// </summary>
        public Money TotalExpenses
        {
            get { return _totalExpenses; }
            set
            {
                _totalExpenses = value;
                RaisePropertyChanged(() => TotalExpenses);
            }
        }

        private List<MonthlyReportReceiptWrapper> _receiptWrapper;
        /// <summary>
        /// One wrapper per receipt type returned by the travel report service, each holding the
        /// running money total for receipts of that type.
        /// </summary>
        public List<MonthlyReportReceiptWrapper> ReceiptWrapper
        {
            get { return _receiptWrapper; }
            set
            {
                _receiptWrapper = value;
                RaisePropertyChanged(() => ReceiptWrapper);
            }
        }

        public MonthlyReportDetailViewModel(IMonthlyReportService monthlyReportService, IPopupCreator popupCreator, IUserService userService, ITravelReportService travelReportService, IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _monthlyReportService = monthlyReportService;
            _travelReportService = travelReportService;
        }

        /// <summary>
        /// Only stores the parameter; the report is fetched later in Initialize, which reads
        /// NavigationParameter.MonthlyReportId.
        /// </summary>
        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The rest of this method dereferences MonthlyReport, its DailyReports, Receipts and
            // User without null checks, so the service is expected to return a fully populated
            // report.
            MonthlyReport = await _monthlyReportService.GetMonthlyReportById(NavigationParameter.MonthlyReportId);
            // Sorting by date makes FirstOrDefault and LastOrDefault below pick the earliest and
            // latest reports with cars, which gives the mileage readings their start and end
            // meaning.
            MonthlyReport.DailyReports = MonthlyReport.DailyReports.OrderBy(dailyReport => dailyReport.Date).ToList();
            Title = $"Monatsbericht {MonthlyReport.Month} {MonthlyReport.Year}";
            User = MonthlyReport.User;

            // The sums must start at zero before the Money.Add calls below accumulate into them.
            TotalExpenses = new Money(0);
            SumCar = new Money(0);
            SumCatering = new Money(0);
            SumReceipts = new Money(0);

            // Must finish before CalculateMonthlyReportValues, because AddReceiptValue can only
            // credit receipts to wrappers that already exist.
            await CreateReceiptWrapper();
            CalculateMonthlyReportValues(MonthlyReport.DailyReports);

            if (User.Car != null)
            {
                ShowCompanyCarInformation = !User.Car.IsPrivateCar;
            }
            if (ShowCompanyCarInformation)
            {
                TravelReport firstTravelReport = MonthlyReport.DailyReports.FirstOrDefault(item => item.Cars != null && item.Cars.Any());
                TravelReport lastTravelReport = MonthlyReport.DailyReports.LastOrDefault(item => item.Cars != null && item.Cars.Any());

                // When no daily report lists a car, both readings keep their previous values.
                if (firstTravelReport != null && lastTravelReport != null)
                {
                    MilesStart = firstTravelReport.Cars.FirstOrDefault()?.MileageStart ?? 0;
                    MilesEnd = lastTravelReport.Cars.FirstOrDefault()?.MileageEnd ?? 0;
                }
            }

            // We need to refresh the list so that the UI is updated
            ReceiptWrapper = new List<MonthlyReportReceiptWrapper>(ReceiptWrapper);

            // Catering and group sums run after the receipts have been distributed, since
            // CalculateSums reads the filled wrapper totals.
            CalculateCateringExpenditures();
            CalculateSums();

            // Receipts were already added to TotalExpenses one by one, so only catering is added
            // here; SumCar and SumReceipts are separate breakdowns and are not added again.
            TotalExpenses = Money.Add(TotalExpenses, SumCatering);
            // Raises notifications for the computed wrapper properties and the kilometre money
            // values, which have no setters that could raise them.
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Replaces any existing list with fresh zero-total wrappers, so calling it again discards
        /// previously added receipt values.
        /// </summary>
        public async Task CreateReceiptWrapper()
        {
            List<ReceiptType> receiptTypes = await _travelReportService.GetAllReceiptTypes();
            ReceiptWrapper = new List<MonthlyReportReceiptWrapper>();

            foreach (ReceiptType receiptType in receiptTypes)
            {
                MonthlyReportReceiptWrapper newReceiptWrapper = new MonthlyReportReceiptWrapper()
                {
                    ReceiptType = receiptType,
                    TotalExpenses = new Money(0)
                };
                ReceiptWrapper.Add(newReceiptWrapper);
            }
        }

        /// <summary>
        /// Resets both catering values to zero first, so repeated calls recompute rather than
        /// double them.
        /// </summary>
        private void CalculateCateringExpenditures()
        {
            CateringWrapperMoney = new Money(0);
            CateringDeductionWrapperMoney = new Money(0);
            foreach (TravelReport travelReport in MonthlyReport.DailyReports)
            {
                CateringWrapperMoney = Money.Add(CateringWrapperMoney, travelReport.CateringCosts);
                CateringDeductionWrapperMoney = Money.Add(CateringDeductionWrapperMoney, travelReport.CateringDeduction);
            }
            SumCatering = Money.Add(CateringWrapperMoney, CateringDeductionWrapperMoney);
        }

        /// <summary>
        /// Adds the kilometre counts of the given reports onto the current totals, then routes
        /// every receipt of MonthlyReport through AddReceiptValue; the receipts come from the
        /// report, not from the list argument.
        /// </summary>
        public void CalculateMonthlyReportValues(List<TravelReport> travelReports)
        {
            foreach (TravelReport travelReport in travelReports)
            {
                TotalKilometres += travelReport.Kilometres;
                TotalPrivateKilometres += travelReport.PrivateKilometres;
                TotalBusinessKilometres += travelReport.BusinessKilometres;
            }

            foreach (Receipt receipt in MonthlyReport.Receipts)
            {
                AddReceiptValue(receipt);
                if (receipt.GasolineLiters > 0)
                {
                    TotalLiters += receipt.GasolineLiters;
                }
            }
        }

        /// <summary>
        /// Adds the receipt's value to every wrapper whose type Id equals the receipt's
        /// ReceiptTypeId; a receipt matching no wrapper still counts toward TotalExpenses.
        /// </summary>
        private void AddReceiptValue(Receipt receipt)
        {
            foreach (MonthlyReportReceiptWrapper wrapper in ReceiptWrapper)
            {
                if (wrapper.ReceiptType.Id == receipt.ReceiptTypeId)
                {
                    wrapper.TotalExpenses = Money.Add(wrapper.TotalExpenses, receipt.MoneyValue);
                }
            }

            TotalExpenses = Money.Add(TotalExpenses, receipt.MoneyValue);
            RaisePropertyChanged(() => ReceiptWrapper);
        }

        /// <summary>
        /// Each wrapper lands in at most one group: Ids 20010 to 20030 go to SumCar, 20040 is left
        /// out, and all others go to SumReceipts. Both sums accumulate, so they must be zero before
        /// this runs.
        /// </summary>
        private void CalculateSums()
        {
            foreach (MonthlyReportReceiptWrapper wrapper in ReceiptWrapper)
            {
                // Sum for the car information
                if (wrapper.ReceiptType.Id.Equals("20010") ||
                    wrapper.ReceiptType.Id.Equals("20020") ||
                    wrapper.ReceiptType.Id.Equals("20030"))
                {
                    SumCar = Money.Add(SumCar, wrapper.TotalExpenses);
                }
                // Sum for all receipts, except the overnight stay information
                else
                {
                    if (!wrapper.ReceiptType.Id.Equals("20040"))
                    {
                        SumReceipts = Money.Add(SumReceipts, wrapper.TotalExpenses);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first wrapper with an equal Id, or null when the list is
        /// null or nothing matches.
        /// </summary>
        private MonthlyReportReceiptWrapper GetWrapperForId(string id)
        {
            if (ReceiptWrapper != null)
            {
                foreach (MonthlyReportReceiptWrapper wrapper in ReceiptWrapper)
                {
                    if (wrapper.ReceiptType.Id.Equals(id)) return wrapper;
                }
                return null;
            }
            else return null;
        }

        /// <summary>
        /// Navigation payload; MonthlyReportId can only be set from inside this assembly.
        /// </summary>
        public class Parameter
        {
            public int MonthlyReportId { get; internal set; }
        }
    }
}
