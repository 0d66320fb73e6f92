/*
 * Lists discount conditions and sends user actions on them to the view model. When the
 * ConditionViewModel dependency property changes, the new value is also passed to the two header
 * controls. A tap opens the add/update dialog and hands a non-null result to the view model.
 * Holding or right-tapping opens a flyout that offers deletion, and the delete button first checks
 * Editable. All edit and delete paths act only when the view model is a
 * CustomerConditionsViewModel; with any other BaseConditionsViewModel they do nothing.
 */
using System;
using System.Collections.Generic;
using Prinonor.Common.Debugging;
using MisaNor.Core.Wrapper.Conditions;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Views;
using MvvmCross.Platforms.Uap.Views;
using MisaNor.Core.ViewModels.CustomerConditions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MisaNor.UWP.Controls.Conditions
{
    public sealed partial class ConditionListControl
    {
        public static readonly DependencyProperty ConditionViewModelProperty =
            DependencyProperty.Register("ConditionViewModel", typeof(BaseConditionsViewModel), typeof(ConditionListControl),
                new PropertyMetadata(null, PropertyChangedCallback));

        public BaseConditionsViewModel ConditionViewModel
        {
            get => (BaseConditionsViewModel) GetValue(ConditionViewModelProperty);
            set => SetValue(ConditionViewModelProperty, value);
        }

        /// <summary>
        /// Pushes the new value into both headers so they show the same view model as the list.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ConditionListControl control))
                return;
            // The header fields are assigned by InitializeComponent, so a value set before that is
            // not passed on here, and both headers must exist for either to be updated.
            if (control.PercentalConditionHeaderControl != null && control.NetConditionHeaderControl != null)
            {
                control.PercentalConditionHeaderControl.ConditionViewModel = e.NewValue as BaseConditionsViewModel;
                control.NetConditionHeaderControl.ConditionViewModel = e.NewValue as BaseConditionsViewModel;
            }
        }


        public static readonly DependencyProperty EditableProperty =
            DependencyProperty.Register("Editable", typeof(bool), typeof(ConditionListControl), new PropertyMetadata(false));

        public bool Editable
        {
            get => (bool) GetValue(EditableProperty);
            set => SetValue(EditableProperty, value);
        }

        public ConditionListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs Editable to be true and a CustomButton sender whose DataContext is the row's
        /// DiscountWrapper. Otherwise it logs or returns without deleting.
        /// </summary>
        private void DeleteBtn_OnClick(object sender, EventArgs e)
        {
            if (!Editable)
            {
                Logger.Log("nicht editierbar");
                return;
            }

            var btn = sender as CustomButton;

            if (btn == null)
                return;

            var ctx = btn.DataContext as DiscountWrapper;

            if (ctx == null)
            {
                Logger.Log("ctx == null", Severity.ERROR);
                return;
            }

            if (ConditionViewModel is CustomerConditionsViewModel condViewModel)
                condViewModel.WarnAndDeleteDiscount(ctx);
        }

        /// <summary>
        /// The dialog is created even when ctx is null, for example when the sender is not a
        /// CustomButton. Its result reaches AddOrUpdateDiscount only if it is non-null and the view
        /// model is a CustomerConditionsViewModel.
        /// </summary>
        private async void EditBtn_OnClick(object sender, EventArgs e)
        {
            var btn = sender as CustomButton;
            var ctx = btn?.DataContext as DiscountWrapper;
            var dialog = new AddOrUpdateDiscountDialog(ctx);
            var result = await PrineroContentDialogMananger.ShowContentDialogAsync(dialog);
            var vm = ConditionViewModel as CustomerConditionsViewModel;
            if (result != null && vm != null)
                await vm.AddOrUpdateDiscount(result);
        }

        /// <summary>
        /// Returns null when the sender is not a Grid or its DataContext is not a DiscountWrapper,
        /// and every caller handles null.
        /// </summary>
        private DiscountWrapper GetDiscountWrapper(object sender)
        {
            var grid = sender as Grid;

            return grid?.DataContext as DiscountWrapper;
        }

        private void Condition_OnTapped(object sender, TappedRoutedEventArgs e)
        {
            var wrapper = GetDiscountWrapper(sender);
            EditDiscount(wrapper);
        }

        /// <summary>
        /// Holding (touch) and right-tapping (mouse) lead to the same flyout. The element under the
        /// pointer is used for placement and the row Grid serves as fallback.
        /// </summary>
        private void Condition_OnHolding(object sender, HoldingRoutedEventArgs e)
        {
            var wrapper = GetDiscountWrapper(sender);
            ShowFlyout(sender, e.OriginalSource, wrapper);
        }

        private void Condition_OnRightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            var wrapper = GetDiscountWrapper(sender);
            ShowFlyout(sender, e.OriginalSource, wrapper);
        }

        /// <summary>
        /// Being async void, exceptions from the dialog or the view model are not seen by the tap
        /// handler. A null wrapper or a view model of another type ends the call silently.
        /// </summary>
        private async void EditDiscount(DiscountWrapper wrapper)
        {
            if (ConditionViewModel is CustomerConditionsViewModel vm && wrapper != null)
            {
                var dialog = new AddOrUpdateDiscountDialog(wrapper);
                var result = await PrineroContentDialogMananger.ShowContentDialogAsync(dialog);
                if (result != null)
                    await vm.AddOrUpdateDiscount(result);
            }
        }

        private void ShowFlyout(object fallback, object placeAtMe, DiscountWrapper wrapper)
        {
            var vm = ConditionViewModel as CustomerConditionsViewModel;

            // A null wrapper counts as not editable through the null-coalescing false, so no
            // flyout is shown.
            if ((wrapper?.IsEditable ?? false) && vm != null)
            {
                // The dictionary key is the label shown in the flyout, and the value is the action
                // run when that label is picked.
                var actions = new Dictionary<string, Action>
                {
                    {"Löschen", () => vm.WarnAndDeleteDiscount(wrapper)}
                };

                var flyout = new ListViewFlyout<Grid>(actions);

                flyout.ShowFlyout(fallback, placeAtMe);
            }
        }
    }
}
