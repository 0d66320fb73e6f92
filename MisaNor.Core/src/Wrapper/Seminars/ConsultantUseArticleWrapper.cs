using MisaNor.Core.Models.Articles;

namespace MisaNor.Core.Wrapper.Seminars
{
    /// <summary>
    /// Provides a boolean state to dynamically display if the item is currently selected
    /// </summary>
    public class ConsultantUseArticleWrapper
    {
        /// <summary>
        /// Seminar that is wrapped.
        /// </summary>
        public Seminar Seminar { get; set; }
        /// <summary>
        /// True if booked, false if not.
        /// </summary>
        public bool Booked { get; set; }
        /// <summary>
        /// Constructir that takes in a seminar and builds a wrapper
        /// </summary>
        /// <param name="seminar"></param>
        public ConsultantUseArticleWrapper(Seminar seminar)
        {
            // Booked is not set here and starts false.
            Seminar = seminar;
        }
    }
}
