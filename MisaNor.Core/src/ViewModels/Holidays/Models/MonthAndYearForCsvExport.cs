namespace MisaNor.Core.ViewModels.Holidays.Models
{
    /// <summary>
    /// Month and year selected for the monthly leave export.
    /// </summary>
    public class MonthAndYearForCsvExport
    {
        public int Year { get; set; }
        public int Month { get; set; }
    }
}
