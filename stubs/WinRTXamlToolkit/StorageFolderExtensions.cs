// Stand-in for WinRTXamlToolkit.IO.Extensions: placeholder, filled below.
namespace WinRTXamlToolkit.IO.Extensions
{
    public static class StorageFolderExtensions
    {
    }
}
namespace WinRTXamlToolkit.Controls.Extensions
{
    public static class VisualTreeHelperExtensions
    {
    }
}
