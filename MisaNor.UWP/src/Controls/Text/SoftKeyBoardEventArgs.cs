using Windows.Foundation;

namespace MisaNor.UWP.Controls.Text;

/// <summary>
/// What ExtendedTextBox reports when the soft keyboard shows or hides: where the text box is, how
/// high the keyboard is, and whether the content has to move up out of its way.
/// </summary>
public class SoftKeyBoardEventArgs
{
    public Point ElementPoint { get; set; }
    public int SoftKeyboardHeight { get; set; }
    public bool HasToPushUp { get; set; }
    public double NotVisibleYArea { get; set; }
}
