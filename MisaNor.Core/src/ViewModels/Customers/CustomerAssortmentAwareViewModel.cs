/*
 * Base class for view models that show a customer partner-role assortment. The main customer and
 * the four role customers are not stored; each read resolves them from the current assortment
 * through extension methods. Setting CustomerAssortment raises change notifications for the
 * assortment and for those five derived properties, and subclasses can override that method to add
 * more.
 */
using MisaNor.Core.Extensions.Models.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Customers
{
    public abstract class CustomerAssortmentAwareViewModel : BaseNavigationViewModel, ICustomerAssortmentAware
    {
        private CustomerPartnerroleAssortment _customerAssortment;

        public CustomerPartnerroleAssortment CustomerAssortment
        {
            get => _customerAssortment;
            set
            {
                _customerAssortment = value;
                RaiseCustomerAssortmentChanged();
            }
        }

        /// <summary>
        /// Each of these is recomputed on every read from CustomerAssortment.
        /// </summary>
        public Customer MainCustomer => this.GetMainCustomer();

        public Customer Purchaser => this.GetPurchaser();

        public Customer Consignee => this.GetConsignee();

        public Customer InvoiceRecipient => this.GetInvoiceRecipient();

        public Customer Regulator => this.GetRegulator();

        /// <summary>
        /// True only when all four role customers have the same Id as the main customer. It is not
        /// raised in RaiseCustomerAssortmentChanged, so a subclass that binds to it must raise it
        /// itself.
        /// </summary>
        public bool AreAllAssortmentsSame => MainCustomer.Id == Purchaser.Id &&
                                             MainCustomer.Id == Consignee.Id &&
                                             MainCustomer.Id == InvoiceRecipient.Id &&
                                             MainCustomer.Id == Regulator.Id;

        /// <summary>
        /// Called from the CustomerAssortment setter after the field is assigned, so the derived
        /// getters already see the new assortment when the notifications fire.
        /// </summary>
        protected virtual void RaiseCustomerAssortmentChanged()
        {
            RaisePropertyChanged(() => CustomerAssortment);
            RaisePropertyChanged(() => MainCustomer);
            RaisePropertyChanged(() => Purchaser);
            RaisePropertyChanged(() => Consignee);
            RaisePropertyChanged(() => InvoiceRecipient);
            RaisePropertyChanged(() => Regulator);
        }

        public CustomerAssortmentAwareViewModel(IPopupCreator popupCreator, IUserService userService,
            IMvxNavigationService navigationService) : base(
            popupCreator, userService, navigationService)
        {
        }
    }
}
