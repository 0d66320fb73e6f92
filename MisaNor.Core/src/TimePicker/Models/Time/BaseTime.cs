/*
 * Base for one picker column (hours, minutes or seconds). It holds the selectable items from 0 up
 * to the subclass's GetMaxValue, the selected item and two flags, and each setter raises an
 * MvvmCross change notification so bound views refresh. The constructor only sets the selection,
 * so InitValues must be called afterwards to fill Values.
 */
using System.Collections.Generic;
using MvvmCross.ViewModels;

namespace MisaNor.Core.TimePicker.Models.Time
{
    public abstract class BaseTime : MvxNotifyPropertyChanged
    {
        private List<TimePickerValueItem> _values;

        public List<TimePickerValueItem> Values
        {
            get => _values;
            set
            {
                _values = value;
                RaisePropertyChanged(() => Values);
            }
        }

        public TimePickerColors Colors { get; set; }

        private TimePickerValueItem _selectedItem;

        public TimePickerValueItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        /// <summary>
        /// Reads 0 when nothing is selected. Writing creates a new item and assigns it to
        /// SelectedItem, so the change notification raised is for SelectedItem, not SelectedValue.
        /// </summary>
        public int SelectedValue
        {
            get => SelectedItem != null ? SelectedItem.Value : 0;
            set => SelectedItem = new TimePickerValueItem(Colors, value);
        }

        private bool _scrollable;

        public bool Scrollable
        {
            get => _scrollable;
            set
            {
                _scrollable = value;
                RaisePropertyChanged(() => Scrollable);
            }
        }

        private bool _valueManualySetted;

        public bool ValueManualySetted
        {
            get => _valueManualySetted;
            set
            {
                _valueManualySetted = value;
                RaisePropertyChanged(() => ValueManualySetted);
            }
        }

        protected BaseTime(TimePickerColors colors, int selectedValue)
        {
            Colors = colors;
            Scrollable = true;

            SelectedItem = new TimePickerValueItem(colors, selectedValue);
        }

        public abstract int GetMaxValue();

        /// <summary>
        /// Replaces Values with a new list from 0 to GetMaxValue inclusive, e.g. 60 items for a
        /// maximum of 59, and leaves the current selection as it is.
        /// </summary>
        public void InitValues()
        {
            var maxValue = GetMaxValue();
            Values = new List<TimePickerValueItem>();

            for (var i = 0; i <= maxValue; i++)
            {
                Values.Add(new TimePickerValueItem(Colors, i));
            }
        }

        /// <summary>
        /// Reduces the column to a single 0 entry and selects it, so that no minutes or seconds can
        /// be added past a full 24 hours.
        /// </summary>
        public void Set24HoursValue()
        {
            Values = new List<TimePickerValueItem> {new TimePickerValueItem(Colors, 0)};
            SelectedItem = new TimePickerValueItem(Colors, 0);
        }
    }
}
