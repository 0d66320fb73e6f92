/*
 * Colours a customer's synchronisation status for display. The Native class wraps the converter
 * for XAML bindings, and each call returns a new brush.
 */
using MisaNor.Core.Models.Synchronization;
using MvvmCross.Converters;
using MvvmCross.Platforms.Uap.Converters;
using System;
using System.Globalization;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class NativeCustomerSyncStateToColorConverter : MvxNativeValueConverter<CustomerSyncStateToColorConverter>
    {
    }

    /// <summary>
    /// Opaque status colours: light green synced, yellow sent and in progress, light grey for any
    /// other value.
    /// </summary>
    public class CustomerSyncStateToColorConverter : MvxValueConverter<SynchronizationStatus, Brush>
    {
        protected override Brush Convert(SynchronizationStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case SynchronizationStatus.Ok:
                    // Colour.FromArgb takes alpha, red, green and blue, each from 0 to 255.
                    return new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                case SynchronizationStatus.Pending:
                    return new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                // Any status other than Ok and Pending, including any not listed here, falls
                // through to the grey brush.
                default:
                    return new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
            }
        }
    }
}
