/*
 * Carries a toast's message and display length for IPopupCreator.ShowToast.
 */
using System;

namespace Prinonor.MvvmCross.Plugins.Popup
{
    public class ToastOptions
    {
        /// <summary>
        /// Members carry explicit values 2000 and 3500, which a cast to int returns.
        /// </summary>
        public enum ShowDuration
        {
            Short = 2000,
            Long = 3500
        }

        public ShowDuration Duration { get; set; }

        public String Message { get; set; }

        /// <summary>
        /// Duration defaults to Short.
        /// </summary>
        public ToastOptions(String message, ShowDuration duration = ShowDuration.Short)
        {
            Duration = duration;
            Message = message;
        }
    }
}
