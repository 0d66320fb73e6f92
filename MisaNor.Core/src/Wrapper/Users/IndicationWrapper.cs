/*
 * Wraps an Indication for data binding and raises a change notification whenever the indication or
 * the close-button flag is replaced.
 */
using MisaNor.Core.Models.Users;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Users
{
    public class IndicationWrapper : MvxNotifyPropertyChanged
    {
        private Indication _indication;
        private bool _showCloseButton;

        public Indication Indication
        {
            get { return _indication; }
            set
            {
                _indication = value;
                RaisePropertyChanged(() => Indication);
            }
        }

        public bool ShowCloseButton
        {
            get { return _showCloseButton; }
            set
            {
                _showCloseButton = value;
                RaisePropertyChanged(() => ShowCloseButton);
            }
        }

        public IndicationWrapper(Indication indication)
        {
            Indication = indication;
            // The close button starts visible only if the indication has already been opened; a
            // null indication throws here, after Indication has been assigned.
            ShowCloseButton = indication.HasBeenOpened;
        }
    }
}
