/*
 * Stores a user's car in SQLite and converts its insurance type to and from one-letter codes.
 * TypeToString maps Individual to "I" and Blanket to "P", and StringToType reverses that mapping.
 */
using SQLite;
using System;

namespace MisaNor.Core.Models.Users
{
    [Table("car")]
    public class Car
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
        public bool IsPrivateCar { get; set; }

        public bool IsRentedCar { get; set; }

        public string LicensePlate { get; set; }

        public CarInsuranceType? Insurance { get; set; }

        /// <summary>
        /// Compares field by field but leaves out Id, so two rows with different keys and equal
        /// data count as equal. This overload does not override object.Equals.
        /// </summary>
        public bool Equals(Car item)
        {
            return item != null &&
                   item.IsPrivateCar == IsPrivateCar &&
                   item.IsRentedCar == IsRentedCar &&
                   item.Insurance == Insurance &&
                   item.LicensePlate == LicensePlate;
        }
    }

    public static class CarInsuranceTypeHelper
    {
        public static string TypeToString(this CarInsuranceType type)
        {
            switch (type)
            {
                case CarInsuranceType.Individual:
                    return "I";
                case CarInsuranceType.Blanket:
                    return "P";
                default:
                    // Any enum value other than the two handled cases throws instead of producing
                    // a code.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static CarInsuranceType? StringToType(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            // Matching ignores case, so "p" and "P" both give Blanket. Unknown codes give null
            // rather than throwing.
            switch (value.ToLower())
            {
                case "i":
                    return CarInsuranceType.Individual;
                case "p":
                    return CarInsuranceType.Blanket;
                default:
                    return null;
            }
        }
    }
}
