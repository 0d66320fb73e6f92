/*
 * Edits an existing order whose id arrives through Parameter in Prepare. Initialize loads the
 * order, prefers the copy held by OrderService's updating-order store when its id matches, and
 * otherwise registers the loaded order there. It then derives IsEditable from the sync status and
 * sets the subtitle and order type, before loading the customer, the basket and the material
 * sections. Assigning CurrentOrderType runs ChangeOrderType: during initialization it only writes
 * the type onto the order, and afterwards it asks the service whether the type may still change,
 * reverting it with a warning if not. The commands delete the order after confirmation or open the
 * summary view, and DeleteChanges clears the stored updating order.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.ViewModels.Customers;
using MvvmCross.Commands;
using Prinonor.Common.Debugging;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Materials;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using Prinonor.Common.Sqlite;
using MvvmCross.IoC;
using MisaNor.Core.Services.Reports;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Users;
using MvvmCross.Navigation;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services;
using MisaNor.Core.Models.Synchronization;
using Prinonor.Common;
using MvvmCross.ViewModels;

namespace MisaNor.Core.ViewModels.Orders
{
    public class UpdateOrderViewModel : BaseRecordUpdateViewModel, IMvxViewModel<UpdateOrderViewModel.Parameter>
    {
        /// <summary>
        /// Raised by Initialize just before its first CurrentOrderType assignment and cleared by
        /// the setter, so only that first assignment skips the editability check.
        /// </summary>
        private bool _inital;
        /// <summary>
        /// Set once the "order closed" popup has been shown, so the reverting assignment in
        /// ChangeOrderType does not show it again; that reverting run clears it for the next change.
        /// </summary>
        private bool _orderTypeResetted;

        private OrderType _currentOrderType;

        private readonly IOrderService _orderService;
        private readonly IPopupCreator _popupCreator;

        /// <summary>
        /// Versteckt das View für das Ausfüllen des Kundendaten
        /// <remarks>
        /// Beim Update bereits ausgefüllt → nicht mehr neu wählbar
        /// </remarks>
        /// </summary>
        public new bool HideChooseCustomer => true;

        public OrderType CurrentOrderType
        {
            get { return _currentOrderType; }
            // Order matters: ChangeOrderType is async void, so its synchronous part runs while
            // _inital is still set, and only afterwards is the flag cleared. With _inital set,
            // that part never awaits, so the initial run completes here.
            set
            {
                _currentOrderType = value;
                ChangeOrderType(value);
                _inital = false;
                RaisePropertyChanged(() => CurrentOrderType);
            }
        }

        private MvxCommand _onOrderDeliveryInfoViewClickCommand;

        public ICommand OnOrderDeliveryInfoViewClickCommand
        {
            get { return _onOrderDeliveryInfoViewClickCommand = _onOrderDeliveryInfoViewClickCommand ?? new MvxCommand(ShowOrderDeliveryInfoView); }
        }

        async void ShowOrderDeliveryInfoView()
        {
            // Raised for the whole method, including the awaited service calls of editable orders,
            // and cleared after the navigation call.
            IsMandatoryLoading = true;
            RemoveOrderListTemplateListener();

            // Only editable orders get contact reports handled and the shopping cart refreshed
            // before the summary is shown.
            if (IsEditable)
            {
                await OrderService.HandleContactReportsOnOrderTypeChange(CurrentOrder);
                 await OrderService.RefreshShoppingCart(ShoppingCartList, Basket, CurrentOrder);
            }

            NavigateTo<UpdateOrderSummaryViewModel, UpdateOrderSummaryViewModel.Parameter>(new UpdateOrderSummaryViewModel.Parameter
            {
                OrderId = CurrentOrder.Id
            });

            IsMandatoryLoading = false;
        }

        private MvxCommand _deleteOrderCommand;

        public ICommand DeleteOrderCommand
        {
            get { return _deleteOrderCommand = _deleteOrderCommand ?? new MvxCommand(AskAndDeleteOrder); }
        }

        void AskAndDeleteOrder()
        {
            // A read-only or missing order is only logged, and no confirmation is asked.
            if (!IsEditable || CurrentOrder == null)
            {
                Logger.Log("IsEditiable=false");
                return;
            }

            string message = "Soll der Auftrag \"" + CurrentOrder.Id + "\" wirklich gelöscht werden?";
            // Deletion runs only from the confirm button's callback; the lambda returns the
            // DeleteOrder task.
            PopupCreator.ShowSimplePopup(new PopupOptions("Achtung", message, "Ja, löschen", "Nein, nicht löschen", () => DeleteOrder()));
        }

        private async Task DeleteOrder()
        {
            // A true result closes this view model, while false keeps it open and shows an error
            // popup.
            if (await OrderService.DeleteOrder(CurrentOrder.Id))
            {
                Close(this);
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions("Fehler", "Der Auftrag konnte nicht gelöscht werden."));
            }
        }

        #region Parameter Properties
        /// <summary>
        /// Starts as an empty Parameter, so Initialize can read OrderId even without Prepare; the
        /// null id then leads to the missing-id error.
        /// </summary>
        public Parameter NavigationParameter { get; private set; } = new Parameter();
        #endregion Parameter Properties

        #region Constructor
        public UpdateOrderViewModel(ICustomerService customerService, IOrderService orderService, 
            IMaterialService materialService, IArticleService articleService, IPopupCreator popupCreator, 
            IUserService userService, ITravelReportService travelReportService, 
            ISeminarOrderService seminarOrderService, IMvxNavigationService navigationService)
            : base(customerService, orderService, materialService, articleService, popupCreator, userService, travelReportService, seminarOrderService, navigationService)
        {
            _orderService = orderService;
            _popupCreator = popupCreator;
        }
        #endregion Constructor

        #region Initialization etc.
        public void Prepare(Parameter parameter)
        {
            // MvvmCross calls Prepare with the navigation parameter before Initialize runs.
            this.NavigationParameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Set after the base initialization, so that the CurrentOrderType assignment below
            // only copies the type onto the order.
            _inital = true;

            // Prüfung + Initialisierung der Pflichtparameter
            if (NavigationParameter.OrderId != null && NavigationParameter.OrderId.Trim().Length > 0)
            {
                // Reached only for an id with non-whitespace content; an OrderId of "  " trims to
                // length 0 and ends at the missing-id message instead.
                CurrentOrder = await OrderService.GetOrderByType<Order>(NavigationParameter.OrderId);

                //Den Auftrag aus dem Singleton holen, da auch evtl. rückwirkend noch änderungen gemaci wurden!
                //z.B.   Haendlerhafteauftraege.DeliveryQuantity = mengeVomComboBox; → Singleton-Order hat die richtige Menge nachdem zurück navigiert wird
                var updatingOrder = OrderService.GetUpdatingOrder(NavigationParameter.OrderId);
                if (updatingOrder != null)
                {
                    // The stored copy wins only on a matching id and brings its DataHasChanged
                    // flag along; on a mismatch the freshly loaded order is kept and both ids are
                    // logged.
                    if (NavigationParameter.OrderId == updatingOrder.Order.Id)
                    {
                        // nur kopieren, wenn Id stimmen
                        CurrentOrder = updatingOrder.Order;
                        DataHasChanged = updatingOrder.DataHasChanged;
                    }
                    else
                    {
                        Logger.Log($"orderId={NavigationParameter.OrderId}; updatingOrder.Id={updatingOrder.Order.Id}");
                    }
                }
                else
                {
                    // On the first visit the loaded order is registered, so a later Initialize for
                    // the same id picks up changes made elsewhere in the meantime.
                    OrderService.AddUpdatingOrder(CurrentOrder);
                }
                await CheckAndShowOrderWithVisitErrorMessage();

                // EDIT-Flag setzen
                IsEditable = (CurrentOrder == null ||
                              CurrentOrder.SyncStatus == SynchronizationStatus.Inserted // Wurde der Auftrag seit des letzten Synchronisation hinzugefügt, dann ist das Flag IsEditable immer gesetzt
                             ) || CurrentOrder.SyncStatus == SynchronizationStatus.Updated;

                // IsEditable, set just above, is true for a null order or for sync status Inserted
                // or Updated; any other status makes the order read-only.
                if (CurrentOrder != null)
                {
                    string description = await _orderService.GetOrderTypeDescription(CurrentOrder);
                    // Example: description "Bestellung" and id "A1" give "Bestellung: A1"; a blank
                    // description gives "Auftrag: A1".
                    SubTitle = string.IsNullOrWhiteSpace(description) ? "Auftrag: " + CurrentOrder.Id : description + ": " + CurrentOrder.Id;

                    // OrderType wird benötigt, da der Bestellvorgang von verschiedenen Clients(Aussendienst,Händler) aus aufgerufen wird
                    this.CurrentOrderType = CurrentOrder.OrderType;

                    // Kunden-Model
                    await LoadCustomer(CurrentOrder.CustomerId);

                    // Basket wird geladen
                    Basket = await OrderService.GenerateOrderTemplateList(CurrentOrder, true);
                    // Runs only after the basket is built, and only when an order was found.
                    await InitValues();
                }
                else
                {
                    ShowErrorMessage("Fehler", "Zur Auftragsnummer liegt kein Auftrag vor.");
                }
            }
            else
            {
                ShowErrorMessage("Fehler", "Es wurde keine Auftragsid übergeben.");
            }
        }

        /// <summary>
        /// Lädt die nötigen Informationen für Index-Select- bzw. Kombobox
        /// </summary>
        public async Task InitValues()
        {
            MaterialSections = await MaterialService.GetAllMaterialSectionWrappers();

            if (MaterialSections == null || MaterialSections.Count == 0)
            {
                ShowErrorMessage("Fehler", "Die Materialbereiche konnten nicht geladen werden.");
            }
            else
            {
                // Reached only with at least one loaded section, so the index lookup works on a
                // non-empty list.
                SelectedSection = MaterialSections[_lcSelectedSection];
            }
        }

        protected override void DeleteChanges()
        {
            // Passes null when no order is loaded; the stored copy is cleared before the base
            // discards the changes.
            OrderService.ClearUpdatingOrder(CurrentOrder?.Id);
            base.DeleteChanges();
        }
        #endregion 

        #region Ordertype
        private async void ChangeOrderType(OrderType value)
        {
            if (_inital)
            {
                // During initialization only the order object changes: no editability check is
                // made and DataHasChanged stays as it was.
                CurrentOrder.OrderType = value;
            }
            else
            {
                // If the order type can no longer be edited, the type is toggled to the other
                // value, OrderWithVisit or OrderWithoutVisit. That assignment runs this method again with _inital
                // false, and _orderTypeResetted stops a second popup and a further toggle; that run
                // clears it, so every later change is warned about and reverted as well.
                if (await _orderService.CheckIfOrderTypeCanBeEdited(CurrentOrder))
                {
                    // The service's return value becomes DataHasChanged.
                    DataHasChanged = await OrderService.ChangeOrderType(value, CurrentOrder);
                }
                else
                {
                    if (!_orderTypeResetted)
                    {
                        _popupCreator.ShowSimplePopup(new PopupOptions("Achtung", "Der zugehörige Auftrag ist bereits abgeschlossen. Der Auftragstyp kann nicht mehr bearbeitet werden."));
                        _orderTypeResetted = true;
                        // Example: the user picks OrderWithoutVisit on a closed order, so this
                        // sets OrderWithVisit. The nested run, failing the check again, finds the
                        // flag set and only clears it.
                        CurrentOrderType = CurrentOrderType != OrderType.OrderWithVisit ? OrderType.OrderWithVisit : OrderType.OrderWithoutVisit;
                    }
                    else
                    {
                        _orderTypeResetted = false;
                    }
                }
                // Raised after every non-initial run, including the reverting one, so the view
                // shows the value that finally stands.
                RaisePropertyChanged(() => CurrentOrderType);
            }
        }
        #endregion Ordertype

        #region Nav Classes
        public class Parameter
        {
            /// <summary>
            /// The internal setter means only code in this assembly can fill the id.
            /// </summary>
            public string OrderId { get; internal set; }
        }
        #endregion Nav Classes
    }
}
