/*
 * Names the twelve months in German, with Januar as value 0 and Dezember as 11.
 */
namespace MisaNor.Core.Models.Reports
{
    public enum Month
    {
        Januar,
        Februar,
        März,
        April,
        Mai,
        Juni,
        Juli,
        August,
        September,
        Oktober,
        November,
        Dezember
    }
}
