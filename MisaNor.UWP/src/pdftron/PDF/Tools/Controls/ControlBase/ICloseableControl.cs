/*
 * Contract for controls that can be closed and announce closing through an event.
 */
namespace pdftron.PDF.Tools.Controls.ControlBase
{
    public delegate void ControlClosedDelegate();

    public interface ICloseableControl
    {
        event ControlClosedDelegate ControlClosed;

        void CloseControl();
    }
}
