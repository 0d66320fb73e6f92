/*
 * Code-behind for a customer edit page that connects an UpdateCustomerViewModel to its controls.
 * After navigation it subscribes to view model events and the hub's layout updates. Those events
 * open the attributes dialog, fill the customer group combo box once, and push Customer and
 * ActYear changes into a bonus info control. Saving runs an optional change-reason dialog, then
 * the view model update, then a newsletter prompt when the main customer has no e-mail, then back
 * stack handling and, when a global flag is set, a bonus agreement update. E-mail selections are
 * mapped to newsletter attribute codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using MisaNor.Core;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.UWP.Application;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Customers;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common;
using Prinonor.Common.MvvmCross.UWP.Controls;
using MvvmCross.ViewModels;

namespace MisaNor.UWP.Views.Customers
{
	public sealed partial class UpdateCustomerView : BasePage
	{
		/// <summary>
		/// Set once the group items have been added. InitComboBox runs on every hub layout pass and
		/// on the after-init event, and this flag stops the items being appended again.
		/// </summary>
		private bool _comboBoxLoaded;

		public UpdateCustomerViewModel ViewModel
		{
			// A base view model of any other type makes this cast throw InvalidCastException.
			get { return (UpdateCustomerViewModel) base.ViewModel; }
			set { base.ViewModel = value; }
		}

		public UpdateCustomerView()
		{
			InitializeComponent();

			ShowsSimpleLoadingDialog = true;
            ShowsSimpleSavingDialog = true;
		}

		/// <summary>
		/// Raised by the view model after initialization. It opens the attributes dialog when an
		/// add is requested or an attribute name and value are pending, then tries to fill the
		/// group combo box.
		/// </summary>
		private void FireReactionAfterInit(object sender, EventArgs eventArgs)
        {
            // Both checks can be true; the attributes dialog is opened only once.
            if (ViewModel.AddAttribute)
				ShowAttributesDialog();
            else if (ViewModel.CurrentAttribute != null && ViewModel.CurrentAttributeValue != null)
            {
                ShowAttributesDialog();
            }

            InitComboBox();
        }

		private void ShowAttributesDialog()
		{
            // The dialog shares this page's view model, so it works on CurrentAttribute and
            // CurrentAttributeValue directly. ShowAsync is not awaited, so this method returns
            // while the dialog is still open.
            var addAttributesDialog = new AddAttributesDialog
            {
                DataContext = ViewModel
            };
            addAttributesDialog.ShowAsync();
        }

		private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Each row's button carries its attribute as DataContext. The as-cast passes null when
			// it is not a CustomerAttribute.
			object tag = ((Button) sender).DataContext;

			ViewModel.DeleteCustomerAttribute(tag as CustomerAttribute);
		}

		private void EditButton_OnClick(object sender, RoutedEventArgs e)
		{
			var customerAttribute = (CustomerAttribute) ((Button) sender).DataContext;
			// Preloads the name and value so the shared dialog opens with this row's data.
			ViewModel.CurrentAttribute = customerAttribute.AttributeName.Name;
			ViewModel.CurrentAttributeValue = customerAttribute.AttributeValue.Description;

			ShowAttributesDialog();
		}

		private void AddButton_OnClick(object sender, RoutedEventArgs e)
		{
			ShowAttributesDialog();
		}

        private async void ButtonSave_OnClick(object sender, EventArgs e)
        {
	        // When the view model asks for a reason, the change-reason dialog must return data or
	        // the save is abandoned. Otherwise the update runs with a null reason and a null date.
	        var result = await ViewModel.ShowReasonDialog();
	        if (result)
	        {
		        var dialog = new ChangeReasonDialog("Begründung", ViewModel.Changes, ViewModel.ChangeReasons);

		        var data = await dialog.ShowAsync();

		        if (data != null)
		        {
			        // The dialog returns mixed objects. The first CustomerChangeReason supplies
			        // the reason, or an empty string if there is none, and the first string is
			        // passed on as the plant date.
			        var customerReason = data.OfType<CustomerChangeReason>().FirstOrDefault();
			        var reason = customerReason != null ? customerReason.Reason : string.Empty;
			        var plantDate = data.OfType<string>().FirstOrDefault();


			        // A false result stops here, leaving the cache and back stack untouched.
			        if (!await ViewModel.DoUpdateCustomer(reason, plantDate))
				        return;
		        }
		        else
		        {
			        return;
		        }
	        }
	        else
	        {
		        if (!await ViewModel.DoUpdateCustomer(null, null))
			        return;
	        }

	        // Reached only after a successful update.
	        ResetPageCache();

	        await ShowCustomerNewsletterDialog();

            // Hands the frame's back stack and this page's type to BackstackHelper.RemoveViews.
            var all = Frame.BackStack;
            var remove = new List<Type>
            {
                typeof(UpdateCustomerView)
            };
            BackstackHelper.RemoveViews(all, remove);

            if (GlobalConstants.DoUpdateBonusAgreement)
				await ViewModel.DoUpdateBonusAgreement();
        }

        private async Task ShowCustomerNewsletterDialog()
        {
            // The newsletter prompt appears only when the main customer's e-mail is null or empty.
            // UserSaved is called in either case, after any prompt closes.
            if (string.IsNullOrEmpty(ViewModel.Customer.MainCustomer.Address.EMail))
            {
                CustomerNewsletterDialog customerNewsletterDialog = new CustomerNewsletterDialog(ViewModel.MainCustomer.Id);
                await customerNewsletterDialog.ShowAsync();
            }
            ViewModel.UserSaved();
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The control is looked up by name on every change. If it is absent, the notification
            // is ignored.
            if (ControlHelper.FindChildControl<BonusInfoControl>(this, "BonusInfoControl") is BonusInfoControl bonusInfoControl)
            {
                if (args.PropertyName.Equals("Customer"))
                {
                    bonusInfoControl.Customer = ViewModel.Customer.MainCustomer;
                }
                else if (args.PropertyName.Equals("ActYear"))
                {
                    bonusInfoControl.ActYear = ViewModel.ActYear;
                }
            }
        }

        private void InitComboBox()
        {
            // Returns early until the combo box exists, the data context is the view model and its
            // groups are loaded, and it also returns after the first fill. Each group becomes one
            // item labeled with its Id and Name: for example, Id 12 and Name Retail give "12
            // Retail".
            if (!(ControlHelper.FindChildControl<ComboBox>(this, "CustomerGroupComboBox") is ComboBox comboBox)
                || !(DataContext is UpdateCustomerViewModel viewModel)
                || viewModel.CustomerGroups == null || _comboBoxLoaded)
                return;

            foreach (var customerGroup in viewModel.CustomerGroups)
            {
                var label = customerGroup.Id + " " + customerGroup.Name;
                var itemCollection = comboBox.Items;
                if (itemCollection == null)
                    continue;

                var item = new ComboBoxItem();
                item.Content = label;

                itemCollection.Add(item);
            }

            _comboBoxLoaded = true;

            // The index matches item positions because items are added in CustomerGroups order.
            comboBox.SelectedIndex = viewModel.SelectedCustomerGroupIndex;
        }


        private void CustomerGroupComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(DataContext is UpdateCustomerViewModel viewModel) || !(sender is ComboBox comboBox))
                return;

            // Passes the raw index, so -1 arrives when the selection is cleared.
            viewModel.SetCustomerGroup(comboBox.SelectedIndex);
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (ControlHelper.FindChildControl<FreeTextComboBox>(this, "EmailComboBox") is FreeTextComboBox freeTextComboBox)
            {
                // Attached when the element loads, once the named control can be found.
                freeTextComboBox.SelectionChanged += HandleEmailChanged;
            }
        }

        private void HandleEmailChanged(object sender, EventArgs e)
        {
	        // Changes made while the view model is loading, initializing or flagged to ignore
	        // e-mail changes are skipped.
	        if (ViewModel.IsLoading || ViewModel.Initializing || ViewModel.IgnoreEmailChanged)
		        return;

			// The EMailNoMail and EMailNoNewsletter selections map to codes "05" and "04". Any
			// other selection adds "01" only if it is a valid address, and then lets the view
			// model decide whether a newsletter attribute must be removed.
			if (sender is FreeTextComboBox cb && cb.SelectedItem.Equals(ViewModel.EMailNoMail))
	        {
                ViewModel.AddNewsletterAttribute("05");
            }
	        else if (sender is FreeTextComboBox cbb && cbb.SelectedItem.Equals(ViewModel.EMailNoNewsletter))
	        {
                ViewModel.AddNewsletterAttribute("04");
            }

            if (sender is FreeTextComboBox cbox && !cbox.SelectedItem.Equals(ViewModel.EMailNoNewsletter) && !cbox.SelectedItem.Equals(ViewModel.EMailNoMail))
	        {
                if (Validation.IsValidEmailAddress(cbox.SelectedItem))
                {
                    ViewModel.AddNewsletterAttribute("01");
                }

                ViewModel.CheckIfAttributeNewsletterHasToBeDeleted();
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Hooks the after-init event, property changes and the hub's layout pass. The layout
            // pass keeps retrying InitComboBox until the groups are available.
            ViewModel.FireViewReactionAfterInit += FireReactionAfterInit;
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;

            AdditionalInfoHub.LayoutUpdated += AdditionalInfoHubOnLayoutUpdated;
        }

        private void AdditionalInfoHubOnLayoutUpdated(object sender, object o)
        {
            // LayoutUpdated fires often, so after the first fill the _comboBoxLoaded guard makes
            // these calls return at once.
            InitComboBox();
        }

        private void CustomerGroupComboBox_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
