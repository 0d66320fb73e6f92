/*
 * Pairs a CustomerAttributeValue with an IsChecked flag that raises a change notification on each
 * set. The value itself is a plain property without notification.
 */
using MisaNor.Core.Models.Customers;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Customers
{
    public class CustomerAttributeWrapper : MvxNotifyPropertyChanged
    {
        public CustomerAttributeValue CustomerAttributeValue { get; set; }

        bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public CustomerAttributeWrapper()
        {

        }
    }
}
