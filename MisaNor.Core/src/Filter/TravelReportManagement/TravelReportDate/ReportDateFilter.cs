/*
 * Keeps travel reports whose Date lies within the inclusive From to Until range. The filter name
 * shows that range as two-digit day, month and year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Reports;

namespace MisaNor.Core.Filter.TravelReportManagement.TravelReportDate
{
    public class ReportDateFilter : BaseFilter<TravelReport>
    {
        public DateTime From { get; set; }
        public DateTime Until { get; set; }

        public override string Name
        {
            get
            {
                // Formatted on every read, so the name follows later changes to From or Until.
                return "Zeitraum: " + From.ToString("dd.MM.yy") + " - " + Until.ToString("dd.MM.yy");
            }
        }

        public ReportDateFilter()
        {
        }

        public ReportDateFilter(DateTime from, DateTime until)
        {
            From = from;
            Until = until;
        }

        public override List<TravelReport> Filter(List<TravelReport> list)
        {
            // The full DateTime is compared, so time of day counts at both ends.
            return list.Where(item => From <= item.Date && Until >= item.Date).ToList();
        }
    }
}
