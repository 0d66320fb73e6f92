/*
 * Declares a debugging service for sales statistics. It compares (string, double) pairs for a year
 * and an optional district and returns the differences as strings. It builds customer values for a
 * district and year, and reports progress through a synchronization event.
 */
using MisaNor.Core.Services.Synchronization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Articles
{
    public interface IDebugSalesStatisticsService
    {
        event SynchronizationEventHandler Progress;

        Task<List<string>> FindDifferences(List<Tuple<string, double>> data, string year, string district = null);

        Task<string> GetCustomerValues(string district, int year, bool includeEmptyValues = false);
    }
}
