namespace MisaNor.Core.Models.WebInterface
{
    /// <summary>
    /// Enumeration of the locations where the web ui can be displayed
    /// </summary>
    public enum WebUILocation
    {
        /// <summary>
        /// Vacation is the default location.
        /// </summary>
        Vacation,
        Orders
    }
}
