/*
 * Wraps one item as a leaf of the conditions tree. The base constructor stores the id, title, item
 * and parent header, and Children is set to null, whereas headers get an empty list. The customer
 * icon flag is raised only for Customer items.
 */
using MisaNor.Core.Models.Customers;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Conditions
{
    public class ConditionEntry<T> : ConditionWrapper<T> where T : class
    {
        #region Properties


        bool _showCustomerIcon;
        public bool ShowCustomerIcon
        {
            get { return _showCustomerIcon; }
            set
            {
                _showCustomerIcon = value;
                RaisePropertyChanged(() => ShowCustomerIcon);
            }
        }

        public ConditionEntry(string title, string id, T item, ConditionHeader<T> header) : base(id, title, item, header)
        {
            ShowCustomerIcon = item is Customer;
            this.Children = null;
        }

        #endregion

    }
}
