/*
 * Builds and maintains a scrolling calendar model: a list of MonthSummary blocks, each covering
 * ItemsPerSummary consecutive months, around a chosen date and limited by MinDate, MaxDate,
 * ValidDates and InvalidDates. CalculateMonthItems must run first, because it creates the
 * cancellation token source that every background task below takes. It builds about LivingMonths
 * months of summaries off the UI thread and returns the index of the summary holding the date.
 * SwipeLeft and SwipeRight then add one summary at an edge through the platform's RunOnUiThread,
 * and lazily loaded summaries get their days when SummaryIsVisible runs. SelectItem reports picks
 * through ValueChanged, and CloseCalendar cancels pending work and clears the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MisaNor.Core.Calendar.Events;
using MisaNor.Core.Calendar.Models;
using MisaNor.Core.Calendar.Resources;
using Prinonor.Common.Debugging;
using Prinonor.Common.Holidays;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Calendar
{

    public abstract class CalendarComponent : MvxNotifyPropertyChanged, ICalendarComponent
    {
        /// <summary>
        /// Replaced on every CalculateMonthItems call; its token is passed to every background task
        /// so a newer calculation or CloseCalendar can stop tasks that have not yet started.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        private CultureInfo _culture;
        private DateTime _minDate;
        private DateTime _maxDate;
        /// <summary>
        /// Dates that disable the Today shortcut; compared with Contains, so entries must carry a
        /// midnight time to match DateTime.Now.Date.
        /// </summary>
        private List<DateTime> _invalidDates;
        /// <summary>
        /// When non-null this acts as an allow-list: today counts as valid only if it is in the
        /// list. Null means no restriction.
        /// </summary>
        private List<DateTime> _validDates;
        private ObservableCollection<MonthSummary> _months;
        private bool _isLoading;
        /// <summary>
        /// One static instance shared by every calendar component.
        /// </summary>
        public static readonly GermanNationwideHolidaysProvider HolidaysProvider = new GermanNationwideHolidaysProvider();

        /// <summary>
        /// The item currently shown as selected, kept so the next selection can clear its
        /// IsSelected flag.
        /// </summary>
        private CalendarDateTime _prevSelectedItem;

        protected CalendarEventHandler ValueChanged;

        /// <summary>
        /// Setting the culture rebuilds both header lists at once; no change notification is raised
        /// for it.
        /// </summary>
        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                SetDayHeaders();
            }
        }
        public List<string> ShortDayHeaders { get; private set; }
        public List<string> DayHeaders { get; private set; }
        public DateTime MinDate
        {
            get => _minDate;
            set
            {
                _minDate = value;
                RaisePropertyChanged(() => MinDate);
                RaisePropertyChanged(() => NowEnabled);
            }
        }
        public DateTime MaxDate
        {
            get => _maxDate;
            set
            {
                _maxDate = value;
                RaisePropertyChanged(() => MaxDate);
                RaisePropertyChanged(() => NowEnabled);
            }
        }

        /// <summary>
        /// Derived from four other properties, which is why their setters also raise NowEnabled.
        /// The bounds are exclusive: with MinDate equal to today, CompareTo returns 0 and the
        /// result is false. ValidDates, when set, must contain today and InvalidDates must not.
        /// </summary>
        public bool NowEnabled
        {
            get
            {
                var today = DateTime.Now.Date;
                var isValid = MinDate.CompareTo(today) < 0 && MaxDate.CompareTo(today) > 0;
                if (ValidDates != null)
                {
                    isValid = isValid && ValidDates.Contains(today);
                }
                if (InvalidDates != null)
                {
                    isValid = isValid && !InvalidDates.Contains(today);
                }
                return isValid;
            }
        }
        public DateTime Date { get; set; }
        public List<DateTime> InvalidDates
        {
            get => _invalidDates;
            set
            {
                _invalidDates = value;
                RaisePropertyChanged(() => InvalidDates);
                RaisePropertyChanged(() => NowEnabled);
            }
        }
        public List<DateTime> ValidDates
        {
            get => _validDates;
            set
            {
                _validDates = value;
                RaisePropertyChanged(() => ValidDates);
                RaisePropertyChanged(() => NowEnabled);
            }
        }
        public bool IncludeWeekends { get; set; }
        public bool IncludeHolidays { get; set; }
        public bool CloseWhenValueChanges { get; set; }
        public DockedOptions DockedOptions { get; set; }
        public CalendarEventHandler CalendarClosed { get; set; }
        public CalendarEventHandler CalendarOpened { get; set; }
        public CalendarColors Colors { get; set; }
        public int LivingMonths { get; set; }
        public int ItemsPerSummary { get; set; }
        public ObservableCollection<MonthSummary> Months
        {
            get => _months;
            set
            {
                _months = value;
                RaisePropertyChanged(() => Months);
            }
        }

        public bool FillWithEmptyElements { get; set; }
        public CalendarStrings CalendarStrings { get; set; }
        public bool LazyLoading { get; set; }
        public List<DayOfWeek> ValidWeekDays { get; set; }
        /// <summary>
        /// When set to anything other than MinValue or MaxValue, CalculateMonthItems centers on
        /// this date instead of the one it is given.
        /// </summary>
        public DateTime DateByOpening { get; set; }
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
        /// Colors is not touched by SetDefaultValues, so it is created here; SetDefaultValues then
        /// sets Culture, which fills the day headers.
        /// </summary>
        protected CalendarComponent()
        {
            Colors = new CalendarColors();

            SetDefaultValues();
        }

        /// <summary>
        /// Besides the bound values, this fixes the layout defaults: 12 living months split into
        /// one-month summaries, weekends and holidays included, and no ValidDates or ValidWeekDays
        /// restriction.
        /// </summary>
        protected void SetDefaultValues()
        {
            ValidDates = null;
            InvalidDates = new List<DateTime>();
            MinDate = DateTime.MinValue;
            MaxDate = DateTime.MaxValue;
            Date = DateTime.Now.Date;
            IncludeWeekends = true;
            IncludeHolidays = true;
            CloseWhenValueChanges = false;
            Culture = CultureInfo.CurrentCulture;
            DockedOptions = DockedOptions.DockedBottom;
            LivingMonths = 12;
            ItemsPerSummary = 1;
            CalendarStrings = new CalendarStrings();
            ValidWeekDays = null;
            DateByOpening = DateTime.MinValue;
        }

        /// <summary>
        /// Headers always start on Monday, whatever the culture's first day of week. Each short
        /// header is the upper-cased first two characters of the full name.
        /// </summary>
        private void SetDayHeaders()
        {
            DayHeaders = new List<string>() {
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Monday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Tuesday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Wednesday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Thursday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Friday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Saturday),
                Culture.DateTimeFormat.GetDayName(DayOfWeek.Sunday),
            };
            ShortDayHeaders = new List<string>();
            foreach (var dayHeader in DayHeaders)
            {
                ShortDayHeaders.Add(dayHeader.ToUpper().Substring(0, 2));
            }
        }

        /// <summary>
        /// Rebuilds Months around a date and returns the index of the summary containing that month
        /// and year, or -1 if none does. IsLoading brackets the whole operation for the view.
        /// </summary>
        public async Task<int> CalculateMonthItems(DateTime date)
        {
            IsLoading = true;
            
            // Cancels the token used by any earlier calculation, so tasks from that run that have
            // not yet started are dropped before the new source is created.
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Cancel();
            }
            _cancelTokenSource = new CancellationTokenSource();

            // A DateByOpening value wins over the argument; otherwise a MinValue argument, meaning
            // no date, falls back to now.
            if (DateByOpening != DateTime.MinValue && DateByOpening != DateTime.MaxValue)
            {
                date = DateByOpening;
            }
            else if (date.Date.Equals(DateTime.MinValue))
            {
                date = DateTime.Now;
            }

            // The index lookup must follow the assignment, because GetSummaryIndexByDate searches
            // the Months it finds at that time.
            Months = await GetMonthSummaries(date, FillWithEmptyElements);
            var index = await GetSummaryIndexByDate(date);

            IsLoading = false;

            return index;
        }

        public abstract void ShowCalendar(CalendarEventHandler valueChanged = null);

        /// <summary>
        /// Prepends the summary that precedes the first real one by ItemsPerSummary months and
        /// drops the last real one, so the number of summaries stays the same. Filler elements are
        /// skipped when looking for the first and last summaries.
        /// </summary>
        public virtual async void SwipeLeft()
        {
            Logger.Log("Swipe Left");

            if (Months == null || Months.Count == 0)
            {
                Logger.Log($"SwipeLeft wird nicht ausgeführt! {nameof(Months)}={Months}");
                return;
            }

            // With fillers enabled, index 0 holds the leading empty summary, so the new one goes
            // right after it.
            var insertIndex = FillWithEmptyElements ? 1 : 0;

            var firstSummary = Months.First(ms => !ms.IsFillingElement);
            if (firstSummary == null) return;

            var firstDate = firstSummary.GetFirstDateTime();
            if (!firstDate.HasValue) return;
            var date = firstDate.Value.AddMonths(-ItemsPerSummary);
            var newSummary = GetMonthSummary(date);

            // Months is bound to the view, so both changes to it are made on the UI thread.
            await RunOnUiThread(() =>
            {
                Months.Insert(insertIndex, newSummary);
                Months.Remove(Months.Last(ms => !ms.IsFillingElement));
                return null;
            });

        }
        /// <summary>
        /// Appends the summary that follows the last real one by ItemsPerSummary months. Unlike
        /// SwipeLeft, nothing is removed, so Months grows by one on each call.
        /// </summary>
        public virtual async void SwipeRight()
        {
            Logger.Log("Swipe Right");
            if (Months == null || Months.Count == 0)
            {
                Logger.Log($"SwipeLeft wird nicht ausgeführt! {nameof(Months)}={Months}");
                return;
            }

            var lastSummary = Months.Last(ms => !ms.IsFillingElement);
            if (lastSummary == null) return;

            var firstDate = lastSummary.GetFirstDateTime();
            if (!firstDate.HasValue) return;
            var date = firstDate.Value.AddMonths(ItemsPerSummary);
            var newSummary = GetMonthSummary(date);

            // With fillers the last slot is the trailing empty summary, so the new one is inserted
            // just before it to keep the filler at the end.
            if (FillWithEmptyElements)
            {
                await RunOnUiThread(() =>
                {
                    Months.Insert(Months.Count - 1, newSummary);
                    return null;
                });
            }
            else
            {
                await RunOnUiThread(() =>
                {
                    Months.Add(newSummary);
                    return null;
                });
            }
        }

        /// <summary>
        /// Moves the selection mark from the previous item to this one, then reports the date part
        /// to ValueChanged; it closes the calendar afterwards if CloseWhenValueChanges is set.
        /// </summary>
        public void SelectItem(CalendarDateTime item)
        {
            if (_prevSelectedItem != null)
            {
                _prevSelectedItem.IsSelected = false;
            }
            item.IsSelected = true;
            _prevSelectedItem = item;
            ValueChanged?.Invoke(new CalendarEventArgs(item.Date.Date));
            if (CloseWhenValueChanges) CloseCalendar();
        }
        /// <summary>
        /// Used when there is no item to mark: the previous mark is cleared and nothing stays
        /// selected, but ValueChanged and the close option work as in the item overload.
        /// </summary>
        public void SelectItem(DateTime date)
        {
            if (_prevSelectedItem != null)
            {
                _prevSelectedItem.IsSelected = false;
            }
            _prevSelectedItem = null;

            ValueChanged?.Invoke(new CalendarEventArgs(date.Date));
            if (CloseWhenValueChanges) CloseCalendar();
        }

        /// <summary>
        /// Searches summaries in order and their month items in order; the flag stops both loops at
        /// the first item with the same month and year. Filler summaries have no items and are
        /// passed over. Returns -1 when Months is null or no month matches.
        /// </summary>
        public Task<int> GetSummaryIndexByDate(DateTime date)
        {
            return Task.Factory.StartNew(() =>
            {
                var flag = false;
                var summaryIndex = -1;

                if (Months == null) return summaryIndex;

                var summaryCount = Months.Count;
                for (var index = 0; !flag && index < summaryCount; index++)
                {
                    for (var j = 0; !flag && j < Months[index].MonthItems.Count; j++)
                    {
                        var monthItem = Months[index].MonthItems[j];
                        flag = monthItem.Date.Month.Equals(date.Month) && monthItem.Date.Year.Equals(date.Year);
                    }
                    if (flag)
                    {
                        summaryIndex = index;
                    }
                }
                return summaryIndex;
            }, _cancelTokenSource.Token);
        }

        /// <summary>
        /// For lazy loading: computes days for the summary at index and its two neighbours if they
        /// are still loading, so a swipe in either direction finds a ready summary, then tells the
        /// summary it is visible. An index outside Months does nothing.
        /// </summary>
        public Task SummaryIsVisible(int index)
        {
            return Task.Factory.StartNew(() =>
            {
                if (index < 0 || index >= Months.Count) return;

                var summaryAfter = index + 1 < Months.Count ? Months[index + 1] : null;
                var summary = Months[index];
                var summaryBefore = index - 1 >= 0 ? Months[index - 1] : null;

                if (summaryAfter != null && summaryAfter.IsLoading)
                {
                    summaryAfter.CalcDaysInMonth();
                }
                if (summary != null && summary.IsLoading)
                {
                    summary.CalcDaysInMonth();
                }
                if (summaryBefore != null && summaryBefore.IsLoading)
                {
                    summaryBefore.CalcDaysInMonth();
                }
                summary?.IsVisible();
            }, _cancelTokenSource.Token);
        }

        /// <summary>
        /// Implemented per platform; the returned value of func is not used by the callers here.
        /// </summary>
        public abstract Task RunOnUiThread(Func<object> func);

        /// <summary>
        /// Cancels pending tasks and clears the summaries and date limits. InvalidDates becomes
        /// null here, while SetDefaultValues gives it an empty list.
        /// </summary>
        public virtual void CloseCalendar()
        {
            _cancelTokenSource?.Cancel();
            Months = null;
            InvalidDates = null;
            ValidDates = null;
            MaxDate = DateTime.MaxValue;
            MinDate = DateTime.MinValue;
        }

        /// <summary>
        /// Builds one summary of ItemsPerSummary consecutive months starting at date's month, with
        /// time of day removed; with ItemsPerSummary 3 and month 4 it holds months 4, 5 and 6.
        /// </summary>
        private MonthSummary GetMonthSummary(DateTime date)
        {
            var monthItems = new ObservableCollection<MonthItem>();
            date = date.Date;
            var summary = new MonthSummary(this, false);
            for (var i = 0; i < ItemsPerSummary; i++)
            {
                var item = new MonthItem(date, summary);
                monthItems.Add(item);
                date = date.AddMonths(1);
            }
            summary.MonthItems = monthItems;

            // Under lazy loading the days are computed later by SummaryIsVisible instead.
            if (!LazyLoading)
            {
                summary.CalcDaysInMonth();
            }
            return summary;
        }

        /// <summary>
        /// Starts half of LivingMonths before the date, moves back to a month that begins a block
        /// of ItemsPerSummary, and then creates LivingMonths / ItemsPerSummary summaries using
        /// integer division.
        /// </summary>
        private Task<ObservableCollection<MonthSummary>> GetMonthSummaries(DateTime date, bool fillWithEmptyElements)
        {
            return Task.Factory.StartNew(() =>
            {
                var monthSummaries = new ObservableCollection<MonthSummary>();

                // LivingMonths / 2 abziehen, da wir nur X Monate nach vorne und hinten haben
                var dayMin = LivingMonths / 2;
                var startDate = date.Date.AddMonths(-dayMin);
                // Gesamtanzahl der Monate in n MonthSummaries unterteilen
                var monthSummaryCount = LivingMonths / ItemsPerSummary;
                // Example: LivingMonths 12, ItemsPerSummary 3, date in month 5. The start is month
                // 11 of the year before; (11 - 1) % 3 is 1, so it moves back one month to month
                // 10. Four summaries then start at months 10, 1, 4 and 7.
                var monthIsDividable = ((startDate.Month - 1) % ItemsPerSummary) == 0;

                if (!monthIsDividable)
                {
                    startDate = startDate.AddMonths(-((startDate.Month - 1) % ItemsPerSummary));
                }

                // Erstelle monthSummaryCount MonthSummarys
                for (var i = 0; i < monthSummaryCount; i++)
                {
                    monthSummaries.Add(GetMonthSummary(startDate));
                    startDate = startDate.AddMonths(ItemsPerSummary);
                }

                // Empty filler summaries at both ends; SwipeLeft and SwipeRight insert inside
                // them.
                if (fillWithEmptyElements)
                {
                    monthSummaries.Insert(0, new MonthSummary(new ObservableCollection<MonthItem>(), this, true));
                    monthSummaries.Add(new MonthSummary(new ObservableCollection<MonthItem>(), this, true));
                }

                return monthSummaries;
            }, _cancelTokenSource.Token);
        }
    }
}
