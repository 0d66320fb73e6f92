/*
 * Shows a customer's bills as a list of header and entry items that can be narrowed to one bill,
 * searched, expanded or collapsed, and opened as PDF. Init checks the configuration, loads the
 * customer and its bill templates, can keep only headers plus the entries of the configured bill,
 * and hands the result to a FilterFunctions helper. Later searches and header clicks rebuild Bills
 * from that helper, so no filtering happens until Init has created it. Entry clicks fetch the
 * bill's PDF media, download it if needed, and open it through the PDF view command. The search
 * text survives state saves through the bundle and the _lcSearchString field.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MisaNor.Core.Commands.Pdf;
using MisaNor.Core.Filter;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Orders.Management;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Orders
{
    public class BillManagementViewModel : BaseNavigationViewModel
    {
        /// <summary>
        /// Navigation input for Init. CustomerId is required, and a non-empty BillId narrows the
        /// list to that bill's entries.
        /// </summary>
        public class Configuration
        {
            public string CustomerId { get; set; }
            public string BillId { get; set; }
        }

        private Configuration _config;
        private readonly IBillService _billService;
        private readonly ICustomerService _customerService;
        private readonly IBillPdfService _billPdfService;

        /// <summary>
        /// Created once in Init and holds the list as loaded there. It stays null until Init gets
        /// past loading, so until then the filter command and FilterAndSearch do nothing.
        /// </summary>
        private FilterFunctions<BillTemplate> _filterFunctions;

        private ObservableCollection<BillTemplate> _bills;
        public ObservableCollection<BillTemplate> Bills
        {
            get => _bills;
            set
            {
                _bills = value;
                RaisePropertyChanged(() => Bills);
            }
        }

        private string _searchString;
        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
            }
        }
        /// <summary>
        /// Search text restored by ReloadFromBundle. Init copies it into SearchString if it is
        /// non-blank when loading ends.
        /// </summary>
        private string _lcSearchString;

        private MvxCommand<string> _filterCommand;
        public ICommand FilterCommand
        {
            get
            {
                _filterCommand = _filterCommand ?? new MvxCommand<string>(DoFilterCommand);
                return _filterCommand;
            }
        }

        /// <summary>
        /// Switches the helper's search function to FilterByBillTemplate, stores the key and
        /// re-runs the search. A key given before Init has built the helper is dropped.
        /// </summary>
        private void DoFilterCommand(string key)
        {
            if (_filterFunctions == null)
                return;
            _filterFunctions.SearchFilterFunction = _filterFunctions.FilterByBillTemplate;
            _filterFunctions.ActiveSearchString = key;

            FilterAndSearch();
        }

        public BillManagementViewModel(IPopupCreator popupCreator,
                                  IUserService userService,
                                  IBillService billService,
                                  ICustomerService customerService,
                                  IBillPdfService billPdfService,
                                  IMvxNavigationService navigationService) : base(popupCreator, userService, navigationService)
        {
            _billService = billService;
            _customerService = customerService;
            _billPdfService = billPdfService;

        }

        /// <summary>
        /// Runs as async void, so the caller continues before loading finishes. IsLoading marks the
        /// span until the end.
        /// </summary>
        public async void Init(Configuration config)
        {
            IsLoading = true;

            // A null config or a blank customer id shows an error popup and logs, then stops
            // before any service call.
            if (string.IsNullOrWhiteSpace(config?.CustomerId))
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Die Daten konnten nicht geladen werden."));
             
                Logger.LogError("customerId == null");
                return;
            }

            _config = config;
            var customer = await _customerService.GetCustomerAssortmentByCustomerId(config.CustomerId);

            Title = "Rechnungsübersicht";
            SubTitle = customer.MainCustomer.Name;
            
            Bills = await _billService.GetAllBillTemplates(customer.MainCustomer);
            // With a BillId, every header is kept but only the entries whose bill id matches, in
            // their original order. For example, headers H1 and H2 with entries for bills 7 and 9
            // and BillId 7 give H1, H2 and the entry for 7.
            if (!string.IsNullOrEmpty(_config.BillId))
            {
                var tmpBills = new ObservableCollection<BillTemplate>();
                foreach (var bill in Bills)
                {
                    var billHeader = bill as BillHeader;
                    var billEntry = bill as BillEntry;
                    if (billHeader != null)
                        tmpBills.Add(billHeader);
                    if (billEntry != null && billEntry.Bill.Id.Equals(_config.BillId))
                        tmpBills.Add(billEntry);
                }

                Bills = tmpBills;
            }

            // The helper is built only the first time. It holds the list as narrowed above, so
            // later searches never bring back entries for other bills.
            if (_filterFunctions == null)
            {
                _filterFunctions = new FilterFunctions<BillTemplate>();
                _filterFunctions.SetUnfilteredItems(Bills);
                
            }

            if (!string.IsNullOrWhiteSpace(_lcSearchString))
            {
                SearchString = _lcSearchString;
            }
            IsLoading = false;
        }

        /// <summary>
        /// Replaces Bills with the helper's search result using FilterByBillTemplate.
        /// </summary>
        private void FilterAndSearch()
        {
            if (_filterFunctions != null)
                Bills = _filterFunctions.Search(_filterFunctions.FilterByBillTemplate, false);
        }
        /// <summary>
        /// Writes the helper's current search string into the bundle before the base class saves
        /// its own state.
        /// </summary>
        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            bundle = FilterFunctions<BillTemplate>.SaveSearchStringToBundle(_filterFunctions, bundle);
            base.SaveStateToBundle(bundle);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            base.ReloadFromBundle(state);
            _lcSearchString = FilterFunctions<BillTemplate>.ReloadSearchStringFromBundle(state);

        }

        /// <summary>
        /// A header click flips IsOpen and rebuilds Bills from the helper. An entry click opens the
        /// bill's first PDF, downloading it first when it is not yet marked as downloaded.
        /// </summary>
        public async void ItemClicked(object clickedItem)
        {
            var header = clickedItem as BillHeader;
            var entry = clickedItem as BillEntry;
            if (header != null)
            {
                header.IsOpen = !header.IsOpen;
                Bills = _filterFunctions.Filter();
                
            }
            else if (entry != null)
            {
                IsMandatoryLoading = true;
                var pdfs = await _billPdfService.GetBillMediaeForBill(entry.Bill.Id);
                // A null or empty media list clears the loading flag, then logs a warning and
                // shows a popup.
                if (pdfs == null || !pdfs.Any())
                {
                    IsMandatoryLoading = false;
                    Logger.Log($"ID={entry.Bill.Id}; Kein PDF", Severity.Warning);
                    PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Zu dieser Rechnung liegt keine PDF vor."));
                    return;
                }

                var localPath = _billPdfService.GetPdfFolderName();
                // Only the first media item is used, even when the bill has several.
                var pdf = pdfs.FirstOrDefault();
                if (pdf.Downloaded)
                {
                    IsMandatoryLoading = false;
                    // The path joins the service's PDF folder and the file name with a backslash,
                    // so folder F and file a.pdf give F\a.pdf.
                    var path = $"{localPath}\\{pdf.PdfFileName}";
                    ((Command)Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()).Execute(path);
                }
                else
                {
                    LoadingMessage = "Lade PDF herunter ...";
                    // The download result decides between opening the same path and showing a
                    // connection popup. The loading flag is cleared before either.
                    var result = await _billPdfService.DownloadBillMedia(pdf);
                    IsMandatoryLoading = false;
                    if (result)
                    {
                        var path = $"{localPath}\\{pdf.PdfFileName}";
                        ((Command)Mvx.IoCProvider.IoCConstruct<ShowPdfViewCommamnd>()).Execute(path);
                    }
                    else
                    {
                        PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Momentan kann keine Verbindung zur Zentrale hergestellt werden. Bitte versuchen Sie es erneut."));
                    }
                }
                   
            }
        }
    }
}
