/*
 * Debug helper that collects per-customer sales figures in a static dictionary and turns them into
 * tab-separated text for pasting into a spreadsheet. SetData appends one entry per call to the
 * customer's list. ToExcel writes a header plus one row per customer. Clear drops everything, so
 * ToExcel returns an empty string until new data arrives.
 */
namespace MisaNor.Core.DebugData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Prinonor.Common.Sqlite.Database;

    using MisaNor.Core.Extensions;
    using Database;
    using NodaMoney;

    public static class SalesStatisticsDebug
    {
        public const string Seperator = "\t";

        /// <summary>
        /// Keyed by customer ID; null until the first SetData call, and null again after Clear.
        /// </summary>
        private static IDictionary<string, List<InternalDebugSalesStatistics>> _data;

        public static void Clear()
        {
            _data?.Clear();
            _data = null;
        }

        public static void SetData(string customerId, string districtId, DateTime from, DateTime until, double value, int elements)
        {
            if (_data == null) _data = new Dictionary<string, List<InternalDebugSalesStatistics>>();
            InternalDebugSalesStatistics stats = new InternalDebugSalesStatistics(customerId, districtId, from, until, Money.Euro(value), elements);
            // An existing customer's list is extended; a new customer gets a fresh list.
            List<InternalDebugSalesStatistics>  desired = _data.ContainsKey(customerId) ? _data[customerId] : new List<InternalDebugSalesStatistics>();

            desired.Add(stats);

            _data[customerId] = desired;
        }

        public static string ToExcel(bool includeEmptyValues = false)
        {
            if (_data == null) return string.Empty;

            // The header has customer number, district, twelve month columns and a total column.
            var output = new List<string>(){"Kundennummer\tBezirk\tJanuar\tFebruar\tMärz\tApril\tMai\tJuni\tJuli\tAugust\tSeptember\tOktober\tNovember\tDezember\tGesamt\t"};;

            foreach (var customer in _data)
            {
                string item = customer.Key;
                string dIdItem = string.Empty;
                string details = string.Empty;
                bool isEmptyRow = false;
                // Values are appended in the order SetData was called, so each lands under the
                // matching month only if the caller added them in that order; the district shown
                // is the one from the customer's last entry.
                foreach (var statsItem in customer.Value)
                {
                    dIdItem = statsItem.DistrictId;
                    details += $"{statsItem.Value}{Seperator}";
                    // isEmptyRow becomes true once any amount is above zero, so a customer whose
                    // amounts are all zero or below is left out unless includeEmptyValues is set.
                    if (statsItem.Value.Amount > 0) isEmptyRow = true ;
                }

                if (includeEmptyValues | isEmptyRow)
                {
                    output.Add(item + Seperator + dIdItem + Seperator + details);
                }
            }

            // Each row ends with a tab, and rows are joined with newline characters.
            return string.Join("\n", output);
        }
        
        internal class InternalDebugSalesStatistics
        {
            public string CustomerId { get; set; }
            
            public string DistrictId { get; set; }

            public DateTime From { get; set; }

            public DateTime Until { get; set; }

            public Money Value { get; set; }

            public int Elements { get; set; }

            public string Peroid
            {
                get
                {
                    // Both ends use the dd.MM.yyyy format, joined by a spaced dash.
                    var formatFrom = From.ToString("dd.MM.yyyy");
                    var formatUntil = Until.ToString("dd.MM.yyyy");
                    return $"{formatFrom} - {formatUntil}";
                }
            }

            public InternalDebugSalesStatistics(string customerId, string districtId, DateTime from, DateTime until, Money value, int elements)
            {
                this.CustomerId = customerId;
                this.DistrictId = districtId;
                this.From = from;
                this.Until = until;
                this.Value = value;
                this.Elements = elements;
            }

            public override string ToString()
            {
                // One tab-separated line: customer, district, from and until dates, value and
                // element count.
                return CustomerId + Seperator + DistrictId + Seperator + From.ToString("dd.MM.yyyy") + Seperator + Until.ToString("dd.MM.yyyy") + Seperator + $"{Value}{Seperator}" + $"{Elements}";
            }
        }
    }

   
}
