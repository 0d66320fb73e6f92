/*
 * Row for one bonus agreement request whose visibility follows an optional header. With no header
 * it is always shown; otherwise it is shown only while that header is visible and open.
 */
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.ViewModels.BonusAgreement;
using MvvmCross;
using MvvmCross.Views;
using System.Linq.Expressions;

namespace MisaNor.Core.Wrapper.BonusAgreement
{
    public class BonusAgreementEntry : BonusAgreementTemplate, IVisibility
    {
        private readonly IMvxViewDispatcher _dispatcher;

        private BonusAgreementRequest _bonusAgreement;
        public BonusAgreementRequest BonusAgreement
        {
            get => _bonusAgreement;
            set
            {
                _bonusAgreement = value;
                RaisePropertyChanged(() => BonusAgreement);
            }
        }
        public BonusAgreementTemplate Header { get; set; }
        public override bool IsVisible
        {
            // Header must implement ICloseable, as BonusAgreementHeader does, or this cast throws
            // InvalidCastException. The setter ignores writes because visibility is derived.
            get => Header == null || Header.IsVisible && ((ICloseable)Header).IsOpen;

            set { }
        }
        public BonusAgreementEntry(BonusAgreementRequest bonus)
        {
            BonusAgreement = bonus;
            _dispatcher = Mvx.IoCProvider.Resolve<IMvxViewDispatcher>();
        }
    }
}
