namespace MisaNor.Core.Calendar.Resources
{
    /// <summary>
    /// Localized labels the calendar shows, set by the host app for its culture.
    /// </summary>
    public partial class CalendarStrings
    {
        #region Public Properties  


        /// <summary>
        /// Gets or sets the value of ok.
        /// </summary>
        /// <value>The value of ok.</value>
        public string Ok { get; set; }


        /// <summary>
        /// Gets or sets the value of day.
        /// </summary>
        /// <value>The value of day.</value>
        public string Day { get; set; }

        /// <summary>
        /// Gets or sets the value of days.
        /// </summary>
        /// <value>The value of days.</value>
        public string Days { get; set; }

        /// <summary>
        /// Gets or sets the value of week.
        /// </summary>
        /// <value>The value of week.</value>
        public string Week { get; set; }

        /// <summary>
        /// Gets or sets the value of weeks.
        /// </summary>
        /// <value>The value of weeks.</value>
        public string Weeks { get; set; }

        /// <summary>
        /// Gets or sets the value of month.
        /// </summary>
        /// <value>The value of month.</value>
        public string Month { get; set; }

        /// <summary>
        /// Gets or sets the value of months.
        /// </summary>
        /// <value>The value of months.</value>
        public string Months { get; set; }

        /// <summary>
        /// Gets or sets the value of year.
        /// </summary>
        /// <value>The value of year.</value>
        public string Year { get; set; }

        /// <summary>
        /// Gets or sets the value of years.
        /// </summary>
        /// <value>The value of years.</value>
        public string Years { get; set; }

        /// <summary>
        /// Gets or sets the value of january.
        /// </summary>
        /// <value>The value of january.</value>
        public string January { get; set; }

        /// <summary>
        /// Gets or sets the value of february.
        /// </summary>
        /// <value>The value of february.</value>
        public string February { get; set; }

        /// <summary>
        /// Gets or sets the value of march.
        /// </summary>
        /// <value>The value of march.</value>
        public string March { get; set; }

        /// <summary>
        /// Gets or sets the value of april.
        /// </summary>
        /// <value>The value of april.</value>
        public string April { get; set; }

        /// <summary>
        /// Gets or sets the value of may.
        /// </summary>
        /// <value>The value of may.</value>
        public string May { get; set; }

        /// <summary>
        /// Gets or sets the value of june.
        /// </summary>
        /// <value>The value of june.</value>
        public string June { get; set; }

        /// <summary>
        /// Gets or sets the value of july.
        /// </summary>
        /// <value>The value of july.</value>
        public string July { get; set; }

        /// <summary>
        /// Gets or sets the value of august.
        /// </summary>
        /// <value>The value of august.</value>
        public string August { get; set; }

        /// <summary>
        /// Gets or sets the value of september.
        /// </summary>
        /// <value>The value of september.</value>
        public string September { get; set; }

        /// <summary>
        /// Gets or sets the value of october.
        /// </summary>
        /// <value>The value of october.</value>
        public string October { get; set; }

        /// <summary>
        /// Gets or sets the value of november.
        /// </summary>
        /// <value>The value of november.</value>
        public string November { get; set; }

        /// <summary>
        /// Gets or sets the value of december.
        /// </summary>
        /// <value>The value of december.</value>
        public string December { get; set; }
        #endregion Public Properties
    }
}
