/*
 * Bindable label and text pair with an edit switch and a length rule. Each setter raises its own
 * change notification. HasError is not stored but recomputed from Content and the two limits on
 * every read, and no setter here raises a notification for it.
 */
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Customers
{
    public class CustomerDetailsWrapper : MvxViewModel

    {
        string _label;
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                RaisePropertyChanged(() => Label);
            }
        }

        string _content;
        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        bool _editEnabled;
        public bool EditEnabled
        {
            get { return _editEnabled; }
            set
            {
                _editEnabled = value;
                RaisePropertyChanged(() => EditEnabled);
            }
        }


        int _minLength;
        public int MinLength
        {
            get { return _minLength; }
            set
            {
                _minLength = value;
                RaisePropertyChanged(() => MinLength);
            }
        }

        int _maxLength;
        public int MaxLength
        {
            get { return _maxLength; }
            set
            {
                _maxLength = value;
                RaisePropertyChanged(() => MaxLength);
            }
        }



        public bool HasError
        {
            get
            {
                // Null, empty or whitespace-only content counts as length 0; other content counts
                // its full length, including surrounding spaces. Example: with MinLength 1, "   "
                // is an error and " a" (length 2) is not.
                int len = string.IsNullOrWhiteSpace(this.Content) ? 0 : this.Content.Length;
                return len < MinLength || len > MaxLength;
            }
        }

        /// <summary>
        /// The limits 0 and int.MaxValue accept any content, so HasError is always false for
        /// wrappers built with this overload.
        /// </summary>
        public CustomerDetailsWrapper(string label, string content, bool editEnabled)
        {
            Label = label;
            Content = content;
            EditEnabled = editEnabled;
            MinLength = 0;
            MaxLength = int.MaxValue;
        }

        public CustomerDetailsWrapper(string label, string content, bool editEnabled, int minLength, int maxLength)
        {
            Label = label;
            Content = content;
            EditEnabled = editEnabled;
            MinLength = minLength;
            MaxLength = maxLength;
        }
    }
}
