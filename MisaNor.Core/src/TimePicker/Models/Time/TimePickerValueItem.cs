/*
 * One selectable number in a picker column. It carries the shared colors and an editing flag, and
 * exposes its value as text for binding.
 */
using MvvmCross.ViewModels;

namespace MisaNor.Core.TimePicker.Models.Time
{
    public class TimePickerValueItem : MvxNotifyPropertyChanged
    {
        public int Value { get; set; }
        public TimePickerColors Colors { get; set; }

        private bool _editingActive;

        public bool EditingActive
        {
            get => _editingActive;
            set
            {
                _editingActive = value;
                RaisePropertyChanged(() => EditingActive);
            }
        }

        /// <summary>
        /// Text that does not parse as an integer is ignored and the old value is kept. Parsed text
        /// such as "07" becomes 7 and reads back as "7".
        /// </summary>
        public string ValueText
        {
            get => Value.ToString();
            set
            {
                var iValue = 0;
                if (!int.TryParse(value, out iValue))
                    return;

                Value = iValue;
                RaisePropertyChanged(() => ValueText);
            }
        }

        public TimePickerValueItem(TimePickerColors colors, int value)
        {
            Colors = colors;
            Value = value;
        }
    }
}
