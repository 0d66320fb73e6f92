/*
 * Provides an overlay control for loading states, with a main text, an optional sub-message and an
 * optional cancel button. Each text property has a change callback that copies the new value into
 * its named text element. When the control is loaded, it sizes its inner content to half of its
 * own size. The cancel button is shown only if a CancelCommand is set at that point, and clicking
 * it runs the command with a null parameter.
 */
using System.Windows.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls
{
    public sealed partial class LoadingMask : UserControl
    {
        /// <summary>
        /// The callback below runs only when the value changes, so the default text is never pushed
        /// through it.
        /// </summary>
        public static readonly DependencyProperty LoadingTextProperty =
            DependencyProperty.Register("LoadingText", typeof(string), typeof(LoadingMask), new PropertyMetadata("lade...", PropertyChangedCallback));

        public string LoadingText
        {
            get => (string)GetValue(LoadingTextProperty);
            set => SetValue(LoadingTextProperty, value);
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (!(dependencyObject is LoadingMask loadingMask))
                return;

            // Reads the property back rather than using the event args, so the text element always
            // shows the current stored value.
            loadingMask.TextIndicator.Text = loadingMask.LoadingText;
        }

        public static readonly DependencyProperty SubLoadingMessageProperty =
            DependencyProperty.Register("SubLoadingMessage", typeof(string), typeof(LoadingMask), new PropertyMetadata(null, SubLoadingMessageChanged));

        public string SubLoadingMessage
        {
            get => (string)GetValue(SubLoadingMessageProperty);
            set => SetValue(SubLoadingMessageProperty, value);
        }

        private static void SubLoadingMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only string values are copied, so setting the property to null leaves the previously
            // shown sub-message in place.
            if (d is LoadingMask mask && e.NewValue is string s)
                mask.SubText.Text = s;
        }

        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(LoadingMask), new PropertyMetadata(null));

        public ICommand CancelCommand
        {
            get => (ICommand)GetValue(CancelCommandProperty);
            set => SetValue(CancelCommandProperty, value);
        }

        private void LoadingMask_OnLoaded(object sender, RoutedEventArgs args)
        {
            // Both dimensions must be positive, otherwise the content keeps its own size. For
            // example, a 800×600 mask gives content of 400×300.
            if (ActualHeight > 0 &&
                ActualWidth > 0)
            {
                LoadingMaskContent.Width = ActualWidth / 2.0;
                LoadingMaskContent.Height = ActualHeight / 2.0;
            }

            // Checked once on load, so a command assigned later does not change the button's
            // visibility here.
            CancelBtn.Visibility = CancelCommand == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            CancelCommand?.Execute(null);
        }
    }
}
