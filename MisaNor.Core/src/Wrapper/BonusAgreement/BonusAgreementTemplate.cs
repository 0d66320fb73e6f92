/*
 * Common base for bonus agreement rows and headers: each subclass supplies IsVisible, and all
 * carry a settable view model reference.
 */
using MisaNor.Core.ViewModels.BonusAgreement;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.BonusAgreement
{
    public abstract class BonusAgreementTemplate : MvxNotifyPropertyChanged, IVisibility
    {
        public abstract bool IsVisible { get; set; }

        public BonusAgreementViewModel ViewModel { get; set; }
    }
}
