/*
 * Opens the synchronization view, passing an anonymous object whose doUpdate flag is true only
 * after WithUpdate has been called on this instance; nothing sets it back.
 */
using MisaNor.Core.ViewModels.Synchronization;
using Prinonor.Common.MvvmCross;

namespace MisaNor.Core.Commands.Synchronization
{
    public class ShowSynchronizationCommand : ViewDispatchingCommand
    {
        private bool _doUpdate;

        public ShowSynchronizationCommand WithUpdate()
        {
            _doUpdate = true;
            return this;
        }

        public override void Execute(object parameter)
        {
            ShowViewModel<SynchronizationViewModel>(new { doUpdate = _doUpdate });
        }
    }
}
