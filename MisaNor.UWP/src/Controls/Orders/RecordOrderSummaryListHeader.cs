/*
 * A templated control with no logic; its look comes from the default style keyed to its own type.
 */
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Orders
{
    public sealed class RecordOrderSummaryListHeader : Control
    {
        public RecordOrderSummaryListHeader()
        {
            DefaultStyleKey = typeof(RecordOrderSummaryListHeader);
        }
    }
}
