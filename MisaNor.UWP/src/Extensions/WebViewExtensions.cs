/*
 * Defines an attached Html property for WebView. Each change navigates the control to the new HTML
 * with a fixed stylesheet in front of it. After navigation completes, script reads the page's
 * scroll height and width back, and the control is sized to them. GetHtml and SetHtml are the
 * accessor pair XAML uses to set the attached property.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System;

namespace MisaNor.UWP.Extensions
{
    public class WebViewExtensions
    {
        private static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(WebViewExtensions),
                new PropertyMetadata("", OnHtmlChanged));

        private static void OnHtmlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The stylesheet sets the body font, removes body margin and padding, and hides every
            // img element.
            var css = "<style media='screen' type='text/css'> body{ font-family: 'Segoe UI', sans-serif; font-size: 16px;font-style: normal;font-variant: normal;font-weight: 400;margin: 0; padding: 0;} img { display: none;}</style>";

            var wv = d as WebView;
            if (wv != null)
            {
                wv.NavigateToString(css + (string) e.NewValue);

                // Sizing waits for NavigationCompleted because scrollHeight and scrollWidth are
                // only meaningful once the string content has loaded.
                wv.NavigationCompleted += (sender, args) => ResizeToContent(wv);
            }
        }

        public static string GetHtml(DependencyObject obj)
        {
            return (string)obj.GetValue(HtmlProperty);
        }

        public static void SetHtml(DependencyObject obj, string value)
        {
            obj.SetValue(HtmlProperty, value);
        }

        /// <summary>
        /// The height is read and applied first, then the width. Each script result arrives as a
        /// string because the script calls toString.
        /// </summary>
        public static async void ResizeToContent(WebView webView)
        {
            string heightValue = await webView.InvokeScriptAsync("eval", new[] { "document.body.scrollHeight.toString()" });

            // A dimension is changed only when its script result parses as an integer; otherwise
            // the current value stays.
            if (int.TryParse(heightValue, out int heightInt))
                webView.Height = heightInt;

            string widthValue = await webView.InvokeScriptAsync("eval", new[] { "document.body.scrollWidth.toString()" });

            if (int.TryParse(widthValue, out int widthInt))
                webView.Width = widthInt;
        }
    }

}
