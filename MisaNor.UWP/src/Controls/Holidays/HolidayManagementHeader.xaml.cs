/*
 * Templated control with no logic of its own; its look comes from the default style keyed to its
 * own type.
 */
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Holidays
{
    public sealed class HolidayManagementHeader : Control
    {
        public HolidayManagementHeader()
        {
            DefaultStyleKey = typeof(HolidayManagementHeader);
        }
    }
}
