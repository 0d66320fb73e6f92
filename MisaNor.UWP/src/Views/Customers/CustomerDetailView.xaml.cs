/*
 * Code-behind for a hub-based customer detail page. It sends header clicks either to the edit
 * command or to a popup saying the record cannot be edited, and it handles the delete,
 * copy-to-clipboard and mail actions. While the page is navigated to, it listens to the view
 * model's init-complete event. That handler sets the consignee header template, brings back the
 * saved horizontal scroll position and highlights the contact person button. The scroll offset is
 * written as text into the state bundle on save, then parsed back into _horizontalOffset on load,
 * where the init-complete handler reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Extensions.Models.Customers;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common.MvvmCross.UWP.Controls;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;
using MvvmCross;
using MvvmCross.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using MisaNor.UWP.Converters;
using MisaNor.Core.Extensions;
using MisaNor.UWP.Controls.Buttons;
using Prinonor.MvvmCross.Plugins.Popup;

namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class CustomerDetailView
    {
        public CustomerDetailViewModel ViewModel
        {
            // The cast throws if the base view model is not a CustomerDetailViewModel.
            get { return (CustomerDetailViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        /// <summary>
        /// Set only by LoadStateBundle; at 0 the init-complete handler skips scrolling, because it
        /// only scrolls when the value is above 0.
        /// </summary>
        private double _horizontalOffset = 0;

        public CustomerDetailView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The customer is found in up to three steps: the section's DataContext, then the
        /// DataContext of its child named ConsigneeControl, then the view model's main customer. A
        /// section bound to something else with no such child falls through to MainCustomer.
        /// </summary>
        private void Hub_OnSectionHeaderClick(object sender, HubSectionHeaderClickEventArgs e)
        {
            var customer = e.Section.DataContext as Customer;
            if (customer == null)
            {
                var control = ControlHelper.FindChildControl<ContentControl>(e.Section, "ConsigneeControl") as ContentControl;
                customer = control?.DataContext as Customer;
            }

            customer = customer ?? ViewModel.MainCustomer;

            // Opening the update view needs both a customer and an editable record; failing either
            // shows the popup instead.
            if (customer != null && ViewModel.IsCustomerEditable)
                ViewModel.ShowUpdateCustomerViewCommand(customer.Id);
            else
            {
                // With hideTimeOut false the popup stays open until the user closes it.
                Mvx.IoCProvider.Resolve<IPopupCreator>()
                    .ShowSimplePopup(
                        new PopupOptions("Achtung", "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden."),
                        hideTimeOut: false);
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Subscribing here and unsubscribing in OnNavigatedFrom keeps a view model that
            // outlives this page from calling the handler after the user has left.
            ViewModel.FireInitComplete += FireInitComplete;

        }
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            ViewModel.FireInitComplete -= FireInitComplete;
            base.OnNavigatedFrom(e);
        }

        private void FireInitComplete(object sender, EventArgs eventArgs)
        {
            if (!ViewModel.ArePurchaserAndConsigneeSame && ViewModel.IsCustomerEditable)
            {
                // If the resource is missing or is not a ControlTemplate, template is null and
                // null is assigned.
                Windows.UI.Xaml.Application.Current.Resources.TryGetValue("HubSectionControlTemplateWithEditButton", out object value);

                var template = value as ControlTemplate;
                ConsigneeHub.Template = template;
                ConsigneeHub.IsHeaderInteractive = true;
            }
            else
            {
                ConsigneeHub.IsHeaderInteractive = false;
            }

            // Scrolling is done here, after the view model reports init complete, while
            // LoadStateBundle only records the value.
            if (_horizontalOffset > 0)
            {
                var viewer = FindElementsHelper.FindChildScrollViewer(CustomerDetailHub);
                viewer?.ChangeView(_horizontalOffset, null, null);
            }

            // The button is only ever switched on here, never reset to false.
            if (this.ViewModel.ContactPersonsExist)
            {
                this.ContactPersonButton.IsBackgroundColorSet = true;
            }
        }

        protected override void SaveStateBundle(NavigationEventArgs navigationEventArgs, IMvxBundle bundle)
        {
            double horizontalOffset = 0;
            var viewer = FindElementsHelper.FindChildScrollViewer(CustomerDetailHub);

            if (viewer != null)
            {
                // The offset is turned into text with ToString and read back with double.Parse,
                // both using the current culture. The two must therefore run under the same
                // culture to read the value back.
                horizontalOffset = (double)viewer.GetValue(ScrollViewer.HorizontalOffsetProperty);
            }
            bundle.Data["OffsetPosition"] = horizontalOffset.ToString();
            base.SaveStateBundle(navigationEventArgs, bundle);
        }

        protected override IMvxBundle LoadStateBundle(NavigationEventArgs e)
        {
            var bundle = base.LoadStateBundle(e);

            if (bundle != null)
            {
                // If the key is absent, _horizontalOffset keeps its previous value; text that is
                // not a number makes double.Parse throw.
                if (bundle.Data.TryGetValue("OffsetPosition", out var horizontalOffset))
                {
                    _horizontalOffset = double.Parse(horizontalOffset);
                }
            }
            return bundle;
        }

        /// <summary>
        /// Delete flow: a record that is not editable shows a popup. An editable record whose
        /// SyncStatus is Ok is deleted with an empty reason and no dialog. Any other status first
        /// asks for a reason, and cancelling that dialog ends the flow without deleting.
        /// </summary>
        private async void DeleteCustomer_OnClick(object sender, EventArgs e)
        {
            var customer = ViewModel.GetMainCustomer();
            if (customer != null)
            {
                var reason = string.Empty;

                if (ViewModel.IsCustomerEditable)
                {
                    if (customer.SyncStatus != SynchronizationStatus.Ok)
                    {

                        var customerService = Mvx.IoCProvider.Resolve<ICustomerService>();

                        //get reasons
                        var customerReasons = await customerService.GetAllCustomerReasons<CustomerDeleteReason>();

                        var reasons = new List<string>
                                      {
                                          "Kunde Löschen",
                                      };

                        var changeReasonDialog = new ChangeReasonDialog("Begründung",
                                                                        reasons, customerReasons,
                                                                        reasonTextAppearsFirst: false,
                                                                        title: "Begründen Sie die folgende Aktion:");

                        var result = await changeReasonDialog.ShowAsync();

                        if (result != null)
                        {
                            // The dialog result may hold entries of other types; only the first
                            // CustomerDeleteReason supplies the text, and if there is none the
                            // reason stays empty.
                            var deleteReasons = result.OfType<CustomerDeleteReason>();
                            var deleteReason = deleteReasons.FirstOrDefault();
                            reason = deleteReason != null ? deleteReason.Reason : string.Empty;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // The reason string is passed to the command as its parameter.
                    ViewModel.DeleteCustomerCommand.Execute(reason);
                }
                else
                {
                    Mvx.IoCProvider.Resolve<IPopupCreator>()
                        .ShowSimplePopup(
                            new PopupOptions("Achtung", "Kundendatensatz wurde an das Backend übertragen und kann momentan nicht bearbeitet werden."),
                            hideTimeOut: false);
                }
            }
        }

        /// <summary>
        /// Builds plain text lines joined with \n and puts them on the system clipboard; the E-Mail
        /// line is added only when the address is not blank or whitespace.
        /// </summary>
        private void CopyCustomer_OnClick(object sender, EventArgs e)
        {
            var customer = ViewModel.MainCustomer;

            var data = $"";

            data += $"Name: {customer.Name}\n";
            data += $"Kundennummer: {CustomerIdConverter.Convert(customer.Id)}\n";
            data += $"Adresse: {customer.Address.Location.StreetWithNumber}\n{customer.Address.Location.PostalCode} {customer.Address.Location.City}\n";
            data += $"Telefon: {customer.Address.Phone}\n";

            if (!String.IsNullOrWhiteSpace(customer.Address.EMail))
                data += $"E-Mail: {customer.Address.EMail}\n";

            data += $"Jahresumsatz: {customer.Turnover}\n";
            data += $"Bonusumsatz: {customer.BonusTurnover}\n";

            var dataPackage = new DataPackage();

            dataPackage.SetText(data);

            Clipboard.SetContent(dataPackage);
        }

        private void CollectionOrderButton_OnClick(object sender, EventArgs e)
        {
            // The async work is started without being awaited, so the click handler returns at
            // once.
            DoCollectionOrderButton_OnClickAsync().FireAndForget();
        }

        private async Task DoCollectionOrderButton_OnClickAsync()
        {
            // The mailto URI comes from the view model and is opened with whatever app handles its
            // scheme.
            var uri = await ViewModel.GetMailToUri();

            await Launcher.LaunchUriAsync(uri);
        }
    }
}
