/*
 * Builds a context menu from a dictionary that maps each label to an action, and shows it at a
 * chosen element. The constructor turns every non-blank key into a menu item, and the item is
 * disabled when its action is null. All items share one click handler, which finds the action
 * again by the item's text and runs it. ShowFlyout places the menu, and CloseFlyout hides it; both
 * keep IsShowing up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls
{
    public class ListViewFlyout<T> : MenuFlyout where T : UIElement
    {
        /// <summary>
        /// Label-to-action map, kept after construction so the click handler can look up each
        /// item's action by its text.
        /// </summary>
        private readonly IDictionary<string, Action> _objects;

        public bool IsShowing { get; set; }

        public ListViewFlyout(IDictionary<string, Action> objects)
        {
            _objects = objects;

            if (objects == null || Items == null)
                return;

            // Dictionary keys are unique, so each label yields at most one item; blank or
            // whitespace keys get no item at all.
            foreach (var key in _objects.Keys)
            {
                if (string.IsNullOrWhiteSpace(key))
                    continue;

                bool active = _objects[key] != null;

                var newItem = new MenuFlyoutItem { Text = key, IsEnabled = active };
                newItem.Click += ItemOnClick;

                Items.Add(newItem);
            }
        }

        private void ItemOnClick(object sender, RoutedEventArgs e)
        {
            var menuFlyoutItem = e.OriginalSource as MenuFlyoutItem;
            if (menuFlyoutItem == null)
                return;

            Action action;
            // The lookup uses the item's current Text, so an item whose text changes after
            // construction no longer finds its action.
            if (_objects.TryGetValue(menuFlyoutItem.Text, out action) && action != null)
            {
                action();
            }
        }

        public void ShowFlyout(object sender, object element)
        {
            if (Items == null || !Items.Any())
                return;

            IsShowing = true;
            // The sender must be a T or null, otherwise this cast throws; the element passed in
            // takes precedence over the sender as the anchor.
            var element2 = (T)sender;
            element = element ?? element2;

            if (element == null)
                return;

            ShowAt((FrameworkElement)element);
        }

        public void CloseFlyout()
        {
            Hide();
            IsShowing = false;
        }
    }
}
