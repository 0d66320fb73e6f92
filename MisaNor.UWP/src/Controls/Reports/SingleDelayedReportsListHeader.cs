/*
 * Header control with no logic; its look comes from the default style keyed to its type.
 */
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Reports
{
    public sealed class SingleDelayedReportsListHeader : Control
    {
        public SingleDelayedReportsListHeader()
        {
            this.DefaultStyleKey = typeof(SingleDelayedReportsListHeader);
        }
    }
}
