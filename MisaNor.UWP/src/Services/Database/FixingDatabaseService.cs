/*
 * Builds a lookup of net-price discount entries from a semicolon-separated CSV bundled with the
 * app, when asked for a supported schema number. LoadDataForSchema picks the loader by schema and
 * turns any exception into a logged error and a null result. FixFor147 skips the header row and
 * groups the following rows under the most recent non-blank id in the first column. It stores each
 * group as a list keyed by the zero-padded id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using System.IO;
using MisaNor.Core.Models.CustomerConditions;
using Prinonor.Common.Debugging;

namespace MisaNor.UWP.Services.Database
{
    public class FixingDatabaseService : Core.Services.Database.IFixingDatabaseService
    {
        /// <summary>
        /// Returns null for any schema other than 147, and also when loading fails, so callers must
        /// treat null as no data.
        /// </summary>
        public async Task<IDictionary<object, object>> LoadDataForSchema(int schema)
        {
            try
            {
                IDictionary<object, object> points = null;
                switch (schema)
                {
                    case 147: points = await FixFor147(); break;
                }

                return points;
            }
            catch (global::System.Exception ex)
            {
                // A row with fewer than 14 fields or an unparsable date ends up here, so one bad
                // row discards the whole result.
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
            }
            return null;
        }

        private async Task<IDictionary<object, object>> FixFor147()
        {
            var prices = new Dictionary<object, object>();
            var file = await StorageFile.GetFileFromApplicationUriAsync(new global::System.Uri("ms-appx:///Content/Netto.csv"));
            bool firstData = true;
            var discountPoints = new List<NetPriceDiscount>();
            // Holds the id of the group being collected; a row with a blank first column belongs
            // to this same group.
            string currentNetId = string.Empty;
            using (IRandomAccessStreamWithContentType stream = await file.OpenReadAsync())
            using (var S = stream.AsStreamForRead())
            using (var sr = new StreamReader(S))
            {
                while (sr.Peek() >= 0)
                {
                    var line = sr.ReadLine();

                    if (firstData)
                    {
                        firstData = false;
                        continue;
                    }
                    else
                    {
                        var data = line.Split(';');
                        var netId = data[0];

                        if (!string.IsNullOrWhiteSpace(netId))
                        {
                            if (!string.IsNullOrWhiteSpace(currentNetId))
                            {
                                // The list is copied because discountPoints is cleared and reused
                                // for the next group; storing it directly would empty every saved
                                // group. An id that appears again later replaces its earlier
                                // group.
                                prices[currentNetId] = new List<NetPriceDiscount>(discountPoints);
                                discountPoints.Clear();
                            }
                            // Ids are padded to ten characters, e.g. "4711" becomes "0000004711",
                            // and this padded form is the dictionary key.
                            currentNetId = netId.PadLeft(10, '0');
                        }

                        var articleId = data[6];
                        var startDate = data[12];
                        var endDate = data[13];

                        // Dates are read with the device's current culture, so the same file can
                        // parse differently or fail where the date format differs.
                        var start = global::System.DateTime.Parse(startDate, global::System.Globalization.CultureInfo.CurrentCulture);
                        var end = global::System.DateTime.Parse(endDate, global::System.Globalization.CultureInfo.CurrentCulture);

                        var discountPoint = new NetPriceDiscount(start, end)
                        {
                            IndividualsId = currentNetId,
                            IndividualsKind = Core.Models.Customers.CustomerTreeMemberKind.Customer,
                            ArticleId = articleId
                        };

                        discountPoints.Add(discountPoint);
                    }
                }
            }

            // The last group has no following id row to flush it, so it is stored here after the
            // loop.
            if (!string.IsNullOrWhiteSpace(currentNetId))
            {
                prices[currentNetId] = new List<NetPriceDiscount>(discountPoints);
            }

            return prices;
        }
    }
}
