/*
 * Declares a handler taking a LoopItemsPanel sender and SelectedItemSetted arguments.
 */
namespace MisaNor.UWP.TimePicker.Controls;

public delegate void SelectedItemSettedHandler(LoopItemsPanel sender, SelectedItemSetted e);
