namespace MisaNor.Core.Models.Users
{
    /// <summary>
    /// Enum to specify whether a car insurance is an individual one or a blanket one
    /// </summary>
    public enum CarInsuranceType
    {
        /// <summary>
        /// Explicit values keep stored settings stable.
        /// </summary>
        Individual = 0,
        Blanket = 1
    }
}
