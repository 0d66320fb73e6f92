using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using MisaNor.Core.Calendar;
using MisaNor.Core.Calendar.Events;
using MisaNor.Core.Calendar.Models;
using MisaNor.Core.Calendar.Resources;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Controls;
using Prinonor.Common.MvvmCross.UWP.Extensions;
using MvvmCross;

namespace MisaNor.UWP.Calendar.Controls;

public sealed partial class CalendarTextBox
{
    /// <summary>
    /// Only the generated InitializeComponent is run here, so the TextBox named Content exists
    /// before any property callback touches it.
    /// </summary>
    public CalendarTextBox()
    {
        this.InitializeComponent();
    }

    #region DependencyProperties

    /// <summary>
    ///     The selected date
    /// </summary>
    public DateTime Date
    {
        // The cast always succeeds because the property is registered with a DateTime default,
        // DateTime.MinValue.
        get => (DateTime) GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="Date" />
    /// </summary>
    public static readonly DependencyProperty DateProperty =
        DependencyProperty.Register("Date", typeof(DateTime), typeof(CalendarTextBox),
            new PropertyMetadata(DateTime.MinValue, DateChanged));

    /// <summary>
    /// Every change of Date, from binding or from the calendar, rewrites the visible text through
    /// SetText.
    /// </summary>
    private static void DateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Callbacks from any other owner are ignored, so only this control's text is updated.
        if (!(d is CalendarTextBox uc)) return;

        uc.SetText((DateTime) e.NewValue);
    }


    /// <summary>
    ///     Minimum allowed date (Older dates are not selectable)
    /// </summary>
    public DateTime MinDate
    {
        get => (DateTime) GetValue(MinDateProperty);
        set => SetValue(MinDateProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="MinDate" />
    /// </summary>
    public static readonly DependencyProperty MinDateProperty =
        DependencyProperty.Register("MinDate", typeof(DateTime), typeof(CalendarTextBox),
            new PropertyMetadata(DateTime.MinValue));


    /// <summary>
    ///     Maximum allowed date (Younger dates are not selectable)
    /// </summary>
    public DateTime MaxDate
    {
        get => (DateTime) GetValue(MaxDateProperty);
        set => SetValue(MaxDateProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="MaxDate" />
    /// </summary>
    public static readonly DependencyProperty MaxDateProperty =
        DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(CalendarTextBox),
            new PropertyMetadata(DateTime.MaxValue));


    /// <summary>
    ///     Dates which are not selectable
    /// </summary>
    public List<DateTime> InvalidDates
    {
        // The default is null, and null is handed to the calendar as it stands.
        get => (List<DateTime>) GetValue(InvalidDatesProperty);
        set => SetValue(InvalidDatesProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="InvalidDates" />
    /// </summary>
    public static readonly DependencyProperty InvalidDatesProperty =
        DependencyProperty.Register("InvalidDates", typeof(List<DateTime>), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     True, if holidays are selectable otherwise false
    /// </summary>
    public bool IncludeHolidays
    {
        get => (bool) GetValue(IncludeHolidaysProperty);
        set => SetValue(IncludeHolidaysProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="IncludeHolidays" />
    /// </summary>
    public static readonly DependencyProperty IncludeHolidaysProperty =
        DependencyProperty.Register("IncludeHolidays", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(true));


    /// <summary>
    ///     True, if weekends are selectable otherwise false
    /// </summary>
    public bool IncludeWeekends
    {
        get => (bool) GetValue(IncludeWeekendsProperty);
        set => SetValue(IncludeWeekendsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="IncludeWeekends" />
    /// </summary>
    public static readonly DependencyProperty IncludeWeekendsProperty =
        DependencyProperty.Register("IncludeWeekends", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(true));


    /// <summary>
    ///     The culture by which the calendar should be localized
    /// </summary>
    public CultureInfo Culture
    {
        // A null Culture is replaced by the resolved calendar component's culture when the
        // calendar opens, but SetText formats with the null value.
        get => (CultureInfo) GetValue(CultureProperty);
        set => SetValue(CultureProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="Culture" />
    /// </summary>
    public static readonly DependencyProperty CultureProperty =
        DependencyProperty.Register("Culture", typeof(CultureInfo), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     True, and the calendar will close when the date changes otherwise false
    /// </summary>
    public bool CloseWhenValueChanges
    {
        get => (bool) GetValue(CloseWhenValueChangesProperty);
        set => SetValue(CloseWhenValueChangesProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="CloseWhenValueChanges" />
    /// </summary>
    public static readonly DependencyProperty CloseWhenValueChangesProperty =
        DependencyProperty.Register("CloseWhenValueChanges", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(true));


    /// <summary>
    ///     The side on which the calender should appear
    ///     If this property is passed, the calendar will shwo in fullscreen mode and using the whole window width
    ///     It will also shiw an overlay
    /// </summary>
    public DockedOptions DockedOptions
    {
        // DockedOptions.Unknown is the default and means the resolved calendar component's docking is
        // used instead.
        get => (DockedOptions) GetValue(DockedOptionsProperty);
        set => SetValue(DockedOptionsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="DockedOptions" />
    /// </summary>
    public static readonly DependencyProperty DockedOptionsProperty =
        DependencyProperty.Register("DockedOptions", typeof(DockedOptions), typeof(CalendarTextBox),
            new PropertyMetadata(DockedOptions.Unknown));


    /// <summary>
    ///     Colors of the calendar
    /// </summary>
    public CalendarColors Colors
    {
        get => (CalendarColors) GetValue(ColorsProperty);
        set => SetValue(ColorsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="Colors" />
    /// </summary>
    public static readonly DependencyProperty ColorsProperty =
        DependencyProperty.Register("Colors", typeof(CalendarColors), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     The number of months the already passed months should be visible
    /// </summary>
    public int LivingMonths
    {
        // The default of -1, and any value of zero or below, means the resolved calendar
        // component's LivingMonths is used.
        get => (int) GetValue(LivingMonthsProperty);
        set => SetValue(LivingMonthsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="LivingMonths" />
    /// </summary>
    public static readonly DependencyProperty LivingMonthsProperty =
        DependencyProperty.Register("LivingMonths", typeof(int), typeof(CalendarTextBox), new PropertyMetadata(-1));


    /// <summary>
    ///     Number of months which are shown on the mini calendar
    /// </summary>
    public int ItemsPerSummary
    {
        // The default of 0 falls back to the resolved component's value; if that is also 0 or
        // less, opening the calendar throws.
        get => (int) GetValue(ItemsPerSummaryProperty);
        set => SetValue(ItemsPerSummaryProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ItemsPerSummary" />
    /// </summary>
    public static readonly DependencyProperty ItemsPerSummaryProperty =
        DependencyProperty.Register("ItemsPerSummary", typeof(int), typeof(CalendarTextBox), new PropertyMetadata(0));


    /// <summary>
    ///     Command which will executed on value changed
    /// </summary>
    public ICommand ValueChangedCommand
    {
        get => (ICommand) GetValue(ValueChangedCommandProperty);
        set => SetValue(ValueChangedCommandProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ValueChangedCommand" />
    /// </summary>
    public static readonly DependencyProperty ValueChangedCommandProperty =
        DependencyProperty.Register("ValueChangedCommand", typeof(ICommand), typeof(CalendarTextBox),
            new PropertyMetadata(null));

    /// <summary>
    ///     Chooseable dates - if anything is selected, only the date in this list are chooseable
    /// </summary>
    public List<DateTime> ValidDates
    {
        get => (List<DateTime>) GetValue(ValidDatesProperty);
        set => SetValue(ValidDatesProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ValidDates" />
    /// </summary>
    public static readonly DependencyProperty ValidDatesProperty =
        DependencyProperty.Register("ValidDates", typeof(List<DateTime>), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     When activated the calendar is filled with empty date objects to get the weeks in line
    /// </summary>
    public bool FillWithEmptyElements
    {
        get => (bool) GetValue(FillWithEmptyElementsProperty);
        set => SetValue(FillWithEmptyElementsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="FillWithEmptyElements" />
    /// </summary>
    public static readonly DependencyProperty FillWithEmptyElementsProperty =
        DependencyProperty.Register("FillWithEmptyElements", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(true));


    /// <summary>
    ///     While active only move visible calendars
    /// </summary>
    public bool LazyLoading
    {
        get => (bool) GetValue(LazyLoadingProperty);
        set => SetValue(LazyLoadingProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="LazyLoading" />
    /// </summary>
    public static readonly DependencyProperty LazyLoadingProperty =
        DependencyProperty.Register("LazyLoading", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(true));


    /// <summary>
    ///     The strings for the calendar
    /// </summary>
    public CalendarStrings CalendarStrings
    {
        get => (CalendarStrings) GetValue(CalendarStringsProperty);
        set => SetValue(CalendarStringsProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="CalendarStrings" />
    /// </summary>
    public static readonly DependencyProperty CalendarStringsProperty =
        DependencyProperty.Register("CalendarStrings", typeof(CalendarStrings), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     Placeholder, if no date is selected
    /// </summary>
    public string Placeholder
    {
        get => (string) GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="Placeholder" />
    /// </summary>
    public static readonly DependencyProperty PlaceholderProperty =
        DependencyProperty.Register("Placeholder", typeof(string), typeof(CalendarTextBox),
            new PropertyMetadata(null, PlaceholderChanged));

    /// <summary>
    /// A null or non-string placeholder is skipped, so the TextBox keeps its previous placeholder
    /// text.
    /// </summary>
    private static void PlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (!(d is CalendarTextBox uc) || !(e.NewValue is string v)) return;

        // The TextBox shows this placeholder only while SetText has left its text empty.
        uc.Content.PlaceholderText = v;
    }


    /// <summary>
    ///     Valid weekdays
    /// </summary>
    public List<DayOfWeek> ValidWeekdays
    {
        get => (List<DayOfWeek>) GetValue(ValidWeekdaysProperty);
        set => SetValue(ValidWeekdaysProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ValidWeekdays" />
    /// </summary>
    public static readonly DependencyProperty ValidWeekdaysProperty =
        DependencyProperty.Register("ValidWeekdays", typeof(List<DayOfWeek>), typeof(CalendarTextBox),
            new PropertyMetadata(null));


    /// <summary>
    ///     The date calendar starts with
    /// </summary>
    public DateTime DateByOpening
    {
        get => (DateTime) GetValue(DateByOpeningProperty);
        set => SetValue(DateByOpeningProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="DateByOpening" />
    /// </summary>
    public static readonly DependencyProperty DateByOpeningProperty =
        DependencyProperty.Register("DateByOpening", typeof(DateTime), typeof(CalendarTextBox),
            new PropertyMetadata(DateTime.MinValue));

    /// <summary>
    ///     Shows the Max Value Button in the Calendar
    /// </summary>
    public bool ShowMaxValueButton
    {
        get => (bool) GetValue(ShowMaxValueButtonProperty);
        set => SetValue(ShowMaxValueButtonProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ShowMaxValueButton" />
    /// </summary>
    public static readonly DependencyProperty ShowMaxValueButtonProperty =
        DependencyProperty.Register("ShowMaxValueButton", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(false));

    /// <summary>
    ///     Shows the Min Value Button in the Calendar
    /// </summary>
    public bool ShowMinValueButton
    {
        get => (bool) GetValue(ShowMinValueButtonProperty);
        set => SetValue(ShowMinValueButtonProperty, value);
    }

    /// <summary>
    ///     The dependency property which provides data binding to <see cref="ShowMinValueButton" />
    /// </summary>
    public static readonly DependencyProperty ShowMinValueButtonProperty =
        DependencyProperty.Register("ShowMinValueButton", typeof(bool), typeof(CalendarTextBox),
            new PropertyMetadata(false));

    #endregion

    #region Events

    /// <summary>
    /// Tapping is the only way to open the calendar, because the box gives up focus at once and
    /// never takes typed input.
    /// </summary>
    private void TextBoxTapped(object sender, TappedRoutedEventArgs e)
    {
        OpenCalendar();
    }

    /// <summary>
    /// Date is set first, so SetText updates the text before the command and the event see the new
    /// value.
    /// </summary>
    private void DateValueChanged(CalendarEventArgs args)
    {
        Date = args.Date;
        // Subscribers get a new args object carrying only the date, not the instance the calendar
        // passed in.
        if (ValueChangedCommand != null) ValueChangedCommand.Execute(args.Date);
        if (ValueChanged != null) ValueChanged(new CalendarEventArgs(args.Date));
    }

    /// <summary>
    /// Focus is dropped right away so no soft keyboard appears and the text cannot be edited by
    /// hand.
    /// </summary>
    private void Content_OnGotFocus(object sender, RoutedEventArgs e)
    {
        if (!(sender is TextBox tb)) return;

        tb.DismissFocus();
    }

    /// <summary>
    ///     The callback for a date changed event
    /// </summary>
    public event CalendarEventHandler ValueChanged;

    #endregion

    #region Methods

    /// <summary>
    /// MinValue and MaxValue stand for no date: they show as empty unless the matching min or max
    /// button is turned on.
    /// </summary>
    private void SetText(DateTime date)
    {
        // Only the date part is compared, so any time of day on the first or last day still counts
        // as a sentinel.
        if (date.Date.Equals(DateTime.MinValue.Date))
            Content.Text = ShowMinValueButton ? date.ToString("d", Culture) : string.Empty;
        else if (date.Date.Equals(DateTime.MaxValue.Date))
            Content.Text = ShowMaxValueButton ? date.ToString("d", Culture) : string.Empty;
        else
            Content.Text = date.ToString("d", Culture);
    }

    /// <summary>
    ///     Opens the calendar by foreing it
    /// </summary>
    private void OpenCalendar()
    {
        // A registered ICalendarComponent only supplies fallback settings; the calendar shown is
        // always a new StoreCalendarComponent.
        var ccp = Mvx.IoCProvider.TryResolve(out ICalendarComponent calLogic) ? calLogic : new StoreCalendarComponent();
        // Values set on this control win; the resolved component fills in only the unset or
        // non-positive ones.
        var cal = new StoreCalendarComponent
        {
            Date = Date,
            MinDate = MinDate,
            MaxDate = MaxDate,
            InvalidDates = InvalidDates,
            ValidDates = ValidDates,
            IncludeHolidays = IncludeHolidays,
            IncludeWeekends = IncludeWeekends,
            CloseWhenValueChanges = CloseWhenValueChanges,
            DockedOptions = DockedOptions != DockedOptions.Unknown ? DockedOptions : ccp.DockedOptions,
            ItemsPerSummary = ItemsPerSummary > 0 ? ItemsPerSummary : ccp.ItemsPerSummary,
            LivingMonths = LivingMonths > 0 ? LivingMonths : ccp.LivingMonths,
            Culture = Culture ?? ccp.Culture,
            Colors = Colors ?? ccp.Colors,
            CalendarStrings = CalendarStrings ?? ccp.CalendarStrings,
            FillWithEmptyElements = FillWithEmptyElements,
            ValidWeekDays = ValidWeekdays,
            LazyLoading = LazyLoading,
            DateByOpening = DateByOpening,
            ShowMaxValueButton = ShowMaxValueButton,
            ShowMinValueButton = ShowMinValueButton
        };
        // This check runs after the fallback, so it throws only when both this control and the
        // component give no positive count.
        if (cal.ItemsPerSummary <= 0)
            throw new ArgumentException("ItemsPerSummary muss größer als 0 sein.");
        // A sentinel year (1 or 9999) opens the calendar on today instead, while the Date property
        // itself stays unchanged.
        if (cal.Date.Year == DateTime.MinValue.Year || cal.Date.Year == DateTime.MaxValue.Year) cal.Date = DateTime.Now.Date;
        // DateValueChanged runs each time the calendar reports a date.
        cal.ShowCalendar(DateValueChanged);
    }

    #endregion
}
