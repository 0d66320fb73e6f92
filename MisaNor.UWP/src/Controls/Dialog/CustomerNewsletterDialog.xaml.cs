/*
 * Shows a full-window popup that records a customer's newsletter choice as the attribute with id 6
 * and saves it through the customer service. The id-taking constructor starts loading the
 * customer, and ShowAsync opens the popup and returns a task that Close completes. Each combo box
 * selection sets up the e-mail box and Save button, then builds an attribute and merges it into
 * the loaded customer's attribute list. Save writes the e-mail into the address, updates the
 * customer and closes. Every step that touches the customer first awaits _customerLoaded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using Prinonor.Common;
using MvvmCross;
using Window = Windows.UI.Xaml.Window;

namespace MisaNor.UWP.Controls.Dialog
{
	
	public sealed partial class CustomerNewsletterDialog
	{

		private ICustomerService _customerService;

		private readonly string _customerId;
		private Customer _customer;
		/// <summary>
		/// Completed once the customer is loaded, so AddAttribute and Save_Clicked can await it
		/// instead of reading a null _customer.
		/// </summary>
		private readonly TaskCompletionSource<bool> _customerLoaded = new TaskCompletionSource<bool>();
		
		/// <summary>
		/// This constructor leaves _customerId null and never starts the customer lookup, so
		/// _customerLoaded is never completed here.
		/// </summary>
		public CustomerNewsletterDialog()
		{
			this.InitializeComponent();
		}

		public CustomerNewsletterDialog(string customerId)
		{
			_customerId = customerId;
			// InitDataAsync runs without being awaited, so _customer stays null until the lookup
			// finishes. A selection made before then waits in AddAttribute until it is loaded.
			InitDataAsync();
			this.InitializeComponent();
		}

		
		private async void InitDataAsync()
		{
			_customerService = Mvx.IoCProvider.Resolve<ICustomerService>();

			var cac = await _customerService.GetCustomerAssortmentByCustomerId(_customerId);
			_customer = cac.MainCustomer;
			_customerLoaded.TrySetResult(true);
		}

		private TaskCompletionSource<bool> _taskCompletionSource;

		/// <summary>
		/// The popup and its wrapper fill the window, and the content is a third of its height, for
		/// example 300 for a 900 high window. Save and the e-mail box stay disabled until an option
		/// is picked.
		/// </summary>
		public Task<bool> ShowAsync()
		{
			Main.Width = Window.Current.Bounds.Width;
			Main.Height = Window.Current.Bounds.Height;

			PopUpWrapper.Width = Window.Current.Bounds.Width;
			PopUpWrapper.Height = Window.Current.Bounds.Height;

			//  Dialog Content
			DialogContent.Width = 440;
			DialogContent.Height = Window.Current.Bounds.Height / 3;

			SaveButton.IsEnabled = false;
			EMailTextBox.IsEnabled = false;

			NlAttributeCombobox.SelectionChanged += ComboboxOnSelectionChanged;
			
			Main.IsOpen = true;
			this._taskCompletionSource = new TaskCompletionSource<bool>();
			return this._taskCompletionSource.Task;
		}

		private void ComboboxOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
		{
			if (!(sender is ComboBox comboBox))
				return;

			// Indexes follow the item order of the combo box. Options 0 and 2 need a typed
			// address, which EMailTextBox_OnKeyUp later validates. Options 1 and 3 fill in a fixed
			// address and enable Save at once.
			switch (comboBox.SelectedIndex)
			{
				//  ich habe Zugriff
				case 0:
					EMailTextBox.Text = "";
					EMailTextBox.IsEnabled = true;
					SaveButton.IsEnabled = false;
					CreateAttribute("01");
					break;
				//  keine Emailadresse
				case 1:
					EMailTextBox.IsEnabled = false;
					SaveButton.IsEnabled = true;
					EMailTextBox.Text = "keineEmailadresse@shop.example";
					CreateAttribute("05");
					break;
				//  nutze ich schon
				case 2:
					EMailTextBox.Text = "";
					EMailTextBox.IsEnabled = true;
					SaveButton.IsEnabled = false;
					CreateAttribute("04");
					break;
				//  NL nicht wünschenswert
				case 3:
					EMailTextBox.IsEnabled = false;
					SaveButton.IsEnabled = true;
					EMailTextBox.Text = "NLnichterwuenscht@shop.example";
					CreateAttribute("04");
					break;
			}
		}

		private void CreateAttribute(string value)
		{
			var attribute = new CustomerAttribute()
			{
				AttributeName = new CustomerAttributeName()
				{
					Id = 6,
					Name = "Newsletter"
				},
				AttributeNameId = 6,
				Value = value
			};

			AddAttribute(attribute);
		}

		/// <summary>
		/// The attribute is matched by AttributeNameId, so repeated selections overwrite the one
		/// newsletter entry instead of appending another.
		/// </summary>
		private async void AddAttribute(CustomerAttribute attribute)
		{
			await _customerLoaded.Task;
			var index = _customer.Attributes.FindIndex(att => att.AttributeNameId.Equals(attribute.AttributeNameId));

			if (index >= 0)
			{
				var el = _customer.Attributes.ElementAt(index);
				el.Value = attribute.Value;
				el.AttributeValue = await _customerService.GetCustomerAttributeValueForAttribute(attribute, null);
			}
			else
			{
				attribute.Customer = _customer;
				attribute.CustomerId = _customer.Id;
				attribute.AttributeValue = await _customerService.GetCustomerAttributeValueForAttribute(attribute, null);
				_customer.Attributes.Add(attribute);
			}
		}

		public void Close()
		{
			// TrySetResult succeeds only the first time, so later calls leave the popup state
			// alone.
			if (_taskCompletionSource.TrySetResult(true))
			{
				Main.IsOpen = false;
			}
		}


		private void Cancel_Clicked(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private async void Save_Clicked(object sender, RoutedEventArgs e)
		{
			await _customerLoaded.Task;
			var email = EMailTextBox.Text;
			
			//  save in address
			if (!string.IsNullOrEmpty(email) && Validation.IsValidEmailAddress(email))
			{
				_customer.Address.EMail = email;
			}

			await _customerService.UpdateCustomer(_customer, false);

			this.Close();
		}

		private void EMailTextBox_OnKeyUp(object sender, KeyRoutedEventArgs e)
		{
			// A non-TextBox source counts as invalid and disables Save.
			var tb = e.OriginalSource as TextBox;

			var emailIsValid = tb != null && Validation.IsValidEmailAddress(tb.Text);
			SaveButton.IsEnabled = emailIsValid;
		}
	}
}
