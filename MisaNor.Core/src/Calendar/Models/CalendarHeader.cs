/*
 * Carries the text and colours for one weekday label.
 */
using System.Drawing;

namespace MisaNor.Core.Calendar.Models
{
	public class CalendarHeader
	{
        public Color BackgroundColor { get; set; }
        public Color TextColor { get; set; }
		public string Text { get; set; }
	}
}
