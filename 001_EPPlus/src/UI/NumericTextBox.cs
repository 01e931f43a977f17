/*
 * Integer-only text box that keeps the Value dependency property and the Text in step while
 * limiting input to the MinValue to MaxValue range. OnPreviewKeyDown lets only unshifted digits
 * and editing or navigation keys through, and Up and Down step the value; paste shortcuts and the
 * input method are switched off. Each text change passes through OnTextChanged, which strips
 * leading zeros, parses the text, and either rolls back an out-of-range edit (strict mode) or
 * marks the box empty, then writes Value. The Value setter clamps, and OnValueChanged writes the
 * number back to Text unless _isEmpty holds that back. On focus loss the text is rechecked once
 * pending events have run and replaced by a valid number.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
	/// <summary>
	/// 数値のTextBox
	/// </summary>
	public sealed class NumericTextBox : TextBox
	{
		/// <summary>
		/// 選択中の数値。数値として設定されているなら見ればよい。変換に失敗していたら、DefaultValueとTextに反映する。
		/// </summary>
		public static readonly DependencyProperty ValueProperty
			= DependencyProperty.Register("Value", typeof(int), typeof(NumericTextBox),
			                              new UIPropertyMetadata(default(int), OnValueChanged));

		/// <summary>
		/// 最小値
		/// </summary>
		public static readonly DependencyProperty MinValueProperty
			= DependencyProperty.Register("MinValue", typeof(int), typeof(NumericTextBox),
			                              new UIPropertyMetadata(default(int)));

		/// <summary>
		/// 最大値
		/// </summary>
		public static readonly DependencyProperty MaxValueProperty
			= DependencyProperty.Register("MaxValue", typeof(int), typeof(NumericTextBox),
			                              new UIPropertyMetadata(int.MaxValue));

		/// <summary>
		/// 値が空の場合のデフォルト値
		/// </summary>
		public static readonly DependencyProperty EmptyValueProperty
			= DependencyProperty.Register("EmptyValue", typeof(int), typeof(NumericTextBox),
			                              new UIPropertyMetadata(int.MinValue, OnValueChanged));

		/// <summary>
		/// 値が不正な場合のデフォルト値
		/// </summary>
		public static readonly DependencyProperty DefaultValueProperty
			= DependencyProperty.Register("DefaultValue", typeof(int), typeof(NumericTextBox),
			                              new UIPropertyMetadata(int.MinValue, OnValueChanged));

		/// <summary>
		/// 入力時のチェックを厳しくするか？
		/// trueの場合、1に対して2を入力すると20となり範囲外の値を作れなくする。falseの場合は再変換されるので、20となっても120に変換される。
		/// </summary>
		public static readonly DependencyProperty IsStrictInputCheckProperty
			= DependencyProperty.Register("IsStrictInputCheck", typeof(bool), typeof(NumericTextBox),
			                              new UIPropertyMetadata(true));

		/// <summary>
		/// True while the text is empty or out of range in non-strict mode; while set, IsValidText
		/// reports invalid and OnValueChanged rewrites Text only for an in-range value in strict
		/// mode.
		/// </summary>
		private bool _isEmpty;
		
		static NumericTextBox()
		{
			// Turns the input method off for every NumericTextBox by default, so input arrives as
			// plain key events.
			InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(typeof(NumericTextBox),
			                                                          new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// 最小値
		/// </summary>
		public int MinValue { get { return (int)GetValue(MinValueProperty); } set { SetValue(MinValueProperty, value); } }

		/// <summary>
		/// 最大値
		/// </summary>
		public int MaxValue { get { return (int)GetValue(MaxValueProperty); } set { SetValue(MaxValueProperty, value); } }

		/// <summary>
		/// 選択中の数値。数値として設定されているなら見ればよい。変換に失敗していたら、DefaultValueとTextに反映する。
		/// </summary>
		public int Value {
			get {
				return (int)GetValue(ValueProperty);
			}
			set {
				// EmptyValue is stored as is even outside the range, which is how the empty state
				// keeps its marker value (int.MinValue by default).
				if (value == EmptyValue) {
					SetValue(ValueProperty, value);
					return;
				}
				
				if (MinValue <= value && value <= MaxValue) {
					SetValue(ValueProperty, value);
					return;
				}
				
				// Out-of-range values are clamped and Text is rewritten first: with a range of 1
				// to 100, setting 250 shows "100" and stores 100.
				if (value < MinValue) {
					Text = MinValue.ToString(CultureInfo.InvariantCulture);
					SetValue(ValueProperty, MinValue);
					return;
				}

				if (MaxValue < value) {
					Text = MaxValue.ToString(CultureInfo.InvariantCulture);
					SetValue(ValueProperty, MaxValue);
					return;
				}
			}
		}

		/// <summary>
		/// 値が空の場合のデフォルト値
		/// </summary>
		public int EmptyValue { get { return (int)GetValue(EmptyValueProperty); } set { SetValue(EmptyValueProperty, value); } }
		/// <summary>
		/// 値が不正な場合のデフォルト値
		/// </summary>
		public int DefaultValue { get { return (int)GetValue(DefaultValueProperty); } set { SetValue(DefaultValueProperty, value); } }
		
		/// <summary>
		/// 入力時のチェックを厳しくするか？
		/// trueの場合、1に対して2を入力すると20となり範囲外の値を作れなくする。falseの場合は再変換されるので、20となっても120に変換される。
		/// </summary>
		public bool IsStrictInputCheck {
			get { return (bool)GetValue(IsStrictInputCheckProperty); }
			set { SetValue(IsStrictInputCheckProperty, value); }
		}
		
		static private void OnValueChanged (DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var target = obj as NumericTextBox;
			if (e.Property.Name == "Value") {
				// Text is rewritten when the box isn't in the empty state, or when strict mode
				// receives an in-range value; only Value is handled, though EmptyValue and
				// DefaultValue changes also arrive here.
				if (!target._isEmpty || (target.IsStrictInputCheck && (int)e.NewValue >= target.MinValue && (int)e.NewValue <= target.MaxValue)) {
					// 再設定
					target.Text = target.Value.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		public NumericTextBox()
		{
			// 貼り付けるを殺す
			InputBindings.Add (new KeyBinding (ApplicationCommands.NotACommand, Key.V, ModifierKeys.Control));
			// Shift+Insert is the second paste shortcut mapped to no command.
			InputBindings.Add (new KeyBinding (ApplicationCommands.NotACommand, Key.Insert, ModifierKeys.Shift));

			// フォーカスを失った場合は正しいか再チェック
			LostFocus += NumericTextBox_LostFocus;
		}

		private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// デフォルト値だと、TextBoxのイベントに負けてSetValueが失敗するので、イベントの処理が行われるのを待つ
			this.Dispatcher.BeginInvoke(new Action(() => {
			                                       	
			                                       	// 正しい数値でないなら再設定
			                                       	if (!IsValidText(Text)) {
			                                       		// Clearing _isEmpty lets the value written below
			                                       		// show in Text again; parsable text goes through the
			                                       		// clamping setter, anything else falls back to
			                                       		// DefaultValue, so an emptied box shows DefaultValue
			                                       		// after losing focus.
			                                       		this._isEmpty = false;
			                                       		
			                                       		
			                                       		int number;
			                                       		if (int.TryParse(Text, out number)) {
			                                       			Value = number;
			                                       		} else {
					                                       	Value = DefaultValue;
					                                       	Text = DefaultValue.ToString(CultureInfo.InvariantCulture);
			                                       		}
			                                       		
			                                       	}
			                                       }));
		}
		
		/// <summary>
		/// Text is valid only when the box isn't in the empty state and the text, with leading
		/// zeros removed, parses to an in-range int; any parse exception counts as invalid.
		/// </summary>
		private bool IsValidText(string text)
		{
			if (!_isEmpty && 0 < text.Length) {
				try {
					// Removes a run of leading zeros, e.g. "007" becomes "7".
					var pattern = "^0+|^0+[123456789]";
					var number = int.Parse(Regex.Replace(text, pattern, ""), CultureInfo.InvariantCulture);
					if (MinValue <= number && number <= MaxValue) {
						return true;
					}
				} catch {
					
				}
			}
			return false;
		}
		
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);

			var text = Text;
			if (0 < text.Length) {
				try {
					// 数字でない文字が入り込んだ時は入る前に戻す
					var number = 0;
					{
						var pattern = "^0+|^0+[123456789]";
						var assertText = Regex.Replace(text, pattern, "");
						// When zeros were stripped, the cleaned text is assigned and this pass
						// ends; that assignment raises OnTextChanged again, which does the parse.
						// "05" becomes "5", and "0" becomes "", which then puts the box in the
						// empty state.
						if (assertText != text) {
							{
								Text = assertText;
								return;
							}
						}
						number = int.Parse(assertText, CultureInfo.InvariantCulture);
					}
					
					// 数字のチェック
					if (number < MinValue || MaxValue < number) {
						// Strict mode undoes the edit, so the text never holds an out-of-range
						// number.
						if (IsStrictInputCheck) {
							// 数字範囲を超過したら入る前に戻す
							foreach (TextChange c in e.Changes) {
								if (0 < c.AddedLength) {
									var source = Text;
									// Each insertion is undone by dropping one character at its
									// offset and putting the caret there: with MaxValue 100,
									// typing 5 after "10" gives "105" at offset 2, and "10"
									// remains; typing 0 into "15" at offset 1 gives "105", and
									// "15" remains.
									var temp = source.Substring(0, c.Offset);
									if (c.Offset < source.Length - 1) {
										temp += source.Substring(c.Offset + 1, source.Length - 1 - c.Offset);
									}
									Text = temp;
									Select(c.Offset, 0);
								}
							}
							// The rolled-back text is parsed again to give the number stored
							// below.
							number = int.Parse(Text, CultureInfo.InvariantCulture);
							_isEmpty = false;
						} else {
							// Non-strict mode keeps the out-of-range text and marks the box empty;
							// since IsStrictInputCheck is false in this branch, Value receives
							// DefaultValue.
							_isEmpty = true;
							number = IsStrictInputCheck ? EmptyValue : DefaultValue;
						}
					} else {
						_isEmpty = false;
					}

					// その数字を登録
					Value = number;

				} catch {
					// Any parse failure, such as a digit string beyond the int range, stores
					// MinValue in strict mode or DefaultValue otherwise.
					_isEmpty = false;
					Value = IsStrictInputCheck ? MinValue : DefaultValue;
				}
				return;
			} else {
				// Empty text enters the empty state and stores EmptyValue in strict mode, which
				// the setter accepts unclamped, or DefaultValue otherwise.
				_isEmpty = true;
				Value = IsStrictInputCheck ? EmptyValue : DefaultValue;
				return;
			}
		}

		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			base.OnPreviewTextInput(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Unshifted digits, Backspace, Delete, Tab and the left and right arrows go on to
			// normal handling; every other key, Shift combinations included, is marked handled at
			// the end.
			if (((Key.D0 <= e.Key && e.Key <= Key.D9)
			    || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
			    || Key.Back == e.Key || Key.Delete == e.Key
			    || Key.Tab == e.Key
			    || Key.Left == e.Key || Key.Right == e.Key)
			    && (Keyboard.Modifiers & ModifierKeys.Shift) == 0) {
				return;
			}

			// Up adds one, capped at MaxValue, when the text parses to an in-range number;
			// unparsable or out-of-range text resets to DefaultValue. With MaxValue 10, a value of
			// 10 stays 10.
			if (Key.Up == e.Key) {
				// 上昇処理
				int number;
				if (!int.TryParse(Text, out number)) {
					Value = DefaultValue;
					Text = Value.ToString(CultureInfo.InvariantCulture);
				} else {
					if (MinValue <= number && number <= MaxValue) {
						Value = Value + 1 > MaxValue ? MaxValue : Value + 1;
					} else {
						Value = DefaultValue;
						Text = Value.ToString(CultureInfo.InvariantCulture);
					}
				}
				// The whole text is selected after stepping, so the next digit typed replaces it.
				this.SelectAll();
			} else if (Key.Down == e.Key) {
				// 下降処理
				int number;
				// Down mirrors Up: subtracts one, floored at MinValue, or resets to DefaultValue
				// for unparsable or out-of-range text.
				if (!int.TryParse(Text, out number)) {
					Value = DefaultValue;
					Text = Value.ToString(CultureInfo.InvariantCulture);
				} else {
					if (MinValue <= number && number <= MaxValue) {
						Value = Value - 1 < MinValue ? MinValue : Value - 1;
					} else {
						Value = DefaultValue;
						Text = Value.ToString(CultureInfo.InvariantCulture);
					}
				}
				this.SelectAll();
			}

			// Up, Down and every other key not passed through above stop here, so the base TextBox
			// never sees them.
			e.Handled = true;
		}

		protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e)
		{
			// Right-button releases are marked handled, so the base TextBox does not process them.
			e.Handled = true;
		}
	}
}
