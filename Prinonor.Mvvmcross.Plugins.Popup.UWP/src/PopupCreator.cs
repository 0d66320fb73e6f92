/*
 * Shows UWP MessageDialog popups built from PopupOptions, with optional yes and no buttons that
 * run the caller's delegates when chosen. A field keeps the latest pending show operation, so a
 * later call can cancel it when asked to dismiss the previous popup. The field is cleared only by
 * the call that set it, so a newer popup's handle is not lost when an older one finishes.
 */
using System;
using System.Collections.Generic;
using Prinonor.MvvmCross.Plugins.Popup;
using Windows.Foundation;
using Windows.UI.Popups;

namespace Prinonor.Mvvmcross.Plugins.Popup.UWP
{
    public class PopupCreator : IPopupCreator
    {
        /// <summary>
        /// Null when no dialog shown by this instance is pending.
        /// </summary>
        private IAsyncOperation<IUICommand> currentShowOperation;
        public async void ShowSimplePopup(PopupOptions popupOptions, bool shouldDismissPrevious = false)
        {
            MessageDialog messageDialog = new MessageDialog(popupOptions.Message, popupOptions.Title);

            // A null text leaves that button out; with neither button, MessageDialog shows its own
            // default close command.
            if (popupOptions.YesButtonText != null)
            {
                UICommand yesCommand = new UICommand(popupOptions.YesButtonText);
                if (popupOptions.YesButtonDelegate != null)
                {
                    yesCommand.Invoked += q => { popupOptions.YesButtonDelegate(); };
                }
                messageDialog.Commands.Add(yesCommand);
            }

            if (popupOptions.NoButtonText != null)
            {
                UICommand noCommand = new UICommand(popupOptions.NoButtonText);
                if (popupOptions.NoButtonDelegate != null)
                {
                    noCommand.Invoked += q => { popupOptions.NoButtonDelegate(); };
                }
                messageDialog.Commands.Add(noCommand);
            }

            // Cancelling makes the earlier call's await throw OperationCanceledException, which
            // that earlier call swallows.
            if (shouldDismissPrevious && currentShowOperation != null)
            {
                currentShowOperation.Cancel();
            }
            IAsyncOperation<IUICommand> showOperation = messageDialog.ShowAsync();
            currentShowOperation = showOperation;
            try
            {
                await showOperation;
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // If another call replaced the field meanwhile, its operation is left in place.
                if (currentShowOperation == showOperation)
                {
                    currentShowOperation = null;
                }
            }
        }

        public void ShowListPopup(PopupOptions popupOptions, List<string> address, ReceiveAddressDelegate callback)
        {
            throw new NotImplementedException();
        }

        public void ShowToast(ToastOptions toastOptions)
        {
            throw new NotImplementedException();
        }

        public void ShowLoadDialog(PopupOptions popupOptions = null)
        {
            throw new NotImplementedException();
        }

        public void HideLoadDialog()
        {
            throw new NotImplementedException();
        }

        public void CloseSimplePopup()
        {
            throw new NotImplementedException();
        }

    }
}
