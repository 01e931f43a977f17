/*
 * WPF integer spin box made of a text box limited to digits plus up and down buttons, bound to a
 * two-way Value dependency property. Value is clamped to MinValue..MaxValue in the coerce callback
 * each time it is set; changing MinValue or MaxValue alone does not re-coerce it. Text edits are
 * cleaned up in TextChanged. The buttons step by one and also raise PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ScanManager
{
    /// <summary>
    /// IntegerUpDownControl.xaml の相互作用ロジック
    /// </summary>
    public partial class IntegerUpDownControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Matches exactly one digit character per text-input event; in .NET, \d also accepts
        /// non-ASCII Unicode digits.
        /// </summary>
        private readonly Regex digitRegex = new Regex("^\\d$");

        public IntegerUpDownControl()
        {
            InitializeComponent();
            // Limits are set before Value so that the initial 200 is coerced against 50–1200, not
            // against the registered default of 0 for both.
            this.MinValue = 50;
            this.MaxValue = 1200;
            this.Value = 200;
            InputMethod.SetIsInputMethodEnabled(textBox, false);
        }


        // The DependencyProperty objects to update from our GUI.
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(
            "MinValue", typeof(int), typeof(IntegerUpDownControl));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(
            "MaxValue", typeof(int), typeof(IntegerUpDownControl));

        /// <summary>
        /// 最小値
        /// </summary>
        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        /// <summary>
        /// 最大値
        /// </summary>
        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default with the PropertyChanged trigger, so a bound source updates on
        /// every change of Value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
            "Value", typeof(int), typeof(IntegerUpDownControl),
            new FrameworkPropertyMetadata
            {
                CoerceValueCallback = CoerceCurrentValue,
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        //自身の入れ子レベル
        int nestLevel = 0;
        /// <summary>
        /// テキスト変更中かどうか
        /// </summary>
        bool changinText;

        /// <summary>
        /// DependencyProperty Changedの前にValueを丸める
        /// </summary>
        private static object CoerceCurrentValue(DependencyObject d, object value)
        {
            // Example with limits 50–1200: 30 becomes 50, 2000 becomes 1200, and 200 is kept. When
            // clamping, UpdateCurrent also stores the clamped value as the current value.
            IntegerUpDownControl c = (IntegerUpDownControl)d;
            int integer = (int)value;

            if (integer < c.MinValue)
            {
                integer = c.MinValue;
                c.UpdateCurrent(integer);
            }

            if (integer > c.MaxValue)
            {
                integer = c.MaxValue;
                c.UpdateCurrent(integer);
            }

            return integer;
        }

        /// <summary>
        /// Valueを書き換える
        /// </summary>
        /// <remarks>
        /// 呼びだされるたびにneskLevelを1加算し、呼び出し終了ごとに1つ減らす。<br/>
        /// 10階層以上の入れ子は呼び出さない
        /// </remarks>
        private void UpdateCurrent(int current)
        {
            try
            {
                // SetCurrentValue runs coercion again, which can call back into this method; the
                // counter stops that recursion past ten levels, and any exception from the set is
                // swallowed.
                nestLevel++;
                if (nestLevel > 10) { return; }

                this.SetCurrentValue(ValueProperty, current);
            }
            catch
            {
            }
            finally
            {
                nestLevel--;
            }
        }

        /// <summary>
        /// 入力文字を制限
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input that is not a single digit, so signs, separators and letters never
            // reach the text box.
            if (!digitRegex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at key-down instead of through the text-input filter.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 文字入り変時、テキストボックスの内容が整数でない場合に、最小値に戻す。<br/>
        /// 0で始まるのを防ぐ
        /// </summary>
        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Assigning textBox.Text below raises TextChanged again; the flag makes that nested
            // call return at once.
            if (changinText) { return; }

            changinText = true;
            int result;
            // Leading zeros are stripped, so "007" becomes "7". Text that does not parse, such as
            // an empty box after deleting everything, is replaced by MinValue, for example "50".
            if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out result))
            {
                // 数値の場合は文字列が0始まりでないかチェック
                if (textBox.Text.StartsWith("0", System.StringComparison.CurrentCulture))
                {
                    // テキストボックスの内容を整数を表す文字列にする
                    textBox.Text = textBox.Text.TrimStart('0');
                }
            }
            else
            {
                // 数値でなければ、最小値をセット
                textBox.Text = this.MinValue.ToString(CultureInfo.CurrentCulture);
            }
            changinText = false;
        }

        private void OnDownButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps down only while above MinValue, so Value 50 with MinValue 50 stays unchanged.
            // PropertyChanged is raised in addition to the dependency property notification.
            if (Value > this.MinValue)//Value -1が最小値を下回らない場合
            {
                Value--;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        private void OnUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Steps up only while below MaxValue, so Value 1200 with MaxValue 1200 stays
            // unchanged; it raises the same extra PropertyChanged notification.
            if (this.MaxValue > Value)//最大値が（Value + 1）を下回らない場合
            {
                Value++;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }
}
