/*
 * Shows a popup that asks why a set of fields changed, with a choice of customer reasons and an
 * optional free-text box. The constructor only stores its arguments. ShowAsync fills and sizes the
 * controls through InitFields, opens the popup and returns a new task. OK completes that task with
 * a list holding the matched CustomerReason, if any, followed by the typed text when the text box
 * is shown, so the list holds zero, one or two items. Cancel completes it with null. A
 * soft-keyboard handler moves the layout so the text box stays in view.
 */
using MisaNor.Core.Models.Customers;
using MisaNor.UWP.Controls.Text;
using Prinonor.Common.Debugging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using UserControl = Windows.UI.Xaml.Controls.UserControl;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class ChangeReasonDialog : UserControl
    {
        private readonly string _header;

        private readonly List<string> _fields;

        private readonly List<CustomerReason> _reasons;

        private readonly bool _showOptionalText;

        private readonly string _text;

        private readonly string _reasonText;

        private TaskCompletionSource<List<object>> _taskCompletionSource;

        public ChangeReasonDialog(string header, List<string> fields, List<CustomerReason> reasons, bool showOptionalText = true, string text = null, string reasonText = null)
        {
            _header = header;
            _fields = fields;
            _reasons = reasons;
            _showOptionalText = showOptionalText;
            _text = text;
            _reasonText = reasonText;
            InitializeComponent();
        }

        public Task<List<object>> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<List<object>>();
            return _taskCompletionSource.Task;
        }

        public void InitFields()
        {
            Main.Height = Window.Current.Bounds.Height;
            Main.Width = Window.Current.Bounds.Width;

            MainGrid.Width = Window.Current.Bounds.Width;
            MainGrid.Height = Window.Current.Bounds.Height;

            Content.Width = Window.Current.Bounds.Width / 2;
            // The content is half the window width and the scroll area two thirds of the window
            // height.
            ScrollViewer.Height = Window.Current.Bounds.Height / 1.5;

            Header.Text = _header;

            if (!string.IsNullOrWhiteSpace(_text))
            {
                ChangeText.Text = _text;
            }

            string description = "";

            // Joins the field names with commas: "Name" and "Phone" give "Name, Phone". A null or
            // empty list leaves the description empty.
            for (int i = 0; _fields != null && i < _fields.Count; i++)
            {
                description += _fields[i];
                if (i + 1 < _fields.Count) description += ", ";
            }

            Description.Text = description;

            var reasons = new List<string>();
            for (int i = 0; _reasons != null && i < _reasons.Count; i++)
            {
                reasons.Add(_reasons[i].Reason);
            }

            // The first reason is preselected. With no reasons the picker and its grid are hidden,
            // and OK adds no reason to the result.
            if (reasons.Any())
            {
                ReasonTypes.ItemsSource = reasons;
                ReasonTypes.SelectedIndex = 0;
            }
            else
            {
                ReasonTypes.Visibility = Visibility.Collapsed;
                ReasonTypesGrid.Visibility = Visibility.Collapsed;
            }

            OptionalText.Visibility = _showOptionalText ? Visibility.Visible : Visibility.Collapsed;
            if (!string.IsNullOrWhiteSpace(_reasonText))
            {
                OptionalTextBlock.Text = _reasonText;
            }
        }

        private void OkClicked(object sender, RoutedEventArgs e)
        {
            // Matches on the reason text, so when two reasons share the same text the first
            // CustomerReason wins.
            var customerReason = _reasons?.FirstOrDefault(item => item.Reason.Equals(ReasonTypes.SelectedItem as string));
            var result = new List<object>();

            if (customerReason != null)
            {
                result.Add(customerReason);
            }

            if (_showOptionalText)
            {
                result.Add(Reason.Text);
            }

            if (_taskCompletionSource.TrySetResult(result))
            {
                Main.IsOpen = false;
            }
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            if (_taskCompletionSource.TrySetResult(null))
            {
                Main.IsOpen = false;
            }
        }

        private void Reason_OnSoftKeyBoardEvent(object sender, SoftKeyBoardEventArgs e)
        {
            try
            {
                GeneralTransform transform = OptionalText.TransformToVisual(Window.Current.Content);
                Windows.Foundation.Point pt = transform.TransformPoint(new Windows.Foundation.Point(0, 0));

                // pt.Y is the text box's distance from the top of the window. A Y of 400 gives
                // margins (0, -400, 0, 400), which moves the grid up by 400 so the box sits at the
                // top, above the keyboard.
                MainGrid.Margin = e.HasToPushUp ? new Thickness(0, -pt.Y, 0, pt.Y) : new Thickness(0);
            }
            catch (Exception e1)
            {
                // Layout errors are logged and not rethrown, so the keyboard event does not end
                // with an exception.
                Logger.Log(e1.Message);
                Logger.Log(e1.StackTrace);
            }
        }
    }
}
