/*
 * Color set for the picker's background, text, header, loading indicator and OK and Cancel
 * buttons. A new instance starts from built-in defaults, and SetDefaultValues can restore them
 * later.
 */
using System.Drawing;

namespace MisaNor.Core.TimePicker.Models
{
    public class TimePickerColors
    {
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
        public Color HeaderBackgroundColor { get; set; }
        public Color ContentBackgroundColor { get; set; }
        public Color HeaderTextColor { get; set; }
        public Color LoadingIndicatorColor { get; set; }

        public Color OkBtnBackgroundColor { get; set; }
        public Color OkBtnTextColor { get; set; }

        public Color CancelBtnBackgroundColor { get; set; }
        public Color CancelBtnTextColor { get; set; }

        public TimePickerColors()
        {
            SetDefaultValues();
        }

        public void SetDefaultValues()
        {
            // FromArgb with three arguments builds RGB colors with alpha 255, so every default
            // here is fully opaque.
            BackgroundColor = Color.FromArgb(0, 0, 0);

            TextColor = Color.FromArgb(0, 0, 0);
            HeaderTextColor = Color.FromArgb(255, 255, 255);
            HeaderBackgroundColor = Color.FromArgb(255, 102, 0);
            LoadingIndicatorColor = Color.FromArgb(255, 102, 0);
            ContentBackgroundColor = Color.FromArgb(255, 255, 255);

            OkBtnBackgroundColor = Color.FromArgb(255, 102, 0);
            OkBtnTextColor = Color.FromArgb(0, 0, 0);

            CancelBtnBackgroundColor = Color.FromArgb(120, 120, 120);
            CancelBtnTextColor = Color.FromArgb(0, 0, 0);
        }
    }
}
