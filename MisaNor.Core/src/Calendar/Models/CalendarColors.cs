/*
 * Holds the palette a calendar uses for its dates, headers and loading indicator. The constructor
 * fills every property with a dark default scheme. Some colours are copied from others at
 * assignment time, so later changes to the source colour do not carry over.
 */
using System.Drawing;

namespace MisaNor.Core.Calendar.Models
{
	public class CalendarColors
	{
		public Color BackgroundColor { get; set; }
		public Color TextColor { get; set; }
		public Color TodayTextColor { get; set; }
		public Color TodayBackgroundColor { get; set; }
		public Color InvalidDateTextColor { get; set; }
		public Color NotThisMonthTextColor { get; set; }
		public Color DayHeaderBackgroundColor { get; set; }
		public Color DayHeaderTextColor { get; set; }
		public Color HeaderTextColor { get; set; }
		public Color SelectedDateBackgroundColor { get; set; }
		public Color LoadingIndicatorColor { get; set; }
		public Color DateBackgroundColor { get; set; }
		public Color HeaderBackgroundColor { get; set; }

        public CalendarColors()
		{
			SetDefaultColors();
		}

		public void SetDefaultColors()
		{
			BackgroundColor = Color.FromArgb(0, 0, 0);
			TextColor = Color.FromArgb(255, 255, 255);
			InvalidDateTextColor = Color.FromArgb(200, 10, 10);
			TodayTextColor = Color.FromArgb(255, 102, 0);
			// The four-argument FromArgb takes alpha first, so this is drawn with alpha 120, and
			// TodayBackgroundColor below with alpha 50.
			NotThisMonthTextColor = Color.FromArgb(120, 120, 120, 200);
			DayHeaderBackgroundColor = Color.FromArgb(255, 102, 0);
			DayHeaderTextColor = Color.FromArgb(0, 0, 0);
			HeaderTextColor = Color.FromArgb(255, 255, 255);
			// Color is a struct, so these take the day-header value as it is now. Reassigning
			// DayHeaderBackgroundColor later leaves them unchanged.
			SelectedDateBackgroundColor = DayHeaderBackgroundColor;
			LoadingIndicatorColor = DayHeaderBackgroundColor;
			DateBackgroundColor = BackgroundColor;
            TodayBackgroundColor = Color.FromArgb(50, 50, 50, 80);
			HeaderBackgroundColor = BackgroundColor;
		}
	}
}
