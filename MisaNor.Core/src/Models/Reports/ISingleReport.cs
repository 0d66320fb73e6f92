namespace MisaNor.Core.Models.Reports
{
    /// <summary>
    /// Interface for reports which can have additional notes
    /// </summary>
    public interface ISingleReport
    {
        /// <summary>
        /// Gets or sets the notes
        /// </summary>
        /// <value>
        /// The notes
        /// </value>
        string Notes { get; set; }
    }
}
