/*
 * Keeps address data in the local SQLite store consistent. ChangeAddress merges an incoming
 * address and its location into the stored record with the given id and writes both back.
 * SetStreetAndNumber splits a house number off the street text when no separate number is set. The
 * split has two stages: SplitAndKeep cuts the street at each digit and keeps the digits as their
 * own pieces, then AdjustStreetNumber keeps the first piece as the street and joins the rest into
 * a number of at most ten characters.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using System.Linq;
using MisaNor.Core.CustomEventArgs;
using Prinonor.Common.Sqlite.Database;

namespace MisaNor.Core.RestWrapper.Common
{
    public static class BaseAddressRestWrapper
    {
        public static async Task<Address> ChangeAddress(int? addressId,
                                                Address newAddress,
                                                SQLiteAsyncConnection connection)
        {
            if (newAddress == null)
            {
                Prinonor.Common.Debugging.Logger.Log("newAddress == null", Prinonor.Common.Debugging.Severity.Warning);
                return null;
            }

            // A missing stored address is not an error. In that case the new address is passed to
            // UpdateItem as given, under addressId, with no location merge.
            var localAddress = await connection.GetItem<Address>(item => item.Id == addressId);
            var localLocation = localAddress is null ? null :
                                    await connection.GetItem<Location>(item => item.Id == localAddress.LocationId);

            if (localAddress != null)
            {
                newAddress = localAddress.Merge(newAddress);
            }
            // The id is always set to addressId, which replaces any id the caller put on
            // newAddress.
            newAddress.Id = addressId;
            // The location is merged and updated only when both the stored address and the
            // incoming one have a location. It keeps the stored location's id so that the update
            // targets that row.
            if (localLocation != null && newAddress.Location != null)
            {
                newAddress.Location = localLocation.Merge(newAddress.Location);
                newAddress.Location.Id = localLocation.Id;

                await connection.UpdateItem(newAddress.Location);

                newAddress.LocationId = newAddress.Location.Id;
            }
            await connection.UpdateItem(newAddress);
            return newAddress;
        }

        public static Location SetStreetAndNumber(this Location location)
        {
            try
            {
                if (location == null)
                {
                    Prinonor.Common.Debugging.Logger.Log("location == null", Prinonor.Common.Debugging.Severity.Warning);
                    return null;
                }

                //Prüfen ob Straße und Haussnummer im Straßen Feld vorhanden ist.
                char[] numbers = { '1','2','3','4','5','6','7','8','9','0' };
                // A filled Number is left alone. A street with no digits ends up with an empty
                // Number.
                if (string.IsNullOrEmpty(location.Number) && !string.IsNullOrEmpty(location.Street))
                {
                    //Hausnummer und straße auftrennen
                    var sep = SplitAndKeep(location.Street, numbers).ToList();
                    var streetAndNumber = AdjustStreetNumber(sep);
                    location.Street = streetAndNumber.ElementAt(0);
                    location.Number = streetAndNumber.ElementAt(1);
                }
                return location;
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so callers still see the exception.
                Prinonor.Common.Debugging.Logger.Log(ex.ToString(), Prinonor.Common.Debugging.Severity.Info);
                throw;
            }
        }

        /// <summary>
        /// Example: "Hauptstr 12a" yields "Hauptstr ", "1", "", "2" and "a". The empty piece comes
        /// from two adjacent digits.
        /// </summary>
        static IEnumerable<string> SplitAndKeep(string s, char[] delims)
        {
            int start = 0, index;

            while ((index = s.IndexOfAny(delims, start)) != -1)
            {
                yield return s.Substring(start, index - start); // Yield the starting text
                yield return s.Substring(index, 1); // Yield the delimiter
                start = index + 1;
            }

            if (start < s.Length)
            {
                yield return s.Substring(start); // Yield the remainder
            }
        }
        /// <summary>
        /// In the example the street stays "Hauptstr " with its trailing space, and the number
        /// becomes "12a". A street that starts with a digit gives an empty street. Appending stops
        /// once the number reaches ten characters, and the final Substring trims a last piece that
        /// went past ten.
        /// </summary>
        static List<string> AdjustStreetNumber(List<string> streetAndNumber)
        {
            var retVal = new List<string>();
            var number = "";
            for (int i = 0; i < streetAndNumber.Count; i++)
            {
                if (i == 0) retVal.Add(streetAndNumber[0]);
                else if (number.Length < 10) number = number + streetAndNumber[i];
            }
            if (number.Length > 10) number = number.Substring(0, 10);
            retVal.Add(number);

            return retVal;
        }
    }
}
