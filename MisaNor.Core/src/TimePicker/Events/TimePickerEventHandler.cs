/*
 * Time picker callback delegate taking only event args, with no sender.
 */
namespace MisaNor.Core.TimePicker.Events
{ 
    public delegate void TimePickerEventHandler(TimePickerEventArgs args);
}
