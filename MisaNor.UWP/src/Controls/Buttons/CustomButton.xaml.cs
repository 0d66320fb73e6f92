/*
 * Wraps an inner Button and mirrors a set of dependency properties onto named parts inside it: two
 * text blocks, an image, a symbol icon, a font icon and a border named Circle. Most properties
 * have a static change callback that casts the sender, drops null values for reference types,
 * raises a matching flag and calls a setter that finds the part by name and updates it. Change
 * callbacks fire only when a value changes, so InitializeButton pushes the current values,
 * defaults included, through the same setters. OnLayoutUpdated and OnPointerExited reapply the
 * StaticBackGround state while IsBackgroundColorSet is true. A click runs ClickCommand and then
 * raises Click.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Input;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Prinonor.Common.MvvmCross.UWP.Controls;
using WinRTXamlToolkit.Tools;



namespace MisaNor.UWP.Controls.Buttons
{
	public sealed partial class CustomButton
	{
		/// <summary>
		/// Each change callback raises its flag before calling its setter. SetSymbol reads
		/// _symbolSetted, so the Symbol.Italic default never hides an image or font icon until
		/// SymbolName has actually been assigned.
		/// </summary>
		private bool _colorSetted;
		private bool _buttonSizeSetted;
		private bool _textSetted;
		private bool _iconSetted;
		private bool _symbolSetted;
		private bool _fontIconSetted;
		private bool _borderVisibilitySetted;
		private bool _isEnabledSetted;
		private bool _textIconOrientationSetted;
		private bool _textStyleSetted;
		private bool _isBackgroundColorSetted;

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(CustomButton), new PropertyMetadata(string.Empty, TextChanged));

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// The empty default never raises this callback, so the text blocks are filled only by an
		/// assignment or by InitializeButton. A null value is ignored and the previous text stays
		/// shown.
		/// </summary>
		private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var text = e.NewValue as string;

			if (customButton == null || text == null)
				return;

			customButton._textSetted = true;
			customButton.SetText(text);
		}

		//---------------------------------------------------------

		public static readonly DependencyProperty IconNameProperty =
			DependencyProperty.Register("IconName", typeof(string), typeof(CustomButton), new PropertyMetadata(string.Empty, IconNameChanged));

		public string IconName
		{
			get { return (string)GetValue(IconNameProperty); }
			set { SetValue(IconNameProperty, value); }
		}

		/// <summary>
		/// SetIcon switches to the image whatever icon was showing before. Assigning null is
		/// ignored.
		/// </summary>
		private static void IconNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var name = e.NewValue as string;

			if (customButton == null || name == null)
				return;

			customButton._iconSetted = true;
			customButton.SetIcon(name);
		}

		//----------------------------------------------------------------

		public static readonly DependencyProperty SymbolNameProperty =
			DependencyProperty.Register("SymbolName", typeof(Symbol), typeof(CustomButton), new PropertyMetadata(Symbol.Italic, SymbolNameChanged));

		public Symbol SymbolName
		{
			get { return (Symbol)GetValue(SymbolNameProperty); }
			set { SetValue(SymbolNameProperty, value); }
		}

		/// <summary>
		/// The flag must be raised before SetSymbol runs, because SetSymbol returns without effect
		/// while _symbolSetted is false.
		/// </summary>
		private static void SymbolNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var symbol = (Symbol)e.NewValue;

			if (customButton == null)
				return;

			customButton._symbolSetted = true;
			customButton.SetSymbol(symbol);
		}

		//---------------------------------------------------

		public static readonly DependencyProperty FontIconNameProperty =
			DependencyProperty.Register("FontIconName", typeof(string), typeof(CustomButton), new PropertyMetadata(null, FontIconNameChanged));

		public string FontIconName
		{
			get { return (string)GetValue(FontIconNameProperty); }
			set { SetValue(FontIconNameProperty, value); }
		}

		/// <summary>
		/// The default is null, so only a non-null assignment reaches SetFontIcon.
		/// </summary>
		private static void FontIconNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var name = e.NewValue as string;

			if (customButton == null || name == null)
				return;

			customButton._fontIconSetted = true;
			customButton.SetFontIcon(name);
		}

		//--------------------------------------------------

		public static readonly DependencyProperty ShowBorderProperty =
			DependencyProperty.Register("ShowBorder", typeof(bool), typeof(CustomButton), new PropertyMetadata(true, ShowBorderChanged));

		public bool ShowBorder
		{
			get { return (bool)GetValue(ShowBorderProperty); }
			set { SetValue(ShowBorderProperty, value); }
		}
		//---------------------------------------------------------------

		private static void ShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var visible = (bool)e.NewValue;

			if (customButton == null)
				return;

			customButton._borderVisibilitySetted = true;
			customButton.SetBorderVisibility(visible);
		}

		//--------------------------------------------------------

		public static readonly DependencyProperty ClickCommandProperty =
			DependencyProperty.Register("ClickCommand", typeof(ICommand), typeof(CustomButton), new PropertyMetadata(null));

		/// <summary>
		/// This has no change callback; the value is read only at click time in OnClicked.
		/// </summary>
		public ICommand ClickCommand
		{
			get { return (ICommand)GetValue(ClickCommandProperty); }
			set { SetValue(ClickCommandProperty, value); }
		}

		//----------------------------------------------------------------------

		public static readonly DependencyProperty IsEnabledProperty =
			DependencyProperty.Register("IsEnabled", typeof(bool), typeof(CustomButton), new PropertyMetadata(true, IsEnabledChanged));

		public bool IsEnabled
		{
			get { return (bool)GetValue(IsEnabledProperty); }
			set { SetValue(IsEnabledProperty, value); }
		}

		/// <summary>
		/// The value is forwarded to the inner Button, which is what actually enables or disables
		/// clicking.
		/// </summary>
		private static void IsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var enable = (bool)e.NewValue;

			if (customButton == null)
				return;

			customButton._isEnabledSetted = true;
			customButton.Button.IsEnabled = enable;
		}

		//--------------------------------------------------------------

		public static readonly DependencyProperty ButtonSizeProperty =
	DependencyProperty.Register("ButtonSize", typeof(double), typeof(CustomButton), new PropertyMetadata(0.0d, ButtonSizeChanged)
	);

		public double ButtonSize
		{
			get { return (double)GetValue(ButtonSizeProperty); }
			set { SetValue(ButtonSizeProperty, value); }
		}

		//---------------------------------------------------------------

		private static void ButtonSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var size = (double)e.NewValue;

			if (customButton == null)
				return;

			customButton._buttonSizeSetted = true;
			customButton.SetButtonSize(size);
		}

		//--------------------------------------------------

		public static readonly DependencyProperty VisibilityProperty =
			DependencyProperty.Register("Visibility", typeof(Visibility), typeof(CustomButton), new PropertyMetadata(Visibility.Visible, VisibilityChanged)
			);

		public Visibility Visibility
		{
			get { return (Visibility)GetValue(VisibilityProperty); }
			set { SetValue(VisibilityProperty, value); }
		}

		/// <summary>
		/// Forwards to the inner Button through SetVisibility and raises no flag.
		/// </summary>
		private static void VisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var visibility = (Visibility)e.NewValue;

			if (customButton == null)
				return;

			customButton.SetVisibility(visibility);
		}

		//---------------------------------------------------------------

		public static readonly DependencyProperty IsBackgroundColorSetProperty =
			DependencyProperty.Register("IsBackgroundColorSet", typeof(bool), typeof(CustomButton), new PropertyMetadata(false, IsBackgroundColorChanged));

		public bool IsBackgroundColorSet
		{
			get
			{
				return (bool)GetValue(IsBackgroundColorSetProperty);
			}
			// Clearing first resets the value to the false default. When the current value is true
			// and true is set again, the callback runs with false and then with true, so the
			// visual state is entered again. Setting false when the value is already false raises
			// no callback.
			set
			{
				ClearValue(IsBackgroundColorSetProperty);
				SetValue(IsBackgroundColorSetProperty, value);
			}
		}

		private static void IsBackgroundColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var value = (bool)e.NewValue;
			if (customButton == null)
				return;

			customButton._isBackgroundColorSetted = true;
			customButton.SetBackground(value);
		}

		/// <summary>
		/// Puts the inner Button back into StaticBackGround after a layout pass, as long as the
		/// flag is set.
		/// </summary>
		private void OnLayoutUpdated(object sender, object o)
		{
			if (IsBackgroundColorSet)
				Windows.UI.Xaml.VisualStateManager.GoToState(Button, "StaticBackGround", true);
		}

		//---------------------------------------------------------------------------

		public static readonly DependencyProperty IsTabStopProperty =
			DependencyProperty.Register("IsTabStop", typeof(bool), typeof(CustomButton), new PropertyMetadata(true, IsTabStopChanged)
			);

		public bool IsTabStop
		{
			get { return (bool)GetValue(IsTabStopProperty); }
			set { SetValue(IsTabStopProperty, value); }
		}

		/// <summary>
		/// Forwards to the inner Button and raises no flag.
		/// </summary>
		private static void IsTabStopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var value = (bool)e.NewValue;

			if (customButton == null)
				return;

			customButton.Button.IsTabStop = value;
		}

		//-----------------------------------------
		public static readonly DependencyProperty TextStyleProperty =
		DependencyProperty.Register("TextStyle", typeof(Style), typeof(CustomButton), new PropertyMetadata(null, TextStyleChanged));

		public Style TextStyle
		{
			get { return (Style)GetValue(TextStyleProperty); }
			set { SetValue(TextStyleProperty, value); }
		}

		/// <summary>
		/// A null style is ignored. A non-null style goes to both text blocks through SetTextStyle.
		/// </summary>
		private static void TextStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var style = e.NewValue as Style;

			if (customButton == null || style == null)
				return;

			customButton._textStyleSetted = true;
			customButton.SetTextStyle(style);
		}

		//----------------------------------------
		public static readonly DependencyProperty TextIconOrientationProperty =
			DependencyProperty.Register("TextIconOrientation", typeof(Orientation), typeof(CustomButton), new PropertyMetadata(Orientation.Vertical, TextIconAlignmentChanged));

		public Orientation TextIconOrientation
		{
			get { return (Orientation)GetValue(TextIconOrientationProperty); }
			set { SetValue(TextIconOrientationProperty, value); }
		}

		/// <summary>
		/// Re-runs SetText with the current Text so the split between the two text blocks is
		/// recomputed. E.g. switching to Horizontal with Text "OK" collapses Text and shows
		/// TextHorizontal.
		/// </summary>
		private static void TextIconAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;

			if (customButton == null)
				return;

			customButton._textIconOrientationSetted = true;
			customButton.SetText(customButton.Text);
		}

		//--------------------------------------

		public static readonly DependencyProperty ButtonColorProperty =
			DependencyProperty.Register("ButtonButtonColor", typeof(SolidColorBrush), typeof(CustomButton), new PropertyMetadata(null, ColorChanged));

		public SolidColorBrush ButtonColor
		{
			get { return (SolidColorBrush)GetValue(ButtonColorProperty); }
			set { SetValue(ButtonColorProperty, value); }
		}

		/// <summary>
		/// A null brush is ignored and the previous colours stay.
		/// </summary>
		private static void ColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var customButton = d as CustomButton;
			var brush = e.NewValue as SolidColorBrush;

			if (customButton == null || brush == null)
				return;

			customButton._colorSetted = true;
			customButton.SetColor(brush);
		}

		//--------------------------------------
		public event EventHandler Click;

		/// <summary>
		/// Needed because default values never fire the change callbacks. The order sets
		/// precedence. SetIcon always shows the image, SetSymbol then replaces it only once a
		/// symbol was assigned, and SetFontIcon replaces either only for a non-blank glyph. The
		/// last visible icon wins.
		/// </summary>
		public void InitializeButton()
		{
			SetText(Text);
			SetIcon(IconName);
			SetSymbol(SymbolName);
			SetFontIcon(FontIconName);
			SetBorderVisibility(ShowBorder);
			SetBackground(IsBackgroundColorSet);
		}

		/// <summary>
		/// Text is looked up under the inner Button and TextHorizontal under the whole control. If
		/// either part is missing, nothing changes.
		/// </summary>
		public void SetText(string text)
		{
			var textBlock = ControlHelper.FindChildControl<TextBlock>(Button, "Text") as TextBlock;
			var textBlock2 = ControlHelper.FindChildControl<TextBlock>(this, "TextHorizontal") as TextBlock;

			if (textBlock == null || textBlock2 == null)
				return;

			// Vertical shows Text and collapses TextHorizontal, and Horizontal does the reverse.
			// Blank or whitespace text collapses both blocks and clears them.
			textBlock.Visibility = string.IsNullOrWhiteSpace(text) || TextIconOrientation == Orientation.Horizontal ? Visibility.Collapsed : Visibility.Visible;
			textBlock.Text = string.IsNullOrWhiteSpace(text) ? string.Empty : text;


			textBlock2.Visibility = string.IsNullOrWhiteSpace(text) || TextIconOrientation == Orientation.Vertical ? Visibility.Collapsed : Visibility.Visible;
			textBlock2.Text = string.IsNullOrWhiteSpace(text) ? string.Empty : text;
		}

		public void SetIcon(string name)
		{
			var image = ControlHelper.FindChildControl<Image>(this, "Image") as Image;
			var symbol = ControlHelper.FindChildControl<SymbolIcon>(this, "Symbol") as SymbolIcon;
			var fonticon = ControlHelper.FindChildControl<FontIcon>(this, "FontIcon") as FontIcon;

			if (fonticon == null || image == null || symbol == null)
				return;

			image.Visibility = Visibility.Visible;
			fonticon.Visibility = Visibility.Collapsed;
			symbol.Visibility = Visibility.Collapsed;

			var url = string.Format("ms-appx:///Assets/{0}.png", name);
			image.Source = new BitmapImage(new Uri(url));
		}


		public void SetSymbol(Symbol symbol)
		{
			var image = ControlHelper.FindChildControl<Image>(this, "Image") as Image;
			var icon = ControlHelper.FindChildControl<SymbolIcon>(this, "Symbol") as SymbolIcon;
			var fonticon = ControlHelper.FindChildControl<FontIcon>(this, "FontIcon") as FontIcon;

			if (fonticon == null || image == null || icon == null)
				return;

			// This runs after the lookups, so the visible icon stays as it is until SymbolName has
			// been assigned.
			if (!_symbolSetted)
				return;


			image.Visibility = Visibility.Collapsed;
			fonticon.Visibility = Visibility.Collapsed;
			icon.Visibility = Visibility.Visible;

			icon.Symbol = symbol;
		}

		private void SetFontIcon(string value)
		{
			var image = ControlHelper.FindChildControl<Image>(this, "Image") as Image;
			var symbol = ControlHelper.FindChildControl<SymbolIcon>(this, "Symbol") as SymbolIcon;
			var fonticon = ControlHelper.FindChildControl<FontIcon>(this, "FontIcon") as FontIcon;

			if (fonticon == null || image == null || symbol == null)
				return;

			// A blank glyph returns after the lookups, leaving whichever icon was already visible.
			if (string.IsNullOrWhiteSpace(value))
				return;

			image.Visibility = Visibility.Collapsed;
			symbol.Visibility = Visibility.Collapsed;
			fonticon.Visibility = Visibility.Visible;

			// The glyph string is drawn with the Segoe UI Symbol font.
			fonticon.FontFamily = new FontFamily("Segoe UI Symbol");
			fonticon.Glyph = value;
		}

		public void SetBorderVisibility(bool visible)
		{
			var border = ControlHelper.FindChildControl<Border>(this, "Circle") as Border;

			if (border == null)
				return;

			// The opacity is 1 or 0 and the thickness 2 or 0. The opacity is written on the
			// border's current brush, which after SetColor is a copy owned by the border.
			var opacity = (byte)(visible ? 1 : 0);
			var thickness = visible ? 2 : 0;

			border.BorderBrush.Opacity = opacity;
			border.BorderThickness = new Thickness(thickness);
		}

		/// <summary>
		/// Zeroes the control's own margin and the Circle margin, and gives the inner Button equal
		/// width and height so it stays square.
		/// </summary>
		private void SetButtonSize(double value)
		{
			Margin = new Thickness(0);
			Button.Width = value;
			Button.Height = value;
			var border = ControlHelper.FindChildControl<Border>(this, "Circle") as Border;
			if (border != null)
			{
				border.Margin = new Thickness(0);
			}
		}

		/// <summary>
		/// The inner Button's visibility is set in every case. The layout handler is attached only
		/// for a value other than Collapsed.
		/// </summary>
		private void SetVisibility(Visibility value)
		{
			Button.Visibility = value;

			if (value == Visibility.Collapsed) return;
			Button.LayoutUpdated += ButtonOnLayoutUpdated;
		}

		/// <summary>
		/// Both text blocks must be found, otherwise the style is not applied to either.
		/// </summary>
		private void SetTextStyle(Style value)
		{
			var text = ControlHelper.FindChildControl<TextBlock>(Button, "Text") as TextBlock;
			var text2 = ControlHelper.FindChildControl<TextBlock>(this, "TextHorizontal") as TextBlock;
			if (text == null || text2 == null)
				return;

			text.Style = value;
			text2.Style = value;
		}

		/// <summary>
		/// The inner Button and the Text block get the brush itself. TextHorizontal is not touched
		/// here.
		/// </summary>
		private void SetColor(SolidColorBrush value)
		{
			Button.Foreground = value;
			var border = ControlHelper.FindChildControl<Border>(this, "Circle") as Border;
			var text = ControlHelper.FindChildControl<TextBlock>(this, "Text") as TextBlock;

			// The border gets a new brush with the same colour and opacity. When
			// SetBorderVisibility later changes the opacity, it changes this copy and not the
			// ButtonColor brush.
			if (border != null)
				border.BorderBrush = new SolidColorBrush(value.Color) { Opacity = value.Opacity };
			if (text != null)
				text.Foreground = value;
		}

		/// <summary>
		/// true enters StaticBackGround and false enters Normal, both on the inner Button with
		/// transitions.
		/// </summary>
		private void SetBackground(bool value)
		{
			string state = value ? "StaticBackGround" : "Normal";
			Windows.UI.Xaml.VisualStateManager.GoToState(Button, state, true);
		}

		/// <summary>
		/// After the base handling runs, StaticBackGround is entered again while the flag is set,
		/// so leaving the pointer does not end the fixed background.
		/// </summary>
		protected override void OnPointerExited(PointerRoutedEventArgs e)
		{
			base.OnPointerExited(e);
			if (IsBackgroundColorSet)
				Windows.UI.Xaml.VisualStateManager.GoToState(Button, "StaticBackGround", true);
		}

		/// <summary>
		/// Runs ClickCommand with a null parameter first, then raises Click with this control as
		/// sender. Either one may be absent.
		/// </summary>
		private void OnClicked(object sender, RoutedEventArgs e)
		{
			ClickCommand?.Execute(null);
			Click?.Invoke(this, EventArgs.Empty);
		}
	}
}
