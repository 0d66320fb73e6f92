/*
 * Maps a nullable customer state to an image stream reference for a map pin. A colour name is
 * chosen for the state and built into an ms-appx asset path. No state, or a value not listed,
 * gives null, so no image is shown.
 */
using System;
using System.Globalization;
using Windows.Storage;
using Windows.UI.Xaml.Media;
using MisaNor.Core.Models.Customers;
using MvvmCross.Converters;
using Windows.Storage.Streams;

namespace MisaNor.UWP.Converters
{
    public class CustomerStateToImageConverter : MvxValueConverter<CustomerState?, RandomAccessStreamReference>
    {
        protected override RandomAccessStreamReference Convert(CustomerState? value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!value.HasValue) return null;

            string finalString = string.Empty;
            switch (value.Value)
            {
                case CustomerState.Unkown: finalString = "white"; break;
                case CustomerState.A: finalString = "blue"; break;
                case CustomerState.B: finalString = "green"; break;
                // Bplus uses the yellow pin while the colour converter uses orange.
                case CustomerState.Bplus: finalString = "yellow"; break;
                case CustomerState.C: finalString = "red"; break;

                default: return null;
            }
            return RandomAccessStreamReference.CreateFromUri(new Uri("ms-appx:///Assets/map/" + finalString + ".png"));
        }
    }
}
