/*
 * Picks a brush for a synchronization status: orange-red for Inserted, green for Ok, yellow for
 * Pending and grey for DeleteAfterOk. Updated and DeleteAfterUpdate have no case and land in the
 * default. Unlike OrderStateToColorBrushConverter, Pending is yellow here rather than green.
 * TravelReportToColorConverter repeats this palette for reports that are not out of bands.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Synchronization;
using MvvmCross.Converters;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class SyncStateToColorConverter : MvxValueConverter<SynchronizationStatus, Brush>
    {
        protected override Brush Convert(SynchronizationStatus value, Type targetType, object parameter,
            CultureInfo culture)
        {
            switch (value)
            {
                case SynchronizationStatus.Inserted:
                    // This orange-red is reused by the default branch below.
                    return new SolidColorBrush(Color.FromArgb(255, 255, 89, 41));
                case SynchronizationStatus.Ok:
                    return new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                case SynchronizationStatus.Pending:
                    return new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                case SynchronizationStatus.DeleteAfterOk:
                    // Grey is used only for DeleteAfterOk; DeleteAfterUpdate falls to the default.
                    return new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
                default:
                    // An unknown status falls back to the Inserted colour instead of throwing.
                    return new SolidColorBrush(Color.FromArgb(255, 255, 89, 41));
            }
        }
    }
}
