// The platform's stand-in for 004 PopupCreator (Prinonor.Mvvmcross.Plugins.Popup.UWP): writes each popup to the
// console instead of showing a MessageDialog. No button is pressed; the shown options are kept so a caller can
// invoke a button's delegate itself.
using System;
using System.Collections.Generic;
using Prinonor.MvvmCross.Plugins.Popup;

namespace MisaNor.Host.Platform
{
    public class ConsolePopupCreator : IPopupCreator
    {
        private readonly List<PopupOptions> _shown = new List<PopupOptions>();

        /// <summary>
        /// The popups shown so far, oldest first.
        /// </summary>
        public IReadOnlyList<PopupOptions> Shown
        {
            get
            {
                lock (_shown)
                {
                    return _shown.ToArray();
                }
            }
        }

        public PopupOptions Last
        {
            get
            {
                lock (_shown)
                {
                    return _shown.Count == 0 ? null : _shown[_shown.Count - 1];
                }
            }
        }

        public void ShowSimplePopup(PopupOptions popupOptions, bool shouldDismissPrevious = false)
        {
            lock (_shown)
            {
                _shown.Add(popupOptions);
            }

            Console.WriteLine($"[Popup] {popupOptions.Title}: {popupOptions.Message}");
            // Yes before No, as the dialog orders them; without texts the dialog has only its close button.
            if (popupOptions.YesButtonText != null || popupOptions.NoButtonText != null)
            {
                Console.WriteLine($"[Popup] buttons: [{popupOptions.YesButtonText}] [{popupOptions.NoButtonText}]");
            }
        }

        public void ShowListPopup(PopupOptions popupOptions, List<string> items, ReceiveAddressDelegate callback)
        {
            Console.WriteLine($"[Popup] {popupOptions?.Title}: {string.Join(" | ", items ?? new List<string>())}");
        }

        public void ShowToast(ToastOptions toastOptions)
        {
            Console.WriteLine($"[Toast] {toastOptions.Message}");
        }

        public void ShowLoadDialog(PopupOptions popupOptions = null)
        {
            Console.WriteLine($"[Loading] {popupOptions?.Message}");
        }

        public void HideLoadDialog()
        {
        }

        public void CloseSimplePopup()
        {
        }
    }
}
