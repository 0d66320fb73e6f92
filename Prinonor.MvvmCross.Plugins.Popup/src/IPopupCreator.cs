/*
 * Declares the popup operations an implementer supplies: simple and list popups, toasts, and a
 * load dialog with its hide call.
 */
using System;
using System.Collections.Generic;

namespace Prinonor.MvvmCross.Plugins.Popup
{
    public delegate void ReceiveAddressDelegate(String address);

    public interface IPopupCreator
    {
        void ShowSimplePopup(PopupOptions popupOptions, bool shouldDismissPrevious = false);
        void ShowListPopup(PopupOptions popupOptions, List<string> items, ReceiveAddressDelegate callback);
        void ShowToast(ToastOptions toastOptions);
        void ShowLoadDialog(PopupOptions popupOptions = null);
        /// <summary>
        /// Counterpart of ShowLoadDialog; PopupCreatorExtensions.OpenLoadDialog reaches it through
        /// Dispose.
        /// </summary>
        void HideLoadDialog();
        void CloseSimplePopup();
    }
}
