using System;
using Prinonor.Common.Debugging;
// ReSharper disable CompareOfFloatsByEqualityOperator

namespace MisaNor.Core.CustomEventArgs
{
    public class SynchronizationEventArgs : EventArgs
    {
        public string Message { get; set; }
        public int Step { get; set; }
        public int MaxSteps { get; set; }
        public bool IsSubStep { get; set; }

        /// <summary>
        /// Percentage of Step over MaxSteps rounded to a whole number, e.g. step 3 of 8 gives 37.5,
        /// rounded to 38. Step 0 yields 0; with MaxSteps 0 and a nonzero Step the division gives
        /// infinity.
        /// </summary>
        public double Progress => Math.Abs(Math.Round(Step != 0 ? 100 / ((double) MaxSteps / Step) : 0, 0));
        public bool Cancel { get; set; }
        public Severity Severity { get; set; }
        /// <summary>
        /// ONLY to be used if you need to push something with the item, so use sparingly when using
        /// the progress overlay
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// Defaults describe a plain notification without progress: step and maxSteps 0 give
        /// Progress 0.
        /// </summary>
        public SynchronizationEventArgs(string message, int step = 0, int maxSteps = 0, bool isSubStep = false, Severity severity = Severity.Notification, object item = null)
        {
            MaxSteps = maxSteps;
            Message = message;
            Step = step;
            IsSubStep = isSubStep;
            Severity = severity;
            Item = item;
        }
    }
}
