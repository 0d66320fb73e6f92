/*
 * Popup dialog that either builds a new percentage discount for a customer and product, or edits a
 * discount wrapper it is given, and hands the result back through a task. The constructor picks
 * the title. ShowAsync sizes the popup to the window, opens it and creates a fresh completion
 * source. OK runs UpdateTiers and completes the task with the discount, Cancel completes it with
 * null, and Close cancels it; whichever completes it first also hides the popup. The tier rows can
 * be extended with empty tiers by button or by tabbing out of the last row, and removed one by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common.Debugging;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using MisaNor.UWP.Controls.Buttons;
using MisaNor.UWP.Controls.Text;

namespace MisaNor.UWP.Controls.Conditions
{
	public sealed partial class AddOrUpdateDiscountDialog : UserControl
	{
		/// <summary>
		/// Dependency property behind Discount, so XAML bindings see a replaced wrapper; it
		/// defaults to null.
		/// </summary>
		public static readonly DependencyProperty DiscountProperty =
			DependencyProperty.Register(nameof(Discount), typeof(DiscountWrapper),
				typeof(AddOrUpdateDiscountDialog), new PropertyMetadata(null));

		private readonly ICustomerTreeMember _customer;
		private readonly IProductTreeMember _product;

		/// <summary>
		/// Each ShowAsync call creates a new one; once OK, Cancel or Close has completed it,
		/// further TrySet calls return false and leave the popup state alone.
		/// </summary>
		private TaskCompletionSource<DiscountWrapper>
			_taskCompletionSource;

		private readonly string _title;

		public DiscountWrapper Discount
		{
			get
			{
				return ( DiscountWrapper ) GetValue(DiscountProperty);
			}
			set
			{
				SetValue(DiscountProperty, value);
			}
		}

		/// <summary>
		/// Create mode: only a Customer is accepted, and any other tree member throws before a
		/// discount is built. Validity runs from today's date to the last representable date, and
		/// the record is marked Inserted for synchronization. Customer "North" and product "Bolt"
		/// give the breadcrumb "North &gt; Bolt".
		/// </summary>
		public AddOrUpdateDiscountDialog(ICustomerTreeMember customer, IProductTreeMember product)
		{
			InitializeComponent();
			_customer = customer;
			_product = product;
			_title = "Kondition anlegen";

			if ( !( customer is Customer ) )
			{
				throw new Exception("Rabatte dürfen derzeit nur für Kunden angelegt werden!");
			}

			var discount = new PercentalDiscount
			               {
				               IndividualsId = customer.Id,
				               IndividualsKind = CustomerTreeMemberKind.Customer,
				               ProductLocatorValue = product.Id,
				               ValidFrom = DateTime.Now.Date,
				               ValidUntil = DateTime.MaxValue.Date,
				               SyncStatus = SynchronizationStatus.Inserted
			               };

			Discount = new DiscountWrapper(discount)
			           {
				           BreadCrump = $"{customer.Name} > {product.Name}",
				           IsEditable = true
			           };
		}

		/// <summary>
		/// Edit mode: the given wrapper becomes Discount, and the customer and product fields stay
		/// unset.
		/// </summary>
		public AddOrUpdateDiscountDialog(DiscountWrapper discount)
		{
			InitializeComponent();
			_title = "Kondition bearbeiten";
			Discount = discount;
		}

		/// <summary>
		/// Sizes everything from the current window at each opening, with the content at half the
		/// width and its wrapper at 90% of the height; a 1200×800 window gives content 600 wide and
		/// a wrapper 720 high.
		/// </summary>
		public void InitFields()
		{
			Header.Text = _title;
			var height = Window.Current.Bounds.Height;
			var width = Window.Current.Bounds.Width;
			Main.Height = height;
			Main.Width = width;

			MainGrid.Width = width;
			MainGrid.Height = height;

			Content.Width = width / 2;
			ContentWrapper.Height = height * 0.9d;
		}

		public Task<DiscountWrapper> ShowAsync()
		{
			InitFields();

			Main.IsOpen = true;
			_taskCompletionSource = new TaskCompletionSource<DiscountWrapper>();

			return _taskCompletionSource.Task;
		}

		/// <summary>
		/// Throws if called before ShowAsync, because the completion source is still null. It
		/// cancels the task and hides the popup.
		/// </summary>
		public void Close()
		{
			if ( _taskCompletionSource.TrySetCanceled() )
			{
				Main.IsOpen = false;
			}
		}

		/// <summary>
		/// UpdateTiers runs before the task completes, so the awaiting caller sees its effect on
		/// the discount.
		/// </summary>
		private void OkClicked(object sender, RoutedEventArgs e)
		{
			Discount.UpdateTiers();

			if ( _taskCompletionSource.TrySetResult(Discount) )
			{
				Main.IsOpen = false;
			}
		}

		/// <summary>
		/// Cancel completes with a null result rather than a cancelled task; only Close makes
		/// awaiting callers see cancellation.
		/// </summary>
		private void CancelClicked(object sender, RoutedEventArgs e)
		{
			if ( _taskCompletionSource.TrySetResult(null) )
			{
				Main.IsOpen = false;
			}
		}

		/// <summary>
		/// Removes the tier row whose delete button was clicked, found through the button's
		/// DataContext; each missing piece is logged and the click ignored.
		/// </summary>
		private void DeleteValue_Clicked(object sender, EventArgs e)
		{
			if ( Discount == null )
			{
				Logger.Log("Discount == null");
				return;
			}

			var button = sender as CustomButton;
			if ( button == null )
			{
				Logger.Log("button == null");
				return;
			}

			var ctx = button.DataContext as TierWrapper;
			if ( ctx == null )
			{
				Logger.Log("ctx == null");
				return;
			}

			Discount.Tiers.Remove(ctx);
		}

		private void AddNewValue_Clicked(object sender, EventArgs e)
		{
			if ( Discount == null )
			{
				Logger.Log("Discount == null");
				return;
			}

			Discount.AddTier("",
							 "");
		}

		/// <summary>
		/// Tabbing out of a text box in the last tier row appends an empty tier, so tiers can be
		/// entered by keyboard alone; earlier rows add nothing. With an empty list, IndexOf gives
		/// -1, which equals Count - 1, so a tier is still added.
		/// </summary>
		private void ExtendedTextBox_OnLostFocusByTab(object sender, EventArgs e)
		{
			if ( Discount.Tiers == null )
			{
				return;
			}

			var t = sender as ExtendedTextBox;

			if ( t == null )
			{
				return;
			}

			var ctx = t.DataContext as TierWrapper;

			if ( ctx == null )
			{
				return;
			}

			var idx = Discount.Tiers.IndexOf(ctx);
			var isLast = idx == Discount.Tiers.Count - 1;

			if ( isLast )
			{
				Discount.AddTier("",
								 "");
			}
		}
	}
}
