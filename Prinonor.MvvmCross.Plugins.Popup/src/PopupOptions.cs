/*
 * Holds the text and button callbacks handed to IPopupCreator's popup and load dialog methods.
 * Title and message are fixed by a constructor; button texts and delegates are optional and stay
 * null when omitted.
 */
namespace Prinonor.MvvmCross.Plugins.Popup
{
    public class PopupOptions
    {
        public delegate void PopupOptionButtonEventHandler();

        /// <summary>
        /// Public fields, so callers can swap handlers after construction, unlike the private-set
        /// text properties.
        /// </summary>
        public PopupOptionButtonEventHandler YesButtonDelegate;
        public PopupOptionButtonEventHandler NoButtonDelegate;

        public string Title {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public string YesButtonText
        {
            get;
            private set;
        }

        public string NoButtonText
        {
            get;
            private set;
        }

        public PopupOptions(string title, string message)
        {
            Title = title;
            Message = message;
        }

        /// <summary>
        /// Chains to the two-argument constructor; a call passing only title and message binds to
        /// that overload, not this one.
        /// </summary>
        public PopupOptions(string title,
                            string message,
                            string yesButtonText = null,
                            string noButtonText = null,
                            PopupOptionButtonEventHandler yesButtonDelegate = null,
                            PopupOptionButtonEventHandler noButtonDelegate = null
                            ) : this(title, message)
        {
            YesButtonText = yesButtonText;
            NoButtonText = noButtonText;

            this.YesButtonDelegate = yesButtonDelegate;
            this.NoButtonDelegate = noButtonDelegate;
        }
    }
}
