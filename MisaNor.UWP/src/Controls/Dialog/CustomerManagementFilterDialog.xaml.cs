/*
 * A popup dialog where the user picks customer filter criteria from checkbox sections and four
 * combo boxes, turns the picks into filter objects and passes them to the view model in
 * DataContext. ShowAsync sizes and opens the popup and returns a task. Close completes that task
 * with false and hides the popup, so ShowAsync must run before Close. Each combo box fills itself
 * in its Loaded handler and preselects the entry matching a filter of the same type in _filters.
 * Checkbox state lives in the view model's wrappers, so the section cancel handlers clear
 * IsChecked there, while combo cancel handlers set the selection index to -1.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Filter;
using MisaNor.Core.Filter.CustomerManagement;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Users;
using MisaNor.Core.ViewModels.Customers;
using MisaNor.Core.Wrapper.Customers;
using Prinonor.Common.Debugging;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Dialog
{
    public sealed partial class CustomerManagementFilterDialog
    {
        /// <summary>
        /// This label is always appended as the last group entry, and Filter turns it into a
        /// CustomerGroupFilter with an empty string rather than the label text.
        /// </summary>
        private const string noAllocation = "ohne Zuordnung";

        /// <summary>
        /// Replaced on every ShowAsync. Close hides the popup only when TrySetResult succeeds, so a
        /// second Close on the same task does nothing.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Read by the combo Init methods to preselect earlier choices, and replaced by a fresh
        /// list on each Filter run.
        /// </summary>
        private List<BaseFilter<CustomerManagementWrapper>> _filters;

        public CustomerManagementFilterDialog()
        {
            _filters = new List<BaseFilter<CustomerManagementWrapper>>();
            InitializeComponent();
        }

        /// <summary>
        /// The list is kept as the given reference. Filter later assigns a new list to the field,
        /// so it never adds to the caller's list.
        /// </summary>
        public CustomerManagementFilterDialog(List<BaseFilter<CustomerManagementWrapper>> filters)
        {
            _filters = filters;
            InitializeComponent();
        }

        /// <summary>
        /// Stretches the popup and wrapper to the full window and gives the content panel two
        /// thirds of the width and the height minus 150; a 1200 by 900 window gives an 800 by 750
        /// panel.
        /// </summary>
        public void InitFields()
        {
            double height = Window.Current.Bounds.Height;
            double width = Window.Current.Bounds.Width;
            Main.Width = width;
            Main.Height = height;
            this.Wrapper.Width = width;
            this.Wrapper.Height = height;
            ContentStackPanel.Height = height - 150d;
            ContentStackPanel.Width = Window.Current.Bounds.Width / 1.5;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Filter_OnClick(object sender, RoutedEventArgs e)
        {
            Filter();
        }

        /// <summary>
        /// With no CustomerManagementViewModel in DataContext it only logs a warning and returns,
        /// leaving the dialog open.
        /// </summary>
        private void Filter()
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null)
            {
                Logger.Log("DataContext is not CustomerManagementViewModel", Severity.Warning);
                return;
            }

            // Starting from an empty list means earlier picks do not pile up, and any section with
            // nothing checked adds no filter at all.
            _filters = new List<BaseFilter<CustomerManagementWrapper>>();

            // Each checked value adds its own filter, so two checked statuses give two
            // CustomerStatusFilter entries in the list.
            foreach (CustomerAttributeWrapper status in viewModel.CustomerStatusValues)
            {
                if (status.IsChecked)
                {
                    _filters.Add(new CustomerStatusFilter(status.CustomerAttributeValue));
                }
            }

            foreach (CustomerAttributeWrapper newsletter in viewModel.CustomerNewsletterValues)
            {
                if (newsletter.IsChecked)
                {
                    _filters.Add(new CustomerNewsletterFilter(newsletter.CustomerAttributeValue));
                }
            }

            foreach (CustomerAttributeWrapper myServiceNote in viewModel.CustomerMyServiceNoteValues)
            {
                if (myServiceNote.IsChecked)
                {
                    _filters.Add(new CustomerMyServiceNoteFilter(myServiceNote.CustomerAttributeValue));
                }
            }

            foreach (CustomerAttributeWrapper myServiceWm in viewModel.CustomerMyServiceWmValues)
            {
                if (myServiceWm.IsChecked)
                {
                    _filters.Add(new CustomerMyServiceWmFilter(myServiceWm.CustomerAttributeValue));
                }
            }

            foreach (CustomerAttributeWrapper myService in viewModel.CustomerMyServiceValues)
            {
                if (myService.IsChecked)
                {
                    _filters.Add(new CustomerMyServiceFilter(myService.CustomerAttributeValue));
                }
            }

            foreach (CustomerAttributeWrapper bonusGroup in viewModel.CustomerBonusGroupValues)
            {
                if (bonusGroup.IsChecked)
                {
                    _filters.Add(new CustomerBonusGroupFilter(bonusGroup.CustomerAttributeValue));
                }
            }

            // A combo with SelectedIndex -1 has no selected item and adds nothing; a selected item
            // whose content is not a string adds a filter built with an empty string.
            if (ComboBoxB2b.SelectedItem != null && ComboBoxB2b.SelectedItem is ComboBoxItem b2bItem)
            {
                var b2b = b2bItem.Content as string;
                _filters.Add(b2b != null ? new CustomerB2bFilter(b2b) : new CustomerB2bFilter(""));
            }

            if (ComboBoxFashion.SelectedItem != null && ComboBoxFashion.SelectedItem is ComboBoxItem fashionItem)
            {
                var fashion = fashionItem.Content as string;
                _filters.Add(fashion != null ? new CustomerFashionFilter(fashion) : new CustomerFashionFilter(""));
            }

            if (ComboBoxDistrict.SelectedItem != null && ComboBoxDistrict.SelectedItem is ComboBoxItem districtItem)
            {
                var district = districtItem.Content as string;
                _filters.Add(district != null ? new CustomerDistrictFilter(district) : new CustomerDistrictFilter(""));
            }

            if (ComboBoxGroup.SelectedItem != null && ComboBoxGroup.SelectedItem is ComboBoxItem groupItem)
            {
                // Unlike the other combos, non-string content adds no group filter here, and only
                // the noAllocation label is mapped to the empty string.
                if (groupItem.Content is string group)
                {
                    _filters.Add(group.Equals(noAllocation) ? new CustomerGroupFilter("") : new CustomerGroupFilter(group));
                }
            }

            // The filters are applied before Close, and the task from ShowAsync still completes
            // with false.
            viewModel.ApplyFilter(_filters);
            Close();
        }

        /// <summary>
        /// Only clears the checkboxes of this section; nothing is applied until Filter runs.
        /// </summary>
        private void CustomerStatus_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerStatusValues)
            {
                attribute.IsChecked = false;
            }
        }

        private void MyService_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerMyServiceValues)
            {
                attribute.IsChecked = false;
            }
        }

        private void MyServiceWm_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerMyServiceWmValues)
            {
                attribute.IsChecked = false;
            }
        }

        private void MyServiceNote_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerMyServiceNoteValues)
            {
                attribute.IsChecked = false;
            }
        }

        private void Newsletter_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerNewsletterValues)
            {
                attribute.IsChecked = false;
            }
        }

        private void BonusGroup_Cancel(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel == null) return;
            foreach (CustomerAttributeWrapper attribute in viewModel.CustomerBonusGroupValues)
            {
                attribute.IsChecked = false;
            }
        }

        /// <summary>
        /// Completes the pending task with false; after a Filter click the caller sees the same
        /// false result as after Cancel.
        /// </summary>
        public void Close()
        {
            if (_taskCompletionSource.TrySetResult(false))
            {
                Main.IsOpen = false;
            }
        }

        /// <summary>
        /// InitFields runs first so the popup uses the current window bounds, and a new completion
        /// source is made for each call.
        /// </summary>
        public Task<bool> ShowAsync()
        {
            InitFields();
            Main.IsOpen = true;
            _taskCompletionSource = new TaskCompletionSource<bool>();
            return _taskCompletionSource.Task;
        }

        /// <summary>
        /// Without a view model, or when ShowDistrict is false, both the combo and its grid are
        /// collapsed and no items are added.
        /// </summary>
        private void ComboBoxDistrict_OnLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (viewModel != null && viewModel.ShowDistrict)
            {
                InitComboBoxDistrict();
            }
            else
            {
                ComboBoxDistrict.Visibility = Visibility.Collapsed;
                GridDistrict.Visibility = Visibility.Collapsed;
            }
        }

        private void InitComboBoxDistrict()
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (ComboBoxDistrict == null) return;
            if (viewModel == null) return;

            foreach (District district in viewModel.Districts)
            {
                // Skips null districts and districts without an Id, since the Id is the item text
                // that Filter passes on and SetComboBoxIndex matches.
                if (district != null && ComboBoxDistrict.Items != null && district.Id != null)
                {
                    ComboBoxDistrict.Items.Add(new ComboBoxItem { Content = district.Id });
                }
            }

            // Restores the district chosen in an earlier filter run. The parameterless
            // constructor starts _filters as an empty list, so nothing is restored then.
            var filter = _filters.FirstOrDefault(item => item.GetType() == typeof(CustomerDistrictFilter));
            if (filter != null)
            {
                SetComboBoxIndex(filter);
            }
        }

        /// <summary>
        /// Clearing the selection makes Filter add no district filter.
        /// </summary>
        private void CustomerDistrict_Cancel(object sender, RoutedEventArgs e)
        {
            ComboBoxDistrict.SelectedIndex = -1;
        }

        private void CustomerGroup_Cancel(object sender, RoutedEventArgs e)
        {
            ComboBoxGroup.SelectedIndex = -1;
        }

        private void ComboBoxGroup_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitComboBoxGroup();
        }

        private void InitComboBoxGroup()
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (ComboBoxGroup == null) return;
            if (viewModel == null) return;

            // Only groups with a non-null Name get an item; their Name is the text later passed to
            // CustomerGroupFilter.
            foreach (CustomerGroup group in viewModel.CustomerGroupValues)
            {
                if (ComboBoxGroup.Items != null && group.Name != null)
                {
                    ComboBoxGroup.Items.Add(new ComboBoxItem { Content = group.Name });
                }
            }

            // Added after the named groups, so the noAllocation entry is always last.
            if (ComboBoxGroup.Items != null)
            {
                ComboBoxGroup.Items.Add(new ComboBoxItem { Content = noAllocation });
            }

            var filter = _filters.FirstOrDefault(item => item.GetType() == typeof(CustomerGroupFilter));
            if (filter != null)
            {
                SetComboBoxIndex(filter);
            }
        }

        private void CustomerB2b_Cancel(object sender, RoutedEventArgs e)
        {
            ComboBoxB2b.SelectedIndex = -1;
        }

        private void ComboBoxB2b_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitComboBoxB2b();
        }

        private void InitComboBoxB2b()
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (ComboBoxB2b == null) return;
            if (viewModel == null) return;

            // This is the view model's own list, not a copy.
            List<CustomerAttributeWrapper> b2bValues = viewModel.CustomerB2bValues;
            // List.Reverse reorders in place, so the combo shows the values in reverse of their
            // incoming order and the view model's list keeps that reversed order.
            b2bValues.Reverse();

            foreach (CustomerAttributeWrapper b2b in b2bValues)
            {
                // The Description becomes the item text; Filter passes it to CustomerB2bFilter,
                // and SetComboBoxIndex compares B2bId against it.
                if (ComboBoxB2b.Items != null && b2b.CustomerAttributeValue.Description != null)
                {
                    ComboBoxB2b.Items.Add(new ComboBoxItem { Content = b2b.CustomerAttributeValue.Description });
                }
            }

            var filter = _filters.FirstOrDefault(item => item.GetType() == typeof(CustomerB2bFilter));
            if (filter != null)
            {
                SetComboBoxIndex(filter);
            }
        }

        private void ComboBoxFashion_Cancel(object sender, RoutedEventArgs e)
        {
            ComboBoxFashion.SelectedIndex = -1;
        }

        private void ComboBoxFashion_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitComboBoxFashion();
        }

        private void InitComboBoxFashion()
        {
            var viewModel = DataContext as CustomerManagementViewModel;
            if (ComboBoxFashion == null) return;
            if (viewModel == null) return;

            List<CustomerAttributeWrapper> fashionValues = viewModel.CustomerFashionValues;

            // Unlike the B2B list, fashion values are shown in the view model's order; entries
            // with a null Description are skipped.
            foreach (CustomerAttributeWrapper fashion in fashionValues)
            {
                if (ComboBoxFashion.Items != null && fashion.CustomerAttributeValue.Description != null)
                {
                    ComboBoxFashion.Items.Add(new ComboBoxItem { Content = fashion.CustomerAttributeValue.Description });
                }
            }

            var filter = _filters.FirstOrDefault(item => item.GetType() == typeof(CustomerFashionFilter));
            if (filter != null)
            {
                SetComboBoxIndex(filter);
            }
        }

        /// <summary>
        /// The filter is cast to each of the four combo filter types, so only the branch for its
        /// actual type runs and touches one combo box. The first item whose text equals the stored
        /// value is selected; with no match the selection stays as it was. With group items A, B
        /// and noAllocation and a GroupName of B, index 1 is selected.
        /// </summary>
        private void SetComboBoxIndex(BaseFilter<CustomerManagementWrapper> filter)
        {
            var groupFilter = filter as CustomerGroupFilter;
            var b2BFilter = filter as CustomerB2bFilter;
            var districtFilter = filter as CustomerDistrictFilter;
            var fashionFilter = filter as CustomerFashionFilter;

            if (groupFilter != null)
            {
                // ToList turns the item collection into a List so FindIndex can return a position
                // usable as SelectedIndex.
                int index = ComboBoxGroup.Items.ToList().FindIndex(item =>
                    item is ComboBoxItem comboBoxItem && comboBoxItem.Content != null && comboBoxItem.Content.Equals(groupFilter.GroupName));
                if (index >= 0) ComboBoxGroup.SelectedIndex = index;
            }

            if (b2BFilter != null)
            {
                int index = ComboBoxB2b.Items.ToList().FindIndex(item =>
                    item is ComboBoxItem comboBoxItem && comboBoxItem.Content != null && comboBoxItem.Content.Equals(b2BFilter.B2bId));
                if (index >= 0) ComboBoxB2b.SelectedIndex = index;
            }

            if (districtFilter != null)
            {
                int index = ComboBoxDistrict.Items.ToList().FindIndex(item =>
                    item is ComboBoxItem comboBoxItem && comboBoxItem.Content != null && comboBoxItem.Content.Equals(districtFilter.DistrictId));
                if (index >= 0) ComboBoxDistrict.SelectedIndex = index;
            }

            if (fashionFilter != null)
            {
                int index = ComboBoxFashion.Items.ToList().FindIndex(item =>
                    item is ComboBoxItem comboBoxItem && comboBoxItem.Content != null && comboBoxItem.Content.Equals(fashionFilter.FashionId));
                if (index >= 0) ComboBoxFashion.SelectedIndex = index;
            }
        }
    }
}
