/*
 * Carries one settable text message to handlers of a loading-message event.
 */
using System;

namespace MisaNor.Core.CustomEventArgs
{
    public class LoadingMessageEventArgs : EventArgs
    {
        public String Message { get; set; }

        public LoadingMessageEventArgs(String message)
        {
            Message = message;
        }
    }
}
