/*
 * Makes an editable ComboBox filter its items by the typed text. It attaches IsMatchSerchText as
 * the Filter of the item source's default collection view, and key and text-input events set
 * CurrentFilter and refresh that view. IME composition is tracked through TextCompositionManager
 * handlers, so the Enter that commits Japanese input refilters instead of clearing. The SearchType
 * attached property selects prefix or substring matching. The optional MaxDisplaySetting caps how
 * many matches each group shows, counted in FilteringDisplayCounts between BeforeReflesh and
 * AfterReflesh.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;

namespace ScanManager
{
    /// <summary>
	/// 検索可能なコンボボックス
	/// </summary>
	public class TextSearchableComboBox : ComboBox
    {

        #region プロパティ・フィールド

        // グループ項目ごとの表示数
        private Dictionary<string, int> FilteringDisplayCounts;

        /// <summary>
        /// SearchType プロパティ識別子
        /// </summary>
        public static readonly DependencyProperty SearchTypeProperty =
            DependencyProperty.RegisterAttached(
                "SearchType",
                typeof(SearchType),
                typeof(TextSearchableComboBox),
                new UIPropertyMetadata(SearchType.Forward, SearchType_Changed));

        /// <summary>
        /// SearchType プロパティ取得
        /// </summary>
        /// <param name="obj">この添付プロパティ情報を取得する DependencyObject</param>
        /// <returns>この添付プロパティの値</returns>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static SearchType GetSearchType(DependencyObject obj)
        {
            return (SearchType)obj.GetValue(SearchTypeProperty);
        }

        /// <summary>
        /// SearchType プロパティ指定
        /// </summary>
        /// <param name="obj">この添付プロパティ情報を取得する DependencyObject</param>
        /// <param name="value">この添付プロパティの値</param>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static void SetSearchType(DependencyObject obj, SearchType value)
        {
            obj.SetValue(SearchTypeProperty, value);
        }

        /// <summary>
        /// SearchType プロパティ変更
        /// </summary>
        /// <param name="sender">変更される依存プロパティを含む DependencyObject</param>
        /// <param name="e">SearchType プロパティの変更前と変更後の値</param>
        private static void SearchType_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            // TextSearchableComboBox コントロールか判定
            var txtcombo = sender as TextSearchableComboBox;
            // Only instances of this control react; setting the attached property on any other
            // element just stores the value.
            if (txtcombo == null)
            {
                return;
            }

            // 変更判定
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            // 新しい値を設定
            var newsearchtype = e.NewValue;
            if (newsearchtype != null)
            {
                if (newsearchtype is SearchType)
                {
                    var searchtype = (SearchType)newsearchtype;
                    // Forward selects IsMatchForword and Contain selects IsContainText.
                    // IsMatchString already defaults to prefix matching, so a control that never
                    // sets SearchType behaves as Forward.
                    switch (searchtype)
                    {
                        // 前方一致
                        case SearchType.Forward:
                            {
                                // string が str で始まるかを判定するデリゲートを作成      
                                txtcombo.IsMatchString = new IsMatchStringDelegate(IsMatchForword);
                                break;
                            }

                        // 部分一致
                        case SearchType.Contain:
                            {
                                // string が str を含むかを判定するデリゲートを作成       
                                txtcombo.IsMatchString = new IsMatchStringDelegate(IsContainText);
                                break;
                            }
                    }
                }
            }
        }



        /// <summary>
        /// グループ項目の表示数設定リスト
        /// </summary>
        public class MaxDisplay
        {
            /// <summary>
            /// グループ項目名
            /// </summary>
            public string GroupName { get; set; }

            /// <summary>
            /// 最大表示件数
            /// </summary>
            public int MaxCount { get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public MaxDisplay()
            {
            }
        }

        /// <summary>
        /// MaxDisplaySetting プロパティ識別子
        /// </summary>
        public static readonly System.Windows.DependencyProperty MaxDisplaySettingProperty =
            DependencyProperty.RegisterAttached(
                "MaxDisplaySetting",
                typeof(List<MaxDisplay>),
                typeof(TextSearchableComboBox),
                new UIPropertyMetadata(null, MaxDisplaySetting_Changed));

        /// <summary>
        /// MaxDisplaySetting プロパティ取得
        /// </summary>
        /// <param name="obj">この添付プロパティ情報を取得する DependencyObject</param>
        /// <returns>MaxDisplay List</returns>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static List<MaxDisplay> GetMaxDisplaySetting(DependencyObject obj)
        {
            // The list is read on every filter pass, so editing its contents later takes effect at
            // the next refresh without raising the change callback.
            return (List<MaxDisplay>)obj.GetValue(MaxDisplaySettingProperty);
        }

        /// <summary>
        /// MaxDisplaySetting プロパティ指定
        /// </summary>
        /// <param name="obj">この添付プロパティ情報を取得する DependencyObject</param>
        /// <param name="value">この添付プロパティの値</param>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static void SetMaxDisplaySetting(DependencyObject obj, List<MaxDisplay> value)
        {
            obj.SetValue(MaxDisplaySettingProperty, value);
        }

        /// <summary>
        /// MaxDisplaySetting プロパティ変更
        /// </summary>
        /// <param name="sender">変更される依存プロパティを含む DependencyObject</param>
        /// <param name="e">MaxDisplaySetting プロパティの変更前と変更後の値</param>
        private static void MaxDisplaySetting_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// The value set through SearchTypeProperty chooses which matcher IsMatchString holds.
        /// </summary>
        public enum SearchType
        {
            Forward,  //前方一致
            Contain,  //部分一致
        }

        /// <summary>
        /// 検索文字を含んでいるかを判定するデリゲート
        /// </summary>
        /// <param name="s1">文字列1</param>
        /// <param name="s2">文字列2</param>
        /// <returns></returns>
        delegate bool IsMatchStringDelegate(string s1, string s2);

        /// <summary>
        /// コンボボックス内で変更
        /// </summary>
        private bool IsTextChanging { get; set; }

        /// <summary>
        /// 入力変換中の Caret の位置
        /// </summary>
        private int TextChangingCaretIndex { get; set; }

        /// <summary>
        /// 最後に修正の有った文字
        /// </summary>
        private string CurrentFilter { get; set; } = string.Empty;

        /// <summary>
        /// フィルタリング実行中
        /// </summary>
        public bool IsRefreshing { get; set; }

        /// <summary>
        /// PART_EditableTextBox の Template を取得
        /// </summary>
        protected TextBox EditableTextBox
        {
            get
            {
                // Returns null before the template is applied or if the template has no part with
                // that name.
                return this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }

        /// <summary>
        /// Snapshot of Text taken before a key or a composition is processed. OnKeyUp compares
        /// against it to decide whether the text really changed.
        /// </summary>
        private string OldFilter { get; set; } = string.Empty;

        // 文字列が str で始まるかを判定するデリゲート
        private IsMatchStringDelegate IsMatchString { get; set; } = new IsMatchStringDelegate(IsMatchForword);
        #endregion

        #region 基本処理
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TextSearchableComboBox()
        {

            // The IME handlers are added in OnLoaded and removed in OnUnloaded, so they exist only
            // while the control is in the visual tree.
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The count dictionary is created only when MaxDisplaySetting is set. IsMatchSerchText
        /// applies caps only while it is non-null, so a filter pass the view runs on its own
        /// outside these brackets shows every match.
        /// </summary>
        private void BeforeReflesh()
        {
            if (GetMaxDisplaySetting(this) != null)
            {
                // グループ毎の表示件数の初期化
                FilteringDisplayCounts = new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// Dropping the dictionary ends the counting window, so the next refresh starts each group
        /// at zero.
        /// </summary>
        private void AfterReflesh()
        {
            // グループ毎の表示件数を初期化
            FilteringDisplayCounts = null;
        }

        /// <summary>
        /// コントロールが Load された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // テキスト編集内容が変更された
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this, this.OnPreviewTextInputUpdate);

            // テキスト編集を開始された（日本語環境での IME変換中はキー入力はここで取得可能）
            TextCompositionManager.AddPreviewTextInputStartHandler(this, this.OnPreviewTextInputStart);
        }

        /// <summary>
        /// コントロールが UnLoad された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // テキスト編集内容が変更された
            TextCompositionManager.RemovePreviewTextInputUpdateHandler(this, this.OnPreviewTextInputUpdate);

            // テキスト編集を開始された（日本語環境での IME変換中はキー入力はここで取得可能）
            TextCompositionManager.RemovePreviewTextInputStartHandler(this, this.OnPreviewTextInputStart);

            // GetDefaultView returns the view shared by every control bound to the same
            // collection, so the filter must be removed when this control unloads.
            ICollectionView view = CollectionViewSource.GetDefaultView(this.ItemsSource);
            if (view != null)
            {
                // Delegate removal matches on target and method, so a fresh delegate for
                // IsMatchSerchText removes the one added earlier. If it was the only predicate,
                // Filter becomes null.
                view.Filter = view.Filter - new Predicate<object>(IsMatchSerchText);
            }
        }

        /// <summary>
        /// DropDownが展開された
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDropDownOpened(EventArgs e)
        {
            // While typing, the caret is put back at the position recorded before opening, with an
            // empty selection. Otherwise, a refresh runs only when per-group caps are configured.
            if (IsTextChanging)
            {
                // 入力変換中

                // これをしておかないと DropDown が開く際に選択されているテキストスペースを囲んでいるボックスが表示される
                EditableTextBox.SelectionStart = EditableTextBox.CaretIndex = TextChangingCaretIndex;
                // A zero-length selection stops the whole text from being highlighted when the
                // list opens.
                EditableTextBox.SelectionLength = 0;
            }
            else
            {

                // 入力変換中でない

                // フィルタリング
                if (GetMaxDisplaySetting(this) != null) {
                    RefreshFilter(false);
                }
            }

            base.OnDropDownOpened(e);
        }

        /// <summary>
        /// DropDownが閉じた
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDropDownClosed(EventArgs e)
        {
            // Closing the list after typing clears the filter, so the next opening shows every
            // item again.
            if (IsTextChanging)
            {
                // フィルタを解除
                ClearFilter();

                // 入力変換中OFF
                IsTextChanging = false;
            }

            base.OnDropDownClosed(e);
        }

        #endregion



        #region メインイベント

        /// <summary>
        /// テキスト編集を開始された（日本語環境での IME変換中はキー入力はここで取得可能）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            // old filter
            OldFilter = this.Text;
        }

        /// <summary>
        /// Set to 1 by OnPreviewTextInput when the text arrived while an IME composition was
        /// active. OnKeyUp reads it to tell an IME-committing Enter (1) from a plain Enter (0).
        /// </summary>
        private int EnterKeyBuffer { get; set; }

        /// <summary>
        /// ユーザーがキーボードから文字を入力した
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // 入力変換中ON
            IsTextChanging = true;

            // IME入力で変換中の入力の Enter は OnKeyUp の Enterキーが来ないのでスキップする
            if (this.isImeOnConv)
            {
                // The input arrived during a composition, so the Enter now in progress is the one
                // that commits it.
                this.EnterKeyBuffer = 1;
            }
            else
            {
                this.EnterKeyBuffer = 0;
            }
            // Reset here so that the following KeyUp for Enter sees no active composition and
            // takes the EnterKeyBuffer branch.
            this.isImeOnConv = false;

            base.OnPreviewTextInput(e);
        }

        // IME状態フラグ（専用定義にしないと正確なステータスが取得できない）
        private bool isImeOnConv = false;

        /// <summary>
        /// テキスト編集内容が変更された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // IME状態フラグ（専用定義にしないと正確なステータスが取得できない）
            if (e.TextComposition.CompositionText.Length == 0)
            {
                // An empty composition string means no IME conversion is pending.
                this.isImeOnConv = false;
            }
            else
            {
                this.isImeOnConv = true;
            }
        }

        /// <summary>
        /// ユーザー入力前にキーが押された
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Tab and Enter close the list and, when an item's ToString equals the text, make it
            // current. Down opens the list or selects the first item. Any other key marks the
            // control as being typed into.
            switch (e.Key)
            {
                case Key.Tab:
                case Key.Enter:
                    {
                        this.IsDropDownOpen = false;    // ドロップダウンを閉じる
                        this.IsTextChanging = false;    // 入力変換ではないことを明示する
                        // string.CompareTo is culture-sensitive and case-sensitive, so typed "abc"
                        // does not select an item "ABC".
                        var item = this.ItemsSource.Cast<object>().Where(s => s != null && s.ToString()?.CompareTo(this.Text) == 0).FirstOrDefault();
                        if (item != null)
                        {
                            // 1つに絞れたら選択状態にしておく
                            this.Items.MoveCurrentTo(item);
                        }
                        break;
                    }
                case Key.Down:
                    {
                        if (IsDropDownOpen)
                        {
                            // With the list open and nothing selected, Down selects the first
                            // item. The early return skips the OldFilter update and the base
                            // handler, so the base does not move the selection again.
                            if (this.Items.Count > 0 && this.SelectedItem == null)
                            {
                                // DropDown が開いている状態で、一つもアイテムが選択されていないのなら、アイテムを選択状態にする
                                this.SelectedIndex = 0;

                                // 入力変換ではないことを明示する
                                this.IsTextChanging = false;
                                return;
                            }
                        }
                        else
                        {
                            // キャレット位置を記憶する
                            this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;

                            // DropDown を開く
                            this.IsDropDownOpen = true;
                        }

                        // 入力変換ではないことを明示する
                        this.IsTextChanging = false;
                        break;
                    }

                // それ以外なら入力変換とする
                default:
                    {
                        // 入力変換
                        this.IsTextChanging = true;
                        break;
                    }
            }

            // Recorded before the key is applied to the text; OnKeyUp compares the text after the
            // key against this value.
            this.OldFilter = this.Text;

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// キー入力
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Tab clears the filter. Enter either refilters with the committed IME text or clears
            // the filter. Up and Down do nothing here. Any other key refilters only when the text
            // actually changed.
            switch (e.Key)
            {
                // TAB
                case Key.Tab:

                    // フィルタを解除
                    ClearFilter();
                    break;

                // Enter
                case Key.Enter:

                    // An Enter that committed an IME composition refilters with the committed text
                    // and opens the list. A plain Enter clears the filter. If a composition is
                    // still active, neither branch runs.
                    if (!isImeOnConv && EnterKeyBuffer == 1)
                    {
                        // ENTER KeyUP の直前にIME変換が終了

                        // キーバッファは捨てる
                        EnterKeyBuffer = 0;

                        // フィルタリング
                        this.CurrentFilter = this.Text;
                        RefreshFilter(true);

                        // キャレット位置を変更する
                        this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;

                        // ドロップダウンを表示
                        this.IsDropDownOpen = true;

                    }
                    else if (!isImeOnConv && EnterKeyBuffer == 0)
                    {
                        // ENTER KeyUP の直前が単純ENTER

                        // フィルタを解除
                        ClearFilter();
                    }
                    break;

                // Up Arrow
                case Key.Up:
                    break;

                // Down Arrow
                case Key.Down:

                    break;

                // それ以外なら再検索する
                default:
                    {
                        // 変更があった
                        if (this.Text != this.OldFilter)
                        {
                            // フィルタリング
                            this.CurrentFilter = this.Text;
                            RefreshFilter(true);

                            // キャレット位置を変更する
                            this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;

                            // ドロップダウンを表示
                            this.IsDropDownOpen = true;
                        }
                        break;
                    }
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// アイテムソースの変更
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            // The predicate is attached to the new source's default view and removed from the old
            // one. Assigning Filter makes the view re-filter, so the counting brackets around it
            // let any per-group caps apply to that first pass.
            if (newValue != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(newValue);
                if (view != null)
                {
                    BeforeReflesh();
                    view.Filter = view.Filter + new Predicate<object>(IsMatchSerchText);
                    AfterReflesh();
                }
            }
            if (oldValue != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(oldValue);
                if (view != null)
                {
                    view.Filter = view.Filter - new Predicate<object>(IsMatchSerchText);
                }
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }
        #endregion
        #region サブ処理



        /// <summary>
        /// フィルタリング実行
        /// </summary>
        /// <param name="isSelectionItem">アイテムの候補選択を行うか</param>
        private void RefreshFilter(bool isSelectionItem)
        {
            // 実行チェック
            if (this.ItemsSource == null)
            {
                // With no item source there is no view to refresh.
                return;
            }

            try
            {
                this.IsRefreshing = true;

                // Setting Text below can move the caret and selection, so the selection start is
                // saved here and restored at the end.
                var selectionStart = EditableTextBox.SelectionStart;

                ICollectionView view = CollectionViewSource.GetDefaultView(this.ItemsSource);

                BeforeReflesh();
                // Refresh calls IsMatchSerchText for each item in view order, and per-group counts
                // accumulate in that order.
                view.Refresh();
                AfterReflesh();

                // 候補を進める
                if (isSelectionItem)
                {
                    // The filter is copied before MoveCurrentTo, which can change the selection
                    // and the combo's text; the copy lets the typed text be written back
                    // afterward.
                    var tmp = CurrentFilter;

                    // An empty filter never selects an item. Otherwise only an item whose ToString
                    // equals the filter exactly becomes current, and MoveCurrentTo(null) clears
                    // the current item.
                    var item = CurrentFilter == string.Empty ? null : view.Cast<object>().Where(s => s != null && s.ToString()?.CompareTo(CurrentFilter) == 0).FirstOrDefault();
                    view.MoveCurrentTo(item);

                    // アイテムが候補になくても、入力されたキーワードは優先して Text に格納
                    if (item == null)
                    {
                        this.Text = tmp;
                    }

                    EditableTextBox.SelectionStart = selectionStart;
                }
            }
            catch { }
            finally
            {
                // Reset even when the refresh threw, since the empty catch swallows any exception
                // from the refresh.
                this.IsRefreshing = false;
            }
        }

        /// <summary>
        /// コンボボックスのアイテムグループの名前を取得
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ComboboxItemGroupName(object value)
        {
            // A group name is found only when grouping is on and ItemsSource itself is an
            // ICollectionView with group descriptions. The first description that yields a string
            // supplies it; if none does, the result is null.
            if (this.IsGrouping && value != null)
            {
                ICollectionView icv = this.ItemsSource as ICollectionView;
                if (icv != null)
                {
                    if ((icv.GroupDescriptions?.Count ?? 0) > 0)
                    {
                        string r = null;
                        foreach (System.ComponentModel.GroupDescription g in icv.GroupDescriptions)
                        {
                            r = g.GroupNameFromItem(value, 1, System.Globalization.CultureInfo.CurrentCulture) as string;
                            if (r != null)
                            {
                                break;
                            }
                        }
                        return r;
                    }
                }
            }
            // Without grouping, every item is in group "", so a MaxDisplay entry with GroupName ""
            // and MaxCount 5 caps the whole ungrouped list at 5 items.
            return string.Empty;
        }

        /// <summary>
        /// フィルタを解除
        /// </summary>
        private void ClearFilter()
        {
            // 文字列を空にする
            this.CurrentFilter = string.Empty;

            // 未展開で実行
            RefreshFilter(isSelectionItem: false);
        }

        /// <summary>
        /// 文字列が str で始まるかを判定するデリゲートに設定するメソッド
        /// </summary>
        /// <param name="s1">nullの可能性あり</param>
        /// <param name="s2">nullの可能性あるし、空の可能性もあり</param>
        /// <returns></returns>
        private static bool IsMatchForword(string s1, string s2)
        {
            // Lowercasing uses the current culture. "Scan Doc" with filter "sc" matches, while
            // filter "doc" does not.
            return s1.ToLower().StartsWith(s2.ToLower());
        }

        /// <summary>
        /// 文字列が str を含むかを判定するデリゲートに設定するメソッド
        /// </summary>
        /// <param name="s1">nullの可能性あり</param>
        /// <param name="s2">nullの可能性あるし、空の可能性もあり</param>
        /// <returns></returns>
        private static bool IsContainText(string s1, string s2)
        {
            // "Scan Doc" with filter "doc" matches, since the text only has to appear somewhere.
            return s1.ToLower().Contains(s2.ToLower());
        }

        /// <summary>
        /// 検索文字を含んでいるか判定する（Filterメソッド）
        /// </summary>
        /// <param name="value">ObjectName</param>
        /// <returns>True/False</returns>
        private bool IsMatchSerchText(object value)
        {
            // Null items and an empty filter always count as matches; when caps are configured
            // they still go through the per-group count. A matcher exception leaves the item
            // unmatched and hidden.
            bool valueIsMatch = false;

            if (value == null || value.ToString() == null)
            {
                // nullアイテムは常に検索対象
                if (GetMaxDisplaySetting(this) == null)
                {
                    return true;
                }
                valueIsMatch = true;
            }
            else if (CurrentFilter.Length == 0)
            {
                // 検索string空は常に検索対象
                if (GetMaxDisplaySetting(this) == null)
                {
                    return true;
                }
                valueIsMatch = true;
            }
            else
            {
                try
                {
                    valueIsMatch = IsMatchString(value.ToString(), CurrentFilter);
                }
                catch { }
            }

            // 表示件数制御
            if (valueIsMatch)
            {
                List<MaxDisplay> setting = GetMaxDisplaySetting(this);
                if (setting != null && setting.Count > 0 && FilteringDisplayCounts != null)
                {
                    string groupName = ComboboxItemGroupName(value);
                    // Groups without a MaxDisplay entry are never capped.
                    var max = setting.Select(v => v).Where(v => v.GroupName == groupName).FirstOrDefault();
                    if (max != null)
                    {
                        if (FilteringDisplayCounts.ContainsKey(groupName))
                        {
                            FilteringDisplayCounts[groupName] += 1;
                        }
                        else
                        {
                            FilteringDisplayCounts[groupName] = 1;
                        }
                        // The strict comparison shows exactly MaxCount items. With MaxCount 3 for
                        // group "G", the fourth and later matches in "G" are hidden, and counting
                        // starts again at the next refresh.
                        if (FilteringDisplayCounts[groupName] > max.MaxCount)
                        {
                            // 超過
                            valueIsMatch = false;
                        }
                    }
                }
            }

            return valueIsMatch;
        }
        #endregion

    }
}
