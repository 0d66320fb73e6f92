/*
 * Declares a single settable visibility flag for wrapper objects.
 */
namespace MisaNor.Core.Wrapper
{
    public interface IVisibility
    {
        bool IsVisible { get; set; }
    }
}
