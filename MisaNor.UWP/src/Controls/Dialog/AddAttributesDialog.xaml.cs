/*
 * Shows a popup where the user picks an editable customer attribute name and then one of that
 * name's descriptions, and adds the matching attribute to the view model. ShowAsync builds a map
 * from names to descriptions out of ViewModel.AttributeValues, fills the name combo box, sizes the
 * overlay to the window, opens the popup and returns a task that Close completes with false.
 * Choosing a name refills the value combo box with that name's descriptions, sorted by
 * AlphanumericComparator. The add button maps the chosen name back to a CustomerAttributeName and
 * the chosen description back to its stored value, then passes a new CustomerAttribute to
 * AddCustomerAttribute and closes. CurrentAttribute and CurrentAttributeValue on the view model
 * preselect an earlier choice once and are then cleared.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.ViewModels.Customers;
using Prinonor.Common.Debugging;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class AddAttributesDialog : UserControl
    {
        #region Fields

        /// <summary>
        /// Each ShowAsync call creates a new one; because TrySetResult fails on a task that is
        /// already complete, a second Close does not touch the popup again.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        #endregion

        #region Properties

        /// <summary>
        /// Null when DataContext is not a BaseUpdateCreateCustomerViewModel, so the methods below
        /// check it before use.
        /// </summary>
        private BaseUpdateCreateCustomerViewModel ViewModel => DataContext as BaseUpdateCreateCustomerViewModel;

        /// <summary>
        /// Maps each attribute name to its distinct descriptions; InitComboBox rebuilds it and
        /// InitAttributeValueComboBox reads it.
        /// </summary>
        private Dictionary<string, List<string>> _comboboxDictionary;

        /// <summary>
        /// Position in the name or value combo box to preselect, or -1 when nothing should be
        /// preselected.
        /// </summary>
        private int _indexSelectedAttribute;
        private int _indexSelectedValue;

        #endregion

        #region Constructor

        public AddAttributesDialog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Initializes the fields.
        /// </summary>
        public void InitFields()
        {
            // The rectangle covers the whole window, and the content panel takes half the window
            // width.
            Rect1.Height = Window.Current.Bounds.Height;
            Rect1.Width = Window.Current.Bounds.Width;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 2;
        }

        /// <summary>
        /// Initializes the attribute combobox.
        /// </summary>
        public void InitComboBox()
        {
            // Reset so that a selection index from an earlier showing is not applied again.
            _indexSelectedAttribute = -1;
            _comboboxDictionary = new Dictionary<string, List<string>>();
            // A missing view model or attribute list is only logged; the dialog still opens, with
            // an empty map and an empty combo box.
            if (ViewModel == null || ViewModel.AttributeValues == null)
            {
                Logger.Log("Kundenattribute konnten nicht geladen werden");
            }
            if (ViewModel != null && ViewModel.AttributeValues != null)
                foreach (var attribute in ViewModel.AttributeValues)
                {
                    // Attributes that are not editable never reach the map, so they cannot be
                    // picked or added.
                    if (!attribute.IsEditable)
                        continue;
                    // Repeated names share one list and repeated descriptions are dropped, e.g.
                    // Color/Red, Color/Blue and Color/Red again give Color → [Red, Blue].
                    if (_comboboxDictionary.ContainsKey(attribute.AttributeName.Name))
                    {
                        if (_comboboxDictionary.TryGetValue(attribute.AttributeName.Name, out List<string> tmpList))
                        {
                            if (!tmpList.Contains(attribute.Description))
                            {
                                tmpList.Add(attribute.Description);
                            }
                        }
                    }
                    else
                    {
                        var tmpList = new List<string> { attribute.Description };
                        _comboboxDictionary.Add(attribute.AttributeName.Name, tmpList);
                    }

                }
            // Cleared first so that showing the dialog again does not add the items a second time.
            ComboBoxAttribute.Items?.Clear();
            for (int i = 0; i < _comboboxDictionary.Count; i++)
            {
                var tmpKeyValuePair = _comboboxDictionary.ElementAt(i);
                // The view model's CurrentAttribute is cleared on a match, so the earlier choice
                // is preselected only once.
                if (ViewModel != null && ViewModel.CurrentAttribute != null && tmpKeyValuePair.Key.Equals(ViewModel.CurrentAttribute))
                {
                    ViewModel.CurrentAttribute = null;
                    _indexSelectedAttribute = i;
                }
                var comboboxItem = new ComboBoxItem();
                comboboxItem.Name = tmpKeyValuePair.Key;
                comboboxItem.Content = tmpKeyValuePair.Key;
                
                // wenn bereits eine Auswahl bei einer erneuten Anzeige vorhanden ist, soll diese wieder angezeigt werden
                   
                ComboBoxAttribute.Items?.Add(comboboxItem);
            }

            if (_indexSelectedAttribute != -1) ComboBoxAttribute.SelectedIndex = _indexSelectedAttribute;

        }

        /// <summary>
        /// Fills ComboBoxValue with the descriptions stored for the given name, which is the
        /// content of the selected name item; an unknown name leaves the box empty.
        /// </summary>
        private void InitAttributeValueComboBox(object attribute)
        {
            _indexSelectedValue = -1;
            if (ComboBoxValue.Items == null)
                return;
            ComboBoxValue.Items.Clear();
            var att = attribute as string;
            if (_comboboxDictionary.TryGetValue(att, out List<string> tmpList))
            {
                // The sort runs before indexes are taken, so _indexSelectedValue points at the
                // position actually shown.
                var temp = tmpList.OrderBy(s => s, new AlphanumericComparator()).ToList();
                for (int i = 0; i < temp.Count; i++)
                {
                    var tmpValue = temp[i];
                    // Same one-time preselection as for the name, this time using
                    // CurrentAttributeValue.
                    if (ViewModel?.CurrentAttributeValue != null && tmpValue.Equals(ViewModel.CurrentAttributeValue))
                    {
                        ViewModel.CurrentAttributeValue = null;
                        _indexSelectedValue = i;
                    }
                    var comboboxItem = new ComboBoxItem { Name = tmpValue, Content = tmpValue };
                    ComboBoxValue.Items.Add(comboboxItem);
                }
            }
            if (_indexSelectedValue != -1) ComboBoxValue.SelectedIndex = _indexSelectedValue;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the dialog async.
        /// </summary>
        public Task<bool> ShowAsync()
        {
            // The map must be built before any name is selected, because filling the value box
            // reads it.
            InitComboBox();
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void Close()
        {
            // Both cancel and a successful add end here, so the awaited task completes with false
            // either way.
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        /// <summary>
        /// The cancel button click event handler. Closes the dialog.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handles the add button click event. Adds the selected attribute to the customer or shows a message if a selection is missing.
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event args</param>
        private async void AddAtrributeButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // get attribute name from combobox
            var attributeName = "";
            var attributeValue = "";
            // The items were added as ComboBoxItem objects with no value path, so SelectedValue is
            // the item itself, and its Content holds the text.
            object o1 = ComboBoxAttribute.SelectedValue;
            var button = o1 as ComboBoxItem;
            if (button != null)
            {
                attributeName = button.Content as string;
            }
            // get attribute value from combobox
            object o2 = ComboBoxValue.SelectedValue;
            var button2 = o2 as ComboBoxItem;
            if (button2 != null)
            {
                attributeValue = button2.Content as string;
            }
            // validate combobox inputs
            if (attributeValue != null && (attributeName != null && (!attributeName.Equals("") && !attributeValue.Equals(""))))
            {
                // The first attribute carrying this name supplies the CustomerAttributeName and
                // its Id.
                var attributeNameForName=GetAttributeNameForName(attributeName);
                // Value gets the stored value that belongs to the chosen description, not the
                // description text.
                ViewModel.AddCustomerAttribute(new CustomerAttribute()
                {
                    AttributeName = attributeNameForName,
                    AttributeNameId = attributeNameForName.Id,
                    Value = GetValueForDescription(attributeValue)
                });
                Close();
            }
            // Show an error to the user.
            else
            {
                // When a selection is missing the popup stays open and the user only sees a
                // message.
                var dialog = new MessageDialog("Sie müssen für beide Felder einen Wert angeben", "Achtung");
                var cancelCommand = new UICommand("OK");
                dialog.Commands.Add(cancelCommand);

                await dialog.ShowAsync();
            }

        }

        /// <summary>
        /// When the selection becomes null, for example after the items are cleared, the value box
        /// keeps its current items.
        /// </summary>
        private void ComboBoxAttribute_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var selectedValue = (ComboBoxItem)comboBox.SelectedValue;
            if (selectedValue != null)
            {
                object selectedItem = selectedValue.Content;
                InitAttributeValueComboBox(selectedItem);
            }
        }

        /// <summary>
        /// loads the selected attributename
        /// </summary>
        /// <param name="attributeName">the attribute name selected</param>
        /// <returns>the attribute name</returns>
        private CustomerAttributeName GetAttributeNameForName(string attributeName)
        {
            if (ViewModel == null)
                return null;
            // This searches all attribute values, including those that are not editable, and an
            // unknown name yields null.
            foreach (var attribute in ViewModel.AttributeValues)
            {
                if (attribute.AttributeName.Name.Equals(attributeName))
                    return attribute.AttributeName;
            }
            return null;
        }

        /// <summary>
        /// gets the corresponding value for the given description
        /// </summary>
        /// <param name="description">description of the wished CustomerAttributeValue</param>
        /// <returns>the value for the description</returns>
        private string GetValueForDescription(string description)
        {
            if (ViewModel == null)
                return null;
            // The description is matched only within the name that is currently selected, so an
            // equal description under another name is not used; no match yields null.
            var selectedAttributeName = (ComboBoxAttribute.SelectedValue as ComboBoxItem)?.Content as string;
            return ViewModel.AttributeValues.Where(attribute => attribute.AttributeName.Name.Equals(selectedAttributeName) && attribute.Description.Equals(description)).Select(attribute => attribute.Value).FirstOrDefault();
        }
        #endregion
    }
}
