/*
 * Declares the handler signature for soft keyboard events.
 */
namespace MisaNor.UWP.Controls.Text;

public delegate void SoftKeyBoardEventHandler(object sender, SoftKeyBoardEventArgs e);
