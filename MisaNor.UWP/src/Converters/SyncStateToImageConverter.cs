/*
 * Picks an icon path for a synchronization status, with only two statuses mapped to images.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Synchronization;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class SyncStateToImageConverter : MvxValueConverter<SynchronizationStatus, string>
    {
        protected override string Convert(SynchronizationStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            // Ok shows the 1-3 ellipse and Inserted shows the 2-3 ellipse.
            if (value == SynchronizationStatus.Ok)
            {
                return "/Assets/syncstate/ellipse_1-3.png";
            }
            else if (value == SynchronizationStatus.Inserted)
            {
                return "/Assets/syncstate/ellipse_2-3.png";
            }
            // Updated, Pending and the delete states get no image.
            return "";
        }
    }
}
