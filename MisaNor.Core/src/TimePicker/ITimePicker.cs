using System;
using System.Globalization;
using MisaNor.Core.TimePicker.Events;
using MisaNor.Core.TimePicker.Models;
using MisaNor.Core.TimePicker.Models.Time;

namespace MisaNor.Core.TimePicker
{
    /// <summary>
    /// Cross-platform time picker; ValueChanged is called with the selected value.
    /// </summary>
    public interface ITimePicker
    {
        /// <summary>
        /// Gets or sets the culture.
        /// </summary>
        /// <value>The culture.</value>
        CultureInfo Culture { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        DateTime Time { get; set; }

        /// <summary>
        /// Gets or sets the time span.
        /// </summary>
        /// <value>The time span.</value>
        TimeSpan TimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the colors.
        /// </summary>
        /// <value>The colors.</value>
        TimePickerColors Colors { get; set; }

        /// <summary>
        /// Gets or sets the strings.
        /// </summary>
        /// <value>The strings.</value>
        TimePickerStrings Strings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show seconds].
        /// </summary>
        /// <value><c>true</c> if [show seconds]; otherwise, <c>false</c>.</value>
        bool ShowSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show minutes].
        /// </summary>
        /// <value><c>true</c> if [show minutes]; otherwise, <c>false</c>.</value>
        bool ShowMinutes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show hours].
        /// </summary>
        /// <value><c>true</c> if [show hours]; otherwise, <c>false</c>.</value>
        bool ShowHours { get; set; }

        /// <summary>
        /// Gets or sets the date time options.
        /// </summary>
        /// <value>The date time mode.</value>
        TimePickerDateTime TimePickerDateTime { get; set; }

        /// <summary>
        /// Gets or sets the value changed.
        /// </summary>
        /// <value>The value changed.</value>
        TimePickerEventHandler ValueChanged { get; set; }

        /// <summary>
        /// Gets or sets the docking option
        /// </summary>
        DockedOptions DockedOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [include24 hours].
        /// </summary>
        /// <value><c>true</c> if [include24 hours]; otherwise, <c>false</c>.</value>
        bool Include24Hours { get; set; }

        /// <summary>
        /// Title shown above the picker.
        /// </summary>
        string HeaderText { get; set; }

        /// <summary>
        /// Shows the time picker.
        /// </summary>
        /// <param name="valueChanged">The value changed.</param>
        void ShowTimePicker(TimePickerEventHandler valueChanged = null);

        /// <summary>
        /// Hides the time picker.
        /// </summary>
        void CloseTimePicker(bool cancel = false);
    }
}
