/*
 * Offers suggested save names for one image and lets the user either pick one or type a name of
 * their own. The view model builds six suggestion schemes, each starting with the document prefix,
 * vendor and total. When an image arrives it renders them and drops empty and duplicate texts.
 * Unless the user has typed, it then selects the first suggestion. Picking a suggestion copies its
 * scheme into SaveSetting, while a typed name is stored as a single fixed-text scheme. The
 * code-behind opens the drop-down on focus and restores a selection when focus leaves with an
 * empty name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Mivolix.Imaging.IO;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.Properties;
using DralaNia.ViewModel;

namespace DralaNia.View
{
    /// <summary>
    /// 単一ファイルネーム設定コントロール
    /// おおもとは、MYOBアップロードウインドウのファイル保存プレビューを設定していた物だが、
    /// 共有化して使いまわせるように変更
    /// </summary>
    // このコードではポリシー違反とはならないが、過去の規約に従ってsuppressしている。
    [System.Diagnostics.CodeAnalysis.SuppressMessage("MicrosoftCodeQualityRules", "CA1001", Justification = "<保留中>")]
    public partial class SingleFileNameSettingControl : UserControl
    {
        /// <summary>
        /// ファイルネームの生成や保存に使用するViewModelを取得・セットする
        /// </summary>
        public SingleFileNameSettingControlViewModel ViewModel
        {
            get
            {
                // The as-cast gives null for any other DataContext, which the lost-focus handler
                // checks before use.
                return this.DataContext as SingleFileNameSettingControlViewModel;
            }

            set
            {
                this.DataContext = value;
            }
        }

        /// <summary>
        /// コントロール初期化処理
        /// </summary>
        public SingleFileNameSettingControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// フォーカスイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox source)
            {
                // Opening the list on focus shows the suggestions without an extra click.
                source.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// ロストフォーカスイベント
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント引数</param>
        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The first item is chosen only when the name is empty, the list has entries and
            // nothing is selected. A typed name or an existing selection is left alone.
            if (this.ViewModel != null && string.IsNullOrEmpty(this.ViewModel.FileName))
            {
                if (sender is ComboBox combobox && combobox.Items.Count > 0 && combobox.SelectedItem == null)
                {
                    combobox.SelectedIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// 単一ファイルネーム設定コントロールViewModel
    /// おおもとは、MYOBアップロードウインドウのファイル保存プレビューを設定していた物だが、
    /// 共有化して使いまわせるように変更
    /// </summary>
    public class SingleFileNameSettingControlViewModel : ViewModelBase
    {
        /// <summary>
        /// macOSから参照されています
        /// もし変更する場合は確認してから着手してください
        /// </summary>
        public class FileNameComboItem
        {
            /// <summary>
            /// Value holds the rendered name and the scheme is what SaveSetting receives when this
            /// item is picked. Every item built in this class gets the suggestion label as its
            /// group.
            /// </summary>
            public FileNameComboItem(string value, string group, FileNamingScheme2 scheme)
            {
                this.Value = value;
                this.HistoryOrSuggest = group;
                this.NamingScheme = scheme;
            }

            public override string ToString()
            {
                return this.Value;
            }

            public string Value
            {
                get;
                set;
            }

            public string HistoryOrSuggest
            {
                get;
                set;
            }

            public FileNamingScheme2 NamingScheme
            {
                get;
                set;
            }

            /// <summary>
            /// Valueを比較して、一致すればtrueを返す。追加や削除のチェックに使用する
            /// </summary>
            /// <param name="obj">比較するオブジェクト</param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                // Items are equal only for the same runtime type and the same Value; the scheme is
                // not compared.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                var item = (FileNameComboItem)obj;
                return this.Value == item.Value;
            }

            // Equalsメソッドをオーバーライドしたら、GetHashCodeもオーバーライドする必要がある
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// 提案用テキスト文字列
        /// </summary>
        private string _suggestName;

        /// <summary>
        /// macOSから参照されています
        /// もし変更する場合は確認してから着手してください
        /// </summary>
        public string SuggestResourceString
        {
            get
            {
                // The resource text is read once and cached, and later reads return the cached
                // string.
                if (this._suggestName == null)
                {
                    this._suggestName = Resources.Text_Suggest;
                }
                return this._suggestName;
            }
        }

        /// <summary>
        /// FileFormatを拡張子の文字列に変換します
        /// </summary>
        private string FileFormatToExtension(SaveFormat format)
        {
            var converter = new EnumToStringConverter();
            var ext = converter.Convert(format, format.GetType(), "Text_Extension_", CultureInfo.CurrentCulture);
            return ext.ToString();
        }

        /// <summary>
        /// ユーザの入力による変更かどうか
        /// </summary>
        public bool ChangedByInput { get; set; }

        private SaveSetting _saveSetting;
        public SaveSetting SaveSetting
        {
            get
            {
                return this._saveSetting;
            }

            set
            {
                this.SetProperty(ref this._saveSetting, value);
                // Raising SuffixAndExtension lets a view that read it before any SaveSetting
                // existed compute it now.
                this.RaisePropertyChanged(nameof(this.SuffixAndExtension));
            }
        }

        private IImageFile _file;
        public IImageFile ImageFile
        {
            get
            {
                return this._file;
            }

            set
            {
                // Suggestions are re-rendered only for a different, non-null image.
                if (this.SetProperty(ref this._file, value) && value != null)
                {
                    this.UpdateComboItemsText();
                }
            }
        }

        private ListCollectionView _filenameComboItems;
        public ListCollectionView FileNameComboItems
        {
            get
            {
                return this._filenameComboItems;
            }

            set
            {
                this.SetProperty(ref this._filenameComboItems, value);
            }
        }

        private string _filename;
        public string FileName
        {
            get
            {
                return this._filename;
            }

            set
            {
                // Only a changed name, entered while ChangedByInput is set and with a SaveSetting
                // present, replaces the scheme. Names set from a suggestion keep that suggestion's
                // scheme.
                if (this.SetProperty(ref this._filename, value) && ChangedByInput && this.SaveSetting != null)
                {
                    // The typed text becomes one fixed-string piece, so no prefix or image fields
                    // are added to it.
                    var scheme = new FileNamingScheme2();
                    scheme.Add(new FixedStringCharacterNamingItem(value, false));
                    this.SaveSetting.FileNamingScheme = scheme;
                }
            }
        }

        private string _suffixAndExtension;
        public string SuffixAndExtension
        {
            get
            {
                // The extension is computed the first time it is read with a SaveSetting present,
                // and is null until then.
                if (this._suffixAndExtension == null && this.SaveSetting != null)
                {
                    this._suffixAndExtension = this.FileFormatToExtension(SaveSetting.Format);
                }

                return this._suffixAndExtension;
            }

            private set
            {
                this.SetProperty(ref this._suffixAndExtension, value);
            }
        }

        private List<FileNameComboItem> _comboItemSource;

        /// <summary>
        /// Naming pieces are stored by key, and the same instances are shared by several suggestion
        /// schemes.
        /// </summary>
        private Dictionary<string, INamingSchemeItem> _dicNamingScheme = new Dictionary<string, INamingSchemeItem>();

        public SingleFileNameSettingControlViewModel(AccountingDocumentType documentType)
        {
            this.InitializeNamingSchemeDictionary(documentType);
        }

        /// <summary>
        /// ファイルネーム用のディクショナリを初期化する
        /// </summary>
        /// <param name="documentType">書類タイプ</param>
        private void InitializeNamingSchemeDictionary(AccountingDocumentType documentType)
        {
            var prefix = ReceiptUtility.GetSaveImagePrefix(documentType);
            this._dicNamingScheme["Prefix"] = new FixedStringCharacterNamingItem(prefix, false);
            this._dicNamingScheme["Vendor"] = new ReceiptVenderNamingSchmeItem();
            this._dicNamingScheme["Total"] = new ReceiptTotalNamingSchmeItem();
            this._dicNamingScheme["Category"] = new ReceiptCategoryNamingSchmeItem();
            this._dicNamingScheme["SubCategory"] = new ReceiptSubCategoryNamingSchmeItem();
            this._dicNamingScheme["Payment"] = new ReceiptPaymentMethodNamingSchmeItem();
            this._dicNamingScheme["CardType"] = new ReceiptCardTypeNamingSchmeItem();
            this._dicNamingScheme["TaxCategory"] = new ReceiptTaxCategoryNamingSchmeItem();
            this._dicNamingScheme["DueDate"] = new DueDateNamingSchmeItem();
            this._dicNamingScheme["InvoiceNo"] = new InvoiceNumberNamingSchmeItem();

            // There are six suggestions, all beginning with prefix, vendor and total. The first
            // adds category and subcategory. The others add payment method, card type, tax
            // category, due date or invoice number. Values start empty and are filled in by
            // UpdateComboItemsText.
            this._comboItemSource = new List<FileNameComboItem>
            {
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["Category"],  _dicNamingScheme["SubCategory"] })),
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["Payment"] })),
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["CardType"] })),
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["TaxCategory"] })),
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["DueDate"] })),
                new FileNameComboItem("", this.SuggestResourceString, new FileNamingScheme2(new List<INamingSchemeItem>
                    { _dicNamingScheme["Prefix"], _dicNamingScheme["Vendor"], _dicNamingScheme["Total"], _dicNamingScheme["InvoiceNo"] })),
            };

            this.FileNameComboItems = new ListCollectionView(this._comboItemSource);
            this.FileNameComboItems.CurrentChanged += this.FileNameComboItems_CurrentChanged;
        }

        /// <summary>
        /// 使用中のファイルイメージの各項目を使って、コンボボックスアイテムの各文字列を更新する
        /// </summary>
       private void UpdateComboItemsText()
        {
            var comboItemList = new List<FileNameComboItem>();
            // After the first run, the current view wraps the list built by the previous call, so
            // only the suggestions kept then are rendered again.
            foreach (var item in this.FileNameComboItems.SourceCollection)
            {
                if (item is FileNameComboItem comboItem)
                {
                    // Each suggestion renders its own text from the current image.
                    comboItem.Value = comboItem.NamingScheme.ToString(this.ImageFile);
                    if (!string.IsNullOrEmpty(comboItem.Value))
                    {
                        // 重複している項目を消去する処理
                        if (comboItemList.Count > 0)
                        {
                            // Empty renderings are dropped, and only the first suggestion with a
                            // given text is kept. For example, if the second and fourth
                            // suggestions render the same name, the fourth is skipped.
                            if (!comboItemList.Where(v => v.Value == comboItem.Value).Any())
                            {
                                comboItemList.Add(comboItem);
                            }
                        }
                        else
                        {
                            comboItemList.Add(comboItem);
                        }
                    }
                }
            }

            // A new view replaces the old one, so the handler has to be attached to it again.
            this.FileNameComboItems = new ListCollectionView(comboItemList);
            this.FileNameComboItems.CurrentChanged += this.FileNameComboItems_CurrentChanged;

            // ユーザが入力したのではない場合は、今のやり方で最初の項目が使われるようにする
            if (!this.ChangedByInput)
            {
                // The handler is attached before the move, so a change of current item can push
                // the first suggestion's scheme into SaveSetting. FileName then takes that
                // suggestion's text, or keeps its old value if no suggestion survived.
                this.FileNameComboItems.MoveCurrentToFirst();
                this.FileName = (this.FileNameComboItems.CurrentItem as FileNameComboItem)?.Value ?? this.FileName;
            }
        }

        private void FileNameComboItems_CurrentChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender is ListCollectionView lcv)
                {
                    // A null current item is treated as typed input, so later FileName changes
                    // become fixed-text schemes.
                    if (lcv.CurrentItem == null)
                    {
                        this.ChangedByInput = true;
                    }
                    else
                    {
                        // Choosing a suggestion clears the input flag and makes its scheme the one
                        // SaveSetting uses.
                        this.ChangedByInput = false;
                        if (lcv.CurrentItem is FileNameComboItem comboItem && this.SaveSetting != null)
                        {
                            this.SaveSetting.FileNamingScheme = comboItem.NamingScheme;
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        public void FileFormat_Changed(object sender, EventArgs e)
        {
            // コンボボックスの表示を更新する
            if (this.SaveSetting != null)
            {
                // Going through the private setter raises the change, so the displayed extension
                // follows the new format.
                this.SuffixAndExtension = this.FileFormatToExtension(this.SaveSetting.Format);
            } 
        }
    }
}
