/*
 * Holds the user-facing labels for the calendar, each a settable property that the constructor
 * fills with a German default so the calendar shows text even when the host sets no strings.
 */
namespace MisaNor.Core.Calendar.Resources
{

    public partial class CalendarStrings
    {
        public string Today { get; set; }

        public string MinValue { get; set; }

        public string MaxValue { get; set; }

        public string Accept { get; set; }

        public string Cancel { get; set; }

        public string ChooseYear { get; set; }

        public string MonthSummary { get; set; }

        public string YearSummary { get; set; }

        public CalendarStrings()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Every label gets a value here, so none of the properties starts out null.
        /// </summary>
        private void SetDefaultValues()
        {
            Today = "Heute";
            Accept = "Annehmen";
            Cancel = "Abbrechen";
            ChooseYear = "Jahr auswählen:";
            MonthSummary = "Monatsübersicht";
            YearSummary = "Jahresübersicht";
            MaxValue = "Maximaler Wert";
            MinValue = "Minimaler Wert";
        }
    }
}
