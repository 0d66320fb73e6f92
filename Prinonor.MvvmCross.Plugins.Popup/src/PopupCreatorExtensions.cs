/*
 * Adds helpers to any IPopupCreator: OpenLoadDialog shows the load dialog and returns a disposable
 * whose Dispose hides it, so a using block brackets the dialog; Alert formats text into a simple
 * popup.
 */
using System;

namespace Prinonor.MvvmCross.Plugins.Popup
{
    public static class PopupCreatorExtensions
    {
        public class LoadDialogDisposable : IDisposable
        {
            private IPopupCreator _popupCreator;
            public LoadDialogDisposable(IPopupCreator popupCreator)
            {
                _popupCreator = popupCreator;
            }

            public void Dispose()
            {
                // Clearing the reference means repeated Dispose calls hide the dialog only once.
                if (_popupCreator != null)
                {
                    _popupCreator.HideLoadDialog();
                    _popupCreator = null;
                }
            }
        }

        public static IDisposable OpenLoadDialog(this IPopupCreator popupCreator, PopupOptions options = null)
        {
            popupCreator.ShowLoadDialog(options);
            
            return new LoadDialogDisposable(popupCreator);
        }

        public static void Alert(this IPopupCreator popupCreator, string title, string message, params object[] args)
        {
            // Passes true for shouldDismissPrevious; message is a composite format, so
            // Alert("Error", "Code {0}", 5) shows "Code 5".
            popupCreator.ShowSimplePopup(new PopupOptions(title, string.Format(message, args)), true);
        }
    }
}
