/*
 * Wraps a Customer together with bonus and turnover years, a tour identifier string and a district
 * flag. Seven read-only strings are looked up from the customer's attribute list by fixed
 * attribute name ids. Because they are computed on read, the Customer setter raises a change for
 * all properties so they refresh together. The ISynchronizable members are plain properties
 * without notifications.
 */
using System.Linq;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Synchronization;
using MvvmCross.ViewModels;

namespace MisaNor.Core.Wrapper.Customers
{
    public class CustomerManagementWrapper : MvxNotifyPropertyChanged, ISynchronizable
    {
        Customer _customer;
        public Customer Customer
        {
            get { return _customer; }
            set
            {
                _customer = value;
                RaiseAllPropertiesChanged();
            }
        }

        public string MyService => GetAttributeValueForId(3);
        public string MyServiceNote => GetAttributeValueForId(5);
        public string MyServiceWm => GetAttributeValueForId(4);
        public string Newsletter => GetAttributeValueForId(6);
        public string B2b => GetAttributeValueForId(2);
        public string CustomerState => GetAttributeValueForId(7);
        public string FashionAdvice => GetAttributeValueForId(1);

        string _customerTourIdentifiers;
        public string CustomerTourIdentifiers
        {
            get { return _customerTourIdentifiers; }
            set
            {
                _customerTourIdentifiers = value;
                RaisePropertyChanged(() => CustomerTourIdentifiers);
            }
        }

        string GetAttributeValueForId(int id)
        {
            CustomerAttribute attribute = GetAttributeById(id);
            // Returns the empty string when the customer or its attribute list is null or empty,
            // when no attribute has the id, or when the match has no AttributeValue. Otherwise it
            // returns the value's Description.
            return attribute?.AttributeValue != null ? attribute.AttributeValue.Description : "";
        }

        bool HasAttributes()
        {
            return Customer?.Attributes != null && Customer.Attributes.Count > 0;
        }

        CustomerAttribute GetAttributeById(int id)
        {
            // With duplicate ids, the first matching attribute in list order wins.
            return HasAttributes() ? Customer.Attributes.FirstOrDefault(item => item.AttributeNameId == id) : null;
        }

        int _actTurnoverYear;
        public int ActTurnoverYear
        {
            get { return _actTurnoverYear; }
            set
            {
                _actTurnoverYear = value;
                RaisePropertyChanged(() => ActTurnoverYear);
            }
        }

        int _actBonusYear;
        public int ActBonusYear
        {
            get { return _actBonusYear; }
            set
            {
                _actBonusYear = value;
                RaisePropertyChanged(() => ActBonusYear);
            }
        }

        /// <summary>
        /// customer must not be null, because its SyncStatus is read directly.
        /// </summary>
        public CustomerManagementWrapper(Customer customer, int actBonusYear, int actTurnoverYear)
        {
            Customer = customer;
            // SyncStatus is copied only here; assigning another Customer later does not update it.
            SyncStatus = customer.SyncStatus;

            ActBonusYear = actBonusYear;
            ActTurnoverYear = actTurnoverYear;
        }

        #region ISynchronizable
        public string DocNum { get; set; }
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
        #endregion

        bool _showDistrict;
        public bool ShowDistrict
        {
            get { return _showDistrict; }
            set
            {
                _showDistrict = value;
                RaisePropertyChanged(() => ShowDistrict);
            }
        }
    }
}
