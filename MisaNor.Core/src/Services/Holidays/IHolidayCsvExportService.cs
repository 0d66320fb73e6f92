/*
 * Declares a call that downloads and saves a PDF for a month and year, plus a synchronous check of
 * whether export is possible.
 */
using System.Threading.Tasks;
using MisaNor.Core.ViewModels.Holidays.Models;

namespace MisaNor.Core.Services.Holidays
{
    public interface IHolidayCsvExportService
    {
        Task DownloadAndSavePdf(MonthAndYearForCsvExport monthAndYear);

        bool CanExportData();
    }
}
