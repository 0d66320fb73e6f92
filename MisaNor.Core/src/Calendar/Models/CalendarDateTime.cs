/*
 * Represents one cell of a month grid and derives its background and text colours from its state
 * and a shared palette. Setting IsSelected also raises change notifications for both colour
 * properties, so bound views redraw them.
 */
using System;
using System.Drawing;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Calendar.Models
{
	public class CalendarDateTime : MvxNotifyPropertyChanged
	{
		private readonly CalendarColors _colors;
		private bool _isSelected;

        public CalendarDateTime(DateTime date, bool isEnabled, bool isInCurrentMonth, CalendarColors colors)
		{
			_colors = colors;

			Date = date;
			IsEnabled = isEnabled;
			IsInCurrentMonth = isInCurrentMonth;
		}

		public DateTime Date { get; set; }
		public bool IsEnabled { get; set; }
		public bool IsInCurrentMonth { get; set; }
		/// <summary>
		/// Padding days from neighbouring months never count as today, even when their date matches
		/// the clock.
		/// </summary>
		public bool IsToday => IsInCurrentMonth && DateTime.Now.Date.Equals(Date.Date);

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				RaisePropertyChanged(() => IsSelected);
				RaisePropertyChanged(() => BackgroundColor);
				RaisePropertyChanged(() => TextColor);
			}
		}

		public Color BackgroundColor
		{
			get
			{
				// Selection outranks the today highlight, which in turn outranks the plain date
				// background.
				if (IsSelected)
				{
					return _colors.SelectedDateBackgroundColor;
				}

				if (IsToday)
				{
					return _colors.TodayBackgroundColor;
				}

				return _colors.DateBackgroundColor;
			}
		}

		public Color TextColor
		{
			get
			{
				// Order decides precedence: today's colour beats the disabled colour, and a
				// disabled date in another month shows the invalid colour.
				if (IsToday)
				{
					return _colors.TodayTextColor;
				}

				if (!IsEnabled)
				{
					return _colors.InvalidDateTextColor;
				}

				if(!IsInCurrentMonth)
				{
					return _colors.NotThisMonthTextColor;
				}

				return _colors.TextColor;
			}
		}
	}
}
