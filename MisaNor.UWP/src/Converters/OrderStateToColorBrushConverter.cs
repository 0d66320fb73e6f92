/*
 * Colours an order by its synchronization status. Null gets white; Inserted and Updated get blue;
 * Ok and Pending get green; the two delete states get yellow. Any other status throws. The legend
 * keys in OrderManagementLegendColorConverter reuse these same three RGB values, so a change here
 * has to be repeated there to keep the legend in step.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Synchronization;
using MvvmCross.Converters;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Converters
{
    public class OrderStateToColorBrushConverter : MvxValueConverter<BaseOrder, Brush>
    {
        protected override Brush Convert(BaseOrder value, Type targetType, object parameter, CultureInfo culture)
        {
            Brush mBrush;

            // A null order gets an opaque white brush instead of an exception, so empty rows still
            // render.
            if (value == null)
                mBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
            else
                switch (value.SyncStatus)
                {
                    // Blue for unsent changes here, while SyncStateToColorConverter uses orange-red for
                    // the same state.
                    case SynchronizationStatus.Inserted:
                    case SynchronizationStatus.Updated:
                        mBrush = new SolidColorBrush(Color.FromArgb(255, 0, 0, 255));
                        break;
                    case SynchronizationStatus.Ok:
                        mBrush = new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                        break;
                    // Pending shares the Ok green, so the two states cannot be told apart by
                    // colour.
                    case SynchronizationStatus.Pending:
                        mBrush = new SolidColorBrush(Color.FromArgb(255, 108, 255, 120));
                        break;
                    // Both delete states share one yellow, so a delete after Ok and a delete after
                    // Update look the same.
                    case SynchronizationStatus.DeleteAfterOk:
                    case SynchronizationStatus.DeleteAfterUpdate:
                        mBrush = new SolidColorBrush(Color.FromArgb(255, 255, 222, 63));
                        break;
                    default:
                        // The whole order, not just its status, is passed as the actual value of
                        // the exception.
                        throw new ArgumentOutOfRangeException("EXCEPTION", value, null);
                }

            // Each call creates a new brush; no brush instance is shared between rows.
            return mBrush;
        }
    }
}
