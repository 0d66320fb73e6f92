using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Calendar.Models
{
    /// <summary>
    /// One page of the calendar: ItemsPerSummary consecutive months. Filling elements are empty
    /// placeholders at both ends of the list.
    /// </summary>
    public class MonthSummary : MvxNotifyPropertyChanged
    {
        private ObservableCollection<MonthItem> _monthItems;
        private bool _isLoading;

        /// <summary>
        /// The month items are set afterwards, because each item needs this summary.
        /// </summary>
        public MonthSummary(CalendarComponent component, bool isFillingElement)
            : this(new ObservableCollection<MonthItem>(), component, isFillingElement)
        {
        }

        /// <summary>
        /// A real summary starts loading: its days are calculated by CalcDaysInMonth.
        /// </summary>
        public MonthSummary(ObservableCollection<MonthItem> items, CalendarComponent component, bool isFillingElement)
        {
            _monthItems = items;
            Component = component;
            IsFillingElement = isFillingElement;
            _isLoading = !isFillingElement;
        }

        public CalendarComponent Component { get; }

        public bool IsFillingElement { get; }

        public ObservableCollection<MonthItem> MonthItems
        {
            get => _monthItems;
            set
            {
                _monthItems = value;
                RaisePropertyChanged(() => MonthItems);
            }
        }

        /// <summary>
        /// True until the days of the months have been requested.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// Builds the day grid of every month item. IsLoading is cleared first, so a summary that
        /// becomes visible again is not calculated twice.
        /// </summary>
        public void CalcDaysInMonth()
        {
            IsLoading = false;
            if (MonthItems == null) return;

            foreach (var monthItem in MonthItems.ToList())
            {
                monthItem.CalculateMonth();
            }
        }

        /// <summary>
        /// Date of the first month item; null for a summary without items, such as a filling
        /// element.
        /// </summary>
        public DateTime? GetFirstDateTime()
        {
            return MonthItems?.FirstOrDefault()?.Date;
        }

        /// <summary>
        /// Tells the month items that they are shown.
        /// </summary>
        public void IsVisible()
        {
            if (MonthItems == null) return;

            foreach (var monthItem in MonthItems.ToList())
            {
                monthItem.IsVisible();
            }
        }
    }
}
