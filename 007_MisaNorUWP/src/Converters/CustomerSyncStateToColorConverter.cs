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
    /// Opaque status colours: white unknown, light green synced, yellow in progress, orange-red
    /// failed, light grey for any other value.
    /// </summary>
    public class CustomerSyncStateToColorConverter : MvxValueConverter<SynchronizationStatus, Brush>
    {
        protected override Brush Convert(SynchronizationStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case SynchronizationStatus.Unknown:
                    return new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                case SynchronizationStatus.Synchronized:
                    return new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                case SynchronizationStatus.InProgress:
                    return new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                case SynchronizationStatus.SynchronizationFailed:
                    return new SolidColorBrush(Color.FromArgb(255, 255, 89, 41));
                default:
                    return new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
            }
        }
    }
}
