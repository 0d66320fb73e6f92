/*
 * Holds one qualified sum. BillsRestWrapper copies the Sum of the entry with qualifier 010 into
 * the bill's TotalAmountValue.
 */
using MisaNor.Core.Annotations;
using SQLite;

namespace MisaNor.Core.RestWrapper.Orders
{
    public class BillSumReferenceWrapper
    {
        [IdocProperty("SUMID")]
        [MaxLength(3)]
        public string Qualifier { get; set; }

        [IdocProperty("SUMME")]
        [MaxLength(18)]
        public decimal Sum { get; set; }
    }
}
