/*
 * A single-line numeric TextBox that keeps a double Value clamped to MinValue..MaxValue, with
 * EmptyValue as a marker for "no value". Input is filtered in layers. OnPreviewKeyDown lets
 * through only digit, minus, period and editing keys and turns Up and Down into 0.1 steps.
 * OnPreviewTextInput rejects a misplaced or second minus or period. OnTextChanged strips a stray
 * minus and extra fraction digits and updates Value once the text is a complete decimal. On losing
 * focus the text is parsed again and rewritten with one decimal, and every Value change rewrites
 * Text in the same form. Keyboard paste, the right-click release and the IME are turned off.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    public sealed class DecimalTextBox : TextBox
    {
        /// <summary>
        /// Defaults to double.MinValue, the same as EmptyValue's default, so a new box counts as
        /// empty and OnValueChanged leaves its Text alone.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty MinValueProperty;
        public static readonly DependencyProperty MaxValueProperty;
        /// <summary>
        /// Marker value: setting Value to exactly this skips clamping, and OnValueChanged then
        /// leaves the Text unchanged.
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty;
        public static readonly DependencyProperty DefaultValueProperty;
        /// <summary>
        /// Limits fraction digits while typing (default 1); the displayed text is always formatted
        /// with one decimal regardless.
        /// </summary>
        public static readonly DependencyProperty PrecisionProperty;

        static DecimalTextBox()
        {
            ValueProperty =
                DependencyProperty.Register(
                    "Value", typeof(double), typeof(DecimalTextBox), new UIPropertyMetadata(double.MinValue, OnValueChanged));
            MinValueProperty =
                DependencyProperty.Register(
                    "MinValue", typeof(double), typeof(DecimalTextBox), new UIPropertyMetadata(double.MinValue));
            MaxValueProperty =
                DependencyProperty.Register(
                    "MaxValue", typeof(double), typeof(DecimalTextBox), new UIPropertyMetadata(double.MaxValue));
            // EmptyValue also calls OnValueChanged, so changing the marker rechecks whether the
            // current Value should be shown.
            EmptyValueProperty =
                DependencyProperty.Register(
                    "EmptyValue", typeof(double), typeof(DecimalTextBox), new UIPropertyMetadata(double.MinValue, OnValueChanged));
            DefaultValueProperty =
                DependencyProperty.Register(
                    "DefaultValue", typeof(double), typeof(DecimalTextBox), new UIPropertyMetadata(0.0));
            PrecisionProperty =
                DependencyProperty.Register(
                    "Precision", typeof(int), typeof(DecimalTextBox), new UIPropertyMetadata(1));

            // 英語モードでキーを押しても日本語変換が起動しないように設定
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(
              typeof(DecimalTextBox),
              new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Ctrl+V and Shift+Insert are bound to NotACommand, so keyboard paste does nothing.
        /// </summary>
        public DecimalTextBox()
        {
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));
            this.LostFocus += DecimalTextBox_LostFocus;
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        /// <summary>
        /// Checks run in order: the empty marker is accepted as is, an in-range value is stored,
        /// and anything else is clamped. With range 0 to 10, 12 becomes 10 and -3 becomes 0. NaN
        /// fails every comparison and leaves Value unchanged. Only this CLR setter clamps; SetValue
        /// or a binding writing the property directly does not.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            {
                if (value == EmptyValue)
                {
                    SetValue(ValueProperty, value);
                    return;
                }
                if (MinValue <= value && value <= MaxValue)
                {
                    SetValue(ValueProperty, value);
                    return;
                }
                if (value < MinValue)
                {
                    SetValue(ValueProperty, MinValue);
                    return;
                }
                if (value > MaxValue)
                {
                    SetValue(ValueProperty, MaxValue);
                    return;
                }
            }
        }
        public double EmptyValue
        {
            get { return (double)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }
        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Formats with one decimal, so 3.14 shows as "3.1". That text then passes through
        /// OnTextChanged, which, when 3.1 lies within range, stores 3.1 back into Value, leaving
        /// the stored value equal to what is shown.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            DecimalTextBox dtextBox = obj as DecimalTextBox;
            if (dtextBox.Value != dtextBox.EmptyValue)
            {
                //小数点第1位(固定)しか画面表示しない　→　そもそも入力値チェックしているためMinValue, MaxValueの範囲でしか入らない。
                dtextBox.Text = dtextBox.Value.ToString("0.0", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// LostFocus
        /// Textを再計算するイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DecimalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            //全部選択するときに再計算を挟む必要があり、Dispatcherを経由する
            this.Dispatcher.BeginInvoke(((Action)(() =>
            {
                double val;
                // Empty or unparsable text falls back to DefaultValue, and parsed text goes
                // through the clamping setter: with a maximum of 10, "25" becomes 10.
                var result = double.TryParse(this.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
                if (result)
                {
                    this.Value = val;
                }
                else
                {
                    this.Value = this.DefaultValue;
                }

                // Rewrites the text with one decimal, so "7" becomes "7.0" and empty text becomes
                // "0.0" with the default DefaultValue.
                this.Text = this.Value.ToString("0.0", CultureInfo.InvariantCulture);
            })));
        }

        /// <summary>
        /// Repairs the text after each change, then updates Value. Only the first minus found is
        /// removed, and only if it is not at index 0. A fraction longer than Precision loses its
        /// last character; because setting Text raises this method again, "1.234" with Precision 1
        /// is trimmed step by step to "1.2". Value is set only when the text parses, is within
        /// range and contains digits, a point and digits, so "5", "5." and ".5" leave Value
        /// unchanged. The pattern is not anchored, so "-1.5" matches.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            var text = this.Text;

            // マイナス記号は先頭にあること
            var hyphenIndex = text.IndexOf("-", System.StringComparison.OrdinalIgnoreCase);
            if (hyphenIndex > 0)
            {
                text = text.Remove(hyphenIndex, 1);
                this.Text = text;
                this.Select(this.Text.Length, 0);
            }

            var decimalPoint = text.IndexOf(".", System.StringComparison.OrdinalIgnoreCase);
            if (decimalPoint != -1)
            {
                var precision = text.Substring(decimalPoint + 1);
                if (precision.Length > this.Precision)
                {
                    text = text.Substring(0, text.Length - 1);
                    this.Text = text;
                    this.Select(this.Text.Length, 0);
                }
            }

            double val;
            var result = double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
            if (result)
            {
                try
                {
                    bool isValid = System.Text.RegularExpressions.Regex.IsMatch(text, @"[0123456789]{1,}\.[0123456789]{1,}")
                                     && this.MinValue <= val && val <= this.MaxValue;

                    if (isValid)
                        this.Value = val;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// A minus that is present and lies at or after the caret blocks any typed text unless the
        /// selection covers it; with "-5" and the caret at 0, typing "3" is rejected. A minus is
        /// accepted only at position 0, and only when no minus exists or the existing one is
        /// selected for replacement. A second period is rejected unless the existing one is
        /// selected.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var text = this.Text;

            // 「-」記号が入力位置より右にあるか
            var isLeftHyphen = this.SelectionStart <= text.IndexOf("-", System.StringComparison.OrdinalIgnoreCase)
                                && this.SelectedText.IndexOf("-", System.StringComparison.OrdinalIgnoreCase) < 0;

            if (isLeftHyphen)
            {
                e.Handled = true;
                return;
            }

            if (e.Text == "-")
            {
                // 「-」記号が２個目は却下
                var hyphenIndex = text.IndexOf("-", System.StringComparison.OrdinalIgnoreCase);
                if (this.SelectionStart != 0)
                {
                    e.Handled = true;
                    return;
                }
                if (hyphenIndex >= 0
                    && this.SelectedText.IndexOf("-", System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (e.Text == ".")
            {
                // 「.」記号が２個目は却下
                if (text.IndexOf(".", System.StringComparison.OrdinalIgnoreCase) >= 0
                    && this.SelectedText.IndexOf(".", System.StringComparison.OrdinalIgnoreCase) < 0)
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Every key outside the list, and every key pressed with Shift, is marked handled, so
        /// letters, Home, End and shifted symbols never reach the box. Up and Down are not in the
        /// list and are handled here: if Value is empty, valid parsed text or DefaultValue is
        /// adopted; otherwise Value moves by 0.1, and the setter clamps any overshoot, so 0.95 with
        /// a maximum of 1.0 becomes 1.0.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!((Key.D0 <= e.Key && e.Key <= Key.D9)          // キーボード「０」「９」
              || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) // テンキー「０」「９」
              || e.Key == Key.OemMinus                          // キーボード「-」
              || e.Key == Key.Subtract                          // テンキー「-」
              || e.Key == Key.OemPeriod                         // キーボード「.」
              || e.Key == Key.Decimal                           // テンキー「.」
              || e.Key == Key.Back                              // <- Backspace
              || e.Key == Key.Delete                            // Delete
              || e.Key == Key.Tab                               // Tab
              || e.Key == Key.Left                              // Left
              || e.Key == Key.Right)                            // Right
                ||
                (Keyboard.Modifiers & ModifierKeys.Shift) > 0) // シフトキー
            {
                if (e.Key == Key.Up)
                {
                    if (this.Value == this.EmptyValue)
                    {
                        double val;
                        var success = double.TryParse(this.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
                        if (success)
                        {
                            if (IsValidValue(val))
                            {
                                this.Value = val;
                            }
                            else
                            {
                                this.Value = this.DefaultValue;
                            }
                        }
                        else
                        {
                            this.Value = this.DefaultValue;
                        }
                    }
                    else if (this.Value < this.MaxValue)
                    {
                        this.Value += 0.1;
                    }

                    // Selecting all after a step lets the next typed digit replace the whole
                    // value.
                    this.SelectAll();
                }
                else if (e.Key == Key.Down)
                {
                    if (this.Value == this.EmptyValue)
                    {
                        double val;
                        var success = double.TryParse(this.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out val);
                        if (success)
                        {
                            if (IsValidValue(val))
                            {
                                this.Value = val;
                            }
                            else
                            {
                                this.Value = this.DefaultValue;
                            }
                        }
                        else
                        {
                            this.Value = this.DefaultValue;
                        }
                    }
                    else if (this.Value > this.MinValue)
                    {
                        this.Value -= 0.1;
                    }

                    this.SelectAll();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Marks the right-button release handled before the TextBox sees it, which keeps its
        /// standard context menu, and the Paste on it, from opening.
        /// </summary>
        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private bool IsValidValue(double val)
        {
            return this.MinValue <= val && val <= this.MaxValue;
        }
    }
}
