/*
 * Editable ComboBox that filters the default collection view of its ItemsSource by the text typed
 * into it. OnItemsSourceChanged attaches IsMatchSerchText as the view's filter, and key-up
 * handling copies the text into CurrentFilter and calls RefreshFilter. Closing the list after
 * typing, Tab, or a plain Enter calls ClearFilter to show every item again. IME composition is
 * tracked through isImeOnConv and EnterKeyBuffer, so an Enter that confirms a conversion filters
 * instead of clearing. The optional MaxDisplaySetting caps how many matching items each group
 * shows, counted in FilteringDisplayCounts during one refresh bracketed by BeforeReflesh and
 * AfterReflesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Input;

namespace DralaNia.View
{
    /// <summary>
    /// 入力文字列により候補表示を絞り込むComboBoxクラス
    /// </summary>
    public class TextSearchableComboBox : ComboBox
    {
        /// <summary>
        /// 絞り込みのロジック
        /// </summary>
        public enum SearchType
        {
            /// <summary>
            /// 先頭一致
            /// </summary>
            Forward,

            /// <summary>
            /// 前後一致
            /// </summary>
            Contain,
        };

        /// <summary>
        /// 絞り込みの最大表示数定義情報
        /// </summary>
        public class MaxDisplay
        {
            /// <summary>
            /// グループ名
            /// </summary>
            public string GroupName { get; set; }

            /// <summary>
            /// 最大表示数
            /// </summary>
            public int MaxCount { get; set; }
        }

        /// <summary>
        /// 文字列の絞り込みロジック定義
        /// </summary>
        private delegate bool IsMatchStringDelegate(string s1, string s2);

        /// <summary>
        /// SearchType取得用プロパティ
        /// </summary>
        public static readonly DependencyProperty SearchTypeProperty =
            DependencyProperty.RegisterAttached("SearchType", typeof(SearchType),
                typeof(TextSearchableComboBox),
                new UIPropertyMetadata(SearchType.Forward, new PropertyChangedCallback(SearchType_Changed)));

        /// <summary>
        /// SearchType取得用プロパティ
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static SearchType GetSearchType(DependencyObject obj)
        {
            return (SearchType)obj.GetValue(SearchTypeProperty);
        }

        /// <summary>
        /// SearchType設定用プロパティ
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static void SetSearchType(DependencyObject obj, SearchType value)
        {
            obj.SetValue(SearchTypeProperty, value);
        }

        /// <summary>
        /// 絞込みロジック設定
        /// </summary>
        private static void SearchType_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            TextSearchableComboBox instance = sender as TextSearchableComboBox;
            if (instance == null)
            {
                return;
            }

            if (e.NewValue == e.OldValue)
            {
                return;
            }

            // Only the Forward and Contain values change the matcher. IsMatchString starts as the
            // forward matcher, which agrees with the property's default.
            switch ((SearchType)e.NewValue)
            {
                case SearchType.Forward:
                    instance.IsMatchString = new IsMatchStringDelegate(IsMatchForword);
                    break;

                case SearchType.Contain:
                    instance.IsMatchString = new IsMatchStringDelegate(IsContainText);
                    break;
            }
        }

        /// <summary>
        /// MaxDisplaySetting取得用プロパティ
        /// </summary>
        public static readonly DependencyProperty MaxDisplaySettingProperty =
            DependencyProperty.RegisterAttached("MaxDisplaySetting", typeof(List<MaxDisplay>),
                typeof(TextSearchableComboBox),
                new UIPropertyMetadata(null, new PropertyChangedCallback(MaxDisplaySetting_Changed)));

        /// <summary>
        /// MaxDisplaySetting取得用プロパティ
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static List<MaxDisplay> GetMaxDisplaySetting(DependencyObject obj)
        {
            return (List<MaxDisplay>)obj.GetValue(MaxDisplaySettingProperty);
        }

        /// <summary>
        /// MaxDisplaySetting設定用プロパティ
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(TextSearchableComboBox))]
        public static void SetMaxDisplaySetting(DependencyObject obj, List<MaxDisplay> value)
        {
            obj.SetValue(MaxDisplaySettingProperty, value);
        }

        /// <summary>
        /// MaxDisplaySetting設定
        /// </summary>
        private static void MaxDisplaySetting_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// テキストを変化させているか否かを取得・設定
        /// </summary>
        private bool IsTextChanging { get; set; }

        /// <summary>
        /// テキストを変化させたときのキャレットindexの保持用
        /// </summary>
        private int TextChangingCaretIndex { get; set; }

        /// <summary>
        /// 最後に入力された文字列
        /// </summary>
        private string CurrentFilter { get; set; } = string.Empty;

        /// <summary>
        /// 入力途中の文字列
        /// </summary>
        private string OldFilter { get; set; } = string.Empty;

        /// <summary>
        /// 最大表示数の表示ロジック判別
        /// </summary>
        public bool IsRefreshing { get; set; }

        /// <summary>
        /// 文字列絞り込みロジック
        /// </summary>
        private IsMatchStringDelegate IsMatchString { get; set; } = new IsMatchStringDelegate(IsMatchForword);

        /// <summary>
        /// 編集用テキストボックス
        /// </summary>
        protected TextBox EditableTextBox
        {
            get
            {
                // Looked up from the template on every access, so it is null until the template
                // has been applied. The uses in RefreshFilter sit inside a try.
                return this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }

        /// <summary>
        /// TextSearchableComboBox初期化
        /// </summary>
        public TextSearchableComboBox()
        {
            // The text composition handlers are added on Loaded and removed on Unloaded, so they
            // follow the control's presence in the visual tree.
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        /// <summary>
        /// コンボボックスの図表示テキスト領域読込後に実行する処理
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // 文字入力イベントイベント定義
            TextCompositionManager.AddPreviewTextInputUpdateHandler(this, OnPreviewTextInputUpdate);
            // The start handler records the text from before an IME composition. The update
            // handler tracks whether composition text is pending.
            TextCompositionManager.AddPreviewTextInputStartHandler(this, OnPreviewTextInputStart);
        }

        /// <summary>
        /// コンボボックスの図表示テキスト領域解放後に実行する処理
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // 文字入力イベントイベント解除
            TextCompositionManager.RemovePreviewTextInputUpdateHandler(this, OnPreviewTextInputUpdate);
            TextCompositionManager.RemovePreviewTextInputStartHandler(this, OnPreviewTextInputStart);
        }

        /// <summary>
        /// フィルタ前の表示件数
        /// </summary>
        private Dictionary<string, int> FilteringDisplayCounts;

        /// <summary>
        /// フィルタ前処理
        /// </summary>
        private void BeforeReflesh()
        {
            // A fresh counter dictionary is made only when a MaxDisplaySetting exists.
            // AfterReflesh drops it, so filter runs outside this bracket apply no per-group cap.
            if (TextSearchableComboBox.GetMaxDisplaySetting(this) != null)
            {
                this.FilteringDisplayCounts = new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// フィルタ後処理
        /// </summary>
        private void AfterReflesh()
        {
            this.FilteringDisplayCounts = null;
        }

        /// <summary>
        /// ItemsSource 更新時の動作を定義
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            if (newValue != null)
            {
                // The default view is shared by every binding to the same collection, so this
                // filter affects all of them.
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(newValue);
                if (collectionView != null)
                {
                    this.BeforeReflesh();
                    // Assigning the view's Filter makes it refilter. The counters are therefore
                    // set up around this line so that pass is capped.
                    collectionView.Filter += new Predicate<object>(this.IsMatchSerchText);
                    this.AfterReflesh();
                }
            }

            if (oldValue != null)
            {
                ICollectionView collectionView = CollectionViewSource.GetDefaultView(oldValue);
                if (collectionView != null)
                {
                    // A new delegate for the same instance and method compares equal to the one
                    // added, so -= removes this control's predicate from the previous source's
                    // view.
                    collectionView.Filter -= new Predicate<object>(this.IsMatchSerchText);
                }
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// フィルター表示更新
        /// </summary>
        /// <param name="isSelectionItem">候補絞込みのみ行うか否か</param>
        private void RefreshFilter(bool isSelectionItem)
        {
            if (ItemsSource == null)
            {
                return;
            }
            try
            {
                this.IsRefreshing = true;
                // The caret position is saved here and restored after the current item is set, so
                // the caret stays where the user was typing.
                int oldCaretIndex = this.EditableTextBox.SelectionStart;

                var collectionView = CollectionViewSource.GetDefaultView(ItemsSource);

                this.BeforeReflesh();
                // Refresh reruns IsMatchSerchText for every item, with counters reset by
                // BeforeReflesh so each group cap starts from zero.
                collectionView.Refresh();
                this.AfterReflesh();

                // 絞込み結果一件のみの場合、選択肢を設定
                if (isSelectionItem)
                {
                    string oldText = this.CurrentFilter;
                    object sel = null;
                    if (this.CurrentFilter.Length > 0)
                    {
                        // Looks for an item whose ToString equals the filter exactly, using the
                        // case-sensitive, culture-sensitive CompareTo. The filter itself matches
                        // without regard to case.
                        sel = collectionView.Cast<object>()
                            .Where(s => { return ((s == null) ? false : s.ToString()?.CompareTo(this.CurrentFilter) == 0); })
                            .FirstOrDefault();
                    }
                    // When nothing matches exactly, sel is null and the view's current position is
                    // moved to null as well.
                    collectionView.MoveCurrentTo(sel);

                    if (sel == null)
                    {
                        // Puts the typed text back when no item matched exactly, so the box still
                        // shows what the user entered.
                        this.Text = oldText;
                    }

                    this.EditableTextBox.SelectionStart = oldCaretIndex;
                }
            }
            catch
            {
            }
            finally
            {
                // Cleared in finally, so IsRefreshing is false again even if the refresh threw.
                this.IsRefreshing = false;
            }
        }

        private string ComboboxItemGroupName(object value)
        {
            // Group names are read only when IsGrouping is true and ItemsSource is itself an
            // ICollectionView with group descriptions. Otherwise every item falls in the group
            // named by the empty string.
            if ((this.IsGrouping != false) && (value != null))
            {
                ICollectionView collectionView = this.ItemsSource as ICollectionView;
                if (collectionView != null)
                {
                    if (collectionView.GroupDescriptions?.Count > 0)
                    {
                        string groupName = null;
                        foreach (GroupDescription groupDescription in collectionView.GroupDescriptions)
                        {
                            // The first description that yields a string name wins. If none does,
                            // null is returned instead of the empty string.
                            groupName = groupDescription.GroupNameFromItem(value, 1, System.Globalization.CultureInfo.CurrentCulture) as string;
                            if (groupName != null)
                            {
                                break;
                            }
                        }
                        return groupName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// フィルタを溶除し全件を選択候補にする
        /// </summary>
        private void ClearFilter()
        {
            // Passes false so the current item and the text are left untouched while every item is
            // shown again.
            this.CurrentFilter = string.Empty;
            this.RefreshFilter(false);
        }

        /// <summary>
        /// 前方一致
        /// </summary>
        private static bool IsMatchForword(string s1, string s2)
        {
            // Both sides are lowercased with the current culture, so "Apple" matches the filter
            // "ap".
            return s1.ToLower().StartsWith(s2.ToLower());
        }

        /// <summary>
        /// 前後一致
        /// </summary>
        private static bool IsContainText(string s1, string s2)
        {
            // Uses the same lowercasing as IsMatchForword, but the filter may appear anywhere, so
            // "Pineapple" matches "app".
            return s1.ToLower().Contains(s2.ToLower());
        }

        /// <summary>
        /// フィルタ
        /// </summary>
        private bool IsMatchSerchText(object value)
        {
            bool isMatchSearchText = false;
            // Null items and an empty filter always pass. Without a MaxDisplaySetting they return
            // at once; otherwise they still go through the group cap below.
            if (value == null || value.ToString() == null)
            {
                if (TextSearchableComboBox.GetMaxDisplaySetting(this) == null)
                {
                    return true;
                }
                isMatchSearchText = true;
            }
            else if (this.CurrentFilter.Length == 0)
            {
                if (TextSearchableComboBox.GetMaxDisplaySetting(this) == null)
                {
                    return true;
                }
                isMatchSearchText = true;
            }
            else
            {
                try
                {
                    // An exception from the matcher leaves the item hidden.
                    isMatchSearchText = IsMatchString(value.ToString(), this.CurrentFilter);
                }
                catch { }
            }

            if (isMatchSearchText)
            {
                List<MaxDisplay> maxDisplays = TextSearchableComboBox.GetMaxDisplaySetting(this);
                // Caps apply only inside a BeforeReflesh/AfterReflesh pass with a non-empty
                // setting list.
                if ((maxDisplays != null) && (maxDisplays.Count > 0) && (this.FilteringDisplayCounts != null))
                {
                    string groupName = this.ComboboxItemGroupName(value);

                    // The entry is found by exact group name, so a group not listed is uncapped.
                    // An entry whose GroupName is the empty string caps items when grouping is
                    // off.
                    MaxDisplay maxDisplay = maxDisplays.Select(v => v).Where(v => v.GroupName == groupName).FirstOrDefault();
                    if (maxDisplay != null)
                    {
                        if (this.FilteringDisplayCounts.ContainsKey(groupName))
                        {
                            this.FilteringDisplayCounts[groupName]++;
                        }
                        else
                        {
                            this.FilteringDisplayCounts[groupName] = 1;
                        }

                        // Counts rise per matching item in view order. With MaxCount 3, the fourth
                        // match in that group reaches count 4 and is hidden; MaxCount 0 hides the
                        // whole group.
                        if( this.FilteringDisplayCounts[groupName] > maxDisplay.MaxCount)
                        {
                            isMatchSearchText = false;
                        }
                    }
                }
            }
            return isMatchSearchText;
        }

        /// <summary>
        /// ドロップダウン表示時の処理
        /// </summary>
        protected override void OnDropDownOpened(EventArgs e)
        {
            // テキストを変化させている場合は、キャレットを保持
            if (this.IsTextChanging)
            {
                // When the list opens as part of typing or the Down key, the caret goes back to
                // the saved index and the selection is collapsed, so typing continues where it
                // left off.
                this.EditableTextBox.SelectionStart = this.EditableTextBox.CaretIndex = this.TextChangingCaretIndex;
                this.EditableTextBox.SelectionLength = 0;
            }
            else
            {
                // アイテム絞り込みを実施
                if (TextSearchableComboBox.GetMaxDisplaySetting(this) != null)
                {
                    // When not typing, opening with a MaxDisplaySetting reruns the current filter
                    // so the group caps are counted again.
                    this.RefreshFilter(false);
                }
            }

            base.OnDropDownOpened(e);
        }

        /// <summary>
        /// コンボボックスクローズ時の処理
        /// </summary>
        protected override void OnDropDownClosed(EventArgs e)
        {

            // キー入力の直後の場合は、フィルタを削除
            if (this.IsTextChanging)
            {
                // Closing after typing shows every item again and ends the typing state.
                this.ClearFilter();
                this.IsTextChanging = false;
            }

            base.OnDropDownClosed(e);
        }

        /// <summary>
        /// 文字入力開始前のイベント処理定義（フィルタクリア用）
        /// </summary>
        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            // OldFilter then holds the text from before the composition, for the comparison in
            // OnKeyUp.
            this.OldFilter = this.Text;
        }

        /// <summary>
        /// Enterキー処理状態数取得・設定
        /// </summary>
        private int EnterKeyBuffer { get; set; }

        /// <summary>
        /// 文字入力前の処理
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // テキスト変更判定を有効
            this.IsTextChanging = true;
            // Committed text marks the control as being typed into. EnterKeyBuffer becomes 1 only
            // if an IME composition was in progress, and OnKeyUp reads it for the Enter key.
            if (this.isImeOnConv)
            {
                this.EnterKeyBuffer = 1;
            }
            else
            {
                this.EnterKeyBuffer = 0;
            }

            // 入力モード判定を初期化
            this.isImeOnConv = false;

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// 文字入力入力中のイベント処理定義（入力モードの判定のみに使用）
        /// </summary>
        private void OnPreviewTextInputUpdate(object sender, TextCompositionEventArgs e)
        {
            // Pending composition text means an IME conversion is under way; an empty composition
            // clears the flag.
            if (e.TextComposition.CompositionText.Length == 0)
            {
                this.isImeOnConv = false;
            }
            else
            {
                this.isImeOnConv = true;
            }
        }

        /// <summary>
        /// 入力モード判定状態
        /// </summary>
        private bool isImeOnConv;

        /// <summary>
        /// 文字入力前のイベント処理
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab and Enter close the list, end typing, and move the items' current position
                // to an item whose ToString equals the text exactly, if there is one.
                case Key.Tab:
                case Key.Return:
                    this.IsDropDownOpen = false;
                    this.IsTextChanging = false;
                    object matchedItem = ItemsSource
                        .Cast<Object>()
                        .Where(s => { return s == null ? false : s.ToString()?.CompareTo(this.Text) == 0; })
                        .FirstOrDefault();
                    if (matchedItem != null)
                    {
                        this.Items.MoveCurrentTo(matchedItem);
                    }
                    break;
                case Key.Down:
                    // The first Down opens the list after saving the caret position for
                    // OnDropDownOpened.
                    if (!this.IsDropDownOpen)
                    {
                        this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;
                        this.IsDropDownOpen = true;
                    }
                    else
                    {
                        if (this.Items.Count > 0)
                        {
                            // With the list open and nothing selected, Down selects the first item
                            // and returns without calling the base handler or updating OldFilter.
                            if (this.SelectedItem == null)
                            {
                                this.SelectedIndex = 0;
                                this.IsTextChanging = false;
                                return;
                            }
                        }
                    }
                    this.IsTextChanging = false;
                    break;
                // While an IME handles a key, WPF reports Key.ImeProcessed, so an Enter that
                // confirms a conversion lands here and counts as typing.
                default:
                    this.IsTextChanging = true;
                    break;
            }

            // Saves the text from before this key so OnKeyUp can tell whether the key changed it.
            this.OldFilter = this.Text;

            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 文字入力後の処理
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Tab:
                    // Leaving with Tab restores the full list.
                    this.ClearFilter();
                    break;
                // EnterKeyBuffer 1 means this Enter confirmed IME text, so the confirmed text
                // becomes the filter and the list opens. A plain Enter, with the buffer at 0,
                // clears the filter instead.
                case Key.Return:
                    // 確定入力後にEnterKeyが押されたとき
                    if ((this.isImeOnConv == false) && (this.EnterKeyBuffer == 1))
                    {
                        this.EnterKeyBuffer = 0;
                        // アイテム絞り込みを実施
                        this.CurrentFilter = this.Text;
                        this.RefreshFilter(true);
                        //キャレットの位置を保存し、起動
                        this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;
                        this.IsDropDownOpen = true;
                    }
                    else if ((this.isImeOnConv == false) && (this.EnterKeyBuffer == 0))
                    {
                        this.ClearFilter();
                    }
                    break;
                // Arrow keys move through the list without refiltering.
                case Key.Up:
                    break;
                case Key.Down:
                    break;
                default:
                    // Any other key refilters only if the text changed since key-down, so keys
                    // such as Shift, Left or Right do not reopen the list.
                    if (this.Text != this.OldFilter)
                    {
                        // アイテム絞り込みを実施
                        this.CurrentFilter = this.Text;
                        this.RefreshFilter(true);
                        //キャレットの位置を保存し、起動
                        this.TextChangingCaretIndex = this.EditableTextBox.CaretIndex;
                        this.IsDropDownOpen = true;
                    }
                    break;
            }
            base.OnKeyUp(e);
        }
    }
}
