/*
 * Drives the screen for viewing, creating and editing one travel report. Prepare stores the
 * navigation parameter, and Initialize then loads settings, the allowed dates, receipt types and
 * rented cars. It then loads an existing or pending report, or asks the view to pick a date, after
 * which CreateAndSetTravelReport builds a new one. The report's segments, cars and receipts are
 * wrapped in bindable collections, and edits to them, to break time or to meal checkboxes
 * recompute travel time, kilometres and the catering allowance. On "next", the state is validated,
 * written back into TravelReport, and stored as the service's pending report before navigating to
 * the single-reports view.
 */
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.TimePicker.Models;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Reports;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using NodaMoney;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace MisaNor.Core.ViewModels.Reports
{
    /// <summary>
    /// Holds the loaded or new TravelReport together with editable wrapper collections, and writes
    /// the values the user edits back into TravelReport at several points (kilometres, catering
    /// cost and the full save in SavePendingReport).
    /// </summary>
    public class TravelReportDetailViewModel : BaseNavigationViewModel, IMvxViewModel<TravelReportDetailViewModel.Parameter>
    {
        readonly ISingleReportService _singleReportService;
        readonly ITravelReportService _travelReportService;
        readonly ICateringService _cateringService;
        readonly IPopupCreator _popupCreator;
        readonly ISynchronizationService _synchronizationService;
        /// <summary>
        /// Backing field for TravelReport; most methods below dereference it, so they assume a
        /// report has been loaded or created.
        /// </summary>
        TravelReport _travelReport;

        public TravelReport TravelReport
        {
            get { return _travelReport;}
            set {
                // Raising all properties is needed because many getters (Kilometres,
                // CanDeleteReport and others) read from the report, so every binding must refresh
                // when it is replaced.
                _travelReport = value;
            RaisePropertyChanged(() => TravelReport);
            RaiseAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Position of the receipt type with Id "20010" in the filtered ReceiptTypes list; stays 0
        /// if no such type exists.
        /// </summary>
        public int GasolineReceiptIndex { get; private set; }
        /// <summary>
        /// Computed only from the three meal flags, so CalcAndSetCateringCosts raises its change
        /// notification explicitly.
        /// </summary>
        public bool ShowCateringNote => BreakfastChecked || LunchChecked || DinnerChecked;

        public int Kilometres
        {
            // A read-only report shows its stored total; while editing, the value comes from the
            // field that CalculateKilometres fills.
            get { return TravelReport != null && !IsEditable ? TravelReport.Kilometres : _kilometres; }
            set
            {
                _kilometres = value;
                RaisePropertyChanged(() => Kilometres);

                // Reads TravelReport, so setting this before a report exists would fail; business
                // kilometres are re-announced only when the total grows past the stored value.
                if (Kilometres > TravelReport.Kilometres)
                    RaisePropertyChanged(() => BusinessKilometres);
            }
        }

        public int PrivateKilometres
        {
            get { return _privateKilometres; }
            set
            {
                _privateKilometres = value;
                RaisePropertyChanged(() => PrivateKilometres);
                // Business kilometres depend on the private share, so bindings for both are
                // refreshed.
                RaisePropertyChanged(() => BusinessKilometres);
            }
        }

        /// <summary>
        /// Lowest allowed odometer start; InitCars sets it from the last car's MileageEnd or from
        /// the service for a new company-car report.
        /// </summary>
        public int MinKilometres
        {
            get { return _minKilometres; }
            set
            {
                _minKilometres = value;
                RaisePropertyChanged(() => MinKilometres);
            }
        }

        public int BusinessKilometres
        {
            get { return _businessKilometres; }
            set
            {
                _businessKilometres = value;
                RaisePropertyChanged(() => BusinessKilometres);
            }
        }

        public List<ReceiptType> ReceiptTypes { get; set; }

        /// <summary>
        /// Business kilometres at or above this value make CalculateKilometres show a warning
        /// notification.
        /// </summary>
        private const int KilometreWarning = 1000;
        private int _kilometres;
        private int _privateKilometres;
        private int _minKilometres;
        private int _businessKilometres;

        public ObservableCollection<TravelSegmentWrapper> TravelSegments
        {
            get { return _travelSegments; }
            set
            {
                _travelSegments = value;
                RaisePropertyChanged(() => TravelSegments);
            }
        }

        public TimeSpan BreakMinutes
        {
            get { return _breakMinutes; }
            set
            {
                _breakMinutes = value;
                // Travel time is total segment time minus the break, so both the time text and the
                // catering allowance are recomputed before the change is announced.
                CheckTimes();
                CalcAndSetCateringCosts();
                RaisePropertyChanged(() => BreakMinutes);
            }
        }

        public Money CateringCost
        {
            get { return _cateringCost; }
            set
            {
                _cateringCost = value;
                RaisePropertyChanged(() => CateringCost);
            }
        }

        public string TotalTravelTime
        {
            get { return _totalTravelTime; }
            set
            {
                _totalTravelTime = value;
                RaisePropertyChanged(() => TotalTravelTime);
            }
        }

        public bool BreakfastChecked
        {
            get { return _breakfastChecked; }
            set
            {
                _breakfastChecked = value;
                // Each meal flag changes the allowance deduction; the returned Task is not awaited
                // in a setter, so the recalculation runs on without being awaited.
                CalcAndSetCateringCosts();
                RaisePropertyChanged(() => BreakfastChecked);
            }
        }

        public bool LunchChecked
        {
            get { return _lunchChecked; }
            set
            {
                _lunchChecked = value;
                CalcAndSetCateringCosts();
                RaisePropertyChanged(() => LunchChecked);
            }
        }

        public bool DinnerChecked
        {
            get { return _dinnerChecked; }
            set
            {
                _dinnerChecked = value;
                CalcAndSetCateringCosts();
                RaisePropertyChanged(() => DinnerChecked);
            }
        }

        /// <summary>
        /// Counts one or fewer entries as empty because InitCars always puts a header row at index
        /// 0, so only rows after it are real cars.
        /// </summary>
        public bool CarsListEmpty => Cars == null || Cars.Count <= 1;

        public ObservableCollection<CarWrapper> Cars
        {
            get { return _cars; }
            set
            {
                _cars = value;
                RaisePropertyChanged(() => Cars);
                RaisePropertyChanged(() => CarsListEmpty);
            }
        }

        public bool UserHasCompanyCar
        {
            get { return _userHasCompanyCar; }
            set
            {
                _userHasCompanyCar = value;
                // Whether the "add car" option is shown follows directly from owning a company
                // car.
                IsAddCarVisible = value;
                RaisePropertyChanged(() => UserHasCompanyCar);
            }
        }

        public bool UserHasPrivateCar
        {
            get { return _userHasPrivateCar; }
            set
            {
                _userHasPrivateCar = value;
                RaisePropertyChanged(() => UserHasPrivateCar);
            }
        }

        public bool IsAddCarVisible
        {
            get { return _isAddCarVisible; }
            set
            {
                _isAddCarVisible = value;
                RaisePropertyChanged(() => IsAddCarVisible);
            }
        }

        public bool IsAddPrivateCarVisible
        {
            get { return _isAddPrivateCarVisible; }
            set
            {
                _isAddPrivateCarVisible = value;
                RaisePropertyChanged(() => IsAddPrivateCarVisible);
            }
        }

        public ObservableCollection<ReceiptWrapper> Receipts
        {
            get { return _receipts; }
            set
            {
                _receipts = value;
                RaisePropertyChanged(() => Receipts);
            }
        }

        public ObservableCollection<RefundingItem> Refundings
        {
            get { return _refundings; }
            set
            {
                _refundings = value;
                RaisePropertyChanged(() => Refundings);
            }
        }

        public bool CanDeleteReport
        {
            get
            {
                // Deletion needs an editable report that already has an Id, in addition to the
                // service's permission stored in the backing field.
                return IsEditable && _canDeleteReport &&  TravelReport?.Id != null;
            }
            set
            {
                _canDeleteReport = value;
                RaisePropertyChanged(() => CanDeleteReport);
            }
        }

        public string SubtractHeader
        {
            get
            {
                return _subtractHeader;
            }
            set
            {
                // Equal values return early so bindings are not notified again when
                // SetCateringFields writes the same amounts on each recalculation.
                if (_subtractHeader == value)
                    return;
                _subtractHeader = value;
                RaisePropertyChanged(() => SubtractHeader);
            }
        }

        public Money BreakfastSubstract
        {
            get
            {
                return _breakfastSubstract;
            }
            set
            {
                if (_breakfastSubstract == value)
                    return;
                _breakfastSubstract = value;
                RaisePropertyChanged(() => BreakfastSubstract);
            }
        }

        public Money LunchSubstract
        {
            get
            {
                return _lunchSubstract;
            }
            set
            {
                if (_lunchSubstract == value)
                    return;
                _lunchSubstract = value;
                RaisePropertyChanged(() => LunchSubstract);
            }
        }

        public Money DinnerSubstract
        {
            get
            {
                return _dinnerSubstract;
            }
            set
            {
                if (_dinnerSubstract == value)
                    return;
                _dinnerSubstract = value;
                RaisePropertyChanged(() => DinnerSubstract);
            }
        }

        public Money TotalSubstract
        {
            get
            {
                return _totalSubstract;
            }
            set
            {
                if (_totalSubstract == value)
                    return;
                _totalSubstract = value;
                RaisePropertyChanged(() => TotalSubstract);
            }
        }

        public DateTime MinCreationDate { get; set; }

        public List<TravelReportCar> RentedCars { get; set; }

        /// <summary>
        /// Per-receipt cap taken from the user settings in Initialize; GetCateringOptions counts no
        /// receipt above it and each ReceiptWrapper receives its amount.
        /// </summary>
        public Money MaxAmountReceipt { get; set; }

        public List<DateTime> ValidDates
        {
            get { return _validDates; }
            set {
                _validDates = value;
                RaisePropertyChanged(() => ValidDates);
            }
        }

        /// <summary>
        /// Raised to make the view show its date dialog, either when no report was loaded or when a
        /// chosen date is rejected.
        /// </summary>
        public event EventHandler DateIsInValid;
        public event EventHandler SalesManagerModeDeactivated;

        /// <summary>
        /// Commands are created on first access and cached in their backing fields.
        /// </summary>
        public IMvxCommand NextViewCommand => _nextViewCommand ?? (_nextViewCommand = new MvxCommand(GotoNextView));
        private async void GotoNextView()
        {
            // An empty or whitespace message means ReportValid found no error.
            var errorMessage = ReportValid();
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                // An editable report is stored as the pending report and id -1 is passed, so the
                // next view works on that pending copy; a read-only report is addressed by its
                // real Id instead.
                var id = SavePendingReport() ? -1 : TravelReport.Id;
                await NavigateTo<TravelReportSingleReportsViewModel, TravelReportSingleReportsViewModel.Parameter>(new TravelReportSingleReportsViewModel.Parameter() { TravelReportId = id.ToString() });
            }
            else
            {
                Logger.Log("Report nicht valide. Wird nicht gespeichert." + errorMessage);
                _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", errorMessage));
            }
        }

        public IMvxCommand DeleteSegmentCommand => _deleteSegmentCommand ?? (_deleteSegmentCommand = new MvxCommand<TravelSegmentWrapper>(DeleteSegment));
        private async void DeleteSegment(TravelSegmentWrapper segment)
        {
            if (segment == null)
            {
                Logger.Log("Segment == null");
                return;
            }

            // After removing a segment the remaining ones are renamed to keep "Reise 1..n"
            // contiguous, adjacent-time errors are rechecked and the allowance is recalculated
            // since travel time changed.
            TravelSegments.Remove(segment);
            UpdateSegmentNames();
            CheckTimes();
            await CalcAndSetCateringCosts();
        }

        public IMvxCommand AddTravelSegmentCommand => _addTravelSegmentCommand ?? (_addTravelSegmentCommand = new MvxCommand(AddTravelSegment));
        private async void AddTravelSegment()
        {
            if (TravelSegments == null)
                TravelSegments = new ObservableCollection<TravelSegmentWrapper>();

            // New segments start at 00:00–00:00 and inherit the current edit mode.
            var newElement = new TravelSegmentWrapper(new TravelSegment())
            {
                IsEditable = IsEditable,
                Segment = { Start = TimeSpan.FromHours(0), End = TimeSpan.FromHours(0) }
            };

            TravelSegments.Add(newElement);
            UpdateSegmentNames();
            CheckTimes();
            await CalcAndSetCateringCosts();
        }

        public IMvxCommand AddCarCommand => _addCarCommand ?? (_addCarCommand = new MvxCommand(AddCar));
        private void AddCar()
        {
            if (Cars == null)
                Cars = new ObservableCollection<CarWrapper>();

            var normalCar = new Car
            {
                IsRentedCar = true,
                IsPrivateCar = false,
            };

            // A car added by the user is always a rented, non-private car.
            Cars.Add(new CarWrapper(this, normalCar, IsEditable));

            // Adding to the existing collection does not go through the Cars setter, so the
            // emptiness flag is raised here by hand.
            RaisePropertyChanged(() => CarsListEmpty);
        }

        public IMvxCommand RemoveCarCommand => _removeCarCommand ?? (_removeCarCommand = new MvxCommand<CarWrapper>(RemoveCar));
        private void RemoveCar(CarWrapper car)
        {
            Cars.Remove(car);
            RaisePropertyChanged(() => CarsListEmpty);

            // After a removal the private-car option is offered again unless the user has a
            // company car, and totals are recomputed without the removed row.
            IsAddPrivateCarVisible = !UserHasCompanyCar;
            CalculateKilometres();
        }

        public IMvxCommand AddReceiptCommand => _addReceiptCommand ?? (_addReceiptCommand = new MvxCommand(AddReceipt));
        private async void AddReceipt()
        {
            // A new receipt is dated to the report's day; ReceiptIndex -1 marks that no type is
            // chosen yet, which ReportValid reports as an error.
            var wrapper = new ReceiptWrapper(this, new Receipt()
            {
                Date = DateTime.UtcNow,
                ReceiptDate = TravelReport.Date,
                MoneyValueAmount = 0
            })
            {
                IsEditable = IsEditable,
                ReceiptIndex = -1,
                MaxAmountReceipt = MaxAmountReceipt.Amount
            };

            if (Receipts == null)
                Receipts = new ObservableCollection<ReceiptWrapper> { wrapper };
            else
                Receipts.Add(wrapper);
            await CalcAndSetCateringCosts();
        }

        public IMvxCommand RemoveReceiptCommand => _removeReceiptCommand ?? (_removeReceiptCommand = new MvxCommand<ReceiptWrapper>(RemoveReceipt));
        /// <summary>
        /// Labels for the break-time picker; a new instance is built on each access.
        /// </summary>
        public TimePickerStrings BreakMinutesStrings => new TimePickerStrings() { HoursText = "Stunden", MinutesText = "Minuten" };
        private async void RemoveReceipt(ReceiptWrapper wrapper)
        {
            Receipts?.Remove(wrapper);

            await CalcAndSetCateringCosts();
        }

        public IMvxCommand DeleteReportCommand => _deleteReportCommand ?? (_deleteReportCommand = new MvxCommand(DoDeleteReportCommand));
        private void DoDeleteReportCommand()
        {
            // Deletion happens only through the confirm callback of this dialog; the cancel action
            // is null, so declining does nothing.
            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Der Reisebericht wird unwiderruflich gelöscht. Fortfahren?", "Ja, den Reisebericht löschen", "Nein, den Reisebericht nicht löschen", DeleteReport, null));
        }

        private async void DeleteReport()
        {
            IsLoading = true;
            LoadingMessage = "wird gelöscht...";
            // The loading overlay is shown while the service deletes; on success the view closes,
            // otherwise it stays open with an error popup.
            bool res = await _travelReportService.DeleteTravelReport(TravelReport);
            IsLoading = false;
            if (!res)
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", $"Der Reisebericht konnte nicht gelöscht werden."));
            else
                Close(this);
        }

        /// <summary>
        /// Defaults to a Parameter with ReportId 0, which Initialize treats as a new report if
        /// Prepare was not called.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();

        public TravelReportDetailViewModel(
            ISingleReportService singleReportService,
            ITravelReportService travelReportService,
            ICateringService cateringService,
            IUserService userService,
            IPopupCreator popupCreator,
            ISynchronizationService synchronizationService,
            IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _singleReportService = singleReportService;
            _travelReportService = travelReportService;
            _cateringService = cateringService;
            UserService = userService;
            _popupCreator = popupCreator;
            _synchronizationService = synchronizationService;
            Title = "Reisebericht";
            // The screen starts in loading state; Initialize or CreateTravelReport clears it.
            IsLoading = true;
        }

        public void Prepare(Parameter parameter)
        {
            NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // While _initial is true, CalculateKilometres suppresses the high-kilometre warning
            // during loading.
            _initial = true;
            var id = NavigationParameter.ReportId;

            //// must be set here and not in the constructor 'cause user could have changed since the app has started
            IsEditable = (id <= 0);
            IsAddPrivateCarVisible = false;

            var settings = await UserService.LoadSettings();
            MaxAmountReceipt = settings.MaxReceiptMoney;

            ValidDates = await _singleReportService.GetValidTravelReportDates(UserService.CurrentUser);

            MinCreationDate = await _travelReportService.GetFirstPossibleDateForTravelReport(ValidDates, UserService.CurrentUser, true);
            ReceiptTypes = await _travelReportService.GetAllReceiptTypes();
            // Receipt types "20050" and "20060" are removed; SavePendingReport applies the same
            // filter so that ReceiptIndex values point to the same entries in both places.
            ReceiptTypes = ReceiptTypes.Where(type => !type.Id.Equals("20050") && !type.Id.Equals("20060")).ToList();
            RentedCars = await _travelReportService.GetRentedCars();

            // Must run after the filtering above, because the stored index refers to the filtered
            // list.
            SetGasolineReceiptIndex();

            // On a fresh instance TravelSegments and Receipts are still null here, so this returns
            // null and CalcAndSetCateringCosts builds options on every call.
            _options = await GetCateringOptions();

            _createReport = (id <= 0);
            // A pending report left by a previous save takes precedence over the requested id, so
            // returning to this screen restores unsaved edits.
            if ((id > 0) || (_travelReportService.PendingReport != null))
            {
                TravelReport = _travelReportService.PendingReport ?? await _travelReportService.GetTravelReportById(id);

                if (TravelReport == null)
                {
                    IsLoading = false;
                    _popupCreator.ShowSimplePopup(new PopupOptions("Fehler", $"Der Reisebericht mit der Id {id} konnte nicht geladen werden.", "Ok", null, CloseView));
                    return;
                }

                SetTitle();

                PrivateKilometres = TravelReport.PrivateKilometres;
                // Final edit mode: only reports that are not fully synchronized, not marked
                // deleted, and created by the current user's DistrictId stay editable.
                IsEditable = TravelReport != null && TravelReport.SyncStatus != Models.Synchronization.SynchronizationStatus.Ok && !_synchronizationService.CheckIfDeleted(TravelReport) && TravelReport.CreatingUserId.Equals(UserService.CurrentUser.DistrictId);
                // InitSegments and InitReceipts are async void and run without being awaited; only
                // InitCars is awaited before loading ends.
                InitSegments();
                await InitCars();
                InitReceipts();
                IsLoading = false;
            }
            else if (DateIsInValid != null)
            {
                // A first possible creation date that is today or later means today already has a
                // report, so the view is closed after an error popup.
                if (MinCreationDate.CompareTo(DateTime.UtcNow) >= 0)
                {
                    IsLoading = false;
                    _popupCreator.ShowSimplePopup(new PopupOptions("Fehler", $"Heute kann kein Reisebericht mehr angelegt werden, da für den heutigen Tag schon ein Bericht existiert.", "Ok", null, CloseView));
                }
                else
                    DateIsInValid(this, new TravelReportEventArgs(null, false, false, false) { ShowInitialDialog = true });
            }
            // From here on kilometre changes may trigger the warning.
            _initial = false;

            // Asked of the service even when no report was loaded and TravelReport is still null.
            CanDeleteReport = await _travelReportService.CanDeleteTravelReport(TravelReport);
        }

        private void SetGasolineReceiptIndex()
        {
            // The loop does not break, so if several types had Id "20010" the last one would win.
            for (int i = 0; i < ReceiptTypes.Count; i++)
            {
                if (ReceiptTypes[i].Id.Equals("20010"))
                {
                    GasolineReceiptIndex = i;
                }
            }
        }

        private async void InitSegments()
        {
            // A new collection is built and assigned at the end, so reinitializing replaces the
            // segments instead of appending duplicates.
            var segments = new ObservableCollection<TravelSegmentWrapper>();// reset Travel Segments to avoid dublicates

            if (TravelReport == null) return;

            for (int i = 0; TravelReport.TravelSegments != null && i < TravelReport.TravelSegments.Count; i++)
            {
                var s = new TravelSegmentWrapper(TravelReport.TravelSegments[i]) { IsEditable = IsEditable };
                s.Name = "Reise " + (i + 1);
                segments.Add(s);
            }
            // A report without segments gets one 00:00–00:00 segment on the report's date, added
            // both to the model and to the wrappers.
            if (TravelReport.TravelSegments == null)
            {
                TravelReport.TravelSegments = new List<TravelSegment> { new TravelSegment { Start = new TimeSpan(0, 0, 0, 0), End = new TimeSpan(0, 0, 0, 0), Date = TravelReport.Date.Date } };
                var segment = new TravelSegmentWrapper(TravelReport.TravelSegments[0]) { IsEditable = IsEditable, Name = "Reise 1" };
                segments.Add(segment);
            }
            TravelSegments = segments;
            // Each of these setters already triggers a catering recalculation (BreakMinutes also
            // rechecks times); the final awaited call makes sure the result reflects all four
            // values.
            BreakfastChecked = TravelReport.BreakfastChecked;
            LunchChecked = TravelReport.LunchChecked;
            DinnerChecked = TravelReport.DinnerChecked;
            BreakMinutes = TimeSpan.FromMinutes(TravelReport.BreakMinutes);

            await CalcAndSetCateringCosts();
        }

        private async Task InitCars()
        {
            if (TravelReport == null) return;

            // Car ownership comes from the report's creating user if known, otherwise from the
            // current user; a car with IsPrivateCar counts as private, any other assigned car as a
            // company car.
            if (TravelReport.CreatingUser == null)
            {
                UserHasCompanyCar = (UserService.CurrentUser.CarId != null && !UserService.CurrentUser.Car.IsPrivateCar);
                UserHasPrivateCar = (UserService.CurrentUser.CarId != null && UserService.CurrentUser.Car.IsPrivateCar);
            }
            else
            {
                UserHasCompanyCar = (TravelReport.CreatingUser.CarId != null && !TravelReport.CreatingUser.Car.IsPrivateCar);
                UserHasPrivateCar = (TravelReport.CreatingUser.CarId != null && TravelReport.CreatingUser.Car.IsPrivateCar);
            }

            var tmpCars = new ObservableCollection<CarWrapper>();

            // Row 0 is a header without a car whose text fields hold column titles; with a company
            // car it shows odometer columns, otherwise only driven kilometres.
            var header = new CarWrapper(this, null, false)
            {
                IsRentedCar = false,
                IsHeader = true,
                IsPrivateCar = !UserHasCompanyCar,
                StartKilometres = UserHasCompanyCar ? "Tachostand Beginn" : "",
                EndKilometres = UserHasCompanyCar ? "Tachostand Ende" : "Gefahrene Kilometer",
                PrivateKilometres = UserHasCompanyCar ? "Privatkilometer" : "",
                DrivenBusinessKilometres = UserHasCompanyCar ? "Dienstkilometer" : "",
                LicensePlate = UserHasCompanyCar ? "Kfz-Kennzeichen" : ""
            };

            tmpCars.Add(header);

            if (TravelReport != null && TravelReport.Cars != null)
            {
                foreach (var travelVehicle in TravelReport.Cars)
                {
                    // Overwritten for each car, so MinKilometres ends up as the last car's end
                    // mileage.
                    MinKilometres = travelVehicle.MileageEnd;

                    var carWrapper = new CarWrapper(this, travelVehicle.Car, IsEditable)
                    {
                        IsPrivateCar = travelVehicle.PrivateCar,
                        StartKilometres = travelVehicle.MileageStart.ToString(),
                        EndKilometres = travelVehicle.MileageEnd.ToString(),
                        PrivateKilometres = travelVehicle.PrivateKilometers.ToString()
                    };

                    tmpCars.Add(carWrapper);
                }
            }

            // Only a new, editable report with no stored cars gets the user's own car pre-filled.
            if (tmpCars.Count == 1 && IsEditable && _createReport)
            {
                if(UserHasCompanyCar && IsEditable)
                {
                    // For a company car the starting odometer value is fetched from the service
                    // and used as the start value of the pre-filled row.
                    MinKilometres = await CalculateMinKilometres();
                }

                if (UserService.CurrentUser.CarId != null && UserService.CurrentUser.Car != null)
                {
                    var carWrapper = new CarWrapper(this, UserService.CurrentUser.Car, IsEditable)
                    {
                        IsPrivateCar = !UserHasCompanyCar,
                        StartKilometres = UserHasCompanyCar ? MinKilometres.ToString() : "0",
                    };

                    tmpCars.Add(carWrapper);
                }
            }

            Cars = tmpCars;
            // Totals are computed once the full car list, header included, is in place.
            CalculateKilometres();
        }

        private async void InitReceipts()
        {
            var tmpReceipts = new ObservableCollection<ReceiptWrapper>();

            if (TravelReport == null) return;

            for (int i = 0; TravelReport.Receipts != null && i < TravelReport.Receipts.Count; i++)
            {
                int indexReceiptType = 0;
                // The receipt's type is matched by Description against the filtered list; the last
                // match wins and an unmatched type leaves index 0.
                for (int j = 0; j < ReceiptTypes.Count; j++)
                {
                    if (ReceiptTypes[j].Description.Equals(TravelReport.Receipts[i].ReceiptType.Description))
                    {
                        indexReceiptType = j;
                    }
                }

                var wrapper = new ReceiptWrapper(this, TravelReport.Receipts[i])
                {
                    IsEditable = IsEditable,
                    ReceiptIndex = indexReceiptType,
                    MaxAmountReceipt = MaxAmountReceipt.Amount
                };
                tmpReceipts.Add(wrapper);
            }

            Receipts = tmpReceipts;
            await CalcAndSetCateringCosts();
        }

        public async void CreateAndSetTravelReport(DateTime time)
        {
            // The service checks whether a report may be created for this date and for the current
            // user.
            var args = await _travelReportService.CheckDateForTravelReport(time, UserService.CurrentUser, true);

            if (!args.Success)
            {
                // A rejected date is passed back to the view with the service's event arguments.
                FireDateIsInvalid(args);
                return;
            }

            // On a warning the user decides: confirming creates the report and passes on the
            // service's AdjustSingleReports flag; declining reopens the date dialog.
            if (args.ShowWarning)
                _popupCreator.ShowSimplePopup(new PopupOptions("Warnung", args.Message, "Ja, Bericht anlegen", "Nein, Bericht nicht anlegen",
                    () => CreateTravelReport(time, args.AdjustSingleReports),
                    () => FireDateIsInvalid(new TravelReportEventArgs(null, false, false, false) { ShowInitialDialog = true })
                ), true);
            else
                await CreateTravelReport(time);
        }

        private void FireDateIsInvalid(TravelReportEventArgs args)
        {
            if (DateIsInValid != null)
                DateIsInValid(this, args);
        }

        private async Task CreateTravelReport(DateTime time, bool adjustUnAttachedSingleReports = false)
        {
            // A new report starts with only its date and the Inserted sync status; the Init
            // methods then build its default segment, car rows and receipt list.
            TravelReport = new TravelReport
            {
                Date = time,
                SyncStatus = Models.Synchronization.SynchronizationStatus.Inserted
            };

            SetTitle();
            InitSegments();
            await InitCars();
            InitReceipts();

            IsLoading = false;
        }

        protected override void DeleteChanges()
        {
            // The pending report is cleared so that the next Initialize does not restore the
            // discarded edits.
            _travelReportService.PendingReport = null;
            base.DeleteChanges();
        }

        private void SetTitle()
        {
            if (TravelReport == null) return;

            var date = $"{TravelReport.Date:dd.MM.yyyy}";
            var culture = CultureInfo.CurrentCulture;
            // The weekday name comes from the current culture; the date itself is always formatted
            // as dd.MM.yyyy.
            var day = culture.DateTimeFormat.GetDayName(TravelReport.Date.DayOfWeek);

            Title = "Reisebericht für " + day + ", " + date;
            // Subtitle is set only when the creating user is known; otherwise it keeps its
            // previous value.
            if(TravelReport.CreatingUser != null) SubTitle = $"{TravelReport.CreatingUserId} {TravelReport.CreatingUser.Name}";
        }

        private void UpdateSegmentNames()
        {
            if (TravelSegments == null)
            {
                Logger.Log("TravelSegments == null");
                return;
            }

            // Also reapplies the current edit mode to every segment.
            for (int i = 0; i < TravelSegments.Count; i++)
            {
                TravelSegments[i].Name = "Reise " + (i + 1);
                TravelSegments[i].IsEditable = IsEditable;
            }
        }

        /// <summary>
        /// Returns the End of the last segment, 08:00 when the list is empty, and zero when
        /// segments or report are missing.
        /// </summary>
        private TimeSpan GetNextStartTime()
        {
            if (TravelSegments == null || TravelReport == null)
            {
                Logger.Log($"TravelSegments={TravelSegments};TravelReport={TravelReport};");
                return TimeSpan.Zero;
            }

            var lastTime = TimeSpan.FromHours(8);

            foreach (var travelSegment in TravelSegments)
            {
                lastTime = travelSegment.Segment.End;
            }
            return lastTime;
        }

        /// <summary>
        /// Marks overlapping segments and builds the total travel-time text from the summed segment
        /// times minus the break.
        /// </summary>
        public void CheckTimes()
        {
            if (TravelSegments == null)
            {
                Logger.Log($"TravelSegments={TravelSegments}");
                return;
            }
            var tmpElapsedTime = (long)0;
            //// find time errors
            for (int i = 0; i < TravelSegments.Count; i++)
            {
                var currentSegment = TravelSegments[i];
                if (i + 1 < TravelSegments.Count)
                {
                    var nextSegment = TravelSegments[i + 1];
                    // A segment is flagged when the previous one ends after it starts, e.g.
                    // 10:00–12:00 followed by 11:30–13:00 flags the second; segment 0 is not
                    // changed by this loop.
                    nextSegment.IsError = currentSegment.Segment.End.CompareTo(nextSegment.Segment.Start) == 1;
                }
                tmpElapsedTime += currentSegment.TimeInHours.Ticks;
            }
            // With a single segment there is no neighbour to conflict with, so its flag is
            // cleared.
            if (TravelSegments.Count == 1)
            {
                TravelSegments[0].IsError = false;
            }
            // Example: segments of 4h and 5h30 minus a 30 minute break give 9h, shown as "9
            // Stunden".
            tmpElapsedTime -= BreakMinutes.Ticks;
            _totalTime = TimeSpan.FromTicks(tmpElapsedTime);

            var totalTravelTime = "---";
            // TotalHours is used so totals over 24 hours keep all hours; the Minutes component
            // supplies the rest.
            var hours = (int)Math.Floor(_totalTime.TotalHours);
            if (hours > 0)
            {
                var formatted = hours == 1 ? "Stunde" : "Stunden";
                totalTravelTime = hours + " " + formatted;
            }
            // Examples: 1h05 gives "1 Stunde 5 Minuten", 0h45 gives "45 Minuten"; zero or negative
            // totals keep "---".
            if (_totalTime.Minutes > 0)
            {
                var formatted = _totalTime.Minutes == 1 ? "Minute" : "Minuten";
                if (hours == 0)
                    totalTravelTime = _totalTime.Minutes + " " + formatted;
                else
                    totalTravelTime = totalTravelTime + " " + _totalTime.Minutes + " " + formatted;
            }
            TotalTravelTime = totalTravelTime;
        }

        async Task<CateringOptions> GetCateringOptions()
        {
            // Without segments, a report and a receipt list no options can be built, and the null
            // result makes CalcAndSetCateringCosts skip recalculation.
            if (!(TravelSegments != null && TravelReport != null) || Receipts == null)
                return null;

            Money charges = Money.Euro(00.00m);
            for (int i = 0; Receipts != null && i < Receipts.Count; i++)
            {
                Money value;
                // Each receipt counts at most MaxAmountReceipt: with a cap of 50 €, receipts of 30
                // € and 80 € add 30 + 50 = 80 € of charges.
                if (Receipts[i].Receipt.MoneyValue < MaxAmountReceipt)
                    value = Receipts[i].Receipt.MoneyValue;
                else
                    value = MaxAmountReceipt;

                charges += value;
            }

            var segments = TravelSegments.Select(travelSegmentWrapper => travelSegmentWrapper.Segment).ToList();

            // Catering conditions depend on the report date and are combined with the current
            // break, meal flags, segments and capped charges.
            return new CateringOptions(await _cateringService.GetCateringConditions(TravelReport.Date))
            {
                BreakMinutes = (int)BreakMinutes.TotalMinutes,
                Breakfast = BreakfastChecked,
                Lunch = LunchChecked,
                Dinner = DinnerChecked,
                Segments = segments,
                Charges = charges
            };
        }

        /// <summary>
        /// Berechnen und anzeigen der Verpflegungskosten abhängig von den Belegen
        /// </summary>
        public async Task CalcAndSetCateringCosts()
        {
            // Cached options from Initialize are used when present; otherwise options are built
            // from the current state.
            var options = _options ?? await GetCateringOptions();
            if (options == null)
                return;

            CateringCost = _cateringService.GetAdditionalMealAllowance(options);
            // The allowance is written straight into the report so it is saved without a separate
            // step.
            TravelReport.CateringCostsValue = CateringCost.Amount;

            var refunding = _cateringService.GetTotalRefunding(options, CateringCost);
            // A new collection is built on each call; all refunding items are kept for
            // SetCateringFields, while only receipt-type items are shown in Refundings.
            _allRefundings = new ObservableCollection<RefundingItem>();
            if (refunding != null)
            {
                foreach (var refundingItem in refunding.Values)
                {
                    _allRefundings.Add(refundingItem);
                }
            }

            Refundings = _allRefundings.Where(item => item.Type == Models.Reports.CateringTypes.Receipt).ToList().ToObservableCollection();

            SetCateringFields();
            // Meal flags may have changed, so the computed note visibility is refreshed.
            RaisePropertyChanged(() => ShowCateringNote);
        }

        /// <summary>
        /// Nach dem Berechnen muss die Darstellung upgedatet werden
        /// </summary>
        void SetCateringFields()
        {
            if (_allRefundings == null)
                return;

            RefundingItem breakfastChargesItem = _allRefundings.FirstOrDefault(item => item.Type == Models.Reports.CateringTypes.Breakfast);
            RefundingItem lunchChargesItem = _allRefundings.FirstOrDefault(item => item.Type == Models.Reports.CateringTypes.Lunch);
            RefundingItem dinnerChargesItem = _allRefundings.FirstOrDefault(item => item.Type == Models.Reports.CateringTypes.Dinner);
            RefundingItem totalSubtractItem = _allRefundings.FirstOrDefault(item => item.Type == Models.Reports.CateringTypes.TotalSubtract);

            // Missing deduction items show as 0 €, so an empty result resets all fields.
            BreakfastSubstract = breakfastChargesItem?.Value ?? Money.Euro(00.00m);
            LunchSubstract = lunchChargesItem?.Value ?? Money.Euro(00.00m);
            DinnerSubstract = dinnerChargesItem?.Value ?? Money.Euro(00.00m);
            TotalSubstract = totalSubtractItem?.Value ?? Money.Euro(00.00m);
            // The header label depends on whether any allowance was granted.
            SubtractHeader = CateringCost.Amount == 0.0m ? "Sachabzug" : "VP Abzug";
        }

        /// <summary>
        /// calculates  Kilometres and PrivateKilometres aus PrivateKM pro Auto (row) - set Kilometres and PrivateKilometres property
        /// </summary>
        /// <param name="checkWarning">check warning.</param>
        public void CalculateKilometres(bool checkWarning = true)
        {
            int km = 0, private_km = 0;
            // Row 0 is the header, so its business-kilometre label is left as it is; every row,
            // header included, is summed.
            for (int i = 0; Cars != null && i < Cars.Count; ++i)
            {
                // Skip first row
                if (i > 0)
                    Cars[i].DrivenBusinessKilometres = (Cars[i].DrivenKilometres - Cars[i].PrivateDrivenKilometres).ToString();

                km += Cars[i].DrivenKilometres;
                private_km += Cars[i].PrivateDrivenKilometres;
            }

            // Negative sums are clamped to 0.
            Kilometres = km > 0 ? km : 0; // gefahrene km insgesamt, KM-Eingabefeld
            PrivateKilometres = private_km > 0 ? private_km : 0; // davon privat, sonst bleibt null
            // Reads the Kilometres getter, which returns the stored report value when not
            // editable, so read-only reports keep their saved total.
            BusinessKilometres = Kilometres - PrivateKilometres;

            RaisePropertyChanged(() => Kilometres);
            RaisePropertyChanged(() => PrivateKilometres);

            // The warning is set only outside initialization and when requested; below the limit
            // it is always cleared, while a call with checkWarning false leaves an existing
            // warning as it is.
            if (checkWarning && !_initial && BusinessKilometres >= KilometreWarning)
                Notification = "Die gefahrenen Kilometer übersteigen den Wert von " + KilometreWarning + " km.";

            if (BusinessKilometres < KilometreWarning)
                Notification = "";

            // Results go straight into TravelReport, so this requires a report to exist.
            TravelReport.Kilometres = Kilometres;
            TravelReport.BusinessKilometres = BusinessKilometres;
            TravelReport.PrivateKilometres = PrivateKilometres;
        }

        async Task<int> CalculateMinKilometres()
        {
            return await _travelReportService.GetStartKilometresForCar();
        }

        string ReportValid()
        {
            // Errors are appended to one message; the flag r decides whether it is returned or an
            // empty string meaning valid.
            var errorMessage = "Der Reisebericht kann nicht gespeichert werden, da die folgenden Fehler vorliegen:\n\n";
            bool r = false;
            if (TravelSegments == null || TravelSegments.Count == 0)
            {
                errorMessage += "Es wurden keine Reiseabschnitte angelegt.\n";
                r = true;
            }

            for (int i = 0; TravelSegments != null && i < TravelSegments.Count; i++)
            {
                if (TravelSegments[i].IsError)
                {
                    errorMessage += "Der Abschnitt \"" + TravelSegments[i].Name + "\" ist fehlerhaft.\n";
                    r = true;

                    // A segment that starts after it ends gets an extra hint that multi-day trips
                    // need separate reports.
                    int r1 = TimeSpan.Compare(TravelSegments[i].Segment.Start, TravelSegments[i].Segment.End);
                    if (r1 == 1)
                    {
                        errorMessage += "Mehrtätige Reisen sind über einzelne Reiseberichte abzugrenzen\n";
                    }
                }
            }

            for (int i = 0; Cars != null && i < Cars.Count; i++)
            {
                if (Cars[i].IsError)
                {
                    // The index counts from the header row at 0, so the first real car is reported
                    // as "1.".
                    errorMessage += $"Das {i}. Fahrzeug ist fehlerhaft:\n{Cars[i].ErrorMessage}";
                    r = true;
                }
            }

            for (int i = 0; Receipts != null && i < Receipts.Count; i++)
            {
                // A negative index means no receipt type was chosen, as set by AddReceipt.
                if (Receipts[i].ReceiptIndex < 0)
                {
                    errorMessage += $"Der {i+1}. Beleg benötigt eine Belegart.\n";
                    r = true;
                }
                else
                {
                    ReceiptType selectedReceiptTypeFromComboBox = ReceiptTypes[Receipts[i].ReceiptIndex];
                    if (selectedReceiptTypeFromComboBox != null)
                    {
                        // A chosen type is still an error when the receipt is missing, the type
                        // has no description or the amount is zero.
                        if (Receipts[i].Receipt == null || String.IsNullOrWhiteSpace(selectedReceiptTypeFromComboBox.Description) || Receipts[i].Money.Amount == 0)
                        {
                            errorMessage += $"Der {i+1}. Beleg ist fehlerhaft.\n";
                            r = true;
                        }
                    }
                }
            }

            return r ? errorMessage : String.Empty;
        }

        private bool SavePendingReport()
        {
            // Read-only reports are not stored; GotoNextView then navigates with the real report
            // id.
            if (!IsEditable)
                return false;

            TravelReport.BreakfastChecked = BreakfastChecked;
            TravelReport.LunchChecked = LunchChecked;
            TravelReport.DinnerChecked = DinnerChecked;
            TravelReport.CateringDeductionValue = TotalSubstract.Amount;

            TravelReport.BreakMinutes = (int)BreakMinutes.TotalMinutes;
            TravelReport.CreatingUser = UserService.CurrentUser;
            // Saving makes the current user the report's creator, overwriting any earlier value.
            TravelReport.CreatingUserId = UserService.CurrentUser.DistrictId;

            var segments = new List<TravelSegment>();
            var cars = new List<TravelReportCar>();
            var receipts = new List<Receipt>();

            for (int i = 0; TravelSegments != null && i < TravelSegments.Count; i++)
            {
                var segm = TravelSegments[i].Segment;
                segments.Add(segm);
            }

            // get Car from CarWrapper
            for (int i = 0; Cars != null && i < Cars.Count; i++)
            {
                var wrapper = Cars[i];
                // Only editable wrappers are stored, which excludes the header row created with
                // IsEditable false.
                if (wrapper.IsEditable)
                {
                    var travelReportCar = new TravelReportCar
                    {
                        Car = wrapper.Car,
                        CarId = wrapper.Car.Id,
                        MileageStart = string.IsNullOrWhiteSpace(wrapper.StartKilometres) ? 0 : int.Parse(wrapper.StartKilometres),
                        MileageEnd = string.IsNullOrWhiteSpace(wrapper.EndKilometres) ? 0 : int.Parse(wrapper.EndKilometres),
                        PrivateKilometers = string.IsNullOrWhiteSpace(wrapper.PrivateKilometres) ? 0 : int.Parse(wrapper.PrivateKilometres)
                    };

                    cars.Add(travelReportCar);
                }
            }

            //remove "Privatfahrzeug" and "Kilometergeld" beleg
            var receiptTypes = ReceiptTypes.Where(type => !type.Id.Equals("20050") && !type.Id.Equals("20060")).ToList();

            for (int i = 0; Receipts != null && i < Receipts.Count; i++)
            {
                var rec = Receipts[i].Receipt;

                // ReceiptIndex points into the filtered list from Initialize, and filtering it
                // again yields the same list, so indices line up; ReportValid has already rejected
                // negative indices in GotoNextView.
                rec.ReceiptType = receiptTypes[Receipts[i].ReceiptIndex];
                rec.ReceiptTypeId = rec.ReceiptType.Id;
                receipts.Add(rec);
            }
            TravelReport.TravelSegments = segments;
            TravelReport.Cars = cars;
            TravelReport.Receipts = receipts;

            // Totals are recomputed without the high-kilometre warning before being stored.
            CalculateKilometres(false);
            TravelReport.Kilometres = Kilometres;
            TravelReport.BusinessKilometres = BusinessKilometres;
            TravelReport.PrivateKilometres = PrivateKilometres;
            // The pending report holds the result of Copy rather than the live object, and
            // Initialize restores it on the next visit.
            _travelReportService.PendingReport = TravelReport.Copy<TravelReport>();
            return true;
        }

        protected override void DeselectMinorUser()
        {
            base.DeselectMinorUser();
            // Listeners are told sales-manager mode ended, then this screen closes.
            SalesManagerModeDeactivated?.Invoke(this, EventArgs.Empty);
            Close(this);
        }

        public class Parameter
        {
            /// <summary>
            /// Values of 0 or less mean a new report; the setter is internal.
            /// </summary>
            public int ReportId { get; internal set; }
        }

        private bool _breakfastChecked;
        private bool _lunchChecked;
        private bool _dinnerChecked;
        private TimeSpan _breakMinutes;
        private ObservableCollection<TravelSegmentWrapper> _travelSegments;
        private Money _cateringCost;
        private string _totalTravelTime;
        private ObservableCollection<CarWrapper> _cars;
        private bool _userHasCompanyCar;
        private bool _userHasPrivateCar;
        private bool _isAddCarVisible;
        private bool _isAddPrivateCarVisible;
        private ObservableCollection<ReceiptWrapper> _receipts;
        /// <summary>
        /// Holds every refunding item of the last calculation, while _refundings holds only the
        /// receipt-type items shown in the list.
        /// </summary>
        private ObservableCollection<RefundingItem> _allRefundings;
        private ObservableCollection<RefundingItem> _refundings;
        private bool _canDeleteReport;
        private string _subtractHeader;
        private Money _breakfastSubstract;
        private Money _lunchSubstract;
        private Money _dinnerSubstract;
        private Money _totalSubstract;
        private List<DateTime> _validDates;
        /// <summary>
        /// Net travel time from CheckTimes, i.e. the segment sum minus the break.
        /// </summary>
        private TimeSpan _totalTime;

        /// <summary>
        /// Options cached by Initialize; when null, CalcAndSetCateringCosts builds new options on
        /// each call.
        /// </summary>
        private CateringOptions _options;
        /// <summary>
        /// True when the screen was opened without a report id; InitCars pre-fills the user's car
        /// only then.
        /// </summary>
        private bool _createReport;
        TravelReport _lastReport;
        private bool _initial;

        private IMvxCommand _nextViewCommand;
        private IMvxCommand _deleteSegmentCommand;
        private IMvxCommand _addTravelSegmentCommand;
        private IMvxCommand _addCarCommand;
        private IMvxCommand _removeCarCommand;
        private IMvxCommand _addReceiptCommand;
        private IMvxCommand _removeReceiptCommand;
        private IMvxCommand _deleteReportCommand;
    }
}
