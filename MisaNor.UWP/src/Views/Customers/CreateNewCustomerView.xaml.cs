/*
 * Code-behind for the page that creates a customer, forwarding edits to
 * CreateNewCustomerViewModel. Customer attributes are added or edited through a dialog that shares
 * this page's view model, and edit first copies the chosen attribute's name and value into the
 * view model. Saving awaits SaveCustomer and, only on success, resets the page cache, removes
 * UpdateCustomerView from the back stack and closes the view. The customer group ComboBox is
 * filled in code from CustomerGroups, and its selected index is passed back to the view model.
 * Tour items toggle on click, a valid email adds a newsletter attribute, and two hub sections are
 * hidden when ShowAddToTourControl is false.
 */
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Tours;
using MisaNor.UWP.Common.BasePages;
using MisaNor.UWP.Controls;
using MisaNor.UWP.Controls.Dialog;
using BackstackHelper = MisaNor.UWP.Application.BackstackHelper;
using Prinonor.Common.MvvmCross.UWP.Controls;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;


namespace MisaNor.UWP.Views.Customers
{
    public sealed partial class CreateNewCustomerView : BasePage
    {
        public CreateNewCustomerView()
        {
            this.InitializeComponent();
            this.ShowsSimpleLoadingDialog = true;
            this.ShowsSimpleSavingDialog = true;
        }

        public new CreateNewCustomerViewModel ViewModel
        {
            get => (CreateNewCustomerViewModel) base.ViewModel;
            set => base.ViewModel = value;
        }
        
        // ShowDialog of AttributeControl
        private void ShowAttributesDialog()
        {
            // The dialog binds to the same view model, so values typed in it land directly on the
            // view model's current attribute fields. ShowAsync is not awaited, so this returns as
            // soon as the dialog opens.
            AddAttributesDialog newCustomerAttributesDialog = new AddAttributesDialog { DataContext = this.ViewModel};
            newCustomerAttributesDialog.ShowAsync();
        }
        
        // Löscht CustomerAttribut
        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            object clickData = ((FrameworkElement) sender).DataContext;
            
            // A DataContext that is not a CustomerAttribute reaches the view model as null.
            this.ViewModel.DeleteCustomerAttribute(clickData as CustomerAttribute);
        }
        
        // Zeigt den AttributeDialog mit dem gewählten Attribut an
        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A direct cast, so a DataContext of another type throws here. Copying name and value
            // first makes the dialog open with the existing attribute filled in.
            CustomerAttribute customerAttribute =(CustomerAttribute)((FrameworkElement) sender).DataContext;
        
            this.ViewModel.CurrentAttribute = customerAttribute.AttributeName.Name;
            this.ViewModel.CurrentAttributeValue = customerAttribute.AttributeValue.Description;
        
            this.ShowAttributesDialog();
        }

        // Öffnet das Dialog Fenster.
        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.ShowAttributesDialog();
        }
        
        private async void ButtonSave_OnClick(object sender, EventArgs e)
        {
            bool result = await this.ViewModel.SaveCustomer();
            // A failed save leaves the page, its cache and the back stack untouched.
            if (result)
            {
                this.ResetPageCache();
                var backStack = Frame.BackStack;
                
                // Removing the update page means closing this view does not return to it.
                BackstackHelper.RemoveViews(backStack, new List<Type>
                {
                    typeof(UpdateCustomerView),
                });
            
                this.ViewModel.CloseView();
            }
        }
        
        private void TourListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Items that are not TourWrapper are ignored; others flip their selection flag on each
            // click.
            if (!(e.ClickedItem is TourWrapper item)) return;
            item.IsSelected = !item.IsSelected;
        }

        private void CustomerGroupComboBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.InitComboBox(); 
        }
        
        // Initialisiert die ComboBox
        private void InitComboBox()
        {
            // Looked up by name from the page root, so it works even when the box sits inside a
            // template.
            ComboBox customerGroupBox = ControlHelper.FindChildControl<ComboBox>(this, "CustomerGroupComboBox") as ComboBox;

            CreateNewCustomerViewModel dataContext = this.DataContext as CreateNewCustomerViewModel;

            if (customerGroupBox == null) return;
            if (dataContext?.CustomerGroups == null) return;

            // Clearing the items drops the selection, so the index is saved and restored only if
            // still in range: e.g. index 2 is restored when there are at least three groups,
            // otherwise the box stays unselected.
            int selectedIndex = customerGroupBox.SelectedIndex;
            customerGroupBox.Items?.Clear();

            foreach (CustomerGroup customerGroup in dataContext.CustomerGroups)
            {
                ItemCollection items = customerGroupBox.Items;
                if (items == null)
                {
                    continue;
                }

                ComboBoxItem componentBoxItem = new ComboBoxItem();
                // Shows id and name separated by a space, e.g. Id 5 and name "Retail" gives "5
                // Retail".
                componentBoxItem.Content = customerGroup.Id + " " + customerGroup.Name;
                items.Add(componentBoxItem);
            }

            if (selectedIndex >= 0 && customerGroupBox.Items != null && selectedIndex < customerGroupBox.Items.Count)
            {
                customerGroupBox.SelectedIndex = selectedIndex;
            }
        }

        private void CustomerGroupComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CreateNewCustomerViewModel dataContext = this.DataContext as CreateNewCustomerViewModel;
            ComboBox box = sender as ComboBox;

            if (dataContext == null || box == null) return;
            
            // Items are added in CustomerGroups order, so the index matches that list; -1 is
            // passed on when nothing is selected.
            dataContext.SetCustomerGroup(box.SelectedIndex);

            // Hides the required-field hint and resets the border, removing the validation marking
            // once a group is chosen.
            TextBlock requireFieldText = ControlHelper.FindChildControl<TextBlock>(this, "CustomerGroupRequireField") as TextBlock;
            if (requireFieldText != null) requireFieldText.Visibility  = Visibility.Collapsed;
            box.BorderBrush = new SolidColorBrush(Colors.DimGray);
        }
        
        private void HandleEmailChanged(object sender, RoutedEventArgs e)
        {
            var textBox = sender as UWP.Controls.Text.ExtendedTextBox;
            if (textBox.EmailIsValid)
            {
                // Only a valid address adds the newsletter attribute; the view model is then asked
                // whether that attribute has to be removed again.
                this.ViewModel.AddNewsletterAttribute("01");
                this.ViewModel.CheckIfAttributeNewsletterHasToBeDeleted();
            }
            
        }

        private void AdditionalInfoHub_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The same rule as NotesHub_OnLoaded: with the add-to-tour control off, the section is
            // collapsed when it loads.
            if (this.ViewModel.ShowAddToTourControl == false)
            {
                HubSection hubSection = sender as HubSection;
                if (hubSection != null) hubSection.Visibility = Visibility.Collapsed;
            }
        }

        private void NotesHub_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel.ShowAddToTourControl == false)
            {
                HubSection hubSection = sender as HubSection;
                if (hubSection != null) hubSection.Visibility = Visibility.Collapsed;
            }
        }
    }
}
