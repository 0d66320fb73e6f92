/*
 * Colours a travel report. An out-of-bands report is always blue, whatever its status.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MvvmCross.Converters;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class TravelReportToColorConverter : MvxValueConverter<TravelReport, Brush>
    {
        protected override Brush Convert(TravelReport value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null report throws here.
            if (value.OutOfBands)
            {
                return new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
            } else
            { 
                // The same status palette as SyncStateToColorConverter: orange-red Inserted, green
                // Ok, yellow Pending and grey DeleteAfterOk.
                switch (value.SyncStatus)
                {
                    // Updated and DeleteAfterUpdate have no case and continue to the final return.
                    case SynchronizationStatus.Inserted:
                        return new SolidColorBrush(Color.FromArgb(255, 255, 89, 41));
                    case SynchronizationStatus.Ok:
                        return new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                    case SynchronizationStatus.Pending:
                        return new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                    case SynchronizationStatus.DeleteAfterOk:
                        return new SolidColorBrush(Color.FromArgb(255, 200, 200, 200));
                }
            }

            // Reached only by a status with no case, which gets the Inserted colour.
            return new SolidColorBrush(Color.FromArgb(255, 255, 89, 41));
        }
    }
}
