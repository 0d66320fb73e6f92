/*
 * Holds three turnover amounts for binding; each setter stores the value and raises a change
 * notification for that property.
 */
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Users
{
    public class UserManagementTurnoverWrapper : MvxNotifyPropertyChanged
    {
        private Money _turnover;
        private Money _previousYearTurnover;
        private Money _beforeLastTurnover;

        public Money Turnover
        {
            get { return _turnover; }
            set
            {
                _turnover = value;
                RaisePropertyChanged(() => Turnover);
            }
        }

        public Money PreviousYearTurnover
        {
            get { return _previousYearTurnover; }
            set
            {
                _previousYearTurnover = value;
                RaisePropertyChanged(() => PreviousYearTurnover);
            }
        }

        public Money BeforeLastTurnover
        {
            get { return _beforeLastTurnover; }
            set
            {
                _beforeLastTurnover = value;
                RaisePropertyChanged(() => BeforeLastTurnover);
            }
        }

        /// <summary>
        /// All three start at 0 EUR, so a view bound before any data arrives shows zero euros
        /// rather than the default Money value. Going through the setters here also raises each
        /// notification once during construction.
        /// </summary>
        public UserManagementTurnoverWrapper()
        {
            Turnover = Money.Euro(0L);
            PreviousYearTurnover = Money.Euro(0L);
            BeforeLastTurnover = Money.Euro(0L);
        }
    }
}
