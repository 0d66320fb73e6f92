/*
 * Lists the kinds of holiday: Normal, Overtime, AgeLeisure, Special and Other.
 */
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Holidays
{
    public enum HolidayTypes
    {
        Normal,
        Overtime,
        AgeLeisure,
        Special,
        Other
    }
}
