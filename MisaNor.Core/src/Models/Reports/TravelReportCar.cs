/*
 * Records one day's car use by a user: start and end mileage and private kilometres. It is stored
 * in travel_report_car and serialized through IdocJsonConverter under the IdocProperty names. Car
 * details travel only as IDoc fields. Each of license_plate, private_car and rented_car sits on
 * two properties: a plain settable one, and one computed from the linked Car whose setter drops
 * values. None of them is stored in SQLite.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Users;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Reports
{
    [Table("travel_report_car")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class TravelReportCar
    {
        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        [ForeignKey(typeof(Car))]
        public int? CarId { get; set; }

        [ManyToOne]
        public Car Car { get; set; }

        private System.DateTime _date;
        public System.DateTime Date
        {
            // Kept as a local calendar date: UTC input is first converted to local time, then cut
            // to midnight.
            get { return _date.Date; }
            set
            {
                _date = value.Kind == System.DateTimeKind.Utc
                    ? value.ToLocalTime()
                    : value;

                _date = _date.Date;
            }
        }

        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        [ManyToOne]
        public User User { get; set; }

        [IdocProperty("mileage_start", isKey: false)]
        public int MileageStart { get; set; }

        [IdocProperty("mileage_end", isKey: false)]
        public int MileageEnd { get; set; }

        [IdocProperty("private_kilometres", isKey: false)]
        public int PrivateKilometers { get; set; }

        [Ignore]
        [IdocProperty("license_plate", isKey: false)]
        public string LicenseFromMw { get; set; }

        [Ignore]
        [IdocProperty("license_plate", isKey: false)]
        public string License
        {
            // Without a loaded Car this yields an empty string, not null.
            get { return Car != null ? Car.LicensePlate : string.Empty; }
            set { }
        }

        [Ignore]
        [IdocProperty("private_car", isKey: false)]
        public bool IsPrivateFromMw { get; set; }

        [Ignore]
        [IdocProperty("private_car", isKey: false)]
        public bool PrivateCar
        {
            get { return Car != null && Car.IsPrivateCar; }
            set { }
        }

        [Ignore]
        [IdocProperty("rented_car", isKey: false)]
        public bool IsRentedFromMw { get; set; }

        [Ignore]
        [IdocProperty("rented_car", isKey: false)]
        public bool RentedCar
        {
            get { return Car != null && Car.IsRentedCar; }
            set { }
        }

        [Ignore]
        [IdocProperty("insurance_type", isKey: false)]
        public string InsuranceType
        {
            // Empty when there is no Car or its Insurance has no value; otherwise the insurance
            // type as text from TypeToString.
            get { return Car != null && Car.Insurance != null ? Car.Insurance.Value.TypeToString() : string.Empty; }
                set { }
        }
    }
}
