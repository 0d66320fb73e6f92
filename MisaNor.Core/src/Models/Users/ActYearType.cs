namespace MisaNor.Core.Models.Users
{
    /// <summary>
    /// Enum to specify type of username of actual year
    /// </summary>
    public enum ActYearType
    {
        /// <summary>
        /// Values are spaced by ten so new types can be placed between them without renumbering.
        /// </summary>
        General = 0,
        Turnover = 10,
        Statistics = 20,
        Bonus = 30,
        User = 40
    }
}
