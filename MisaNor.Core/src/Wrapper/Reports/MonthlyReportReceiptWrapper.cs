using MisaNor.Core.Models.Reports;
using NodaMoney;
using System;

namespace MisaNor.Core.Wrapper.Reports
{
	/// <summary>
	/// Helper class
	/// </summary>
    public class MonthlyReportReceiptWrapper
    {
		/// <summary>
		/// The Receipt Type
		/// </summary>
		public ReceiptType ReceiptType { get;  set; }
        /// <summary>
        /// totaled expenses for this type
        /// </summary>
        public Money TotalExpenses { get; set; }
		/// <summary>
		/// Cnstructor
		/// </summary>
        public MonthlyReportReceiptWrapper()
        {
        }
    }
}
