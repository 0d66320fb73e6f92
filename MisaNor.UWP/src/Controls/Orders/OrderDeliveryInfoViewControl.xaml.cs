/*
 * Connects a BaseOrderDeliveryInfoViewModel, read from DataContext, to the contract, delivery and
 * target date pickers. On Loaded it subscribes to the view model's FireLoadedEvent and
 * PropertyChanged, and on Unloaded it removes both handlers. When the view model fires its loaded
 * event, the contract date is capped at now, and the delivery date starts at now and skips
 * weekends and holidays. The target picker's range is recalculated from the delivery date and the
 * order's total price when the delivery date changes or TargetDateSelected becomes true.
 */
using System;
using System.Linq;
using MisaNor.Core.Calendar.Events;
using MisaNor.Core.Extensions;
using MisaNor.Core.ViewModels.Orders;
using Prinonor.Common.Debugging;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Orders
{
    public partial class OrderDeliveryInfoViewControl : UserControl
    {
        /// <summary>
        /// Mirrors OrderDeliveryInfoViewControl_OnLoaded so the view model's events no longer hold
        /// references to this control after it leaves the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;
            vm.FireLoadedEvent -= ViewModelOnFireLoadedEvent;
            vm.PropertyChanged -= VmOnPropertyChanged;
        }

        private void OrderDeliveryInfoViewControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;
            vm.FireLoadedEvent += ViewModelOnFireLoadedEvent;
            vm.PropertyChanged += VmOnPropertyChanged;
        }

        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            var vm = (BaseOrderDeliveryInfoViewModel)sender;
            // Only a change to true reacts here; clearing the flag leaves the pickers unchanged.
            if (propertyChangedEventArgs.PropertyName == "TargetDateSelected")
                if (vm.TargetDateSelected)
                    SetTargetDatePicker();
        }

        private void ViewModelOnFireLoadedEvent(object sender, EventArgs eventArgs)
        {
            SetDatePicker();
        }

        private void SetDatePicker()
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;

            ContractDatePicker.MaxDate = DateTime.Now;
            DeliveryDatePicker.MinDate = DateTime.Now;
            DeliveryDatePicker.IncludeHolidays = false;
            DeliveryDatePicker.IncludeWeekends = false;
            // The target range depends on the order, so it is set up only once an Order exists.
            if (vm.Order != null) SetTargetDatePicker();
        }

        private void SetTargetDatePicker()
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;
            // The base date comes from the delivery picker; if it is not a valid date, the order's
            // creation date is used instead.
            var dt = DeliveryDatePicker.Date;
            if (vm.Order == null) return;
            if (!dt.IsValid()) dt = vm.Order.CreationDate;

            if (vm.ShowTargetDate)
            {
                // With the target date shown but not selected, the stored target is cleared to
                // DateTime.MinValue.
                if (!vm.TargetDateSelected) vm.Order.TargetDate = DateTime.MinValue;
                // A selected target that falls on or before the delivery date is moved to the base
                // date.
                if (vm.TargetDateSelected && vm.Order.DateOfDelivery.IsValid() && vm.Order.TargetDate.IsValid() && vm.Order.DateOfDelivery >= vm.Order.TargetDate)
                    vm.Order.TargetDate = dt;


                TargetDatePicker.MinDate = dt;
                if (vm.Order == null) return;
                var totalPrice = vm.Order.TotalPriceValue;

                // Price tiers come from the first three TargetDates entries; with fewer entries,
                // the missing tiers stay null and their rules are skipped.
                var first = vm.TargetDates != null && vm.TargetDates.Any() ? vm.TargetDates.ElementAt(0) : null;

                var second = vm.TargetDates != null && vm.TargetDates.Count >= 2 ? vm.TargetDates.ElementAt(1) : null;

                var third = vm.TargetDates != null && vm.TargetDates.Count >= 3 ? vm.TargetDates.ElementAt(2) : null;

                Logger.Log($"TargetDates->first={first}; first.EndsWithValue={first?.EndsWithValue}; second={second}; first.EndsWithValue={second?.EndsWithValue}; third={third}; third.EndsWithValue={third?.EndsWithValue}", Severity.Debug);

                // The rules run in order, and a later match overwrites MaxDate. For example, with
                // base date 1 March, first.EndsWithValue 500, first.MaxDays 10 and a total of 300,
                // MaxDate becomes 11 March. If no rule matches, MaxDate keeps its earlier value.
                if (first != null && totalPrice < first.EndsWithValue) TargetDatePicker.MaxDate = dt.AddDays(first.MaxDays);

                if (first != null && second != null && totalPrice >= first?.EndsWithValue && second.EndsWithValue < 1000) TargetDatePicker.MaxDate = dt.AddDays(second.MaxDays);

                if (third != null && totalPrice >= third.StartsWithValue) TargetDatePicker.MaxDate = dt.AddDays(third.MaxDays);

                // Pulls an existing target date back inside the new upper bound.
                if (TargetDatePicker.MaxDate < vm.Order.TargetDate) vm.Order.TargetDate = TargetDatePicker.MaxDate;
            }
        }

        private void UIElement_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            // Pressing Enter moves focus to the order id box.
            if (e.Key == Windows.System.VirtualKey.Enter) OrderIdTextbox.Focus(FocusState.Programmatic);
        }

        private void ContractDatePicker_OnDateChanged(CalendarEventArgs args)
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;
            vm.ContractDateChanged(args.Date);
        }


        private async void DeliveryDatePicker_OnDateChanged(CalendarEventArgs args)
        {
            // Target bounds are recalculated before the weekend check, so they follow even a date
            // that is then refused.
            SetTargetDatePicker();
            if (args.Date.IsWeekendOrHolidays())
            {
                var messageDialog = new MessageDialog("Das gewählte Datum liegt am Wochenende/an einem Feiertag und kann nicht ausgewählt werden", "Achtung");
                var cooloption = new UICommand(
                    "OK");
                cooloption.Invoked += Invoked;
                messageDialog.Commands.Add(cooloption);
              

                await messageDialog.ShowAsync();

            }

        }

        /// <summary>
        /// The dialog's OK resets the picker to the delivery date stored on the order, which undoes
        /// the refused choice.
        /// </summary>
        private void Invoked(IUICommand command)
        {
            var vm = (BaseOrderDeliveryInfoViewModel)DataContext;
            DeliveryDatePicker.Date = vm.Order.DateOfDelivery;
        }
    }
}
