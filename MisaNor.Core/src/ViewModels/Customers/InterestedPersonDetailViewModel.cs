/*
 * Shows one interested person with their interest reports and offers commands to add a report,
 * edit, delete or convert the person into a customer. The person is loaded by Init, called from
 * Initialize with the navigation parameter's id or from DeselectMinorUser with the remembered
 * _personId. Deleting and converting each first show a confirmation popup, and only the popup's
 * yes callback calls the service. After a deletion the screen closes; after a conversion it
 * navigates to the new customer's detail view.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.ViewModels.Reports;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Customers
{
	public class InterestedPersonDetailViewModel : BaseNavigationViewModel, IMvxViewModel<InterestedPersonDetailViewModel.Parameter>
	{
		/// <summary>
		/// Starts as an empty Parameter so Initialize can read its id even when Prepare was never
		/// called; the id is then null and nothing is loaded.
		/// </summary>
		public InterestedPersonDetailViewModel.Parameter NavigationParameter { get; private set; } = new InterestedPersonDetailViewModel.Parameter();
		private readonly ISynchronizationService _synchronizationService;
		private readonly IInterestedPersonService _interestedPersonService;
		public EventHandler FireInterestedPersonConverted;
		/// <summary>
		/// Remembered so DeselectMinorUser can load the same person again.
		/// </summary>
		private string _personId;

		public InterestedPersonDetailViewModel(IPopupCreator popupCreator, ISynchronizationService synchronizationService,
			IInterestedPersonService interestedPersonService, IUserService userService,
			ISingleReportService singleReportService, IMvxNavigationService navigationService) : base(
			popupCreator, userService, navigationService)
		{
			_synchronizationService = synchronizationService;
			_interestedPersonService = interestedPersonService;
			_singleReportService = singleReportService;
		}

		/// <summary>
		/// MvvmCross calls Prepare with the navigation parameter before Initialize, which then
		/// reads it.
		/// </summary>
		public void Prepare(InterestedPersonDetailViewModel.Parameter parameter)
		{
			NavigationParameter = parameter;
		}

		/// <summary>
		/// A navigation with a parameter brings the id here rather than in the bundle for Init.
		/// </summary>
		public override async Task Initialize()
		{
			await base.Initialize();
			if (NavigationParameter.InterestedPersonId != null)
				Init(NavigationParameter.InterestedPersonId);
		}

		public InterestedPerson InterestedPerson
		{
			get { return _interestedPerson; }
			set
			{
				_interestedPerson = value;
				RaisePropertyChanged(() => InterestedPerson);
			}
		}

		private InterestedPerson _interestedPerson;

		public ObservableCollection<InterestReport> InterestReports
		{
			get { return _interestReports; }
			set
			{
				_interestReports = value;
				RaisePropertyChanged(() => InterestReports);
			}
		}

		private ObservableCollection<InterestReport> _interestReports;
		private readonly ISingleReportService _singleReportService;

		/// <summary>
		/// This is async void, so callers cannot await it. Reports are fetched before the null
		/// check, so a missing person still costs one report query before the screen closes.
		/// Without an id (a navigation with a parameter) Initialize loads the person instead.
		/// </summary>
		public async void Init(string interestedPersonId)
		{
			if (interestedPersonId == null)
				return;
			_personId = interestedPersonId;
			// Person and reports are awaited one after the other, and InterestReports is set even
			// when the person turns out to be missing.
			InterestedPerson = await this._interestedPersonService.GetInterestedPersonById(interestedPersonId);
			InterestReports = (await _singleReportService.GetInterestReportsForInterestedPerson(interestedPersonId))
				.ToObservableCollection();
			if (InterestedPerson == null)
			{
				Logger.Log("InterestedPerson == null", Severity.Warn);
				Close(this);
				return;
			}

			Title = "Interessent: " + InterestedPerson.Name;

			// Editing is allowed only if the user service permits writing data created by the
			// person's creating user.
			IsEditable = UserService.UserCanWriteUserData(InterestedPerson.CreatingUserId);
			// The list is switched on only when at least one report exists; nothing here sets it
			// back to false.
			if (InterestReports != null && InterestReports.Any())
			{
				ShowInterestReportList = true;
			}
		}

		public bool ShowInterestReportList
		{
			get { return _showInterestReportList; }
			set
			{
				_showInterestReportList = value;
				RaisePropertyChanged(() => ShowInterestReportList);
			}
		}

		private bool _showInterestReportList;

		public ICommand CreateInterestReportCommand
		{
			get
			{
				// The command is created on first access and the same instance is returned
				// afterwards.
				_createInterestReportCommand = _createInterestReportCommand ?? new MvxCommand(CreateInterestReport);
				return _createInterestReportCommand;
			}
		}

		/// <summary>
		/// Set to true only after ChangeInterestedPersonToCustomer has returned, before the
		/// navigation to the customer starts.
		/// </summary>
		public bool IsPersonConverted = false;
		private MvxCommand _createInterestReportCommand;

		private void CreateInterestReport()
		{
			// The report is started for this person, so the customer choice is hidden in the
			// report view.
			NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(new NewInterestReportViewModel.Parameter
			{
				InterestedPersonId = InterestedPerson.Id,
				HideChooseCustomer = true
			});
		}

		public ICommand OnEditInterestedPersonViewClickCommand
		{
			get
			{
				_onEditInterestedPersonViewClickCommand = _onEditInterestedPersonViewClickCommand ??
				                                          new MvxCommand(DoOnEditInterestedPersonViewClickCommand);
				return _onEditInterestedPersonViewClickCommand;
			}
		}

		private MvxCommand _onEditInterestedPersonViewClickCommand;

		private void DoOnEditInterestedPersonViewClickCommand()
		{
			// Editing opens the update view for this person's id with NavigateToReport set to
			// false; a person without an id does nothing.
			if (InterestedPerson.Id != null)
			{
				NavigateTo<UpdateInterestedPersonViewModel, UpdateInterestedPersonViewModel.Parameter>(new UpdateInterestedPersonViewModel.Parameter
				{
					InterestedPersonId = InterestedPerson.Id,
					NavigateToReport = false
				});
			}
		}

		private MvxCommand _onDeleteInterestedPersonViewClickCommand;

		public ICommand OnDeleteInterestedPersonViewClickCommand
		{
			get
			{
				_onDeleteInterestedPersonViewClickCommand = _onDeleteInterestedPersonViewClickCommand ??
				                                            new MvxCommand(DoOnDeleteInterestedPersonViewClickCommand);
				return _onDeleteInterestedPersonViewClickCommand;
			}
		}

		private void DoOnDeleteInterestedPersonViewClickCommand()
		{
			// The delete happens only in YesButtonDelegate, when the user confirms with "Ja".
			PopupCreator.ShowSimplePopup(new PopupOptions("Vorsicht",
				"Möchten Sie den Interessenten " + InterestedPerson.Name + " wirklich löschen?", "Ja",
				"Nein", YesButtonDelegate));
		}

		private async void YesButtonDelegate()
		{
			// If the delete throws, neither the cache clear nor Close runs and the screen stays
			// open.
			await _interestedPersonService.DeleteInterestedPerson(InterestedPerson);
			SendClearCache();
			Close(this);
		}

		private MvxCommand _changeInterestedPersonToCustomer;

		public IMvxCommand ChangeInterestedPersonToCustomer =>
			_changeInterestedPersonToCustomer ?? (_changeInterestedPersonToCustomer =
				new MvxCommand(DoChangeToCustomer));

		private void DoChangeToCustomer()
		{
			// The required fields are checked before any confirmation is asked, so an incomplete
			// person only gets the missing-data popup.
			if (!ValidInterestedPerson(InterestedPerson))
			{
				PopupCreator.ShowSimplePopup(new PopupOptions("Fehlende Daten",
					"Die Felder: Name1, Straße, PLZ, Ort und E-Mail müssen aufgefüllt sein, um einen Interessenten in einen Kunden wandeln zu können!"));
			}
			else
				PopupCreator.ShowSimplePopup(new PopupOptions("Achtung",
					"Möchten Sie den Interessenten \"" + InterestedPerson.Name +
					"\" wirklich in einen Kunden umwandeln?", "Ja, Interessenten umwandeln",
					"Nein, nicht umwandeln", ChangeToCustomerDelegate));
		}

		/// <summary>
		/// All five address fields must contain more than whitespace; for example, a filled street
		/// with a city of "  " makes the person invalid.
		/// </summary>
		private bool ValidInterestedPerson(InterestedPerson interestedPerson)
		{
			return !string.IsNullOrWhiteSpace(interestedPerson.Address.Name1)
			       && !string.IsNullOrWhiteSpace(interestedPerson.Address.Location.Street)
			       && !string.IsNullOrWhiteSpace(interestedPerson.Address.Location.City)
			       && !string.IsNullOrWhiteSpace(interestedPerson.Address.EMail)
			       && !string.IsNullOrWhiteSpace(interestedPerson.Address.Location.PostalCode);
		}

		private async void ChangeToCustomerDelegate()
		{
			// The mandatory loading flag is reset on both the success and the error path, before
			// navigation or the error popup.
			IsMandatoryLoading = true;
			try
			{
				// The cache is cleared before the conversion call, so it is cleared even when the
				// conversion fails.
				SendClearCache();
				var customer = await _interestedPersonService.ChangeInterestedPersonToCustomer(InterestedPerson);
				IsPersonConverted = true;
				IsMandatoryLoading = false;
				await NavigateTo<CustomerDetailViewModel, CustomerDetailViewModel.Parameter>(new CustomerDetailViewModel.Parameter
				{
					CustomerId = customer.Id
				});
			}
			catch (Exception e)
			{
				Logger.Error(e.Message);
				Logger.Error(e.StackTrace);
				IsMandatoryLoading = false;
				// The error is reported to the user here, since an async void method has no
				// caller to return it to.
				PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
					"Der Interessent konnte nicht in einen Kunden umgewandelt werden."));
			}
		}

		protected override void DeselectMinorUser()
		{
			// Reloads the current person after the base handling; if no person was ever loaded,
			// _personId is null and Init returns at once.
			base.DeselectMinorUser();
			Init(_personId);
		}

		public void ShowInterestedReport(InterestReport interestReport)
		{
			// Reports without an Id are ignored; others are opened by their SingleReportId.
			if (interestReport.Id != null)
			{
				NavigateTo<NewInterestReportViewModel, NewInterestReportViewModel.Parameter>(new NewInterestReportViewModel.Parameter
				{
					SingleReportId = interestReport.Id.Value
				});
			}
		}

		public class Parameter
		{
			/// <summary>
			/// The internal setter lets only code in this assembly set the id.
			/// </summary>
			public string InterestedPersonId { get; internal set; }
		}
	}
}
