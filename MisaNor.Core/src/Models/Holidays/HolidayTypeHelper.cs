/*
 * Converts holiday types to German display names or backend codes and parses either form back, as
 * extension methods.
 */
using System;

namespace MisaNor.Core.Models.Holidays
{
    public static class HolidayTypeHelper
    {
        public static string TypeToString(this HolidayTypes type, bool upcase=true, bool backend=false)
        {
            string result;
            switch (type)
            {
                case HolidayTypes.Normal:
                    result =  backend?"normal":"Normaler Urlaub";
                    break;
                case HolidayTypes.Overtime:
                    result =   backend?"overtime":"Überstundenurlaub";
                    break;
                case HolidayTypes.Special:
                    result = backend?"special":"Sonderurlaub";
                    break;
                    
                case HolidayTypes.AgeLeisure:
                    result = backend?"age_leisure": "Altersfreizeit";
                    break;
                    
                case HolidayTypes.Other:
                    result = backend?"other": "Sonstiges";
                    break;
                    
                default:
                    // A value outside the five listed types throws instead of producing text.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // upcase defaults to true, so even display text is upper-cased by default: Special
            // gives "SONDERURLAUB", and in backend mode "SPECIAL".
            return upcase ? result.ToUpper() : result;
        }
        
        public static HolidayTypes StringToHolidayType(this string value)
        {
            // Lower-casing first makes matching ignore case, so upper-cased output from
            // TypeToString parses back. Text that matches nothing gives Normal.
            switch (value.ToLower())
            {
                case "normal":
                case "normaler urlaub":
                    return HolidayTypes.Normal;
            
                case "overtime":
                case "überstundenurlaub":
                    return HolidayTypes.Overtime;
            
                case "special":
                case "sonderurlaub":
                    return HolidayTypes.Special;
            
                case "age_leisure":
                case "altersfreizeit":
                    return HolidayTypes.AgeLeisure;
            
                case "other":
                case "sonstiges":
                    return HolidayTypes.Other;
            
                default:
                    return HolidayTypes.Normal;
            }
        }
    }
}
