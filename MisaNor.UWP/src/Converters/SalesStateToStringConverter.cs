/*
 * Formats a sales state as "Id - Description"; for example, Id "A1" with Description "X" gives "A1
 * - X". Null gives an empty string.
 */
using System;
using System.Globalization;
using MisaNor.Core.Models.Articles;
using MvvmCross.Converters;

namespace MisaNor.UWP.Converters
{
    public class SalesStateToStringConverter : MvxValueConverter<SalesState, string>
    {
        protected override string Convert(SalesState value, Type targetType, object parameter, CultureInfo culture)
        {
            string description = "";

            string parameterString = parameter as string;

            if (value == null)
                return description;

            if (value.Id.Equals(""))
            {
                // With an empty Id, the "blank" parameter (any case) yields an empty string;
                // without it, only the Description is shown.
                return !(string.IsNullOrWhiteSpace(parameterString) || parameterString.ToLower() != "blank")
                    ? string.Empty
                    : value.Description;
            }

            description = value.Id + " - " + value.Description;

            return description;
        }
    }
}
