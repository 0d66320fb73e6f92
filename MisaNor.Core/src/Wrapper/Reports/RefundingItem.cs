using MisaNor.Core.Models.Reports;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Reports
{
    /// <summary>
    /// The wrapper for the refunding wrapper to divide all items based on the 
    /// catering types (phone, post)
    /// </summary>
    public class RefundingItem : MvxNotifyPropertyChanged
    {
        private string _key;
        private Money _value;
        private CateringTypes _type;

        #region properrties
        /// <summary>
        /// Gets or sets the key
        /// </summary>
        public string Key
        {
            get => _key;
            set
            {
                _key = value;
                RaisePropertyChanged(() => Key);
            }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public Money Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Gets or sets the right <see cref="CateringTypes"/>.
        /// </summary>
        public CateringTypes Type
        {
            get => _type;
            set
            {
                // An unchanged type is skipped, so no change event is raised for it, unlike Key
                // and Value.
                if (_type == value)
                    return;

                _type = value;
                RaisePropertyChanged(() => Type);
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="RefundingItem"/>-Class.
        /// </summary>
        /// <param name="key">The description of the spinner-item.</param>
        /// <param name="value">The total value from the given type.</param>
        /// <param name="type">The separation decision criteria.</param>
        public RefundingItem(string key, Money value, CateringTypes type)
        {
            // Key and Value raise change events even while the object is being built.
            Key = key;
            Type = type;
            Value = value;
        }
    }
}
