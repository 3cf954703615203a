/*
 * Restricts a TextBox to numeric entry and keeps its text in step with the IntValue and
 * DoubleValue dependency properties. Key handlers filter keystrokes as they are typed and turn a
 * comma or period into the invariant "." separator. ParseInput runs on Return, on focus loss and
 * from every property change callback, and it rounds, clamps and rewrites the text. Setting either
 * value property writes the text and re-parses, and re-parsing writes the value back; the loop
 * ends once the value stops changing, because WPF raises change callbacks only for a new effective
 * value. IsDecimal decides whether DoubleValue or IntValue is the one kept current.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALROVO.Controls.Wpf
{
    /// <summary>
    /// Numeric textbox control, specify <see cref="IsDecimal"/> for decimal number support
    /// </summary>
    public class NumericTextBox : TextBox
    {
        # region private fields

        /// <summary>
        /// Key seen by the previous PreviewKeyDown. It is read only to let C through when it
        /// follows Ctrl, so Ctrl+C copy still works.
        /// </summary>
        private Key m_LastKey;

        /// <summary>
        /// Set by PreviewKeyDown when a separator key is blocked, so PreviewKeyUp skips rewriting
        /// the text for that same keystroke.
        /// </summary>
        private bool m_decimalSeparatorHandled;

        # endregion

        # region public properties

        /// <summary>
        /// Decimal precision (round to specified precision)
        /// </summary>
        public int DecimalPrecision
        {
            // Number of digits kept after the point by Math.Round in ParseInput. The property has
            // no change callback, so a new value takes effect only at the next parse.
            get { return (int) GetValue(DecimalPrecisionProperty); }
            set { SetValue(DecimalPrecisionProperty, value); }
        }

        /// <summary>
        /// Min value of number
        /// </summary>
        public double MinValue
        {
            // Lower bound applied by ParseInput and by both coerce callbacks; changing it
            // re-parses the text through Update.
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// Max value of the number
        /// </summary>
        public double MaxValue
        {
            // Upper bound, applied the same way as MinValue and also re-parsed through Update when
            // changed.
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Wheter its a decimal number
        /// </summary>
        public bool IsDecimal
        {
            // True by default. When true, the text is parsed as a double into DoubleValue;
            // otherwise it is parsed as an int into IntValue.
            get { return (bool) GetValue(IsDecimalProperty); }
            set { SetValue(IsDecimalProperty, value); }
        }

        /// <summary>
        /// Wheter number should be positive
        /// </summary>
        public bool IsPositive
        {
            // When true, the minus key is refused and parsed values below zero are raised to zero.
            get { return (bool) GetValue(IsPositiveProperty); }
            set { SetValue(IsPositiveProperty, value); }
        }

        /// <summary>
        /// Int value of the number
        /// </summary>
        public int IntValue
        {
            // ParseInput updates this only when IsDecimal is false; setting it rewrites the text
            // from the coerced integer.
            get { return (int) GetValue(IntValueProperty); }
            set { SetValue(IntValueProperty, value); }
        }

        /// <summary>
        /// Double value of the number
        /// </summary>
        public double DoubleValue
        {
            // ParseInput updates this only when IsDecimal is true. Its NaN default also serves as
            // the fallback for text that fails to parse.
            get { return (double) GetValue(DoubleValueProperty); }
            set { SetValue(DoubleValueProperty, value); }
        }

        # endregion

        # region dependency properties

        /// <summary>
        /// The fields below are assigned only here, so every property is registered in this
        /// constructor. Each of them binds two-way by default.
        /// </summary>
        static NumericTextBox()
        {
            // Points the default style key at this type, so a theme style keyed to NumericTextBox
            // is looked up instead of the TextBox one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NumericTextBox),
                new FrameworkPropertyMetadata(typeof (NumericTextBox)));

            var isDecimalMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = true,
                PropertyChangedCallback = IsDecimalPropertyChangedCallback,
                BindsTwoWayByDefault = true
            };
            IsDecimalProperty = DependencyProperty.Register("IsDecimal", typeof (bool),
                typeof (NumericTextBox), isDecimalMetadata);

            var isPositiveMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = false,
                PropertyChangedCallback = IsPositivePropertyChangedCallback,
                BindsTwoWayByDefault = true
            };
            IsPositiveProperty = DependencyProperty.Register("IsPositive", typeof (bool),
                typeof (NumericTextBox), isPositiveMetadata);

            // The MinValue and MaxValue defaults span the whole double range, so clamping changes
            // nothing until one of them is set.
            var minValueMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = double.MinValue,
                PropertyChangedCallback = Update,
                BindsTwoWayByDefault = true
            };
            MinValueProperty = DependencyProperty.Register("MinValue", typeof (double),
                typeof (NumericTextBox), minValueMetadata);

            var maxValueMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = double.MaxValue,
                PropertyChangedCallback = Update,
                BindsTwoWayByDefault = true
            };
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof (double),
                typeof (NumericTextBox), maxValueMetadata);

            var intValueMetaData = new FrameworkPropertyMetadata
            {
                DefaultValue = 0,
                PropertyChangedCallback = IntValuePropertyChangedCallback,
                CoerceValueCallback = CoerceIntValueCallback,
                BindsTwoWayByDefault = true
            };
            IntValueProperty = DependencyProperty.Register("IntValue", typeof (int),
                typeof (NumericTextBox), intValueMetaData);

            // Defaults to NaN. CoerceDoubleValueCallback clamps every assigned value before the
            // change callback sees it.
            var doubleValueMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = double.NaN,
                PropertyChangedCallback = DoubleValuePropertyChangedCallback,
                CoerceValueCallback = CoerceDoubleValueCallback,
                BindsTwoWayByDefault = true
            };
            DoubleValueProperty = DependencyProperty.Register("DoubleValue", typeof (double),
                typeof (NumericTextBox), doubleValueMetadata);

            // Rounds to six places unless set otherwise.
            var fractionMetadata = new FrameworkPropertyMetadata
            {
                DefaultValue = 6,
                BindsTwoWayByDefault = true
            };
            DecimalPrecisionProperty = DependencyProperty.Register("DecimalPrecision", typeof (int),
                typeof (NumericTextBox), fractionMetadata);
        }

        private static readonly DependencyProperty DecimalPrecisionProperty;
        private static readonly DependencyProperty MinValueProperty;
        private static readonly DependencyProperty MaxValueProperty;
        private static readonly DependencyProperty IsDecimalProperty;
        private static readonly DependencyProperty IsPositiveProperty;
        private static readonly DependencyProperty DoubleValueProperty;
        private static readonly DependencyProperty IntValueProperty;

        /// <summary>
        /// Validation on values
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Change callback for MinValue and MaxValue: it re-parses the current text so the
            // shown value is clamped to the new range.
            var numericTextBox = d as NumericTextBox;
            numericTextBox.ParseInput();
        }

        /// <summary>
        /// Called, when <see cref="IntValue"/> property changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void IntValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox1 = d as NumericTextBox;
            var numericTextBox2 = d as NumericTextBox;
            // Writes the coerced integer back as invariant text and then re-parses. The re-parse
            // sets IntValue to the same value, so no further callback fires.
            numericTextBox2.Text = numericTextBox2.IntValue.ToString(CultureInfo.InvariantCulture.NumberFormat);
            numericTextBox1.ParseInput();
        }

        /// <summary>
        /// Coerces <see cref="DoubleValue"/> into the range of <see cref="MinValue"/> and <see cref="MaxValue"/>
        /// </summary>
        /// <param name="d"></param>
        /// <param name="baseValue"></param>
        /// <returns></returns>
        private static object CoerceDoubleValueCallback(DependencyObject d, object baseValue)
        {
            var numericTextBox = d as NumericTextBox;
            // Clamps into [MinValue, MaxValue]. With MinValue 0 and MaxValue 10, 12.5 becomes 10
            // and -3 becomes 0. NaN stays NaN, because Math.Max and Math.Min return NaN when
            // either argument is NaN.
            return Math.Min(Math.Max((double) baseValue, numericTextBox.MinValue), numericTextBox.MaxValue);
        }

        /// <summary>
        /// Coerces <see cref="IntValue"/> into the range of <see cref="MinValue"/> and <see cref="MaxValue"/>
        /// </summary>
        /// <param name="d"></param>
        /// <param name="baseValue"></param>
        /// <returns></returns>
        private static object CoerceIntValueCallback(DependencyObject d, object baseValue)
        {
            var numericTextBox = d as NumericTextBox;
            // The bounds are doubles, so the clamp runs through double. With MinValue 10, a base
            // of 3 gives Math.Max(3, 10.0) = 10.0, cast to 10, and then Math.Min(10, MaxValue) is
            // cast back to int.
            return (int)Math.Min((int)Math.Max((int)baseValue, numericTextBox.MinValue), numericTextBox.MaxValue);
        }

        /// <summary>
        /// Called, when <see cref="DoubleValue"/> property changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void DoubleValuePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox1 = d as NumericTextBox;
            var numericTextBox2 = d as NumericTextBox;
            // Same path as for IntValue, but formatted as a double with the invariant format, so
            // 2.5 becomes "2.5" whatever the current culture.
            numericTextBox2.Text = numericTextBox2.DoubleValue.ToString(CultureInfo.InvariantCulture.NumberFormat);
            numericTextBox1.ParseInput();
        }

        /// <summary>
        /// Called, when <see cref="IsPositiveProperty"/> property changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void IsPositivePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = d as NumericTextBox;
            // Drops a leading minus so the re-parse starts from a non-negative number; ParseInput
            // then applies the flag and the bounds.
            if (numericTextBox.Text.StartsWith("-"))
                numericTextBox.Text = numericTextBox.Text.Remove(0, 1);
            numericTextBox.ParseInput();
        }

        /// <summary>
        /// Called, when <see cref="IsDecimalProperty"/> property changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void IsDecimalPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numericTextBox = d as NumericTextBox;
            // Switching to integer mode truncates the text toward zero before re-parsing, so "3.7"
            // becomes "3" and "-3.7" becomes "-3". Text that does not parse becomes the IntValue
            // default, 0. This step is needed because int.TryParse in ParseInput rejects a nonzero
            // fractional part.
            if (!numericTextBox.IsDecimal)
            {
                double doubleValue;
                if (!double.TryParse(numericTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat,
                                     out doubleValue))
                {
                    doubleValue = (int) IntValueProperty.DefaultMetadata.DefaultValue;
                }
                numericTextBox.Text = ((int) doubleValue).ToString();
            }
            numericTextBox.ParseInput();
        }

        /// <summary>
        /// Validate and parse input number
        /// </summary>
        protected void ParseInput()
        {
            // Empty text resets both values to zero without rewriting the text, so the box can
            // stay blank.
            if (Text == null || Text == string.Empty)
            {
                DoubleValue = 0;
                IntValue = 0;
                return;
            }

            if (IsDecimal)
            {
                double doubleValue;
                // Parses with the invariant culture to match the "." separator the key handlers
                // enforce. Text that fails to parse becomes NaN, which passes through rounding and
                // both clamps unchanged and is written back as "NaN".
                if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat,
                                     out doubleValue))
                    doubleValue = (double) DoubleValueProperty.DefaultMetadata.DefaultValue;
                // Rounding comes before clamping. With precision 2 and MaxValue 3.14, "3.149"
                // rounds to 3.15 and is then lowered to 3.14.
                doubleValue = Math.Round(doubleValue, DecimalPrecision);

                if (IsPositive)
                    doubleValue = Math.Max(doubleValue, 0);
                doubleValue = Math.Max(doubleValue, MinValue);
                doubleValue = Math.Min(doubleValue, MaxValue);

                DoubleValue = doubleValue;

                // Rewrites the text in canonical invariant form, so "007.50" shows as "7.5".
                SetValue(TextProperty, doubleValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
            else
            {
                int intValue;
                // NumberStyles.Float accepts a decimal point only when the value is still whole.
                // "12.0" gives 12, while "12.5" fails and falls back to 0.
                if (!int.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out intValue))
                    intValue = (int) IntValueProperty.DefaultMetadata.DefaultValue;

                if (IsPositive)
                    intValue = Math.Max(intValue, 0);
                // Each clamp is computed in double against the double bounds and then cast back;
                // with the default bounds the value passes through unchanged.
                intValue = (int) Math.Max(intValue, MinValue);
                intValue = (int) Math.Min(intValue, MaxValue);

                IntValue = intValue;

                // Writes the text back from IntValue, which holds the coerced value.
                SetValue(TextProperty, IntValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
            }
        }

        # endregion


        # region constructors

        /// <summary>
        /// Constructor 
        /// </summary>
        public NumericTextBox()
        {
            InitializeNumericTextBox();
            // PreviewKeyDown filters keys before they insert anything, and PreviewKeyUp normalizes
            // the separator after the character is in. KeyDown commits on Return, and LostFocus
            // commits when the user leaves the box.
            PreviewKeyDown += NumericTextBox_PreviewKeyDown;
            KeyDown += NumericTextBox_KeyDown;
            LostFocus += NumericTextBox_LostFocus;
            PreviewKeyUp += NumericTextBox_PreviewKeyUp;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        private void InitializeNumericTextBox()
        {
        }

        # endregion


        # region event handlers

        /// <summary>
        /// Corrects decimal separator to the invariant one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumericTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // A separator blocked in PreviewKeyDown inserted nothing, so there is nothing to
            // normalize.
            if (m_decimalSeparatorHandled)
                return;

            if (e.Key == Key.OemComma || e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // Both "." and "," become the invariant ".", so "3,5" becomes "3.5". The caret is
                // then placed just after the separator so typing continues from there.
                Text = Text.Replace(".", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                Text = Text.Replace(",", CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator);
                CaretIndex = Text.IndexOf(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator) + 1;
            }
        }

        private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ParseInput();
        }

        private void NumericTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the entry and is marked handled so it goes no further.
            if (e.Key == Key.Return)
            {
                ParseInput();
                e.Handled = true;
            }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void NumericTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Works as a whitelist. Editing, navigation and digit keys pass untouched, and every
            // key reaching default, including Shift, Ctrl and letters, is swallowed.
            switch (e.Key)
            {
                case Key.Back:
                case Key.Tab:
                case Key.Return:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Right:
                case Key.Delete:
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    {
                        break;
                    }
                // A minus is accepted only as the first character, only once, and only when
                // negatives are allowed.
                case Key.OemMinus:
                case Key.Subtract:
                    {
                        if ((CaretIndex != 0) || (Text.Contains("-")) || (IsPositive))
                        {
                            e.Handled = true;
                        }
                        break;
                    }
                // A separator is accepted only in decimal mode and only while the text holds no
                // "." yet. PreviewKeyUp turns commas into ".", so a second separator of either
                // kind is caught here.
                case Key.OemPeriod:
                case Key.OemComma:
                case Key.Decimal:
                    {
                        if ((!Text.Contains(CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator)) && (IsDecimal))
                        {
                            m_decimalSeparatorHandled = false;
                        }
                        else
                        {
                            m_decimalSeparatorHandled = true;
                            e.Handled = true;
                        }

                        break;
                    }
                // C passes only right after a Ctrl key, so Ctrl+C works while a bare C is blocked.
                // The Ctrl press itself falls into default and is swallowed, but it still lands in
                // m_LastKey. Resetting m_LastKey to LeftCtrl and returning keeps repeated C
                // presses working while Ctrl stays held.
                case Key.C:
                    {
                        if (m_LastKey != Key.LeftCtrl && (m_LastKey != Key.RightCtrl))
                        {
                            e.Handled = true;
                        }
                        else
                        {
                            m_LastKey = Key.LeftCtrl;
                            return;
                        }
                        break;
                    }
                // V and X pass with no check, so text pasted or cut here is not filtered by this
                // handler. It is validated only when ParseInput runs on Return or focus loss.
                case Key.V:
                case Key.X:
                    {
                        break;
                    }
                default:
                    {
                        e.Handled = true;
                        break;
                    }
            }

            // Records every key, blocked or not, for the Ctrl+C check.
            m_LastKey = e.Key;
        }

        # endregion
    }
}
