/*
 * Holds the shared state and rules for screens that create or edit a customer: the selected
 * customer, bonus values, the current year and the list of possible attribute values. Init loads
 * these through the services and cuts the main customer's attributes down to at most one
 * newsletter entry. The add, delete and check methods each copy the main customer's attribute
 * list, change the copy and assign it back. Changes to the newsletter attribute (name id 6) also
 * rewrite or clear the e-mail field. ValidateMandatoryValues runs ordered checks on the main
 * customer, stops at the first failure with a log entry and mostly an error popup, and returns
 * whether the data may be saved.
 */
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Users;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;

namespace MisaNor.Core.ViewModels.Customers
{
    /// <summary>
    /// Base for the customer create and update screens; the constructor is protected, so only
    /// derived classes can create it.
    /// </summary>
    public class BaseUpdateCreateCustomerViewModel : CustomerAssortmentAwareViewModel
    {
        /// <summary>
        /// CustomerService supplies attribute values, bonus values, attribute value lookups and the
        /// bonus check used during validation.
        /// </summary>
        protected readonly ICustomerService CustomerService;
        protected readonly IUserIndicationService UserIndicationService;


        #region properties

        private CustomerPartnerroleAssortment _customer;

        /// <summary>
        /// Most methods reach through Customer.MainCustomer without null checks, so Customer and
        /// its MainCustomer must be set before they are called; Init skips its attribute work when
        /// either is null.
        /// </summary>
        public CustomerPartnerroleAssortment Customer
        {
            get { return _customer; }
            set
            {
                _customer = value;
                RaisePropertyChanged(() => Customer);
            }
        }

        private List<CustomerBonus> _customerBonuses;
        public List<CustomerBonus> CustomerBonuses
        {
            get { return _customerBonuses; }
            set
            {
                _customerBonuses = value;
                RaisePropertyChanged(() => CustomerBonuses);
            }
        }

        /// <summary>
        /// Filled by Init from the user service with the bonus year type.
        /// </summary>
        private int _actYear;

        public int ActYear
        {
            get => _actYear;
            set
            {
                _actYear = value;
                RaisePropertyChanged(() => ActYear);
            }
        }

        /// <summary>
        /// Plain auto-properties: unlike the properties above they raise no change notification, so
        /// bound views do not see changes made from code.
        /// </summary>
        public string CurrentAttribute { get; set; }
        public string CurrentAttributeValue { get; set; }
        public bool AddAttribute { get; set; }

        private bool _initializing;
        public bool Initializing
        {
            get => _initializing;
            set
            {
                _initializing = value;
                RaisePropertyChanged(() => Initializing);
            }
        }

        private List<CustomerAttributeValue> _attributeValues;
        public List<CustomerAttributeValue> AttributeValues
        {
            get => _attributeValues;
            set
            {
                _attributeValues = value;
                RaisePropertyChanged(() => AttributeValues);
            }
        }

        #endregion

        /// <summary>
        /// Placeholder e-mail values that AdjustCustomerEmail writes for newsletter values "04" and
        /// "05". The same fields are compared when clearing, so a placeholder stored under a
        /// different value is not recognised and not cleared.
        /// </summary>
        public string EMailNoMail = "keineEmailadresse@sales.example";
        public string EMailNoNewsletter = "Nlnichtgewuenscht@sales.example";


        protected BaseUpdateCreateCustomerViewModel(IPopupCreator popupCreator, IUserService userService,
            ICustomerService customerService, IUserIndicationService userIndicationService,
            IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            UserIndicationService = userIndicationService;
            CustomerService = customerService;
        }

        /// <summary>
        /// Loads year, attribute values and bonus values one after another, each awaited before the
        /// next. Because it is async void, callers cannot await it, so
        /// Customer.MainCustomer.Attributes may still hold its earlier value when Init returns.
        /// </summary>
        public async void Init()
        {
            ActYear = await UserService.GetActualYear(ActYearType.Bonus);
            AttributeValues = await CustomerService.GetAllCustomerAttributeValues();
            CustomerBonuses = await CustomerService.GetCustomerBonusValues();

            // Replaces the main customer's attributes with a list of at most one entry: the first
            // attribute value whose attribute name is "Newsletter" and whose description is "NL
            // abonniert". If nothing matches, the customer ends up with an empty attribute list.
            var newAttributes = new List<CustomerAttribute>();
            if (Customer != null && Customer.MainCustomer != null)
            {
                foreach (var attributeValue in AttributeValues)
                {
                    if (attributeValue.AttributeName.Name.Equals("Newsletter") &&
                        attributeValue.Description.Equals("NL abonniert"))
                    {
                        CustomerAttribute attr = new CustomerAttribute
                        {
                            AttributeName = attributeValue.AttributeName,
                            AttributeNameId = attributeValue.AttributeName.Id,
                            Value = attributeValue.Value
                        };
                        // Fills AttributeValue before the attribute is stored, so the new entry
                        // carries its resolved value.
                        var attrVal = await CustomerService.GetCustomerAttributeValueForAttribute(attr);
                        attr.AttributeValue = attrVal;
                        newAttributes.Add(attr);
                        // Stops at the first match, so at most one newsletter entry is created.
                        break;
                    }
                }

                Customer.MainCustomer.Attributes = newAttributes;
            }
        }

        /// <summary>
        /// Removes ca from a copy of the list and assigns the copy back, so the Attributes setter
        /// receives a new list. Removal only succeeds when ca matches an entry under
        /// CustomerAttribute's equality; otherwise the unchanged list is reassigned, but the side
        /// effects below still run.
        /// </summary>
        public void DeleteCustomerAttribute(CustomerAttribute ca)
        {
            var newAttributes = Customer.MainCustomer.Attributes.ToList();

            newAttributes.Remove(ca);

            // Removing an attribute with name id 7 turns the missing-customer-state indication on.
            if (ca.AttributeNameId == 7)
                ShowMissingCustomerState(true);

            if (ca.AttributeNameId == 6)
            {
                // Removing a newsletter attribute whose value had set a placeholder address ("05"
                // or "04") empties the e-mail field, so validation then requires a real address.
                if (ca.Value.Equals("05") || ca.Value.Equals("04"))
                {
                    Customer.MainCustomer.Address.EMail = "";
                }
            }

            Customer.MainCustomer.Attributes = newAttributes;
        }

        /// <summary>
        /// Builds a newsletter attribute (name id 6) for the main customer and passes it to
        /// AddCustomerAttribute, which fetches its attribute value and adjusts the e-mail.
        /// AddCustomerAttribute is async void, so the attribute may not yet be in the list when
        /// this method returns.
        /// </summary>
        public void AddNewsletterAttribute(string value)
        {
            CustomerAttribute attr = new CustomerAttribute
            {
                Value = value,
                Customer = Customer.MainCustomer,
                CustomerId = Customer.MainCustomer.Id,
                AttributeNameId = 6,
                AttributeName = new CustomerAttributeName
                {
                    Id = 6,
                    Name = "Newsletter"
                }
            };
            AddCustomerAttribute(attr);
        }

        /// <summary>
        /// Deletes the first newsletter attribute only when its value is "04" or "05"; for any
        /// other value, or when there is no newsletter attribute, nothing changes. Example: value
        /// "05" is deleted and DeleteCustomerAttribute blanks the e-mail; value "01" stays.
        /// </summary>
        public void CheckIfAttributeNewsletterHasToBeDeleted()
        {
            var newAttributes = Customer.MainCustomer.Attributes.ToList();
            var index = newAttributes.FindIndex(attribute =>
                attribute.AttributeNameId == 6);

            if (index >= 0)
            {
                var attribute = newAttributes.ElementAt(index);

                if (attribute.Value.Equals("04") || attribute.Value.Equals("05"))
                {
                    DeleteCustomerAttribute(attribute);
                }
            }
        }

        /// <summary>
        /// Fetches the attribute value first. It then either updates every existing attribute with
        /// the same name id or appends ca bound to the main customer. Only the append path clears
        /// the missing-customer-state indication for id 7.
        /// </summary>
        public async void AddCustomerAttribute(CustomerAttribute ca)
        {
            ca.AttributeValue = await CustomerService.GetCustomerAttributeValueForAttribute(ca);
            // The list is read after the await, so it includes changes made while the lookup was
            // running.
            var newAttributes = Customer.MainCustomer.Attributes.ToList();

            if (AttributeInList(newAttributes, ca.AttributeNameId))
            {
                foreach (var attribute in newAttributes)
                {
                    if (attribute.AttributeNameId == ca.AttributeNameId)
                    {
                        attribute.Value = ca.Value;
                        attribute.AttributeValue = ca.AttributeValue;
                    }
                }
            }
            else
            {
                ca.Customer = Customer.MainCustomer;
                ca.CustomerId = Customer.MainCustomer.Id;
                newAttributes.Add(ca);
                if (ca.AttributeNameId == 7)
                    ShowMissingCustomerState(false);
            }

            // Runs on both the update path and the append path, so every change to the newsletter
            // value brings the e-mail field back in line.
            if (ca.AttributeNameId == 6)
                AdjustCustomerEmail(ca);

            Customer.MainCustomer.Attributes = newAttributes;
        }

        /// <summary>
        /// Maps the newsletter value to the e-mail field: "04" writes EMailNoNewsletter, "05"
        /// writes EMailNoMail, and any other value clears the field only while it still holds one
        /// of those placeholders, leaving a real address alone. Example: switching from "05" to
        /// "01" turns the no-mail placeholder into an empty string, which ValidateMandatoryValues
        /// rejects until an address is entered.
        /// </summary>
        public void AdjustCustomerEmail(CustomerAttribute attribute)
        {
            if (attribute.Value.Equals("04"))
            {
                Customer.MainCustomer.Address.EMail = EMailNoNewsletter;
            }
            else if (attribute.Value.Equals("05"))
            {
                Customer.MainCustomer.Address.EMail = EMailNoMail;
            }
            else
            {
                if (Customer.MainCustomer.Address.EMail == EMailNoNewsletter ||
                    Customer.MainCustomer.Address.EMail == EMailNoMail)
                {
                    Customer.MainCustomer.Address.EMail = string.Empty;
                }
            }
        }

        /// <summary>
        /// Updates the missing-customer-state indication for the main customer and passes the
        /// inverse of show as the third argument: show true sends false, show false sends true.
        /// </summary>
        public void ShowMissingCustomerState(bool show)
        {
            if (show)
                UserIndicationService.UpdateIndication(IndicationFlavor.MissingCustomerState,
                    Customer.MainCustomer.Id,
                    false,  Customer.MainCustomer.Name);
            else
                UserIndicationService.UpdateIndication(IndicationFlavor.MissingCustomerState,
                    Customer.MainCustomer.Id,
                    true,  Customer.MainCustomer.Name);
        }

        /// <summary>
        /// True when any attribute has the given name id; an empty list gives false.
        /// </summary>
        public bool AttributeInList(List<CustomerAttribute> attributes, int? attributeNameId)
        {
            return attributes.Any(attribute => attribute.AttributeNameId == attributeNameId);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns false. Every failure except a
        /// missing MainCustomer shows a popup whatever showPopup is; showPopup only controls the
        /// final required-field popup.
        /// </summary>
        public bool ValidateMandatoryValues(bool showPopup = true)
        {
            if (Customer.MainCustomer == null)
            {
                Logger.Log("MainCustomer == null");
                return false;
            }

            // Name fields must be filled without gaps: Name4 needs Name3, Name3 needs Name2 and
            // Name2 needs Name1. Example: Name1 and Name3 set with Name2 empty fails at the Name3
            // check.
            if (!string.IsNullOrEmpty(Customer.MainCustomer.Address.Name4))
            {
                if (string.IsNullOrEmpty(Customer.MainCustomer.Address.Name3))
                {
                    Logger.Log("Name 4 kann nur angegeben werden, wenn Name 3 ebenfalls angegeben ist.");
                    PopupCreator.ShowSimplePopup(
                        new PopupOptions("Fehler", "Name 4 kann nur angegeben werden, wenn Name 3 ebenfalls angegeben ist."));
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(Customer.MainCustomer.Address.Name3))
            {
                if (string.IsNullOrEmpty(Customer.MainCustomer.Address.Name2))
                {
                    Logger.Log("Name 3 kann nur angegeben werden, wenn Name 2 ebenfalls angegeben ist.");
                    PopupCreator.ShowSimplePopup(
                        new PopupOptions("Fehler", "Name 3 kann nur angegeben werden, wenn Name 2 ebenfalls angegeben ist."));
                    return false;
                }
            }

            if (!string.IsNullOrEmpty(Customer.MainCustomer.Address.Name2))
            {
                if (string.IsNullOrEmpty(Customer.MainCustomer.Address.Name1))
                {
                    Logger.Log("Name 2 kann nur angegeben werden, wenn Name 1 ebenfalls angegeben ist.");
                    PopupCreator.ShowSimplePopup(
                        new PopupOptions("Fehler", "Name 2 kann nur angegeben werden, wenn Name 1 ebenfalls angegeben ist."));
                    return false;
                }
            }

            if (string.IsNullOrWhiteSpace(Customer.MainCustomer.GroupId))
            {
                Logger.Log("GroupId nicht definiert");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Es muss eine Kundengruppe angegeben werden."));
                return false;
            }
            if (string.IsNullOrWhiteSpace(Customer.MainCustomer.DistrictId))
            {
                Logger.Log("DistrictId nicht definiert");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Bezirksnummer ist nicht definiert."));
                return false;
            }
            // Each postal code is checked only when it is not blank, and then it must be exactly
            // five characters. A blank pobox code passes; a blank main postal code is caught by
            // the required-field check below.
            if (!string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Location.PostalCode) && Customer.MainCustomer.Address.Location.PostalCode.Length != 5 ||
                (!string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Location.PoboxPostalCode) && Customer.MainCustomer.Address.Location.PoboxPostalCode.Length != 5))
            {
                Logger.Log("Postleitzahlen müssen fünfstellig angegeben werden");
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Postleitzahlen müssen fünfstellig angegeben werden."));
                return false;
            }
            // This check uses empty-only rules, so an address made of spaces passes it and is left
            // to the format check that follows.
            if (string.IsNullOrEmpty(Customer.MainCustomer.Address.EMail))
            {
                Logger.Log("Keine E-Mail Adresse eingetragen");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Es muss eine gültige E-Mail-Adresse angegeben werden."));
                return false;
            }
            if (!string.IsNullOrEmpty(Customer.MainCustomer.Address.EMail) && !Validation.IsValidEmailAddress(Customer.MainCustomer.Address.EMail))
            {
                Logger.Log("E-Mail nicht gültig");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die E-Mail-Adresse ist nicht gültig."));
                return false;
            }

            // The bonus rule itself lives in CustomerService.CheckBonus; only its boolean result
            // is used here.
            if (!CustomerService.CheckBonus(Customer.MainCustomer))
            {
                Logger.Log("Bonussumme kann nur in Verbindung mit Bonusprozentsatz eingegeben werden");
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Bonussumme kann nur in Verbindung mit Bonusprozentsatz eingegeben werden."));
                return false;
            }

            if (!CheckEmail(Customer.MainCustomer))
            {
                Logger.Log("Es muss eine E-Mail Adresse angeben werden, da der Newsletter abonniert ist.");
                PopupCreator.ShowSimplePopup(
                    new PopupOptions("Fehler", "Es muss eine E-Mail Adresse angeben werden, da der Newsletter abonniert ist."));
                return false;
            }

            // Required fields: Name1, street, postal code and city must not be blank. Here
            // whitespace-only values count as missing, unlike the empty-only checks above.
            var valid = Customer != null
                        && Customer.MainCustomer != null
                        && Customer.MainCustomer.Address != null
                        && Customer.MainCustomer.Address.Location != null
                        && !string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Name1)
                        && !string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Location.Street)
                        && !string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Location.PostalCode)
                        && !string.IsNullOrWhiteSpace(Customer.MainCustomer.Address.Location.City);

            if (!valid && showPopup)
            {
                Logger.Log("Pflichtfelder nicht ausgefüllt");
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Mindestens ein Pflichtfeld wurde nicht ausgefüllt."));
            }

            return valid;
        }

        /// <summary>
        /// Methode, die false zurückgibt, wenn eine E-Mail Adresse eingetragen werden muss, weil der NL abonniert ist.
        /// </summary>
        private bool CheckEmail(Customer customer)
        {
            // Any non-empty address passes at once. Otherwise the result is false only when a
            // newsletter attribute (id 6) has the value "01".
            if (!string.IsNullOrEmpty(customer.Address.EMail))
                return true;

            foreach (var attribute in customer.Attributes)
            {
                if (attribute.AttributeNameId == 6)
                {
                    switch (attribute.Value)
                    {

                        case "01":
                            return false;

                    }
                }
            }
            return true;


        }
    }
}
