/*
 * Declares handlers for notifications that the on-screen input pane is showing or hiding.
 */
using Windows.UI.ViewManagement;

namespace pdftron.PDF.Tools
{
    public delegate void InputPaneShowingHandler(object sender, InputPaneVisibilityEventArgs e);

    public delegate void InputPaneHidingHandler(InputPane input, InputPaneVisibilityEventArgs e);
}
