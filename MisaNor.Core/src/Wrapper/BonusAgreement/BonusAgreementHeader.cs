/*
 * Collapsible year header for bonus agreements. It is built from a date, shows that date's year as
 * its title, and raises change notifications for open state, date and visibility.
 */
using System;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.BonusAgreement
{
    public class BonusAgreementHeader : BonusAgreementTemplate, ICloseable
    {
        private bool _isOpen;
        private DateTime _date;
        private bool _isVisible;

        public string Title { get; set; }

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                _isOpen = value;

                RaisePropertyChanged(() => IsOpen);
            }
        }

        public DateTime Date 
        {
            get => _date;
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }
        public bool ShowPrineroRed { get; set; }
        public override bool IsVisible {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// Title is formatted once here with "yyyy", so any date within one year gives the same
        /// title, and it is not refreshed when Date changes later. Open and visible are written
        /// straight to their fields, so no notifications fire for them.
        /// </summary>
        public BonusAgreementHeader(DateTime date)
        {
            Date = date;
            Title = date.ToString("yyyy");
            _isOpen = true;
            _isVisible = true;
            ShowPrineroRed = true;
        }
    }
}
