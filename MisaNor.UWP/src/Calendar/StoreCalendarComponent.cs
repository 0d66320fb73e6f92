/*
 * Shows the calendar as a popup control and closes it, raising CalendarClosed with the popup's
 * date. ShowCalendar first closes any open popup, then awaits the new one. CloseCalendar's popup
 * work runs once per popup because it clears the shared _popup field.
 */
using MisaNor.Core.Calendar;
using MisaNor.Core.Calendar.Events;
using MisaNor.Core.Calendar.Models;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;

namespace MisaNor.UWP.Calendar
{
    public class StoreCalendarComponent : CalendarComponent
    {
        private Controls.CalendarControl _popup;

        public Orientation Orientation { get; set; }

        public bool ShowMaxValueButton { get; set; }
        public bool ShowMinValueButton { get; set; }

        public override async void ShowCalendar(CalendarEventHandler valueChanged = null)
        {
            // Docking at top or bottom lays the calendar out vertically; any other option gives
            // horizontal.
            Orientation = DockedOptions == DockedOptions.DockedBottom || DockedOptions == DockedOptions.DockedTop ? Orientation.Vertical : Orientation.Horizontal;

            // Closing the previous popup also raises CalendarClosed with its date.
            if (_popup != null) CloseCalendar();

            ValueChanged = valueChanged;
            var popup = new Controls.CalendarControl(this);
            _popup = popup;
            var result = await popup.ShowAsync();

            // Skips closing when a later ShowCalendar call has already replaced this popup while
            // it was awaited.
            if (_popup == popup) CloseCalendar();
        }

        public override void CloseCalendar()
        {
            base.CloseCalendar();
            if (_popup == null) return;
            _popup.Close();

            //when the calendar had been closed, we want to update the viewmodel with the new date
            CalendarClosed?.Invoke(new CalendarEventArgs(_popup.Date));

            _popup = null;
        }

        public override async Task RunOnUiThread(Func<object> func)
        {
            // The function's return value is discarded; the await ends when the dispatched call
            // finishes.
            await CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { func(); });
        }
    }
}
