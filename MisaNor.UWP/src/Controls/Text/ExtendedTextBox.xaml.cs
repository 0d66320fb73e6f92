/*
 * Wraps an inner text box named Content and adds dependency properties for number-only input,
 * separator and currency formatting, minimum and maximum values, length limits, and mandatory and
 * e-mail checks. Most of these properties only pass their new value on to Content, ContentWrapper
 * or the control itself. A bound Text value goes through TextPropertyChanged, which formats it and
 * writes it into Content. Text the user types goes the other way: key handlers filter keystrokes,
 * and SetText cleans Content.Text, checks it against MaxValue and MinValue, and writes the result
 * back to Text, which runs TextPropertyChanged again. All the checks share one ErrorMessage
 * element, so whichever check writes it last decides what is shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using MisaNor.Core.Extensions;
using MisaNor.UWP.Extensions;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.MvvmCross.UWP.Extensions;
using SQLite;
using Windows.System;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace MisaNor.UWP.Controls.Text
{
    /// <summary>
    ///     Be careful: Normal Behavior changed:
    ///     RETURN Pressing on a "normal" Microsoft TextBox can be detected by RETURNKEY-Event
    ///     ExtendedeTextBox:= RETURN-Button on this TextBox dismiss the focus (dismiss Keyboard).
    /// </summary>
    public sealed partial class ExtendedTextBox
    {
        /// <summary>
        /// A non-null new value runs TextPropertyChanged, which formats the value and writes it
        /// into Content. The internal calls in SetText and Content_OnKeyUp also assign Text, so
        /// they go through the same path.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null, TextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A null value, or a sender that is not this control, returns before Content is touched,
        /// so Content keeps its old text. Formatting applies only when OnlyNumbers is set, in a
        /// fixed order: separators first, then the zero check, then the binding decimals. After
        /// that the caret moves to the end, the mandatory check runs again and TextChanged is
        /// raised.
        /// </summary>
        private static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var isTextControl = d as ExtendedTextBox;

            var newValue = e.NewValue as string;
            if (isTextControl == null || newValue == null) return;

            if (isTextControl.OnlyNumbers)
            {
                if (isTextControl.ShowSeparators)
                    newValue = newValue.GetSeperatedText(isTextControl.AllowDecimal);
                // The check compares the text after separator formatting, so it blanks the field
                // only if formatting left exactly "0".
                if (isTextControl.ZeroToEmptyString && newValue.Equals("0"))
                    newValue = string.Empty;
                // SetTextOnBinding can replace the value with MaxValue and open the warning dialog
                // while the binding is being applied.
                if (isTextControl.AddDecimalsOnBinding)
                    newValue = isTextControl.SetTextOnBinding(newValue);
            }

            isTextControl.Content.Text = newValue;
            // Select with the text length and a zero length puts the caret after the new text with
            // nothing selected, so typing continues at the end.
            isTextControl.Content.Select(newValue.Length, 0);
            isTextControl.CheckMandatory();

            // The event fires on every non-null Text change, whether it comes from the binding or
            // from SetText and key-up.
            if (isTextControl.TextChanged != null)
                isTextControl.TextChanged(isTextControl, EventArgs.Empty);
        }

        public static readonly DependencyProperty AddDecimalsOnBindingProperty =
            DependencyProperty.Register("AddDecimalsOnBinding", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool AddDecimalsOnBinding
        {
            get { return (bool)GetValue(AddDecimalsOnBindingProperty); }
            set { SetValue(AddDecimalsOnBindingProperty, value); }
        }

        public static readonly DependencyProperty ZeroToEmptyStringProperty =
            DependencyProperty.Register("ZeroToEmptyString", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool ZeroToEmptyString
        {
            get { return (bool)GetValue(ZeroToEmptyStringProperty); }
            set { SetValue(ZeroToEmptyStringProperty, value); }
        }

        public static readonly DependencyProperty OnlyNumbersProperty =
            DependencyProperty.Register("OnlyNumbers", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false, OnlyNumbersChanged));

        public bool OnlyNumbers
        {
            get { return (bool)GetValue(OnlyNumbersProperty); }
            set { SetValue(OnlyNumbersProperty, value); }
        }

        /// <summary>
        /// The callback acts only when the property turns on. Turning it off leaves the text and
        /// the input scope unchanged. Turning it on first cleans the current text through SetText,
        /// then sets InputScope, whose callback passes the scope on to Content.
        /// </summary>
        private static void OnlyNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (bool)e.NewValue;
            if (textControl == null || !value) return;
            textControl.SetText();
            textControl.InputScope = InputScopeNameValue.NumberFullWidth;
        }

        public static readonly DependencyProperty InputScopeProperty =
            DependencyProperty.Register("InputScope", typeof(InputScopeNameValue), typeof(ExtendedTextBox),
                new PropertyMetadata(null, InputScopeChanged));

        public InputScopeNameValue InputScope
        {
            get { return (InputScopeNameValue)GetValue(InputScopeProperty); }
            set { SetValue(InputScopeProperty, value); }
        }

        /// <summary>
        /// A new InputScope holding exactly one name is built on each change and replaces whatever
        /// scope Content had before.
        /// </summary>
        private static void InputScopeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newInputScopeValue = (InputScopeNameValue)e.NewValue;
            if (textControl == null) return;

            var inputscope = new InputScope();
            var name = new InputScopeName
            {
                NameValue = newInputScopeValue
            };
            inputscope.Names.Add(name);
            textControl.Content.InputScope = inputscope;
        }

        /// <summary>
        /// Defaults to true. Content_OnKeyDown then marks Enter as handled and calls DismissFocus
        /// on Content, whether or not anyone listens to LostFocusByEnter.
        /// </summary>
        public static readonly DependencyProperty EnterDismissesFocusProperty =
            DependencyProperty.Register("EnterDismissesFocus", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true));

        public bool EnterDismissesFocus
        {
            get { return (bool)GetValue(EnterDismissesFocusProperty); }
            set { SetValue(EnterDismissesFocusProperty, value); }
        }

        /// <summary>
        /// Used by ReplaceUnsupportedChars only when OnlyNumbers is false. Every match is removed,
        /// so the pattern describes characters to strip, not characters to allow. For example, the
        /// pattern "[^A-Z]" turns "Ab1" into "A", because "b" and "1" match and are replaced with
        /// nothing.
        /// </summary>
        public static readonly DependencyProperty RegExProperty =
            DependencyProperty.Register("RegEx", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null, SupportedCharsChanged));

        public string RegEx
        {
            get { return (string)GetValue(RegExProperty); }
            set { SetValue(RegExProperty, value); }
        }

        /// <summary>
        /// Setting the pattern to null does nothing here. A non-null pattern is applied to the
        /// current text at once through SetText.
        /// </summary>
        private static void SupportedCharsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = e.NewValue as string;
            if (textControl == null || newValue == null) return;
            textControl.SetText();
        }

        public static readonly DependencyProperty ShowSeparatorsProperty =
            DependencyProperty.Register("ShowSeparators", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false, ShowSeperatorsChanged));

        public bool ShowSeparators
        {
            get { return (bool)GetValue(ShowSeparatorsProperty); }
            set { SetValue(ShowSeparatorsProperty, value); }
        }

        /// <summary>
        /// Unlike OnlyNumbersChanged, this runs SetText when the flag is turned on and when it is
        /// turned off.
        /// </summary>
        private static void ShowSeperatorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;

            if (textControl == null) return;
            textControl.SetText();
        }

        public static readonly DependencyProperty StyleProperty =
            DependencyProperty.Register("Style", typeof(Style), typeof(ExtendedTextBox),
                new PropertyMetadata(null, StyleChanged));

        public Style Style
        {
            get { return (Style)GetValue(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }

        /// <summary>
        /// A null style is ignored, so Content keeps the style it had before.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = e.NewValue as Style;
            if (textControl == null || newValue == null) return;
            textControl.Content.Style = newValue;
        }

        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(ExtendedTextBox),
                new PropertyMetadata(TextAlignment.Left, TextAlignmentChanged));

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        private static void TextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = (TextAlignment)e.NewValue;
            if (textControl == null) return;
            textControl.Content.TextAlignment = newValue;
        }

        public static readonly DependencyProperty PlaceholderTextProperty =
            DependencyProperty.Register("PlaceholderText", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null, PlaceholderTextChanged));

        public string PlaceholderText
        {
            get { return (string)GetValue(PlaceholderTextProperty); }
            set { SetValue(PlaceholderTextProperty, value); }
        }

        /// <summary>
        /// A null placeholder is ignored and the previous placeholder stays on Content.
        /// </summary>
        private static void PlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = e.NewValue as string;
            if (textControl == null || newValue == null) return;
            textControl.Content.PlaceholderText = newValue;
        }

        public static readonly DependencyProperty SelectTextOnFocusProperty =
            DependencyProperty.Register("SelectTextOnFocus", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool SelectTextOnFocus
        {
            get { return (bool)GetValue(SelectTextOnFocusProperty); }
            set { SetValue(SelectTextOnFocusProperty, value); }
        }

        /// <summary>
        /// Defaults to true. When false, ReplaceUnsupportedChars cuts the text at the first comma,
        /// and key-down rejects the decimal key and key codes 188 and 190. The value is also passed
        /// to GetSeperatedText when a bound value arrives.
        /// </summary>
        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.Register("AllowDecimal", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true));
        public bool AllowDecimal
        {
            get { return (bool)GetValue(AllowDecimalProperty); }
            set { SetValue(AllowDecimalProperty, value); }
        }

        /// <summary>
        /// The default of -1 turns off the fraction-digit limit in key-down. When the value is
        /// positive and FillZeroDigit is set, ReplaceUnsupportedChars formats the number with the
        /// "N" format string and this many decimals.
        /// </summary>
        public static readonly DependencyProperty DigitCountProperty =
            DependencyProperty.Register("DigitCount", typeof(int), typeof(ExtendedTextBox),
                new PropertyMetadata(-1));

        public int DigitCount
        {
            get { return (int)GetValue(DigitCountProperty); }
            set { SetValue(DigitCountProperty, value); }
        }

        /// <summary>
        /// Kept as a string. CheckMaxValue trims it and parses it with decimal.TryParse under the
        /// current culture. If this value or the text fails to parse, no limit applies.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null));

        public string MaxValue
        {
            get { return (string)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Applied only at the end of SetText: if Text parses to a number below this one, Text is
        /// replaced by this string as written. Values that come in through the binding are not
        /// checked against it.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null));

        public string MinValue
        {
            get { return (string)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// When it is not null, the warning dialog shows this text in place of MaxValue.
        /// </summary>
        public static readonly DependencyProperty MaxValueAlertStringProperty =
            DependencyProperty.Register("MaxValueAlertString", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null));

        public string MaxValueAlertString
        {
            get { return (string)GetValue(MaxValueAlertStringProperty); }
            set { SetValue(MaxValueAlertStringProperty, value); }
        }

        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false, AcceptsReturnChanged));

        public bool AcceptsReturn
        {
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        private static void AcceptsReturnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = (bool)e.NewValue;
            if (textControl == null) return;
            textControl.Content.AcceptsReturn = newValue;
        }

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(ExtendedTextBox),
                new PropertyMetadata(TextWrapping.NoWrap, TextWrappingChanged));

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        private static void TextWrappingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = (TextWrapping)e.NewValue;
            if (textControl == null) return;
            textControl.Content.TextWrapping = newValue;
        }

        /// <summary>
        /// CheckEmail returns at once unless this is true.
        /// </summary>
        public static readonly DependencyProperty IsEmailProperty =
            DependencyProperty.Register("IsEmail", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool IsEmail
        {
            get { return (bool)GetValue(IsEmailProperty); }
            set { SetValue(IsEmailProperty, value); }
        }

        /// <summary>
        /// Called with the new validity only when it differs from the last reported state, not on
        /// every check.
        /// </summary>
        public static readonly DependencyProperty EmailValidationChangedCommandProperty =
            DependencyProperty.Register("EmailValidationChangedCommand", typeof(ICommand), typeof(ExtendedTextBox),
                new PropertyMetadata(null));

        public ICommand EmailValidationChangedCommand
        {
            get { return (ICommand)GetValue(EmailValidationChangedCommandProperty); }
            set { SetValue(EmailValidationChangedCommandProperty, value); }
        }

        /// <summary>
        /// CheckMandatory calls this with true when the field is filled or disabled, and with false
        /// when it is enabled and blank. It is called only when that state changes.
        /// </summary>
        public static readonly DependencyProperty TextfieldValidationChangedCommandProperty =
            DependencyProperty.Register("TextfieldValidationChangedCommand", typeof(ICommand), typeof(ExtendedTextBox),
                new PropertyMetadata(null));

        public ICommand TextfieldValidationChangedCommand
        {
            get { return (ICommand)GetValue(TextfieldValidationChangedCommandProperty); }
            set { SetValue(TextfieldValidationChangedCommandProperty, value); }
        }

        /// <summary>
        /// When false, CheckMandatory collapses ErrorMessage and returns. This also hides any
        /// message that another check showed earlier.
        /// </summary>
        public static readonly DependencyProperty IsMandatoryProperty =
            DependencyProperty.Register("IsMandatory", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool IsMandatory
        {
            get { return (bool)GetValue(IsMandatoryProperty); }
            set { SetValue(IsMandatoryProperty, value); }
        }

        /// <summary>
        /// When true, every text change in Content runs the full SetText cleanup, not only paste
        /// and Enter.
        /// </summary>
        public static readonly DependencyProperty ValidateImmediatlyProperty =
            DependencyProperty.Register("ValidateImmediatly", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool ValidateImmediatly
        {
            get { return (bool)GetValue(ValidateImmediatlyProperty); }
            set { SetValue(ValidateImmediatlyProperty, value); }
        }

        public static readonly DependencyProperty TextBoxHeightProperty =
            DependencyProperty.Register("TextBoxHeight", typeof(double), typeof(ExtendedTextBox),
                new PropertyMetadata(0.0, HeightChanged));


        public double TextBoxHeight
        {
            get { return (double)GetValue(TextBoxHeightProperty); }
            set { SetValue(TextBoxHeightProperty, value); }
        }

        /// <summary>
        /// The height goes to the control, to Content (both Height and MinHeight) and to
        /// ContentWrapper. The default of 0.0 is never applied, because the callback runs only when
        /// the value changes.
        /// </summary>
        private static void HeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (double)e.NewValue;
            if (textControl == null) return;
            textControl.Height = value;
            textControl.Content.Height = value;
            textControl.Content.MinHeight = value;
            textControl.ContentWrapper.Height = value;
        }

        /// <summary>
        /// With OnlyNumbers on, blank content becomes "0". ReplaceUnsupportedChars then returns
        /// early and skips the remaining filters.
        /// </summary>
        public static readonly DependencyProperty FillWithZeroProperty =
            DependencyProperty.Register("FillWithZero", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool FillWithZero
        {
            get { return (bool)GetValue(FillWithZeroProperty); }
            set { SetValue(FillWithZeroProperty, value); }
        }

        public static readonly DependencyProperty TextBoxWidthProperty =
            DependencyProperty.Register("TextBoxWidth", typeof(double), typeof(ExtendedTextBox),
                new PropertyMetadata(0.0, TextBoxWidthChanged));

        public double TextBoxWidth
        {
            get { return (double)GetValue(TextBoxWidthProperty); }
            set { SetValue(TextBoxWidthProperty, value); }
        }

        /// <summary>
        /// The width goes to the control, Content and ContentWrapper. As with height, the default
        /// of 0.0 is never applied.
        /// </summary>
        private static void TextBoxWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (double)e.NewValue;
            if (textControl == null) return;
            textControl.Width = value;
            textControl.Content.Width = value;
            textControl.ContentWrapper.Width = value;
        }

        /// <summary>
        /// Applied on key-up. The upper-cased Content text is written to Text, so it goes through
        /// TextPropertyChanged and the same formatting.
        /// </summary>
        public static readonly DependencyProperty OnlyUpCaseProperty =
            DependencyProperty.Register("OnlyUpCase", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool OnlyUpCase
        {
            get { return (bool)GetValue(OnlyUpCaseProperty); }
            set { SetValue(OnlyUpCaseProperty, value); }
        }

        public static readonly DependencyProperty CurrencySymbolProperty =
            DependencyProperty.Register("CurrencySymbol", typeof(string), typeof(ExtendedTextBox),
                new PropertyMetadata(null, CurrencySymbolChanged));

        public string CurrencySymbol
        {
            get { return (string)GetValue(CurrencySymbolProperty); }
            set { SetValue(CurrencySymbolProperty, value); }
        }

        /// <summary>
        /// Any change appends the symbol, with a leading blank, to the current Content text through
        /// AddCurrencySymbol.
        /// </summary>
        private static void CurrencySymbolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            if (textControl == null) return;
            textControl.AddCurrencySymbol();
        }

        /// <summary>
        /// When it is zero or more, GetMaxLenght uses it directly and the callback copies it to
        /// Content. At the default of -1, GetMaxLenght looks for a length attribute on the bound
        /// property.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(ExtendedTextBox),
                new PropertyMetadata(-1, MaxLengthChangedCallback));

        /// <summary>
        ///     Gets or sets the maximum length of the TextBox
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        private static void MaxLengthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (int)e.NewValue;
            if (textControl == null) return;
            textControl.Content.MaxLength = value;
        }

        /// <summary>
        /// Read by the length checks in key-down and by CheckMinLength. At -1 both comparisons can
        /// never be true, so no minimum applies.
        /// </summary>
        public static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof(int), typeof(ExtendedTextBox),
                new PropertyMetadata(-1, MinLengthChangedCallback));

        /// <summary>
        ///     Gets or sets the minimum length of the TextBox
        /// </summary>
        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        private static void MinLengthChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (int)e.NewValue;
            if (textControl == null) return;
        }

        public static readonly DependencyProperty ShowBorderProperty =
            DependencyProperty.Register("ShowBorder", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true, ShowBorderChanged));

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        private static void ShowBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (bool)e.NewValue;
            if (textControl == null) return;
            textControl.Content.BorderBrush = new SolidColorBrush(Windows.UI.Colors.Transparent);
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false, IsReadOnlyChanged));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private static void IsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (bool)e.NewValue;
            if (textControl == null) return;
            textControl.Content.IsReadOnly = value;
        }

        /// <summary>
        /// Copied to Content on change. The default of -1 is never copied, because the callback
        /// runs only when the value changes.
        /// </summary>
        public static readonly DependencyProperty SelectionStartProperty =
            DependencyProperty.Register("SelectionStart", typeof(int), typeof(ExtendedTextBox),
                new PropertyMetadata(-1, SelectionStartChanged));

        public int SelectionStart
        {
            get { return (int)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        private static void SelectionStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (int)e.NewValue;
            if (textControl == null) return;
            textControl.Content.SelectionStart = value;
        }

        /// <summary>
        /// Defaults to true. Every ErrorMessage display depends on it. The maximum-length block in
        /// key-down also requires it, so with this false, key-down does not stop input at the
        /// length limit.
        /// </summary>
        public static readonly DependencyProperty ShowErrorMessageProperty =
            DependencyProperty.Register("ShowErrorMessage", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true));

        public bool ShowErrorMessage
        {
            get { return (bool)GetValue(ShowErrorMessageProperty); }
            set { SetValue(ShowErrorMessageProperty, value); }
        }

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true, EnabledChanged));

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        /// <summary>
        /// CheckMandatory runs before the inner box is updated and reads this control's IsEnabled
        /// together with the new Enabled value.
        /// </summary>
        private static void EnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var value = (bool)e.NewValue;
            if (textControl == null) return;

            textControl.CheckMandatory();
            textControl.Content.IsEnabled = value;
        }

        /// <summary>
        /// Used only together with a positive DigitCount. It pads the fraction to that many digits
        /// before the text is filtered.
        /// </summary>
        public static readonly DependencyProperty FillZeroDigitProperty =
            DependencyProperty.Register("FillZeroDigit", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(false));

        public bool FillZeroDigit
        {
            get { return (bool)GetValue(FillZeroDigitProperty); }
            set { SetValue(FillZeroDigitProperty, value); }
        }

        /// <summary>
        /// When false, SetTextOnBinding returns the bound text unchanged. Added decimals, the
        /// maximum check and the currency symbol are all skipped.
        /// </summary>
        public static readonly DependencyProperty ValidateOnBindingProperty =
            DependencyProperty.Register("ValidateOnBinding", typeof(bool), typeof(ExtendedTextBox),
                new PropertyMetadata(true));

        public bool ValidateOnBinding
        {
            get { return (bool)GetValue(ValidateOnBindingProperty); }
            set { SetValue(ValidateOnBindingProperty, value); }
        }

        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(SolidColorBrush), typeof(ExtendedTextBox),
                new PropertyMetadata(null, TextColorChanged));

        public SolidColorBrush TextColor
        {
            get { return (SolidColorBrush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        private static void TextColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textControl = d as ExtendedTextBox;
            var newValue = e.NewValue as SolidColorBrush;
            // A null brush is ignored, and Content keeps its current foreground.
            if (textControl == null || newValue == null) return;
            textControl.Content.Foreground = newValue;
        }

        /// <summary>
        /// Raised from TextPropertyChanged after Content has been updated, with an empty EventArgs.
        /// </summary>
        public event EventHandler TextChanged;


        /// <summary>
        /// Raised by OnShowing and OnHiding, with Content as the sender.
        /// </summary>
        public event SoftKeyBoardEventHandler SoftKeyBoardEvent;


        /// <summary>
        /// Raised on Tab key-down before any other key check runs. The Tab key itself is not marked
        /// handled.
        /// </summary>
        public event EventHandler LostFocusByTab;
        /// <summary>
        /// Raised on Enter only when EnterDismissesFocus is true. When there is a listener, SetText
        /// runs first, so the listener sees text that has already been cleaned.
        /// </summary>
        public event EventHandler LostFocusByEnter;


        private bool _emailIsValid;
        /// <summary>
        /// Starts as false, so the first valid result calls EmailValidationChangedCommand, and a
        /// first invalid result does not.
        /// </summary>
        private bool _lastEmailState;

        public bool EmailIsValid
        {
            get { return _emailIsValid; }
        }

        /// <summary>
        /// Holds the last flag computed by CheckMandatory, which is true when the field is enabled
        /// and blank. Comparing against it makes the validation command run only on a change.
        /// </summary>
        private bool _isInvalid;

        /// <summary>
        /// Sends an args object with HasToPushUp set to false and its other values left at their
        /// defaults.
        /// </summary>
        private void OnHiding(global::Windows.UI.ViewManagement.InputPane sender,
            InputPaneVisibilityEventArgs args)
        {
            if (SoftKeyBoardEvent != null)
            {
                SoftKeyBoardEvent(Content, new SoftKeyBoardEventArgs { HasToPushUp = false });
            }
        }

        /// <summary>
        /// The keyboard height comes from the occluded rectangle, and Content's top-left corner is
        /// converted into window coordinates. NotVisibleYArea is the window height minus the
        /// keyboard height. For example, a 300-high keyboard in an 800-high window gives 500, the y
        /// value below which content is hidden. Any exception is logged and no event is raised.
        /// </summary>
        private void OnShowing(global::Windows.UI.ViewManagement.InputPane sender,
            InputPaneVisibilityEventArgs args)
        {
            try
            {
                var softkeyboeardHeight = (int)args.OccludedRect.Height;
                var generaltransForm = Content.TransformToVisual(Window.Current.Content);
                var position = generaltransForm.TransformPoint(new global::Windows.Foundation.Point(0, 0));

                var yNotVisble = Window.Current.Bounds.Height - softkeyboeardHeight;

                var info = new SoftKeyBoardEventArgs
                {
                    ElementPoint = position,
                    SoftKeyboardHeight = softkeyboeardHeight,
                    HasToPushUp = true,
                    NotVisibleYArea = yNotVisble
                };

                if (SoftKeyBoardEvent != null)
                {
                    SoftKeyBoardEvent(Content, info);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Severity.Error, nameof(OnShowing));
                Logger.Log(ex.StackTrace, Severity.Error, nameof(OnShowing));
            }
        }

        /// <summary>
        /// IsEnabled is part of the mandatory condition, so the check is run again when it changes.
        /// </summary>
        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            CheckMandatory();
        }

        /// <summary>
        /// Pasted text goes through the full SetText cleanup, whatever ValidateImmediatly is set
        /// to.
        /// </summary>
        private void Content_OnPaste(object sender, TextControlPasteEventArgs e)
        {
            SetText();
        }

        /// <summary>
        /// Both steps can run on one key. The separator step reads Content.Text after the
        /// upper-case assignment has already updated it through TextPropertyChanged. Decimals are
        /// always allowed here, whatever AllowDecimal is set to.
        /// </summary>
        private void Content_OnKeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (OnlyUpCase)
            {
                Text = Content.Text.ToUpper();
            }
            if (ShowSeparators)
            {
                Text = Content.Text.GetSeperatedText(true);
            }
        }

        private void Content_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ValidateImmediatly) SetText();
        }

        /// <summary>
        /// The checks run in this order: Tab, Enter, the fraction-digit limit, the number-only
        /// filter, then the length limits. A later step can overwrite the Handled value set by an
        /// earlier one.
        /// </summary>
        private void Content_OnKeyDown(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == VirtualKey.Tab)
            {
                if (LostFocusByTab != null) LostFocusByTab(this, EventArgs.Empty);
                return;
            }

            if (EnterDismissesFocus && e.Key == VirtualKey.Enter)
            {
                if (LostFocusByEnter != null)
                {
                    SetText();
                    LostFocusByEnter(this, EventArgs.Empty);
                }

                e.Handled = true;
                Content.DismissFocus();
            }

            // Once the text holds exactly one comma, this branch decides alone and returns early.
            // A second comma (key 188) is always rejected, and any other key is rejected when the
            // fraction already has DigitCount digits, except Backspace, Delete and the arrow keys.
            // The OnlyNumbers and MaxLength checks below are then skipped.
            if (DigitCount >= 0 && Content.SelectedText.Length <= 1)
            {
                var texts = Content.Text.Split(',');
                if (texts.Length == 2)
                {
                    // With DigitCount 2 and text "3,45", every other key is handled, so nothing more
                    // can be typed until the selection covers two or more characters.
                    e.Handled = (int)e.Key == 188 || (!(texts[1].Length < DigitCount)
                        && e.Key != VirtualKey.Back && e.Key != VirtualKey.Delete
                        && e.Key != VirtualKey.Left && e.Key != VirtualKey.Right
                        && e.Key != VirtualKey.Up && e.Key != VirtualKey.Down);
                    return;
                }
            }

            // A key that IsDigitKey does not accept is marked handled. When AllowDecimal is false,
            // the decimal key and codes 188 and 190 are rejected even if IsDigitKey would accept
            // them.
            if (OnlyNumbers)
            {
                var key = (int)e.Key;
                var isNumberKey = Content.IsDigitKey(e.Key);

                if (!AllowDecimal && (e.Key == VirtualKey.Decimal || key == 188 || key == 190))
                {
                    isNumberKey = false;
                }

                e.Handled = !isNumberKey;
            }

            // GetMaxLenght runs on every key-down. When MaxLength is below zero, this includes the
            // reflection lookup on the bound property.
            var maxLength = GetMaxLenght();

            // For example, with a limit of 5 and the text "12345" with nothing selected, any key
            // except Backspace or Delete shows the length message and is marked handled. With a
            // selection, typing can replace the selected text.
            if (Content.Text.Length >= maxLength && Content.SelectedText.Length == 0 && ShowErrorMessage
                && e.Key != VirtualKey.Back && e.Key != VirtualKey.Delete)
            {
                ErrorMessage.Text = $"Der Inhalt darf nicht länger als {maxLength} Zeichen sein.";
                ErrorMessage.Visibility = Visibility.Visible;
                e.Handled = true;
            }
            else if (Content.Text.Length < MinLength - 1 && Content.SelectedText.Length == 0 && ShowErrorMessage)
            {
                ErrorMessage.Text = $"Der Inhalt darf nicht kürzer als {MinLength} Zeichen sein.";
                ErrorMessage.Visibility = Visibility.Visible;
            }
            else
            {
                ErrorMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Takes keyboard focus on the inner box. By default it also selects all the text, so
        /// typing replaces it.
        /// </summary>
        public void Focus(bool selectAll = true)
        {
            Content.Focus(FocusState.Keyboard);

            if (selectAll) Content.SelectAll();
        }

        /// <summary>
        /// The order is: an explicit MaxLength of zero or more; otherwise the binding path is
        /// walked from the DataItem's type, one dotted segment at a time, and the MaxLength
        /// attribute from the SQLite namespace is read from the last property. For example, the
        /// path "Customer.Name" with Name marked MaxLength(40) gives 40. A missing binding, a
        /// missing attribute or any exception gives int.MaxValue, and exceptions are logged as
        /// warnings.
        /// </summary>
        private int GetMaxLenght()
        {
            try
            {
                if (MaxLength >= 0)
                    return MaxLength;

                var bindingExpression = GetBindingExpression(TextProperty);
                if (bindingExpression == null || bindingExpression.DataItem == null)
                    return int.MaxValue;

                var splittedProperty = bindingExpression.ParentBinding.Path.Path.Split('.');
                var type = bindingExpression.DataItem.GetType();
                System.Reflection.PropertyInfo propertyinfo = null;

                foreach (var property in splittedProperty)
                {
                    if (property == null)
                    {
                        continue;
                    }
                    propertyinfo = type.GetProperty(property);
                    type = propertyinfo.PropertyType;
                }

                if (propertyinfo != null)
                {
                    var maxLenghtAttribute = propertyinfo.GetCustomAttribute<MaxLengthAttribute>();

                    if (maxLenghtAttribute != null)
                    {
                        return maxLenghtAttribute.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Severity.Warning, nameof(GetMaxLenght));
                Logger.Log(ex.StackTrace, Severity.Warning, nameof(GetMaxLenght));
            }

            return int.MaxValue;
        }

        /// <summary>
        /// The cleanup runs in this order: filter the characters, check against MaxValue, append
        /// the currency symbol, run the mandatory check, then apply MinValue. CheckMaxValue returns
        /// true when the value is within the limit, so the first branch keeps the cleaned text.
        /// When OnlyNumbers is on without separators, dots are dropped: "1.234" becomes "1234".
        /// </summary>
        private void SetText()
        {
            ReplaceUnsupportedChars();

            var res = Content.Text;

            var needToReplace = CheckMaxValue(res);

            if (needToReplace)
            {
                Text = OnlyNumbers && !ShowSeparators ? res.Replace(".", "") : res;

            }
            else
            {
                // MaxValue cannot be null here, because CheckMaxValue returns true whenever it is
                // null. The maximum is written to both Text and Content before the warning dialog
                // is shown.
                var maxValue = OnlyNumbers && !ShowSeparators ? MaxValue.Replace(".", "") : MaxValue;
                Text = maxValue;
                Content.Text = maxValue;
                ShowWarning();
            }

            // The symbol is added to Content.Text only. Text stays without it, so the MinValue
            // parse below works on the bare number.
            AddCurrencySymbol();
            CheckMandatory();

            if (MinValue != null)
            {
                decimal minValue;
                decimal value;
                if (decimal.TryParse(MinValue, out minValue) && decimal.TryParse(Text, out value))
                {
                    if (value < minValue)
                    {
                        Text = MinValue;
                    }
                }
            }
        }

        /// <summary>
        /// An existing " symbol" is removed and then appended once, so repeated calls never add it
        /// twice. For example, "12,50 €" stays "12,50 €". Blank text or a blank symbol leaves
        /// Content unchanged.
        /// </summary>
        private void AddCurrencySymbol()
        {
            if (string.IsNullOrWhiteSpace(CurrencySymbol) || string.IsNullOrWhiteSpace(Content.Text)) return;

            var res = Content.Text;
            var currencyWithBlank = $" {CurrencySymbol}";

            res = res.Replace(currencyWithBlank, "");
            res = res.Insert(res.Length, currencyWithBlank);

            Content.Text = res;
        }


        /// <summary>
        /// When AllowDecimal is false, Text is set to the part before the first comma.
        /// TextPropertyChanged then updates Content.Text, so the filters below read the shortened
        /// text: "12,7" becomes "12". After filtering, at most one comma remains, and anything
        /// after a second comma is dropped, so "1,2,3" becomes "1,2".
        /// </summary>
        private void ReplaceUnsupportedChars()
        {
            if (OnlyNumbers && string.IsNullOrWhiteSpace(Content.Text) && FillWithZero)
            {
                Text = "0";
                Content.Text = "0";
                return;
            }

            if (OnlyNumbers && !AllowDecimal && !string.IsNullOrWhiteSpace(Content.Text))
            {
                var texts = Content.Text.Split(',');
                if (texts.Length > 1)
                {
                    Text = texts[0];
                }
            }

            var res = Content.Text;

            if (OnlyNumbers)
            {
                if (FillZeroDigit && DigitCount > 0 && decimal.TryParse(res, out decimal numberValue))
                {
                    // For example, with DigitCount 2 in a culture that uses a comma for decimals,
                    // 1234,5 becomes "1.234,50". The filter below keeps the dots and the comma.
                    res = numberValue.ToString("N" + DigitCount, CultureInfo.CurrentCulture);
                }

                res = new string(res.Where(c => char.IsDigit(c) || c.Equals(',') || c.Equals('-') || c.Equals('.')).ToArray());

                var splittedStr = res.Split(',');

                if (splittedStr.Length > 2)
                {
                    res = $"{splittedStr[0]},{splittedStr[1]}";
                }
            }
            else
            {
                if (RegEx != null)
                {
                    var reg = new Regex(RegEx);
                    if (!string.IsNullOrEmpty(res))
                    {
                        res = reg.Replace(res, "");
                    }
                }
            }

            Text = res;
            Content.Text = res;
        }

        /// <summary>
        /// Returns false only when both the text and the trimmed MaxValue parse and the text is
        /// larger. For example, with MaxValue " 100 ", "150" gives false. A null MaxValue, or text
        /// that does not parse such as "abc", gives true.
        /// </summary>
        private bool CheckMaxValue(string res)
        {
            if (MaxValue != null)
            {
                var max = MaxValue;
                max = max.Trim();

                var canBeParsed = decimal.TryParse(res, out decimal resValue);
                var canBeParsedMax = decimal.TryParse(max, out decimal maxValue);

                if (canBeParsed && canBeParsedMax != false)
                {
                    if (resValue > maxValue)
                    {
                        return false;
                    }
                }
            }
            else
                return true;

            return true;
        }

        /// <summary>
        /// The text falls back to MaxValue when no alert string is set. The dialog operation is
        /// started and not awaited, so SetText continues at once while the dialog is open.
        /// </summary>
        private void ShowWarning()
        {
            try
            {
                var max = MaxValueAlertString ?? MaxValue;
                var dlg = new global::Windows.UI.Popups.MessageDialog("Der maximale Wert beträgt " + max, "Achtung");
                var okButton = new global::Windows.UI.Popups.UICommand("OK");
                dlg.Commands.Add(okButton);
                dlg.ShowAsync();
            }
            
            catch (Exception ex)
            {
                Logger.Log(ex.Message, Severity.Error, nameof(ShowWarning));
                Logger.Log(ex.StackTrace, Severity.Error, nameof(ShowWarning));
            }
        }


        /// <summary>
        /// All three checks write to the same ErrorMessage element, so the order of the calls
        /// decides which text and visibility are left on screen.
        /// </summary>
        private void CheckIfValid()
        {
            CheckMandatory();
            CheckEmail();
            CheckMinLength();
        }

        private void CheckMinLength()
        {
            // Empty text is left to the mandatory check, and no message appears while a selection
            // is active.
            if (Content.Text.Length < MinLength && Content.SelectedText.Length == 0 && Content.Text.Length != 0 && ShowErrorMessage)
            {
                ErrorMessage.Text = $"Der Inhalt darf nicht kürzer als {MinLength} Zeichen sein.";
                ErrorMessage.Visibility = Visibility.Visible;
            }
            else
            {
                ErrorMessage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Here isValid is true when the control and Enabled are both on and Text is blank. That is
        /// the state that shows the mandatory message with a dark red border. The command receives
        /// the negation, so an enabled, empty field sends false. When IsEnabled is false, the
        /// border brush is made fully transparent.
        /// </summary>
        private void CheckMandatory()
        {
            if (!IsMandatory)
            {
                ErrorMessage.Visibility = Visibility.Collapsed;
                return;
            }

            var isValid = IsEnabled && Enabled && string.IsNullOrWhiteSpace(Text);

            if (TextfieldValidationChangedCommand != null)
            {
                if (isValid != _isInvalid)
                {
                    TextfieldValidationChangedCommand.Execute(!isValid);
                }
            }

            if (ShowErrorMessage)
            {
                ErrorMessage.Text = "Pflichtfeld";
                ErrorMessage.Visibility = isValid ? Visibility.Visible : Visibility.Collapsed;
                Content.BorderBrush = isValid
                    ? new SolidColorBrush(Windows.UI.Colors.DarkRed)
                    : new SolidColorBrush(Windows.UI.Colors.DimGray);

                if (!IsEnabled)
                    Content.BorderBrush.Opacity = 0;
            }

            _isInvalid = isValid;
        }

        private void CheckEmail()
        {
            if (!IsEmail) return;

            // Blank text counts as valid, so an empty field is left to the mandatory check.
            _emailIsValid =
                string.IsNullOrWhiteSpace(Text) ||
                Prinonor.Common.Validation.IsValidEmailAddress(Text);

            if (ShowErrorMessage)
            {
                ErrorMessage.Text = "Keine gültige E-Mail Adresse";
                ErrorMessage.Visibility = _emailIsValid ? Visibility.Collapsed : Visibility.Visible;

                if (!_emailIsValid)
                {
                    ErrorMessage.Text = "Keine gültige E-Mail Adresse";
                }
            }
            else
            {
                ErrorMessage.Visibility = Visibility.Collapsed;
            }

            if (EmailValidationChangedCommand != null)
            {
                if (_emailIsValid != _lastEmailState)
                {
                    _lastEmailState = _emailIsValid;
                    EmailValidationChangedCommand.Execute(_emailIsValid);
                }
            }
        }

        /// <summary>
        /// Removes CurrencySymbol, removes dots when ShowSeparators is on, and always removes "€".
        /// For example, "1.234,50" with separators gives "1234,50". A null Text gives an empty
        /// string.
        /// </summary>
        public string GetPlainText()
        {
            var text = Text ?? string.Empty;

            if (CurrencySymbol != null)
                text = text.Replace(CurrencySymbol, "");

            if (ShowSeparators)
                text = text.Replace(".", "");

            return text.Replace("€", "");
        }

        /// <summary>
        /// Does the same maximum handling as SetText, but returns the result instead of writing it
        /// to Text or Content, and does not apply MinValue. The text checked against MaxValue is
        /// the result of AddTwoDecimals, not the raw bound value.
        /// </summary>
        private string SetTextOnBinding(string text)
        {
            if (!ValidateOnBinding) return text;

            var res = text.AddTwoDecimals();

            var needToReplace = CheckMaxValue(res);

            if (needToReplace)
            {
                text = OnlyNumbers && !ShowSeparators ? res.Replace(".", "") : res;
            }
            else
            {
                var maxValue = OnlyNumbers && !ShowSeparators ? MaxValue.Replace(".", "") : MaxValue;
                text = maxValue;
                ShowWarning();
            }

            text = AddCurrencySymbolOnBinding(text);
            return text;
        }

        /// <summary>
        /// Works like AddCurrencySymbol on a string passed in: any " symbol" is removed, then
        /// appended once. The string is returned as it came when it or the symbol is blank.
        /// </summary>
        private string AddCurrencySymbolOnBinding(string text)
        {
            if (string.IsNullOrWhiteSpace(CurrencySymbol) || string.IsNullOrWhiteSpace(text)) return text;

            var res = text;
            var currencyWithBlank = $" {CurrencySymbol}";

            res = res.Replace(currencyWithBlank, "");
            res = res.Insert(res.Length, currencyWithBlank);

            return res;
        }
    }
}
