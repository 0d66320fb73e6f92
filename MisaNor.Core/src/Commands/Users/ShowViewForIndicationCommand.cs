/*
 * Reacts to a tapped user notice: marks all notices of its flavor as opened, then by flavor starts
 * the updater, shows a popup or runs a navigation command built through Command.Create. A
 * mandatory loading flag on the owning view model is raised for the run and lowered at the end, or
 * by a popup's OK button where that popup must stay up. The tour and customer popups get
 * parameterless callbacks, so the notice and its wrapper are parked in pending fields that those
 * callbacks read and then clear.
 */
using MisaNor.Core.Commands.Holidays;
using MisaNor.Core.Commands.Orders;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Update;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Users;
using Prinonor.MvvmCross.Plugins.Popup;
using MvvmCross;
using System.Collections.Generic;

namespace MisaNor.Core.Commands.Users
{
    public class ShowViewForIndicationCommand : Prinonor.Common.MvvmCross.Command<IndicationWrapper>
    {
        protected readonly IPopupCreator PopupCreator;
        private readonly BaseNavigationViewModel _viewModel;
        protected IList<Models.Users.Indication> _indicationItems;
        /// <summary>
        /// Set by the Handle methods and read by the popup callbacks; ClosePopup and each
        /// navigation callback clear them.
        /// </summary>
        private Models.Users.Indication _pendingTourAllocation = null;
        private IndicationWrapper _pendingTourIndicationWrapper = null;
        private Models.Users.Indication _pendingCustomerIndication = null;
        private IndicationWrapper _pendingCustomerIndicationWrapper = null;

        public ShowViewForIndicationCommand(
            IPopupCreator popupCreator,
            BaseNavigationViewModel viewModel)
        {
            PopupCreator = popupCreator;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Runs as async void, so the caller gets control back at the first await and is not told
        /// when the work ends.
        /// </summary>
        public async override void Execute(IndicationWrapper indicationWrapper)
        {
            _viewModel.IsMandatoryLoading = true;
            // Cleared only on paths that leave a popup open whose OK handler lowers the flag
            // itself.
            var removeLoading = true;

            var indication = indicationWrapper.Indication;

            // If the service cannot be resolved, nothing is marked and the clean-up for decided
            // holiday requests further down is skipped as well, since both depend on resolved.
            var resolved = Mvx.IoCProvider.TryResolve(out IUserIndicationService indicationService);
            if (resolved)
            {
                // Marks every notice of this flavor, not only the tapped one, before any
                // navigation starts.
                await indicationService.MarkAllIndicationsOfFlavorAsOpened(indication.Flavor);
            }
            switch (indication.Flavor)
            {
                case IndicationFlavor.Update:
                    IUpdateService updateService = null;
                    // With the update service available the updater starts and the flag drops at
                    // the end; without it an error popup keeps the flag up until OK is pressed.
                    if (Mvx.IoCProvider.TryResolve(out updateService))
                    {
                        updateService.StartUpdateProgramm(true);
                    }
                    else
                    {
                        removeLoading = false;
                        PopupCreator.ShowSimplePopup(new PopupOptions("Fehler",
                            "Das Update-Programm konnte nicht gestartet werden.",
                            "OK", null,
                            () =>
                            {
                                _viewModel.IsMandatoryLoading = false;
                            }), false);
                    }
                    break;
                case IndicationFlavor.Appointment:
                    // Only a single notice shows a popup, with UserMessage preferred over Message,
                    // and ObjectTitle, then ObjectReference, then an empty string as title; both
                    // kinds then get their close button shown.
                    if (!indication.Aggregate)
                    {
                        removeLoading = false;
                        var message = indication.UserMessage ?? indication.Message;
                        var title = indication.ObjectTitle ?? indication.ObjectReference ?? string.Empty;
                        PopupCreator.ShowSimplePopup(new PopupOptions(title, message, yesButtonText: "OK", yesButtonDelegate: () =>
                        {
                            _viewModel.IsMandatoryLoading = false;
                        }), false);
                    }
                    // When a popup is shown, only its OK button resets the flag. Otherwise it is
                    // reset at the end.
                    indicationWrapper.ShowCloseButton = true;
                    break;
                // This and the next case leave removeLoading true, so the flag is lowered right
                // after the popup is shown, not when it is closed.
                case IndicationFlavor.MissingCustomerState:

                    HandleMissingCustomerStateIndication(indication, indicationWrapper);
                    break;
                case IndicationFlavor.MissingTourAllocation:

                    HandleMissingTourAllocationIndication(indication, indicationWrapper);
                    break;
                case IndicationFlavor.OpenOrder:
                case IndicationFlavor.OpenSeminarOrder:

                    // An aggregate notice opens the order list limited to open orders; a single
                    // one opens the edit view for its ObjectReference, where the order editor
                    // serves OpenOrder and the seminar editor OpenSeminarOrder.
                    if (indication.Aggregate)
                    {
                        Command.Create<ShowOrderManagementViewCommand>().OnlyOpenOrders().Execute();
                    }
                    else
                    {
                        Command.Create<ShowOrderDetailViewCommand>().ForIndicationFlavor(indication.Flavor).Execute(indication.ObjectReference);
                    }
                    break;
                case IndicationFlavor.HasToDecideHolidayRequest:
                case IndicationFlavor.PendingHolidayRequest:
                case IndicationFlavor.DecidedHolidayRequest:
                    // On the live system these notices do nothing beyond being marked as opened,
                    // and the rest of this case is skipped.
                    if (GlobalConstants.SystemType == Application.SystemType.LiveSystem)
                        break;

                    // OnlyOpenRequests receives false for DecidedHolidayRequest, which opens the
                    // full list, and true for the other two flavors.
                    if (indication.Aggregate)
                    {
                        Command.Create<ShowHolidayManangementViewCommand>().OnlyOpenRequests(indication.Flavor != IndicationFlavor.DecidedHolidayRequest).Execute();
                    }
                    else
                    {
                        Command.Create<ShowHolidayRequestCommand>().Execute(indication.ObjectReference);
                    }

                    // After navigating, decided-request notices are cleared in the service: all of
                    // them for an aggregate notice, otherwise only the one for this
                    // ObjectReference.
                    if (indication.Flavor == IndicationFlavor.DecidedHolidayRequest && resolved)
                    {
                        if (indication.Aggregate)
                        {
                            await indicationService.RemoveAllIndicationsOfFlavor(indication.Flavor);
                        }
                        else
                        {
                            await indicationService.UpdateIndication(indication.Flavor, indication.ObjectReference, resolved);
                        }
                    }
                    break;
                default:
                    break;
            }

            // Runs after the awaited service calls above, so the flag stays raised while they run.
            if (removeLoading)
                _viewModel.IsMandatoryLoading = false;
        }

        /// <summary>
        /// Stores the notice and wrapper for the callbacks, then shows a two-button popup: the
        /// first opens tour management, unfiltered for an aggregate notice or for the customer in
        /// ObjectReference otherwise; the second runs ClosePopup.
        /// </summary>
        private void HandleMissingTourAllocationIndication(Models.Users.Indication indication, IndicationWrapper indicationWrapper)
        {
            _pendingTourAllocation = indication;
            _pendingTourIndicationWrapper = indicationWrapper;
            if (indication.Aggregate)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehlende Tourenzuordnung",
                    $"Für mehrere Kunden liegt keine Tourenzuordnung vor",
                    "Zur Tourenverwaltung",
                    "Schließen",
                    ShowTourManagementView,
                    ClosePopup), false);
            }
            else
            {

                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehlende Tourenzuordnung",
                    indication.ObjectTitle,
                    "Zur Tourenverwaltung",
                    "Schließen",
                    ShowTourManagementViewForUser,
                    ClosePopup), false);
            }
        }

        /// <summary>
        /// Same pattern for a missing customer state: the first button opens customer management
        /// for an aggregate notice or the customer detail for ObjectReference otherwise.
        /// </summary>
        private void HandleMissingCustomerStateIndication(Models.Users.Indication indication, IndicationWrapper indicationWrapper)
        {
            _pendingCustomerIndication = indication;
            _pendingCustomerIndicationWrapper = indicationWrapper;
            if (indication.Aggregate)
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehlender Kundenstatus",
                    $"Für mehrere Kunden liegt kein Kundenstatus vor",
                    "Zur Kundenverwaltung",
                    "Schließen",
                        ShowCustomerManagementView,
                        ClosePopup), false);
            }
            else
            {
                PopupCreator.ShowSimplePopup(new PopupOptions(
                    "Fehlender Kundenstatus",
                    indication.ObjectTitle,
                    "Zur Kundenverwaltung",
                    "Schließen",
                        ShowCustomerDetailViewForUser,
                        ClosePopup), false);
            }
        }

        /// <summary>
        /// Handles the second button of either popup: shows the close button on any pending wrapper
        /// and clears both pending pairs, so the next Handle call starts from empty fields.
        /// </summary>
        private void ClosePopup()
        {
            if (_pendingTourIndicationWrapper != null) _pendingTourIndicationWrapper.ShowCloseButton = true;
            if (_pendingCustomerIndicationWrapper != null) _pendingCustomerIndicationWrapper.ShowCloseButton = true;

            _pendingTourAllocation = null;
            _pendingTourIndicationWrapper = null;
            _pendingCustomerIndication = null;
            _pendingCustomerIndicationWrapper = null;
        }


        /// <summary>
        /// Expects the tour pair stored by HandleMissingTourAllocationIndication; passes
        /// ObjectReference as the customer id, then shows the close button and clears only the tour
        /// pair.
        /// </summary>
        private void ShowTourManagementViewForUser()
        {
            Command.Create<Synchronization.ShowTourManagementViewCommand>().WithCustomerId(_pendingTourAllocation.ObjectReference).Execute();

            _pendingTourIndicationWrapper.ShowCloseButton = true;
            _pendingTourAllocation = null;
            _pendingTourIndicationWrapper = null;
        }

        /// <summary>
        /// Like ShowTourManagementViewForUser but without a customer filter.
        /// </summary>
        private void ShowTourManagementView()
        {
            Command.Create<Synchronization.ShowTourManagementViewCommand>().Execute();

            _pendingTourIndicationWrapper.ShowCloseButton = true;
            _pendingTourAllocation = null;
            _pendingTourIndicationWrapper = null;
        }

        /// <summary>
        /// Passes the pending notice's ObjectReference to the customer detail command, then shows
        /// the close button and clears the customer pair.
        /// </summary>
        private void ShowCustomerDetailViewForUser()
        {
            Command.Create<Customers.ShowCustomerDetailViewCommand>().Execute(_pendingCustomerIndication.ObjectReference);

            _pendingCustomerIndicationWrapper.ShowCloseButton = true;
            _pendingCustomerIndication = null;
            _pendingCustomerIndicationWrapper = null;
        }

        private void ShowCustomerManagementView()
        {
            Command.Create<Customers.ShowCustomerManagementViewCommand>().Execute();

            _pendingCustomerIndicationWrapper.ShowCloseButton = true;
            _pendingCustomerIndication = null;
            _pendingCustomerIndicationWrapper = null;
        }
    }
}
