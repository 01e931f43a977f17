/*
 * Wraps an inner numeric text box with increment and decrement buttons, and exposes its value and
 * bounds as dependency properties. Setting Value or a bound through the CLR wrappers forwards it
 * to the inner box and recomputes two flags, IsDecEnabled and IsIncEnabled, which tell whether the
 * value can still move down or up. A shared change callback recomputes the same flags when these
 * properties change by any route. The two button handlers step Value by one through its setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EPPlus.UI
{
    /// <summary>
    /// Interaction logic for NumericTextControl.xaml
    /// </summary>
    public partial class NumericTextControl : UserControl
    {
        /// <summary>
        /// 指定された数値に変更
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            // The new value goes to the inner box first and is then read back. The stored Value is
            // whatever the inner box ends up holding, not necessarily the argument, and both flags
            // are set from that read-back value.
            set
            {
                NumericTextBox.Value = value;
                int nowValue = NumericTextBox.Value;
                SetValue(ValueProperty, nowValue);
                this.IsDecEnabled = (nowValue > this.MinValue);
                this.IsIncEnabled = (nowValue < this.MaxValue);
            }
        }
        /// <summary>
        /// Defaults to 0. The SetValue in the setter also fires OnValueChanged when the value
        /// changes, so a setter call computes the flags twice, with the same result both times.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(NumericTextControl), new UIPropertyMetadata(0, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// 入力可能な数値の最小値
        /// </summary>
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set
            {
                SetValue(MinValueProperty, value);
                this.NumericTextBox.MinValue = value;
                this.IsDecEnabled = (this.Value > this.MinValue);
            }
        }
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(NumericTextControl), new UIPropertyMetadata(0, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// 入力可能な数値の最大値
        /// </summary>
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set
            {
                SetValue(MaxValueProperty, value);
                this.NumericTextBox.MaxValue = value;
                this.IsIncEnabled = (this.Value < this.MaxValue);
            }
        }
        /// <summary>
        /// Defaults to Int32.MaxValue, so with the default bounds the increment flag stays true for
        /// every value below that.
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(NumericTextControl), new UIPropertyMetadata(Int32.MaxValue, new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// テキストが空だった場合の値
        /// </summary>
        public int EmptyValue
        {
            get { return (int)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }
        public static readonly DependencyProperty EmptyValueProperty = DependencyProperty.Register("EmptyValue", typeof(int), typeof(NumericTextControl), new UIPropertyMetadata(Int32.MinValue,new PropertyChangedCallback(OnValueChanged)));

        /// <summary>
        /// Shared by Value, MinValue, MaxValue and EmptyValue. It also runs when one of them is
        /// changed through a binding or a direct SetValue, which skips the CLR setters and so
        /// leaves the inner box untouched. Example: Value 5, MinValue 0 and MaxValue 5 give
        /// IsDecEnabled true and IsIncEnabled false.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            NumericTextControl control = obj as NumericTextControl;
            control.IsDecEnabled = (control.Value > control.MinValue);
            control.IsIncEnabled = (control.Value < control.MaxValue);
        }

        /// <summary>
        /// 数値を減らすボタンを押せるかどうか
        /// </summary>
        public bool IsDecEnabled
        {
            get { return (bool)GetValue(IsDecEnabledProperty); }
            set { SetValue(IsDecEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsDecEnabledProperty = DependencyProperty.Register("IsDecEnabled", typeof(bool), typeof(NumericTextControl), new UIPropertyMetadata(false));

        /// <summary>
        /// 数値を増やすボタンを押せるかどうか
        /// </summary>
        public bool IsIncEnabled
        {
            get { return (bool)GetValue(IsIncEnabledProperty); }
            set { SetValue(IsIncEnabledProperty, value); }
        }
        public static readonly DependencyProperty IsIncEnabledProperty = DependencyProperty.Register("IsIncEnabled", typeof(bool), typeof(NumericTextControl), new UIPropertyMetadata(false));

        public NumericTextControl()
        {
            InitializeComponent();
        }

        private void IncButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the Value setter, so the inner box and both flags follow the one-step
            // change.
            this.Value++;
        }

        private void DecButton_Click(object sender, RoutedEventArgs e)
        {
            this.Value--;
        }
    }
}
