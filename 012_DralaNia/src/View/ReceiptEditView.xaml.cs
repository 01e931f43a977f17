/*
 * Code-behind for a receipt editing form, with the converters and selectors its markup uses. Focus
 * on tagged input fields sets the view model's AreaHighlight to the control's Tag, and focus on
 * other fields clears it. Committing an edit by losing focus, pressing Enter or clicking a radio
 * button calls AddUndo with the Tag as the field name. Number and amount boxes are parsed first;
 * on a parse failure the text is reloaded from the view-model property the Tag names, and no undo
 * step is recorded. Remove buttons in drop-down lists choose which view-model removal to call from
 * the type of their DataContext.
 */
using ReceiptDB.Model;
using DralaNia.Model;
using DralaNia.ViewModel;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DralaNia.View
{
    /// <summary>
    /// ReceiptEditView.xaml の相互作用ロジック
    /// </summary>
    public partial class ReceiptEditView : UserControl
    {

        /// <summary>
        /// Null while the DataContext is unset or is not a ReceiptEditViewModel, so every handler
        /// null-checks it before use.
        /// </summary>
        private ReceiptEditViewModel ViewModel => DataContext as ReceiptEditViewModel;

        public ReceiptEditView()
        {
            InitializeComponent();

            // コントロールのフォーカスイベントを登録
            vendorComboBox.GotFocus += this.AreaHighlightControl_GotFocus;
            // Both GotFocus and GotKeyboardFocus on the date pickers route to the same handler, so
            // keyboard focus entering a picker also sets the highlight.
            this.dateIssuedPicker.GotFocus += this.AreaHighlightControl_GotFocus;
            this.dateIssuedPicker.GotKeyboardFocus += this.AreaHighlightControl_GotFocus;
            this.totalTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.taxTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.tax_gstTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.tax_hstTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.tax_pstTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.tax_qstTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.tax_otherTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.cardTypeComboBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.cardNumberComboBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.invoiceNoTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.termsTextBox.GotFocus += this.AreaHighlightControl_GotFocus;
            this.dueDatePicker.GotFocus += this.AreaHighlightControl_GotFocus;
            this.dueDatePicker.GotKeyboardFocus += this.AreaHighlightControl_GotFocus;

            // These fields have no highlight area, so focusing them clears any highlight left by
            // the previous field.
            this.expenseTypeComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.taxTypeComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.taxCategoryComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.categoryComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.subCategoryComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.currencyComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.tipTextBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.paymentMethodComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.commentTextBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.descriptionTextBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.paymentAccountComboBox.GotFocus += this.KillHighlightControl_GotFocus;
            this.salesTaxComboBox.GotFocus += this.KillHighlightControl_GotFocus;
        }

        #region ハイライト表示の制御

        /// <summary>
        /// The Tag is read as a string; a Tag of another type sets AreaHighlight to null, the same
        /// as a field without an area, while a missing Tag leaves the current highlight unchanged.
        /// </summary>
        private void AreaHighlightControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // フォーカスされたコントロールのTag属性から対応するエリア名に変更する
            var control = sender as Control;
            if (control != null && control.Tag != null && this.ViewModel != null)
            {
                this.ViewModel.AreaHighlight = control.Tag as string;
            }
        }

        private void KillHighlightControl_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.AreaHighlight = null;
            }
        }

        #endregion

        /// <summary>
        /// The Tag names the edited field for the undo entry; a control with no string Tag records
        /// nothing.
        /// </summary>
        private void Ctrl_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is Control control && control.Tag is string tag)
            {
                ViewModel?.AddUndo(tag);
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Control control && control.Tag is string tag)
            {
                ViewModel?.AddUndo(tag);
            }
        }

        /// <summary>
        /// Only the Return key records an undo entry here; other keys pass through untouched.
        /// </summary>
        private void Ctrl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enterキーでアンドゥの追加
            if (e.Key == Key.Return)
            {
                if (sender is Control control && control.Tag is string tag)
                {
                    ViewModel?.AddUndo(tag);
                }
            }
        }

        /// <summary>
        /// TextBoxに入力された数値のチェック
        /// </summary>
        private bool TryUpdateNumberTextBox(TextBox textBox, string tag)
        {
            // Stays true only when the text parses as an Int32, such as "42"; "4.2", an empty box
            // or a value above Int32.MaxValue all fail.
            bool isCompleted = true;

            int quantity;
            if (!Int32.TryParse(textBox.Text, out quantity))
            {
                // 不正な値の場合は元に戻す
                if (ViewModel != null)
                {
                    // The Tag is used as the name of a public ReceiptEditViewModel property read
                    // by reflection; an unknown name or a null value restores an empty string.
                    var text = typeof(ReceiptEditViewModel).GetProperty(tag)?.GetValue(ViewModel)?.ToString() ?? string.Empty;
                    textBox.Text = text;
                }
                isCompleted = false;
            }
            // Bindingを更新
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            return isCompleted;
        }

        private void NumberTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textBox && textBox.Tag is string tag)
            {
                if (!TryUpdateNumberTextBox(textBox, tag))
                {
                    // A failed parse marks the event handled and returns before AddUndo, so
                    // rejected input never becomes an undo step.
                    e.Handled = true;
                    return;
                }
                ViewModel?.AddUndo(tag);
            }
        }

        private void NumberTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                if (sender is TextBox textBox)
                {

                    if (textBox.Tag is string tag)
                    {
                        // Enter commits the number the same way as losing focus does, so the value
                        // and its undo entry exist without leaving the box.
                        if (!TryUpdateNumberTextBox(textBox, tag))
                        {
                            // Marking Enter handled here keeps it from reaching the TextBox and
                            // any later handlers.
                            e.Handled = true;
                            return;
                        }

                        // アンドゥの追加
                        ViewModel?.AddUndo(tag);
                    }
                }
            }
        }

        /// <summary>
        /// TextBoxに入力された金額のチェック
        /// </summary>
        private bool TryUpdateAmountTextBox(TextBox textBox, string tag)
        {
            bool isCompleted = true;

            decimal amount;
            // Parsing uses the current culture, so the accepted decimal separator and grouping
            // follow the user's settings.
            if (!decimal.TryParse(textBox.Text, out amount))
            {
                if (ViewModel != null)
                {
                    var text = typeof(ReceiptEditViewModel).GetProperty(tag)?.GetValue(ViewModel)?.ToString() ?? string.Empty;
                    textBox.Text = text;
                }

                isCompleted = false;
            }
            else
            {
                // Rounds to two places with decimal.Round's default to-even midpoint rule, so
                // "12.345" becomes "12.34" and "12.355" becomes "12.36".
                textBox.Text = decimal.Round(amount, 2).ToString();
            }

            // Bindingを更新
            textBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

            return isCompleted;
        }

        private void AmountTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Same flow as the number box: validate and round, push to the binding, then record
            // undo only when parsing succeeded.
            if (sender is TextBox textBox && textBox.Tag is string tag)
            {
                if (!TryUpdateAmountTextBox(textBox, tag))
                {
                    e.Handled = true;
                    return;
                }

                // アンドゥの追加
                ViewModel?.AddUndo(tag);
            }
        }

        /// <summary>
        /// Enter commits an amount without moving focus, running the same validate, round and undo
        /// steps as AmountTextBox_LostFocus.
        /// </summary>
        private void AmountTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enterキーでアンドゥの追加
            if (e.Key == Key.Return)
            {

                if (sender is TextBox textBox)
                {

                    if (textBox.Tag is string tag)
                    {
                        if (!TryUpdateAmountTextBox(textBox, tag))
                        {
                            e.Handled = true;
                            return;
                        }

                        // アンドゥの追加
                        ViewModel?.AddUndo(tag);
                    }
                }
            }
        }

        #region 選択リストアイテムの削除

        /// <summary>
        /// The clicked button's DataContext is the list item it sits in, and its runtime type
        /// selects the removal method; an item of any other type is ignored.
        /// </summary>
        private void RemoveListItem_Clicked(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // ベンダー情報の削除
                if (button.DataContext is VendorInfo vendorInfo)
                {
                    ViewModel?.RemoveVendor(vendorInfo);
                }
                else if (button.DataContext is CategoryInfo categoryInfo)
                {
                    // 経費カテゴリの削除
                    if (categoryInfo.ParentId == 0)
                    {
                        // A ParentId of 0 marks a top-level expense category; any other value is
                        // treated as a sub-category of that parent.
                        ViewModel?.RemoveCategory(categoryInfo);
                    }
                    else
                    {
                        ViewModel?.RemoveSubCategory(categoryInfo);
                    }
                }
                else if (button.DataContext is CurrencyInfo currencyInfo)
                {
                    // 通貨の削除
                    ViewModel?.RemoveCurrency(currencyInfo);
                }
                else if (button.DataContext is CardTypeInfo cardTypeInfo)
                {
                    // カード名の削除
                    ViewModel?.RemoveCardType(cardTypeInfo);
                }
                else if (button.DataContext is CardNumberInfo cardNumberInfo)
                {
                    // カード番号の削除
                    ViewModel?.RemoveCardNumber(cardNumberInfo);
                }
                else if (button.DataContext is PaymentAccountInfo paymentAccountInfo)
                {
                    // 支払い口座情報の削除
                    ViewModel?.RemovePaymentAccount(paymentAccountInfo);
                }
                else if (button.DataContext is PaymentMethodInfo paymentMethodInfo)
                {
                    // 支払い方法の削除
                    ViewModel?.RemovePaymentMethod(paymentMethodInfo);
                }
                else if (button.DataContext is SalesTaxInfo salesTaxInfo)
                {
                    // 消費税率の削除
                    ViewModel?.RemoveSalesTax(salesTaxInfo);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Multibindingを使用したComboBoxの選択状態の取得
    /// https://stackoverflow.com/questions/3510876/wpf-multibindings-for-simple-comparison
    /// </summary>
    public class StringCompareBooleanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns true only when exactly two values are bound, neither is null, and their ToString
        /// results match with a case-sensitive comparison, such as 5 and "5"; every other case,
        /// including an exception while comparing, returns false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            try
            {
                if (values.Length == 2 && values[0] != null && values[1] != null
                    && string.Compare(values[0].ToString(), values[1].ToString()) == 0)
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; the comparison result cannot be turned back into the two source
            // values.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// ComboBoxGroupの選択状態の変更を防ぐ
    /// </summary>
    public class ComboBoxGroupItemStyleSelector : StyleSelector
    {
        // 選択不可グループアイテムのスタイル
        public Style GroupItemStyle { get; set; }

        // 選択可能グループアイテムのスタイル
        public Style ItemStyle { get; set; }

        /// <summary>
        /// Returns ItemStyle only for a CollectionViewGroup whose Name is null or empty; a named
        /// group and any other kind of item both get GroupItemStyle.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is System.Windows.Data.CollectionViewGroup collectionViewGroup)
            {
                // グループ名が設定されていたら、選択不可
                if (string.IsNullOrEmpty(collectionViewGroup.Name?.ToString()))
                {
                    // グループ名が設定されていないので選択可能
                    return ItemStyle;
                }
            }

            return GroupItemStyle;
        }
    }

    /// <summary>
    /// 消費税区分用のDataTemplate選択クラス
    /// </summary>
    public class TaxCategoryItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DropDownItemTemplate { get; set; }
        public DataTemplate SelectedItemTemplate { get; set; }
        public DataTemplate SeparatorTemplate { get; set; }

        /// <summary>
        /// Separator entries always get SeparatorTemplate, whether shown in the drop-down or as the
        /// selected value.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var taxCategory = item as TaxCategory;

            if (taxCategory != null && taxCategory.IsSeparator)
            {
                // 区切りアイテムの場合はシンプルなテキスト表示
                return SeparatorTemplate;
            }

            // ドロップダウン一覧と選択表示の切り分け
            bool isSelectedItem = false;
            if (container is FrameworkElement element)
            {
                var templatedParent = element.TemplatedParent;
                // A ComboBox as the templated parent means the content is the ComboBox's own
                // selected-value display; items in the open drop-down sit inside a ComboBoxItem
                // instead.
                if (templatedParent != null && templatedParent is ComboBox)
                {
                    isSelectedItem = true;
                }
            }

            if (isSelectedItem)
            {
                // 選択された表示アイテムの場合
                return SelectedItemTemplate;
            }

            // ドロップダウン一覧のアイテムの場合
            return DropDownItemTemplate;
        }
    }

    /// <summary>
    /// 消費税区分の選択可否スタイルセレクター
    /// </summary>
    public class TaxCategorySelectOrNotSelectStyleSelecter : StyleSelector
    {
        /// <summary>
        /// Builds a new ComboBoxItem style on each call, setting IsHitTestVisible to false for
        /// separators so the mouse cannot pick them.
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // 区切りアイテム以外は選択可能
            var isEnabled = !(item as TaxCategory).IsSeparator;

            return new Style(typeof(ComboBoxItem))
            {
                Setters =
                {
                    new Setter(ComboBoxItem.IsHitTestVisibleProperty, isEnabled)
                }
            };
        }
    }
}
