namespace MisaNor.Core.Models.Rest
{
    /// <summary>
    /// Http Methods
    /// </summary>
    public enum HttpMethod
    {
        /// <summary>
        /// Get is the default value.
        /// </summary>
        Get,
        Post,
        Put,
        Delete
    }
}
