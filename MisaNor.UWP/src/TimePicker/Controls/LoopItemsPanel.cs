using System.Linq;
using MisaNor.Core.TimePicker.Models.Time;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.TimePicker.Controls;

/// <summary>
/// The items panel of TimesList: stacks the time items from top to bottom and reports the item
/// that is scrolled to as the selected one.
/// </summary>
public class LoopItemsPanel : StackPanel
{
    public event SelectedItemSettedHandler SelectedItemSetted;

    /// <summary>
    /// False while the list is fixed to its first item.
    /// </summary>
    public bool Scrollable { get; set; } = true;

    /// <summary>
    /// True when the selected value was typed in rather than picked from the list.
    /// </summary>
    public bool ValueManualySetted { get; set; }

    public void ScrollToItem(TimePickerValueItem item)
    {
        var element = Children.OfType<FrameworkElement>().FirstOrDefault(c => Equals(c.DataContext, item));
        element?.StartBringIntoView();
        SelectedItemSetted?.Invoke(this, new SelectedItemSetted { Item = item });
    }
}

/// <summary>
/// The item that LoopItemsPanel set as selected.
/// </summary>
public class SelectedItemSetted
{
    public TimePickerValueItem Item { get; set; }
}
