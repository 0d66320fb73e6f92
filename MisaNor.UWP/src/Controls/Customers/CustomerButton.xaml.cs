/*
 * A button whose flyout lets the user choose or deselect a customer, driven by dependency
 * properties. While CustomerChoosen is false, opening the flyout closes it again and opens the
 * customer selection dialog directly. The Hide flags and the presence of DeselectCustomerCommand
 * decide which flyout items show, both in their change callbacks and again in OnLoaded.
 * CustomerChoosenCommand is passed to the dialog; without it no dialog opens and only a warning is
 * logged.
 */
using System.Windows.Input;
using MisaNor.UWP.Controls.Dialog;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MisaNor.UWP.Controls.Customers
{
    public sealed partial class CustomerButton: UserControl
    {

        /// <summary>
        /// The field is named ItemsProperty, but the registered name is CustomerChoosen, and that
        /// is the name bindings use.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("CustomerChoosen", typeof(bool), typeof(CustomerButton), new PropertyMetadata(false));
        public bool CustomerChoosen
        {
            get => (bool)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public static readonly DependencyProperty HideChooseCustomerProperty = DependencyProperty.Register("HideChooseCustomer", typeof(bool), typeof(CustomerButton), new PropertyMetadata(false, PropertyChangedCallback));

        public bool HideChooseCustomer
        {
            get => (bool)GetValue(HideChooseCustomerProperty);
            set => SetValue(HideChooseCustomerProperty, value);
        }

        /// <summary>
        /// Hiding the choose item also hides the separator. The deselect item is left to
        /// HideDeselectChanged and OnLoaded.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs)
        {
            
            var customerButton = d as CustomerButton;
            var hide = (bool) eventArgs.NewValue;
            if (customerButton == null) return;
            customerButton.FlyoutSeparator.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
            customerButton.ChooseCustomerFlyoutItem.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        public static readonly DependencyProperty CustomerChoosenCommandProperty = DependencyProperty.Register("CustomerChoosenCommand", typeof(ICommand), typeof(CustomerButton), new PropertyMetadata(null, CustomerChoosenCommandChanged));
        public ICommand CustomerChoosenCommand
        {
            get => (ICommand) GetValue(CustomerChoosenCommandProperty);
            set => SetValue(CustomerChoosenCommandProperty, value);
        }

        private static void CustomerChoosenCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var customerButton = dependencyObject as CustomerButton;
            var ic = dependencyPropertyChangedEventArgs.NewValue as ICommand;
            if (customerButton == null || ic == null) return;
            customerButton.CustomerChoosenCommand = ic;
        }


        public static readonly DependencyProperty DeselectCustomerCommandProperty = DependencyProperty.Register("DeselectCustomerCommand", typeof(ICommand), typeof(CustomerButton), new PropertyMetadata(null, DeselectCustomerCommandChanged));
        public ICommand DeselectCustomerCommand
        {
            get => (ICommand) GetValue(DeselectCustomerCommandProperty);
            set => SetValue(DeselectCustomerCommandProperty, value);
        }

        private static void DeselectCustomerCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var customerButton = dependencyObject as CustomerButton;
            var ic = dependencyPropertyChangedEventArgs.NewValue as ICommand;
            if (customerButton == null || ic == null) return;
            customerButton.DeselectCustomerCommand = ic;
        }

        public static readonly DependencyProperty HideDeselectCustomerProperty = DependencyProperty.Register("HideDeselectCustomer", typeof(bool), typeof(CustomerButton), new PropertyMetadata(false, HideDeselectChanged));

        public bool HideDeselectCustomer
        {
            get => (bool)GetValue(HideDeselectCustomerProperty);
            set => SetValue(HideDeselectCustomerProperty, value);
        }
        /// <summary>
        /// Only this flag is consulted here. OnLoaded additionally requires the choose item to be
        /// shown and a deselect command to be set.
        /// </summary>
        private static void HideDeselectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            
            var customerButton = dependencyObject as CustomerButton;
            var hide = (bool) dependencyPropertyChangedEventArgs.NewValue; 
            if (customerButton == null) return;
            customerButton.DeselectCustomerFlyoutItem.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        public CustomerButton()
        {
            InitializeComponent();
           
            // The deselect item starts collapsed while no command is set; OnLoaded recomputes its
            // visibility.
            if(DeselectCustomerCommand == null)DeselectCustomerFlyoutItem.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// With no customer chosen, the flyout is closed at once and the selection dialog opens
        /// instead, so the first tap goes straight to choosing.
        /// </summary>
        private void Flyout_OnOpen(object sender, object e)
        {
            if (!CustomerChoosen && Button != null && Button.Flyout != null)
            {
                Button.Flyout.Hide();
                ShowCustomerDialog();
            }
        }

        /// <summary>
        /// Recomputes all three items because change callbacks never run for flags left at their
        /// defaults. For example, HideChooseCustomer true also hides the deselect item, even with
        /// HideDeselectCustomer false and a command set.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
         
            FlyoutSeparator.Visibility = HideChooseCustomer ? Visibility.Collapsed : Visibility.Visible;            
            ChooseCustomerFlyoutItem.Visibility = HideChooseCustomer ? Visibility.Collapsed : Visibility.Visible;
            DeselectCustomerFlyoutItem.Visibility = !HideDeselectCustomer && !HideChooseCustomer && DeselectCustomerCommand != null ? Visibility.Visible : Visibility.Collapsed;
            
        }

        private void ChooseCustomerFlyoutItem_OnClick(object sender, RoutedEventArgs e)
        {
            ShowCustomerDialog();
        }

        private void DeselectCustomerFlyoutItem_OnClick(object sender, RoutedEventArgs e)
        {
            // The command receives a null parameter.
            DeselectCustomerCommand?.Execute(null);
        }

        /// <summary>
        /// ShowAsync is not awaited, so this method returns while the dialog is still open.
        /// </summary>
        public void ShowCustomerDialog()
        {
            if (CustomerChoosenCommand == null)
            {
                Logger.Log("CustomerChoosenCommand="+CustomerChoosenCommand,Severity.Warning);
            }
            else
            {
                var customerDialog = new ChooseCustomerDialog(CustomerChoosenCommand);
                customerDialog.ShowAsync();
            }
        }
    }
}
