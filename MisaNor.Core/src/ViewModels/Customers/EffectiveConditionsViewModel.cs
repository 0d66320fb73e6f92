/*
 * Shows the discounts that apply to one customer and product on a chosen date and picks out the
 * one flagged as effective. The customer and product ids come in as a Configuration, either
 * through Init or rebuilt from the saved bundle together with the date. ApplyConfig loads all
 * customers and product groups, looks up both ids, and asks the condition service for that date's
 * discounts, then fills Discounts, EffectiveDiscount and the subtitle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MisaNor.Core.Commands.CustomerConditions;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Products;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Conditions;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

// ReSharper disable StringLiteralTypo
namespace MisaNor.Core.ViewModels.Customers
{
	public class EffectiveConditionsViewModel : BaseNavigationViewModel
	{
		/// <summary>
		/// Holds the customer and product ids; while it is null, ApplyConfig only logs a warning
		/// and loads nothing.
		/// </summary>
		private Configuration _config;
		private readonly ICustomerConditionService _customerConditionService;
		private readonly IProductService _productService;
		private readonly ICustomerService _customerService;

		/// <summary>
		/// Keys under which the two ids and the date are kept in the saved state bundle.
		/// </summary>
		private const string ProductKey = "effectiveProduct";
		private const string CustomerKey = "effectiveCustomer";
		private const string DateKey = "effectiveDate";

		public DateTime SelectedDate
		{
			get { return _selectedDate; }
			set
			{
				_selectedDate = value;
				// Every date change reloads the data and recomputes the effective discount.
				// ApplyConfig is async void, so a quick run of changes can start overlapping
				// loads; only the load for the date still selected shows its discounts.
				ApplyConfig();
				RaisePropertyChanged(() => SelectedDate);
			}
		}

		private DateTime _selectedDate;

		public DiscountWrapper EffectiveDiscount
		{
			get { return _effectiveDiscount; }
			set
			{
				_effectiveDiscount = value;
				RaisePropertyChanged(() => EffectiveDiscount);
			}
		}

		private DiscountWrapper _effectiveDiscount;

		public List<DiscountWrapper> Discounts
		{
			get { return _discounts; }
			set
			{
				_discounts = value;
				RaisePropertyChanged(() => Discounts);
			}
		}

		private List<DiscountWrapper> _discounts;

		public bool ShowEffectiveDiscount
		{
			get => _showEffectiveDiscount;
			set
			{
				_showEffectiveDiscount = value;
				RaisePropertyChanged(() => ShowEffectiveDiscount);
			}
		}

		private bool _showEffectiveDiscount;

		public EffectiveConditionsViewModel(IPopupCreator popupCreator, IUserService userService,
			ICustomerConditionService customerConditionService, IProductService productService,
			ICustomerService customerService, IMvxNavigationService navigationService) : base(popupCreator,
			userService, navigationService)
		{
			_customerConditionService = customerConditionService;
			_productService = productService;
			_customerService = customerService;
			Title = "Effektive Konditionen";
			// Stays true until an ApplyConfig run that has a configuration and a date that is
			// still current finishes.
			IsLoading = true;
		}

		public void Init(Configuration config)
		{
			// SelectedDate is set before _config, so on a first Init the setter's ApplyConfig
			// finds no configuration and only logs a warning; the call below does the actual load.
			SelectedDate = DateTime.Now.Date;
			this._config = config;
			ApplyConfig();
		}

		protected override void ReloadFromBundle(IMvxBundle state)
		{
			base.ReloadFromBundle(state);
			this._config = new Configuration
			{
				IndividualsId = state.Data[CustomerKey],
				ProductId = state.Data[ProductKey]
			};
			// The date was written with the current culture and is parsed with it again; a missing
			// or blank value falls back to today, and Date drops any time part.
			var dateString = state.Data[DateKey];
			SelectedDate = !string.IsNullOrWhiteSpace(dateString)
				? DateTime.Parse(dateString, CultureInfo.CurrentCulture).Date
				: DateTime.Now.Date;
			ApplyConfig();
		}

		protected override void SaveStateToBundle(IMvxBundle bundle)
		{
			bundle.Data[CustomerKey] = this._config.IndividualsId;
			bundle.Data[ProductKey] = this._config.ProductId;
			bundle.Data[DateKey] = SelectedDate.ToString(CultureInfo.CurrentCulture);
			base.SaveStateToBundle(bundle);
		}

		private async void ApplyConfig()
		{
			if (_config == null)
			{
				Logger.Log("_config == null", Severity.Warn);
				return;
			}

			IsLoading = true;
			var date = SelectedDate;
			var customers = await _customerService.GetCustomerOrderedByGroup(includeCustomers: true);
			// A customer or product whose id is not found stays null and is passed on as null to
			// GetDiscountWrappers.
			var customer = customers.FirstOrDefault(item => item.Id == _config.IndividualsId);

			var productGroups = await _productService.GetProductWrappers();
			var product = productGroups.FirstOrDefault(item => item.Id == _config.ProductId);

			var discounts = await _customerConditionService.GetDiscountWrappers(date,
				customer,
				product,
				customers,
				productGroups);

			// A load overtaken by a later date change is dropped; the later load shows its own.
			if (date != SelectedDate)
				return;

			Discounts = discounts;

			// Only the first discount flagged as effective is shown; if none is flagged,
			// EffectiveDiscount is null and ShowEffectiveDiscount is false.
			EffectiveDiscount = Discounts.FirstOrDefault(item => item.EffectiveDiscount);
			ShowEffectiveDiscount = EffectiveDiscount != null;

			// The subtitle is built only once; later reloads for other dates keep the existing one
			// and just clear the loading flag.
			if (!string.IsNullOrWhiteSpace(SubTitle))
			{
				IsLoading = false;
				return;
			}

			var subTitle = string.Empty;

			// Example: customer A and product B give "A > B"; with only a product id set, the
			// result is " > B"; an id that matched nothing adds no part.
			if (!string.IsNullOrWhiteSpace(_config.IndividualsId))
				subTitle = customer != null ? customer.Item.Name : string.Empty;
			if (!string.IsNullOrWhiteSpace(this._config.ProductId))
				subTitle = product != null ? $"{subTitle} > {product.Item.Name}" : subTitle;

			SubTitle = subTitle;
			IsLoading = false;
		}

		/// <summary>
		/// The ids are compared with the Id of the customer and product wrappers; a blank id leaves
		/// its part out of the subtitle.
		/// </summary>
		public class Configuration
		{
			public string IndividualsId { get; set; }
			public string ProductId { get; set; }
		}

		public void DiscountWrapperClicked(DiscountWrapper item)
		{
			// The customer comes from the tapped discount and the product from its wrapper, not
			// from the current configuration.
			Commands.Command.Create<ShowCustomerConditionsViewCommand>().ForCustomer(item.Discount.IndividualsId)
				.ForProduct(item.ProductId).Execute();
		}
	}
}
