/*
 * Holds one qualified reference, with a number and a date. BillsRestWrapper picks entries by
 * Qualifier to fill the bill's Id, OrderId and its date fields.
 */
using System;
using MisaNor.Core.Annotations;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class BillReferenceWrapper
    {
        [IdocProperty("QUALF")]
        [MaxLength(3)]
        public string Qualifier { get; set; }

        [IdocProperty("BELNR")]
        [MaxLength(35)]
        public string Number { get; set; }

        [IdocProperty("DATUM")]
        [MaxLength(8)]
        public DateTime Date { get; set; }
    }
}
