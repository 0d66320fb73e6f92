/*
 * A text box paired with a drop-down button, where the user can type any value or pick one from a
 * menu of suggestions. Setting Items rebuilds a MenuFlyout whose entries copy their text into the
 * box. Each text change is pushed into SelectedItem, whose callback writes the box and raises
 * SelectionChanged. Key presses, and picks that differ from the current text, set DataHasChanged
 * on a BaseNavigationViewModel found in DataContext. UseSalutation and UseMails replace Items with
 * fixed lists, and BoxHeight gives the control and its inner parts one shared height.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.ViewModels.Navigation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Controls
{
    public sealed partial class FreeTextComboBox
    {
        /// <summary>
        /// Stays null until Items is first assigned, because the change callback does not run for
        /// the registered default value; until then the button click shows nothing.
        /// </summary>
        private MenuFlyout _flyout;

        /// <summary>
        /// The default list in this metadata is one instance shared by every control. Only
        /// assigning a new list to Items reaches ItemsChanged, so adding to the current list in
        /// place leaves the menu as it was.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
                                                                                              "Items",
                                                                                              typeof(List<string>),
                                                                                              typeof(FreeTextComboBox),
                                                                                              new PropertyMetadata(new List<string>(), ItemsChanged));

        public List<string> Items
        {
            get { return (List<string>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        private static void ItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;
            var newItems = e.NewValue as List<string>;

            if (control == null)
                return;

            // A null or non-list value arrives here as null, and SetFlyoutItems then returns
            // early, so the previous menu stays in place.
            control.SetFlyoutItems(newItems);
        }

        // ============================================================================================================

        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
                                                                                                 "SelectedItem",
                                                                                                 typeof(string),
                                                                                                 typeof(FreeTextComboBox),
                                                                                                 new PropertyMetadata(string.Empty, SelectedChanged));

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Registered under the name "SelectedItem", which is the name bindings resolve, even
        /// though the field is called SelectedProperty.
        /// </summary>
        public string SelectedItem
        {
            get { return (string)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        private static void SelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;
            var newSelection = e.NewValue as string;

            // Null is ignored, while an empty string passes and clears the box.
            if (control == null || newSelection == null)
                return;

            // The text is written before the event is raised, so SelectionChanged handlers that
            // read ContentBox see the new value.
            control.ContentBox.Text = newSelection;
            control.RaiseSelectionChanged();
        }

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        // ============================================================================================================

        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(
                                                                                                    "Placeholder",
                                                                                                    typeof(string),
                                                                                                    typeof(FreeTextComboBox),
                                                                                                    new PropertyMetadata(null, PlaceholderChanged));

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        private static void PlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;
            var placeholder = e.NewValue as string;

            if (control == null)
                return;

            // A null placeholder is turned into an empty string before it reaches PlaceholderText.
            control.ContentBox.PlaceholderText = placeholder ?? string.Empty;
        }

        // ============================================================================================================
        public static readonly DependencyProperty UseSalutationProperty = DependencyProperty.Register(
                                                                                                      "UseSalutation",
                                                                                                      typeof(bool),
                                                                                                      typeof(FreeTextComboBox),
                                                                                                      new PropertyMetadata(false, UseSalutationChanged));

        public bool UseSalutation
        {
            get { return (bool)GetValue(UseSalutationProperty); }
            set { SetValue(UseSalutationProperty, value); }
        }

        private static void UseSalutationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;

            if (control == null)
                return;

            // SetUseSalutation acts only when the flag becomes true; setting it back to false
            // keeps whatever Items currently holds.
            control.SetUseSalutation();
        }

        // ============================================================================================================
        public static readonly DependencyProperty UseMailsProperty = DependencyProperty.Register(
                                                                                                 "UseMails",
                                                                                                 typeof(bool),
                                                                                                 typeof(FreeTextComboBox),
                                                                                                 new PropertyMetadata(false, UseMailsChanged));

        public bool UseMails
        {
            get { return (bool)GetValue(UseMailsProperty); }
            set { SetValue(UseMailsProperty, value); }
        }

        private static void UseMailsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;

            if (control == null)
                return;

            control.SetUseMails();
        }

        // ============================================================================================================
        public static readonly DependencyProperty BoxHeightProperty = DependencyProperty.Register(
                                                                                                  "BoxHeight",
                                                                                                  typeof(double),
                                                                                                  typeof(FreeTextComboBox),
                                                                                                  new PropertyMetadata(0.0, BoxHeightChanged));

        public double BoxHeight
        {
            get { return (double)GetValue(BoxHeightProperty); }
            set { SetValue(BoxHeightProperty, value); }
        }

        private static void BoxHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FreeTextComboBox;
            // Unboxed before the null check; the property is typed double, so NewValue is always a
            // double here.
            var height = (double)e.NewValue;

            if (control == null)
                return;

            // The same value goes to the control and to each of the four inner parts, so that none
            // of them keeps a different size. The 0.0 default never reaches this callback, so
            // heights are only forced once BoxHeight is set.
            control.Height = height;
            control.ContentBox.TextBoxHeight = height;
            control.Grid.Height = height;
            control.Border.Height = height;
            control.Button.Height = height;
        }

        // ============================================================================================================

        public FreeTextComboBox()
        {
            // Must come before the subscription, because ContentBox is created by
            // InitializeComponent.
            InitializeComponent();
            ContentBox.TextChanged += ContentBoxOnTextChanged;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            if (_flyout == null)
                return;

            // The sender is cast so the menu opens anchored to the clicked element; a sender that
            // is not a FrameworkElement would throw InvalidCastException.
            _flyout.ShowAt((FrameworkElement)sender);
        }

        public void SetFlyoutItems(List<string> items)
        {
            if (items == null)
                return;

            // Detaches this control's handler from each entry of the old menu before it is
            // dropped, so the discarded items no longer call back into the control.
            if (_flyout != null && _flyout.Items != null)
            {
                foreach (var item in _flyout.Items)
                {
                    if (item is MenuFlyoutItem)
                        ((MenuFlyoutItem)item).Click -= FlyoutItemOnClick;
                }
            }

            // A new flyout is built on every call instead of clearing the old one. Entries keep
            // the list's order, and duplicate strings each get their own entry.
            _flyout = new MenuFlyout();

            foreach (var item in items)
            {
                var menuItem = new MenuFlyoutItem { Text = item };
                menuItem.Click += FlyoutItemOnClick;
                if (_flyout.Items != null)
                    _flyout.Items.Add(menuItem);
            }
        }

        private void FlyoutItemOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var menuItem = sender as MenuFlyoutItem;

            if (menuItem == null)
                return;

            // Compares before assigning, so picking the entry that is already shown does not set
            // DataHasChanged.
            if (ContentBox.Text != menuItem.Text)
            {
                var model = DataContext as BaseNavigationViewModel;
                if (model != null)
                    model.DataHasChanged = true;
            }
            // If ContentBox reports this through TextChanged, ContentBoxOnTextChanged copies it
            // into SelectedItem, which raises SelectionChanged.
            ContentBox.Text = menuItem.Text;
        }

        private void ContentBoxOnTextChanged(object sender, EventArgs eventArgs)
        {
            // Keeps SelectedItem in step with the text, whether it was typed or picked from the
            // menu, so a binding on SelectedItem sees each edit. SelectedChanged then writes the
            // same text back to the box and raises SelectionChanged.
            SelectedItem = ContentBox.Text;
        }

        private void ContentBox_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Marks the data as changed on any key down, including keys that leave the text
            // unchanged, and without comparing old and new values.
            var model = DataContext as BaseNavigationViewModel;
            if (model != null)
                model.DataHasChanged = true;
        }

        private void SetUseSalutation()
        {
            if (UseSalutation)
            {
                // Assigning a new list goes through ItemsChanged and rebuilds the menu with these
                // two entries, replacing any items set earlier.
                Items = new List<string> { "Herr", "Frau" };
            }
        }

        private void SetUseMails()
        {

            // Only true has an effect: the box is switched to email input and Items is replaced by
            // two fixed addresses, which rebuilds the menu. Setting the flag to false undoes
            // neither change.
            if (UseMails)
            {
                ContentBox.IsEmail = true;
                Items = new List<string> { "keineEmailadresse@sales.example", "Nlnichtgewuenscht@sales.example" };
            }
        }
    }
}
