/*
 * Declares a settable open state plus a ShowPrineroRed flag.
 */
namespace MisaNor.Core.Wrapper
{
    public interface ICloseable
    {
        bool IsOpen { get; set; }
        bool ShowPrineroRed { get; set; }
    }
}
