/*
 * Builds a German description of a user's car for display: no car assigned, private car, or
 * company car with its taxation type appended.
 */
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using MisaNor.Core.Models.Users;

namespace MisaNor.UWP.Converters
{
    public class NativeCarToCarInformationConverter : MvxNativeValueConverter<CarToCarInformationConverter>
    {
    }

    public class CarToCarInformationConverter : MvxValueConverter<Car, string>
    {
        protected override string Convert(Car value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "Kein Fahrzeug zugeordnet";

            var result = value.IsPrivateCar ? "Privatfahrzeug" : "Firmenfahrzeug";

            // Only company cars get a taxation suffix. For example, a company car with Blanket
            // insurance gives "Firmenfahrzeug, Pauschal-Versteuerung", while a private car gives
            // just "Privatfahrzeug".
            if (!value.IsPrivateCar && value.Insurance == CarInsuranceType.Individual)
            {
                result += ", Individual-Versteuerung";
            }

            if (!value.IsPrivateCar && value.Insurance == CarInsuranceType.Blanket)
            {
                result += ", Pauschal-Versteuerung";
            }

            return result;
        }
    }
}
