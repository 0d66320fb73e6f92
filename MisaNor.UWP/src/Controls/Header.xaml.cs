/*
 * Header is a UWP user control whose bindable properties drive a page header: the back button, the
 * title, a tab list of material sections, a search box, a customer button, status markers and
 * sign, save and close buttons. Each property has a static change callback that checks the sender
 * is a Header and writes the new value into named child elements from the XAML half of this
 * partial class. Data flows one way, from property to element, with one exception: a tab picked in
 * MaterialSection is written back into SelectedSection. Several properties share one element's
 * visibility: SearchFilterCommand and SearchString share the search box, CustomerChoosenCommand
 * and HideCustomerButton share the customer button, and ShowMaterialSections, MaterialSections and
 * SetSmallSize share the tab list. For those elements, whichever callback runs last decides what
 * shows. Button clicks are passed on as events or as a command, and VmOnPropertyChanged turns a
 * view model's last sync state into a warning text.
 */
using System.Windows.Input;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.ViewModels.Navigation;
using MisaNor.Core.Wrapper.Materials;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Controls
{
    public sealed partial class Header
    {
        /// <summary>
        /// The default is true, and callbacks run only when the value changes. A header that never
        /// sets this property therefore keeps the back button exactly as the XAML declares it.
        /// </summary>
        public static readonly DependencyProperty ShowBackButtonProperty = DependencyProperty.Register(
            nameof(ShowBackButton), typeof(bool), typeof(Header), new PropertyMetadata(true, ShowBackButtonChanged));
        public bool ShowBackButton
        {
            get => (bool) GetValue(ShowBackButtonProperty);
            set => SetValue(ShowBackButtonProperty, value);
        }

        /// <summary>
        /// IsEnabled and Visibility are switched together, so a hidden back button is also disabled
        /// and a shown one is enabled again.
        /// </summary>
        private static void ShowBackButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var showBack = (bool) e.NewValue;
            header.BackButton.IsEnabled = showBack;
            header.BackButton.Visibility = showBack ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The default is a fully opaque black brush, ARGB 255,0,0,0. This one brush object is the
        /// default value for every Header instance.
        /// </summary>
        public static readonly DependencyProperty BackButtonColorProperty = DependencyProperty.Register(
            nameof(BackButtonColor), typeof(SolidColorBrush), typeof(Header),
            new PropertyMetadata(new SolidColorBrush(Windows.UI.Color.FromArgb(255, 0, 0, 0)), BackButtonColorChanged));
        public SolidColorBrush BackButtonColor
        {
            get => (SolidColorBrush) GetValue(BackButtonColorProperty);
            set => SetValue(BackButtonColorProperty, value);
        }

        /// <summary>
        /// One brush colors both the back button and the title so they always match. A null or a
        /// non-solid brush is ignored, and both keep their previous color.
        /// </summary>
        private static void BackButtonColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            if (!(e.NewValue is SolidColorBrush brush)) return;
            header.BackButton.ButtonColor = brush;
            header.PageTitle.Foreground = brush;
        }

        public static readonly DependencyProperty ShowMaterialSectionsProperty = DependencyProperty.Register(
            nameof(ShowMaterialSections), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowMaterialSectionsChanged));
        public bool ShowMaterialSections
        {
            get => (bool) GetValue(ShowMaterialSectionsProperty);
            set => SetValue(ShowMaterialSectionsProperty, value);
        }

        private static void ShowMaterialSectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var show = (bool) e.NewValue;
            // When true, shows the section area and its progress ring and hides the title. These are later
            // replaced by the tab list when MaterialSections is set.
            header.MaterialSection.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // Setting this to false collapses the section area and the progress ring and shows the
            // title again, even if a section list has already been loaded.
            header.SectionProgress.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            header.PageTitle.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The callback fires only when a different list instance is assigned. Adding items to the
        /// list already assigned does not run it again and does not reassign ItemsSource.
        /// </summary>
        public static readonly DependencyProperty MaterialSectionsProperty = DependencyProperty.Register(
            nameof(MaterialSections), typeof(System.Collections.Generic.List<MaterialSectionWrapper>), typeof(Header), new PropertyMetadata(null, MaterialSectionsChanged));
        public System.Collections.Generic.List<MaterialSectionWrapper> MaterialSections
        {
            get => (System.Collections.Generic.List<MaterialSectionWrapper>) GetValue(MaterialSectionsProperty);
            set => SetValue(MaterialSectionsProperty, value);
        }

        private static void MaterialSectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            // Assigning null returns here, so the previous list, tab visibility and title state
            // all stay as they were.
            if (!(e.NewValue is System.Collections.Generic.List<MaterialSectionWrapper> list)) return;
            // Receiving a list ends the loading state: the tabs are shown and the progress ring
            // and title are hidden, whatever ShowMaterialSections currently says.
            header.MaterialSection.Visibility = Visibility.Visible;
            header.SectionProgress.Visibility = Visibility.Collapsed;
            header.PageTitle.Visibility = Visibility.Collapsed;
            header.MaterialSection.ItemsSource = list;
        }

        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register(
            nameof(SelectedSection), typeof(MaterialSectionWrapper), typeof(Header), new PropertyMetadata(null, SelectedSectionChanged));

        public MaterialSectionWrapper SelectedSection
        {
            get => (MaterialSectionWrapper) GetValue(SelectedSectionProperty);
            set => SetValue(SelectedSectionProperty, value);
        }

        /// <summary>
        /// A null value clears the tab selection. Setting SelectedItem raises SelectionChanged, and
        /// MaterialSection_OnSelectionChanged then finds the values already equal and stops, so the
        /// two never call each other in a loop.
        /// </summary>
        private static void SelectedSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var section = e.NewValue as MaterialSectionWrapper;
            header.MaterialSection.SelectedItem = section;
        }

        /// <summary>
        /// This is the width in pixels that SetSmallSize applies; the default is 400.
        /// </summary>
        public static readonly DependencyProperty SmallWithSizeProperty = DependencyProperty.Register(
            nameof(SmallWithSize), typeof(int), typeof(Header), new PropertyMetadata(400, SmallWithSizeChanged));
        public int SmallWithSize
        {
            get => (int) GetValue(SmallWithSizeProperty);
            set => SetValue(SmallWithSizeProperty, value);
        }

        public static readonly DependencyProperty SmallWidthProperty = DependencyProperty.Register(
            nameof(SmallWidth), typeof(bool), typeof(Header), new PropertyMetadata(false, SmallWidthChanged));

        /// <summary>
        /// Any change to the width applies the compact layout at once, even while SmallWidth is
        /// still false.
        /// </summary>
        private static void SmallWithSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var smallWidth = (int) e.NewValue;
            header.SetSmallSize(smallWidth);
        }

        public bool SmallWidth
        {
            get => (bool) GetValue(SmallWidthProperty);
            set => SetValue(SmallWidthProperty, value);
        }

        /// <summary>
        /// The new bool is never read. Any change of SmallWidth, including the first change from
        /// the default false to true, applies the compact layout with the current SmallWithSize.
        /// </summary>
        private static void SmallWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            header.SetSmallSize(header.SmallWithSize);
        }

        /// <summary>
        /// Compacts the whole header to a fixed width. With the default 400, Main and Content
        /// become 400 wide, the title 280 (400 − 120), and the button column 100. The title font
        /// shrinks to 26 and may wrap to three lines. The district fields, the deselect button, the
        /// tab list and the right-hand column are collapsed, and the name texts shrink to font size
        /// 15 with tighter margins.
        /// </summary>
        private void SetSmallSize(int value)
        {
            Main.Width = value;
            Content.Width = value;
            PageTitle.Width = value - 120;
            PageTitle.TextWrapping = TextWrapping.WrapWholeWords;
            PageTitle.MaxLines = 3;
            PageTitle.FontSize = 26;
            ButtonColumn.Width = new GridLength(100);
            DeselectBtn.Visibility = Visibility.Collapsed;
            DistrictId.Visibility = Visibility.Collapsed;
            DistrictLabel.Visibility = Visibility.Collapsed;
            // This hides the tab list only until the next MaterialSections or ShowMaterialSections
            // callback, because both of those set it visible again.
            MaterialSection.Visibility = Visibility.Collapsed;
            RightContent.Visibility = Visibility.Collapsed;
            // Besides collapsing RightContent, its column is set to width 0 so it takes no space
            // in the grid.
            RightContentColumn.Width = new GridLength(0);
            NameLabel.FontSize = 15;
            Name.FontSize = 15;
            NameLabel.Margin = new Thickness(10, 00, 5, 0);
            Name.Margin = new Thickness(5, 00, 10, 0);
            BackButton.Margin = new Thickness(20, 0, 20, 0);
        }

        /// <summary>
        /// The default is true. The value is forwarded unchanged to the search box's BoxEnabled.
        /// </summary>
        public static readonly DependencyProperty SearchEnabledProperty = DependencyProperty.Register(
            nameof(SearchEnabled), typeof(bool), typeof(Header), new PropertyMetadata(true, SearchEnabledChanged));
        public bool SearchEnabled
        {
            get => (bool) GetValue(SearchEnabledProperty);
            set => SetValue(SearchEnabledProperty, value);
        }

        private static void SearchEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var searchEnabled = (bool) e.NewValue;
            header.HeaderSearchBox.BoxEnabled = searchEnabled;
        }

        public static readonly DependencyProperty SearchFilterCommandProperty = DependencyProperty.Register(
            nameof(SearchFilterCommand), typeof(ICommand), typeof(Header), new PropertyMetadata(null, SearchFilterCommandChanged));
        public ICommand SearchFilterCommand
        {
            get => (ICommand) GetValue(SearchFilterCommandProperty);
            set => SetValue(SearchFilterCommandProperty, value);
        }

        /// <summary>
        /// A command shows the search box and null hides it. SearchStringChanged writes the same
        /// Visibility, so the later of the two wins: for example, a command is set and SearchString
        /// is then changed to null, and the box is hidden although the command is still there.
        /// </summary>
        private static void SearchFilterCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var command = e.NewValue as ICommand;
            header.HeaderSearchBox.Visibility = command != null ? Visibility.Visible : Visibility.Collapsed;
            header.HeaderSearchBox.FilterCommand = command;
        }

        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(
            nameof(SearchString), typeof(string), typeof(Header), new PropertyMetadata(null, SearchStringChanged));

        public string SearchString
        {
            get => (string) GetValue(SearchStringProperty);
            set => SetValue(SearchStringProperty, value);
        }

        /// <summary>
        /// Any non-null string shows the search box and null hides it, as well as passing the text
        /// into the box.
        /// </summary>
        private static void SearchStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var searchString = e.NewValue as string;
            header.HeaderSearchBox.Visibility = searchString != null ? Visibility.Visible : Visibility.Collapsed;
            header.HeaderSearchBox.SearchString = searchString;
        }

        public static readonly DependencyProperty CustomerChoosenProperty = DependencyProperty.Register(
            nameof(CustomerChoosen), typeof(bool), typeof(Header), new PropertyMetadata(false, CustomerChoosenChanged));
        public bool CustomerChoosen
        {
            get => (bool) GetValue(CustomerChoosenProperty);
            set => SetValue(CustomerChoosenProperty, value);
        }

        /// <summary>
        /// This only forwards the flag; the customer button itself decides what a chosen customer
        /// looks like.
        /// </summary>
        private static void CustomerChoosenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            header.CustomerButton.CustomerChoosen = (bool) e.NewValue;
        }

        public static readonly DependencyProperty HideChooseCustomerProperty = DependencyProperty.Register(
            nameof(HideChooseCustomer), typeof(bool), typeof(Header), new PropertyMetadata(false, HideChooseCustomerChanged));
        public bool HideChooseCustomer
        {
            get => (bool) GetValue(HideChooseCustomerProperty);
            set => SetValue(HideChooseCustomerProperty, value);
        }

        private static void HideChooseCustomerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            header.CustomerButton.HideChooseCustomer = (bool) e.NewValue;
        }

        public static readonly DependencyProperty CustomerChoosenCommandProperty = DependencyProperty.Register(
            nameof(CustomerChoosenCommand), typeof(ICommand), typeof(Header), new PropertyMetadata(null, CustomerChoosenCommandChanged));
        public ICommand CustomerChoosenCommand
        {
            get => (ICommand) GetValue(CustomerChoosenCommandProperty);
            set => SetValue(CustomerChoosenCommandProperty, value);
        }

        /// <summary>
        /// Cases: a command with HideCustomerButton false shows the button, a command with
        /// HideCustomerButton true hides it, and null hides it either way. The command is assigned
        /// to the button in every case.
        /// </summary>
        private static void CustomerChoosenCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var command = e.NewValue as ICommand;
            header.CustomerButton.Visibility = command != null ? Visibility.Visible : Visibility.Collapsed;
            // HideCustomerButton is checked here because its own callback fires only when it
            // changes. If it was set to true before the command arrived, this check keeps the
            // button hidden.
            if (command != null && header.HideCustomerButton)
            {
                header.CustomerButton.Visibility = Visibility.Collapsed;
            }
            header.CustomerButton.CustomerChoosenCommand = command;
        }

        public static readonly DependencyProperty DeselectCustomerCommandProperty = DependencyProperty.Register(
            nameof(DeselectCustomerCommand), typeof(ICommand), typeof(Header), new PropertyMetadata(null, DeselectCustomerCommandChanged));
        public ICommand DeselectCustomerCommand
        {
            get => (ICommand) GetValue(DeselectCustomerCommandProperty);
            set => SetValue(DeselectCustomerCommandProperty, value);
        }

        private static void DeselectCustomerCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            // A value that is not an ICommand reaches the button as null.
            header.CustomerButton.DeselectCustomerCommand = e.NewValue as ICommand;
        }

        /// <summary>
        /// The default true means the deselect option is offered. Since callbacks run only on
        /// change, the default never reaches CustomerButton, and the button's own default stays in
        /// effect.
        /// </summary>
        public static readonly DependencyProperty CustomerDeselectableProperty = DependencyProperty.Register(
            nameof(CustomerDeselectable), typeof(bool), typeof(Header), new PropertyMetadata(true, CustomerDeselectablePropertyChanged));
        public bool CustomerDeselectable
        {
            get => (bool) GetValue(CustomerDeselectableProperty);
            set => SetValue(CustomerDeselectableProperty, value);
        }

        private static void CustomerDeselectablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            // The value is inverted because the customer button takes a hide flag, not a show
            // flag.
            header.CustomerButton.HideDeselectCustomer = !(bool)e.NewValue;
        }

        public static readonly DependencyProperty ShowDeleteStatusProperty = DependencyProperty.Register(
            nameof(ShowDeleteStatus), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowDeleteStatusChanged));
        public bool ShowDeleteStatus
        {
            get => (bool) GetValue(ShowDeleteStatusProperty);
            set => SetValue(ShowDeleteStatusProperty, value);
        }

        /// <summary>
        /// Delegates to SetDeleteStatus, which only toggles the DeleteStatus marker's visibility.
        /// </summary>
        private static void ShowDeleteStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            header.SetDeleteStatus((bool)e.NewValue);
        }

        public static readonly DependencyProperty ShowPendingStatusProperty = DependencyProperty.Register(
            nameof(ShowPendingStatus), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowPendingStatusChanged));
        public bool ShowPendingStatus
        {
            get => (bool) GetValue(ShowPendingStatusProperty);
            set => SetValue(ShowPendingStatusProperty, value);
        }

        /// <summary>
        /// Delegates to SetPendingStatus, which only toggles the PendingStatus marker's visibility.
        /// </summary>
        private static void ShowPendingStatusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            header.SetPendingStatus((bool)e.NewValue);
        }

        /// <summary>
        /// There is no change callback. The command is read only when the recant button is clicked.
        /// </summary>
        public static readonly DependencyProperty RecantStatusCommandProperty = DependencyProperty.Register(
            nameof(RecantStatusCommand), typeof(ICommand), typeof(Header), new PropertyMetadata(null));
        public ICommand RecantStatusCommand
        {
            get => (ICommand) GetValue(RecantStatusCommandProperty);
            set => SetValue(RecantStatusCommandProperty, value);
        }

        public static readonly DependencyProperty HideCustomerButtonProperty = DependencyProperty.Register(
            nameof(HideCustomerButton), typeof(bool), typeof(Header), new PropertyMetadata(false, HideCustomerButtonChanged));
        public bool HideCustomerButton
        {
            get => (bool) GetValue(HideCustomerButtonProperty);
            set => SetValue(HideCustomerButtonProperty, value);
        }

        /// <summary>
        /// Setting this back to false shows the customer button even when no CustomerChoosenCommand
        /// has been set, since only CustomerChoosenCommandChanged looks at the command.
        /// </summary>
        private static void HideCustomerButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var hide = (bool) e.NewValue;
            header.CustomerButton.Visibility = hide ? Visibility.Collapsed : Visibility.Visible;
        }

        public static readonly DependencyProperty ShowSignButtonProperty = DependencyProperty.Register(
            nameof(ShowSignButton), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowSignFieldChanged));
        public bool ShowSignButton
        {
            get => (bool) GetValue(ShowSignButtonProperty);
            set => SetValue(ShowSignButtonProperty, value);
        }

        private static void ShowSignFieldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var show = (bool) e.NewValue;
            header.SignButton.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty ShowSaveButtonProperty = DependencyProperty.Register(
            nameof(ShowSaveButton), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowSaveButtonChanged));
        public bool ShowSaveButton
        {
            get => (bool) GetValue(ShowSaveButtonProperty);
            set => SetValue(ShowSaveButtonProperty, value);
        }

        private static void ShowSaveButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var show = (bool) e.NewValue;
            header.SaveButton.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(Header), new PropertyMetadata(false, ShowCloseButtonChanged));
        public bool ShowCloseButton
        {
            get => (bool) GetValue(ShowCloseButtonProperty);
            set => SetValue(ShowCloseButtonProperty, value);
        }

        private static void ShowCloseButtonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var show = (bool) e.NewValue;
            header.CloseButton.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The default is true, so the top line keeps its XAML visibility until this is set to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShowLineProperty = DependencyProperty.Register(
            nameof(ShowLine), typeof(bool), typeof(Header), new PropertyMetadata(true, ShowLineChanged));
        public bool ShowLine
        {
            get => (bool) GetValue(ShowLineProperty);
            set => SetValue(ShowLineProperty, value);
        }

        private static void ShowLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is Header header)) return;
            var show = (bool) e.NewValue;
            header.TopLine.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// SignButtonClicked uses RoutedEventHandler, while the save and close events use the plain
        /// EventHandler.
        /// </summary>
        public event RoutedEventHandler SignButtonClicked;
        public event System.EventHandler SaveButtonClicked;
        public event System.EventHandler CloseButtonClicked;

        private void SetDeleteStatus(bool value)
        {
            DeleteStatus.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetPendingStatus(bool value)
        {
            PendingStatus.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public Header()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The guard stops a selection that SelectedSectionChanged has just pushed into the list
        /// from being written back again. A user's tab click passes the guard and updates
        /// SelectedSection, so bindings on it see the change.
        /// </summary>
        private void MaterialSection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedSection == (MaterialSection.SelectedItem as MaterialSectionWrapper)) return;
            SelectedSection = MaterialSection.SelectedItem as MaterialSectionWrapper;
        }

        private void RecantBtn_OnClick(object sender, RoutedEventArgs e)
        {
            // Runs with a null parameter, and only if a command is set and agrees to run.
            // Otherwise the click does nothing.
            if (RecantStatusCommand != null && RecantStatusCommand.CanExecute(null)) RecantStatusCommand.Execute(null);
        }

        private void SignButton_OnClick(object sender, System.EventArgs e)
        {
            // The incoming args are plain EventArgs, so fresh RoutedEventArgs are built to fit the
            // event's handler type. The sender is passed on unchanged.
            SignButtonClicked?.Invoke(sender, new RoutedEventArgs());
        }

        private void SaveButton_OnClick(object sender, System.EventArgs e)
        {
            // Passes the button's sender and args through unchanged to the subscribers.
            SaveButtonClicked?.Invoke(sender, e);
        }

        private void CloseButton_OnClick(object sender, System.EventArgs e)
        {
            CloseButtonClicked?.Invoke(sender, e);
        }

        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only LastSyncState changes matter; any other property name returns at once.
            if (propertyChangedEventArgs.PropertyName != nameof(BaseNavigationViewModel.LastSyncState)) return;

            // The state is read from this control's DataContext, not from the sender. If the
            // DataContext is not a BaseNavigationViewModel, nothing changes.
            var vm = DataContext as BaseNavigationViewModel;
            if (vm == null) return;

            // Processing, Failed, Cancelled and Unknown each set a German warning that the last
            // data sync was interrupted, failed, cancelled or left incomplete data. Any other
            // state leaves the text as it was.
            switch (vm.LastSyncState)
            {
                case SynchronizationState.Processing:
                    IncompleteUserDataText.Text = "Der letzte Datenabgleich wurde unerwartet beendet. Bitte führen Sie einen Datenabgleich aus.";
                    break;
                case SynchronizationState.Failed:
                    IncompleteUserDataText.Text = "Der letzte Datenabgleich wurde mit einem Fehler beendet. Bitte führen Sie einen Datenabgleich aus.";
                    break;
                case SynchronizationState.Cancelled:
                    IncompleteUserDataText.Text = "Der letzte Datenabgleich wurde abgebrochen. Es ist möglich, dass die Daten nicht vollständig geladen wurden.";
                    break;
                case SynchronizationState.Unknown:
                    IncompleteUserDataText.Text = "Es liegen unvollständige Daten vor. Bitte führen Sie einen Datenabgleich aus.";
                    break;
            }
        }
    }
}
