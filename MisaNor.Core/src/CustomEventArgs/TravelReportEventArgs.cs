/*
 * Carries the outcome of a travel report action to event handlers: a message, a success flag and
 * dialog options. Message, Success and ShowWarning are fixed at construction, while the two dialog
 * flags can still be set afterwards.
 */
using System;

namespace MisaNor.Core.CustomEventArgs
{
    public class TravelReportEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public bool Success { get; private set; }
        public bool ShowWarning { get; private set; }
        public bool ShowInitialDialog { get; set; }
        public bool AdjustSingleReports { get; set; }

        public TravelReportEventArgs(string message, bool success, bool showWarning = false, bool adjustSingleReports = false)
        {
            // ShowInitialDialog has no constructor parameter, so it starts false until something
            // sets it.
            ShowInitialDialog = false;
            Message = message;
            Success = success;
            ShowWarning = showWarning;
            AdjustSingleReports = adjustSingleReports;
        }
    }
}
