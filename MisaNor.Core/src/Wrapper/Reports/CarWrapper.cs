/*
 * Wraps a Car model for one row of a travel report, keeping the kilometre values as typed strings
 * and exposing labels, visibility flags and validation for the view. The kilometre setters raise
 * change notifications for IsError and DrivenBusinessKilometres and call back into the owning
 * TravelReportDetailViewModel's CalculateKilometres, so the report totals follow each edit.
 * Reading IsError validates and rebuilds _errorMessage at the same time, so ErrorMessage is only
 * current after IsError has been read. For rented cars, the wrapper searches the view model's
 * RentedCars for entries with the same plate, both to reuse their Car model and to find the
 * minimum starting mileage.
 */
using MisaNor.Core.ViewModels.Reports;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using System;
using System.Linq;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Reports
{
    /// <summary>
    /// Wrapper for the models of Car for the CarView
    /// </summary>
    public class CarWrapper : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Owning view model. The kilometre setters call it null-conditionally, but the
        /// LicensePlate setter and CalculateKilometresForRentedCar dereference it directly, so they
        /// need a non-null view model.
        /// </summary>
        private readonly TravelReportDetailViewModel _viewModel;
        private Car _car;
        private bool _isHeader;
        /// <summary>
        /// The kilometre fields hold the raw text as entered; every getter strips "." so that
        /// "12.345" is read as "12345", and null is read as an empty string.
        /// </summary>
        private string _drivenBusinessKilometres;
        private string _privateKilometres;
        private string _endKilometres;
        private string _startKilometres;
        private bool _isRentedCar;
        private bool _isPrivateCar;
        private string _licensePlate;
        /// <summary>
        /// Cleared and refilled on every read of IsError; ErrorMessage returns it unchanged.
        /// </summary>
        private string _errorMessage;

        /// <summary>
        /// Car module
        /// </summary>
        public Car Car
        {
            get
            {
                return _car;
            }
            set
            {
                _car = value;
                RaisePropertyChanged(() => Car);
            }
        }
        /// <summary>
        /// True if this is was the first item in RentedCars
        /// </summary>
        public bool IsHeader
        {
            get
            {
                return _isHeader;
            }
            set
            {
                _isHeader = value;
                RaisePropertyChanged(() => IsHeader);
                // Both Kfz flags are derived from IsHeader, so bindings to them must be refreshed
                // here as well.
                RaisePropertyChanged(() => ShowKfzHeader);
                RaisePropertyChanged(() => ShowKfzField);
            }
        }

        /// <summary>
        /// label of the end kilometres field
        /// </summary>
        public string EndKilometresLabel => IsPrivateCar ? "Gefahrene Kilometer" : "Tachostand Ende";

        /// <summary>
        /// shows "KFZ" green label
        /// </summary>
        public bool ShowKfzHeader => IsHeader && !IsPrivateCar;

        /// <summary>
        /// shows "KFZ" green label
        /// </summary>
        public bool ShowKfzField => !IsHeader && !IsPrivateCar;

        /// <summary>
        /// gets the driven distance
        /// </summary>
        public int DrivenKilometres
        {
            get
            {
                // An invalid row counts as zero kilometres, so it adds nothing to the totals. This
                // read also rewrites _errorMessage.
                if (IsError)
                    return 0;

                int start = 0;
                int end = 0;
                // A failed parse leaves the value at 0. Example: start "1.000" and end "1.250" are
                // read as 1000 and 1250, giving 250.
                int.TryParse(StartKilometres, out start);
                int.TryParse(EndKilometres, out end);

                return end - start;
            }
        }

        /// <summary>
        /// gets the driven kilometres
        /// </summary>
        public int PrivateDrivenKilometres
        {
            get
            {
                if (IsError)
                    return 0;

                int privateKm = 0;
                // Unparsable or empty input yields 0.
                int.TryParse(PrivateKilometres, out privateKm);

                return privateKm;
            }
        }

        /// <summary>
        /// gets or sets the driven business kilometres
        /// </summary>
        public string DrivenBusinessKilometres
        {
            get
            {
                return _drivenBusinessKilometres?.Replace(".", "") ?? string.Empty;
            }
            set
            {
                _drivenBusinessKilometres = value;
                RaisePropertyChanged(() => DrivenBusinessKilometres);
            }
        }

        /// <summary>
        /// gets or sets the private kilometres
        /// </summary>
        public string PrivateKilometres
        {
            get
            {
                return _privateKilometres?.Replace(".", "") ?? string.Empty;
            }
            set
            {
                _privateKilometres = value;
                RaisePropertyChanged(() => PrivateKilometres);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => DrivenBusinessKilometres);
                // Lets the view model recompute the report's kilometre totals after the private
                // share changes.
                _viewModel?.CalculateKilometres();
            }
        }

        /// <summary>
        /// gets or sets the end kilometres
        /// </summary>
        public string EndKilometres
        {
            get
            {
                return _endKilometres?.Replace(".", "") ?? string.Empty;
            }
            set
            {
                _endKilometres = value;
                RaisePropertyChanged(() => EndKilometres);
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => DrivenBusinessKilometres);
                // The only setter that passes true to CalculateKilometres.
                _viewModel?.CalculateKilometres(true);
            }
        }

        /// <summary>
        /// gets or sets the start kilometres
        /// </summary>
        public string StartKilometres
        {
            get
            {
                return _startKilometres?.Replace(".", "") ?? string.Empty;
            }
            set
            {
                _startKilometres = value;
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => StartKilometres);
                RaisePropertyChanged(() => DrivenBusinessKilometres);

                // A changed start reading triggers recalculation only for rented cars.
                if (IsRentedCar)
                    _viewModel?.CalculateKilometres();
            }
        }

        /// <summary>
        /// gets or sets if Item is editable (Report is open)
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// True if the Ersatz Kfz is not editable
        /// </summary>
        public bool ShowBlockForRentedCar => IsRentedCar && !IsEditable;

        /// <summary>
        /// True if the Ersatz Kfz is editable
        /// </summary>
        public bool ShowBoxForRentedCar => IsRentedCar && IsEditable;

        /// <summary>
        /// True if the Car is a Ersatzfahrzeug
        /// </summary>
        public bool IsRentedCar
        {
            get
            {
                // True if the wrapper's own flag is set, or if the Car model is marked rented and
                // not private.
                return _isRentedCar || (Car != null && (Car.IsRentedCar && !Car.IsPrivateCar));
            }
            set
            {
                _isRentedCar = value;
                RaisePropertyChanged(() => IsRentedCar);
                // Mirrors the flag into the Car model so that it stays with the model.
                if(Car != null) Car.IsRentedCar = value;
            }
        }

        /// <summary>
        /// True if the Car is a private Car
        /// </summary>
        public bool IsPrivateCar
        {
            get
            {
                return _isPrivateCar;
            }
            set
            {
                _isPrivateCar = value;
                RaisePropertyChanged(() => IsPrivateCar);
                RaisePropertyChanged(() => ShowKfzHeader);
                RaisePropertyChanged(() => ShowKfzField);
            }
        }

        /// <summary>
        /// shows delete button only if it is a editable and rented car
        /// </summary>
        public bool CanBeRemoved => IsEditable && IsRentedCar;

        /// <summary>
        /// checks the kilometeres
        /// </summary>
        public bool IsError
        {
            get
            {
                _errorMessage = string.Empty;
                if (StartKilometres == null || EndKilometres == null)
                {
                    _errorMessage += "\t-Die Kilometerangaben sind keine gültigen Zahlen.\n";
                    return true;
                }
                // Read-only rows and private cars are not validated further and return false with
                // an empty message.
                if (!IsEditable || IsPrivateCar)
                    return false;

                int start;
                int end;
                bool error = string.IsNullOrWhiteSpace(StartKilometres) || string.IsNullOrWhiteSpace(EndKilometres);
                // A rented car also needs a license plate.
                error = error || IsRentedCar && string.IsNullOrWhiteSpace(LicensePlate);

                if (error && IsRentedCar)
                {
                    _errorMessage += "\t-Das Nummernschild wurde nicht angegeben.\n";
                }

                // The range checks run only if both readings parse. Example: start 1000, end 900
                // adds the "end smaller than start" message.
                if (int.TryParse(StartKilometres, out start) && int.TryParse(EndKilometres, out end))
                {
                    error = end < start;
                    if (error)
                        _errorMessage += "\t-Der Kilometer-Stand am Ende ist kleiner als der Anfangsstand.\n";
                    int privateKm;
                    // Checked only when end is not below start. Example: start 1000, end 1100,
                    // private 150 gives 100 driven, which is less than 150, so the message is
                    // added.
                    if (int.TryParse(PrivateKilometres, out privateKm))
                    {
                        int km = end - start;
                        if (km < privateKm && !error)
                            _errorMessage += "\t-Die gefahrenen Kilometer sind geringer als die angegebenen Privat-Kilometer.\n";
                    }
                    if (IsRentedCar)
                    {
                        // The start reading must be at least the end mileage of the latest earlier
                        // entry for the same plate. Example: a previous MileageEnd of 5000 and a
                        // start of 4900 add the message naming 5000 km.
                        var minLength = CalculateKilometresForRentedCar();
                        if (start < minLength)
                        {
                            _errorMessage += "\t-Die gefahrenen Kilometer sind geringer als der minimale Kilometerstand von " + minLength + " km.\n";
                        }
                    }
                }
                else
                {
                    _errorMessage += "\t-Die Kilometerangaben sind keine gültigen Zahlen.\n";
                }

                // The result depends on whether any message was appended, not on the local error
                // flag.
                return !string.IsNullOrWhiteSpace(_errorMessage);
            }
        }

        /// <summary>
        /// gets or sets the license plate of the car
        /// </summary>
        public string LicensePlate
        {
            get
            {
                // An empty local plate falls back to the plate stored in the Car model.
                return string.IsNullOrWhiteSpace(_licensePlate) && Car != null
                  ? Car.LicensePlate
                  : _licensePlate;
            }
            set
            {
                _licensePlate = value;
                // Looks for an existing rented-car entry with this plate. Every entry in
                // RentedCars needs a non-null Car and plate for this comparison.
                var index = _viewModel.RentedCars.FindIndex(car => car.Car.LicensePlate.Equals(value));
                if (index >= 0)
                {
                    // Reuses the matching entry's Car, so both rows share one model.
                    Car = _viewModel.RentedCars[index].Car;
                }
                else
                {
                    // Without a match, a new rented Car is created for the entered plate.
                    Car = new Car
                    {
                        IsRentedCar = true,
                        IsPrivateCar = false,
                        LicensePlate = value
                    };
                }

                if (Car != null)
                {
                    // Writes the plate into whichever Car was chosen, including a reused one.
                    Car.LicensePlate = _licensePlate;
                }
                RaisePropertyChanged(() => IsError);
                RaisePropertyChanged(() => LicensePlate);
            }
        }


        /// <summary>
        /// gets the label name for the Item
        /// </summary>
        public string NameLabel
        {
            get
            {
                // Checked in order: no car, then the wrapper's private flag, then a company car
                // (neither model flag set), then a rented car; any other flag combination gives an
                // empty label.
                if (Car == null)
                    return "Fahrzeugtyp";

                if (IsPrivateCar)
                    return "Privatfahrzeug";

                if (!Car.IsRentedCar && !Car.IsPrivateCar)
                {
                    return "Firmenfahrzeug";
                }
                return Car.IsRentedCar ? "Ersatzfahrzeug" : "";
            }
        }

        /// <summary>
        /// error message
        /// </summary>
        public string ErrorMessage => _errorMessage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="car"></param>
        /// <param name="isEditable"></param>
        public CarWrapper(TravelReportDetailViewModel viewModel, Car car, bool isEditable)
        {
            _viewModel = viewModel;
            // Car is set through its property, which raises a notification. IsEditable has no
            // notification, and IsPrivateCar and IsHeader stay false until they are set.
            Car = car;
            IsEditable = isEditable;
        }

        /// <summary>
        /// Calculates the driven kilometres for a rented car
        /// </summary>
        /// <returns>calculated kilometres</returns>
        public int CalculateKilometresForRentedCar()
        {
            // Only entries with the same plate as this row are considered.
            var travelCars = _viewModel.RentedCars.Where(car => car.Car.LicensePlate.Equals(LicensePlate));
            // The report time is truncated to midnight, so entries dated on the report day itself
            // are excluded. Example: entries on the 3rd (end 5000) and on the 10th (end 5400),
            // with a report on the 10th, return 5000.
            var reportDate = _viewModel.TravelReport.Date.Date;
            // Sorting by date makes the last remaining entry the most recent one before the report
            // day.
            travelCars = travelCars.OrderBy(car => car.Date);
            var lastCarList = travelCars.Where(car => car.Date < reportDate).ToList();
            if (lastCarList.Any())
            {
                // Any() has already been checked, so LastOrDefault returns an entry here.
                return lastCarList.LastOrDefault().MileageEnd;
            }

            // With no earlier entry the minimum is 0, so any non-negative start reading passes the
            // check in IsError.
            return 0;
        }
    }
}
