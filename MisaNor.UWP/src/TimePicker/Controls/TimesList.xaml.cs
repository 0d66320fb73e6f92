/*
 * Shows a list of time items in an ItemsControl whose scrolling and selection go through a
 * LoopItemsPanel held in _panel. Selection flows both ways: PanelOnSelectedItemSetted copies the
 * panel's item into SelectedTime, and each SelectedTime change calls back into the panel to scroll
 * to it. ListVisibility, Scrollable and ValueManualySetted are forwarded to the panel as well, and
 * each helper skips the panel step while _panel is null.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.TimePicker.Models.Time;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.TimePicker.Controls
{
    public sealed partial class TimesList : ItemsControl
    {
        #region Dependency Properties
        #region Times
        /// <summary>
        /// Has no change callback, so replacing the list neither resets SelectedTime nor scrolls
        /// the panel.
        /// </summary>
        public static readonly DependencyProperty TimesProperty =
            DependencyProperty.Register(nameof(Times), typeof(List<TimePickerValueItem>),
                typeof(TimesList), new PropertyMetadata(null));

        public List<TimePickerValueItem> Times
        {
            get => (List<TimePickerValueItem>) GetValue(TimesProperty);
            set => SetValue(TimesProperty, value);
        }
        #endregion

        #region SelectedTime
        public static readonly DependencyProperty SelectedTimeProperty =
            DependencyProperty.Register(
                nameof(SelectedTime), typeof(TimePickerValueItem),
                typeof(TimesList), new PropertyMetadata(null, SelectedTimeChanged));

        public TimePickerValueItem SelectedTime
        {
            get => (TimePickerValueItem) GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        /// <summary>
        /// Runs only when the selection actually changes, so the panel reporting the item it
        /// already holds does not trigger a second scroll.
        /// </summary>
        private static void SelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimesList;

            element?.SetSelectedItem();
        }
        #endregion

        #region ListVisibility
        public static readonly DependencyProperty ListVisibilityProperty =
            DependencyProperty.Register(nameof(ListVisibility), typeof(Visibility),
                typeof(TimesList), new PropertyMetadata(Visibility.Visible,ListVisibilityChanged));

        public Visibility ListVisibility
        {
            get => (Visibility) GetValue(ListVisibilityProperty);
            set => SetValue(ListVisibilityProperty, value);
        }

        private static void ListVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimesList;
            var value = (Visibility)e.NewValue;

            element?.SetVisibility();
        }
        #endregion

        #region Scrollable
        public static readonly DependencyProperty ScrollableProperty = DependencyProperty.Register(
            nameof(Scrollable), typeof(bool), typeof(TimesList), new PropertyMetadata(true, ScrollableChanged));

        public bool Scrollable
        {
            get => (bool) GetValue(ScrollableProperty);
            set => SetValue(ScrollableProperty, value);
        }

        static void ScrollableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimesList;

            element?.SetScrollable();
        }
        #endregion

        #region ValueManualySetted
        /// <summary>
        /// Stored on the control and copied to the panel; if _panel is null when it changes, the
        /// value is not forwarded.
        /// </summary>
        public static readonly DependencyProperty ValueManualySettedProperty = DependencyProperty.Register(
            nameof(ValueManualySetted), typeof(bool), typeof(TimesList),
            new PropertyMetadata(false, ValueManualySettedChanged));

        public bool ValueManualySetted
        {
            get => (bool) GetValue(ValueManualySettedProperty);
            set => SetValue(ValueManualySettedProperty, value);
        }

        private static void ValueManualySettedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as TimesList;
            var value = (bool)e.NewValue;

            if (element == null || element._panel == null) return;

            element._panel.ValueManualySetted = value;
        }
        #endregion
        #endregion

        public TimesList()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Scroll, selection and flag updates go through this panel, and each use checks it for
        /// null first.
        /// </summary>
        private LoopItemsPanel _panel;

        /// <summary>
        /// A null item is ignored, so the previous selection survives; a non-null item goes through
        /// SelectedTime and from there back into ScrollToItem.
        /// </summary>
        private void PanelOnSelectedItemSetted(LoopItemsPanel sender, SelectedItemSetted selectedItemSetted)
        {
            if (selectedItemSetted.Item != null)
                SelectedTime = selectedItemSetted.Item;
        }

        private void SetSelectedItem()
        {
            _panel?.ScrollToItem(SelectedTime);
        }

        /// <summary>
        /// Scrolls to the current selection before showing the list, so it appears on that item;
        /// hiding only changes Visibility.
        /// </summary>
        private void SetVisibility()
        {
            if (ListVisibility == Visibility.Visible)
                _panel?.ScrollToItem(SelectedTime);

            Visibility = ListVisibility;
        }

        /// <summary>
        /// Turning scrolling off pins the selection to the first item, or null if Times is null or
        /// empty; that assignment scrolls the panel through SelectedTimeChanged before the panel's
        /// own Scrollable flag is updated.
        /// </summary>
        private void SetScrollable()
        {
            if (!Scrollable)
            {
                SelectedTime = Times?.FirstOrDefault();
            }

            if(_panel != null) _panel.Scrollable = Scrollable;
        }
    }
}
