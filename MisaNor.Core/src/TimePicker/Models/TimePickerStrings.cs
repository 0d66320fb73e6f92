/*
 * Holds the labels for the hour, minute and second columns and for the OK and Cancel buttons. The
 * constructor fills them with German defaults, which SetDefaultValues can restore.
 */
namespace MisaNor.Core.TimePicker.Models
{
    public class TimePickerStrings
    {
        public string HoursText { get; set; }
        public string MinutesText { get; set; }
        public string SecondsText { get; set; }

        public string OkBtnText { get; set; }
        public string CancelBtnText { get; set; }

        public TimePickerStrings()
        {
            SetDefaultValues();
        }

        public void SetDefaultValues()
        {
            HoursText = "Stunde";
            MinutesText = "Minute";
            SecondsText = "Sekunde";

            OkBtnText = "OK";
            CancelBtnText = "Abbrechen";
        }
    }
}
