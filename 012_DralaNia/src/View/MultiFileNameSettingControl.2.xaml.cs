/*
 * Builds the file-name pattern for saved receipt images and exposes a preview of the resulting
 * name. The pattern is a document-type prefix, then up to three fields picked in combo boxes, then
 * a trailing counter. Each field choice is the current item of one of three ListCollectionViews. A
 * change of current item, Prefix, ReceiptImagePageCount or SaveSetting calls UpdateNamingSchemes,
 * which writes a new FileNamingScheme2 into SaveSetting and clears the cached preview. FileName
 * then rebuilds the preview lazily from that scheme, ImageFile and the save format's extension.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using Mivolix.Imaging.IO;
using ReceiptDB.Model;
using ScanManager;
using DralaNia.Properties;
using DralaNia.ViewModel;

namespace DralaNia.View
{
    /// <summary>
    /// MultiFileNameSettingControl.xaml の相互作用ロジック
    /// </summary>
    public class MultiFileNameSettingControlViewModel : ViewModelBase
    {
        /// <summary>
        /// macOSから参照されています もし変更する場合は確認してから着手してください。
        /// </summary>
        public class FileNameComboItem
        {
            /// <summary>
            /// Pairs the label shown in a combo box with the naming piece it adds. A null piece
            /// stands for the no-field choice.
            /// </summary>
            public FileNameComboItem(string value, INamingSchemeItem scheme)
            {
                this.Value = value;
                this.NamingSchemeItem = scheme;
            }

            /// <summary>
            /// Returning the label lets a combo box without an item template display it.
            /// </summary>
            public override string ToString()
            {
                return this.Value;
            }

            public string Value
            {
                get;
                set;
            }

            public INamingSchemeItem NamingSchemeItem
            {
                get;
                set;
            }

            /// <summary>
            /// Valueを比較して、一致すればtrueを返します。
            /// 追加や削除のチェックに使用
            /// </summary>
            /// <param name="obj"></param>
            /// <returns></returns>
            public override bool Equals(object obj)
            {
                // Equality needs the exact same runtime type and the same label, so two items with
                // different pieces but equal labels count as equal.
                if (obj == null || this.GetType() != obj.GetType())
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
        /// 保存ファイル名の最初に使用する識別子を決めるコンボボックスで最初の項目"なし"を
        /// Resourceファイルから取得する文字列
        /// </summary>
        public string NoneSelectResourceString
        {
            // This is the label of the only item without a naming piece. The constructor puts it
            // in the second and third lists but not the first, so the first position always
            // contributes a field.
            get
            {
                return Resources.SaveImage_FileNameScheme_None;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"ベンダー名"をResourceファイルから取得する文字列
        /// </summary>
        public string VenderResourceString
        {
            get
            {
                return Resources.ItemLabel_Vendor;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"発行日"をResourceファイルから取得する文字列
        /// </summary>
        public string DateIssuedResourceString
        {
            get
            {
                return Resources.ItemLabel_Date_Issued;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"合計"をResourceファイルから取得する文字列
        /// </summary>
        public string TotalResourceString
        {
            get
            {
                return Resources.ItemLabel_Total;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"課税区分"をResourceファイルから取得する文字列
        /// </summary>
        public string TaxCategoryResourceString
        {
            get
            {
                return Resources.ItemLabel_Tax_Category;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"カード種別"をResourceファイルから取得する文字列
        /// </summary>
        public string CardTypeResourceString
        {
            get
            {
                return Resources.ItemLabel_CardType;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"決済方法"をResourceファイルから取得する文字列
        /// </summary>
        public string PaymentMethodResourceString
        {
            get
            {
                return Resources.ItemLabel_PaymentMethod;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"分類"をResourceファイルから取得する文字列
        /// </summary>
        public string CategoryResourceString
        {
            get
            {
                return Resources.ItemLabel_Classification;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"小分類"をResourceファイルから取得する文字列
        /// </summary>
        public string SubCategoryResourceString
        {
            get
            {
                return Resources.ItemLabel_SubClassification;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"伝票番号"をResourceファイルから取得する文字列
        /// </summary>
        public string InvoiceNumberResourceString
        {
            get
            {
                return Resources.ItemLabel_InvoiceNumber;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"期日"をResourceファイルから取得する文字列
        /// </summary>
        public string DueDateResourceString
        {
            get
            {
                return Resources.ItemLabel_DueDate;
            }
        }

        /// <summary>
        /// 保存ファイル名に使用する文字列として"支払口座"をResourceファイルから取得する文字列
        /// </summary>
        public string PaymentAccountResourceString
        {
            get
            {
                return Resources.ItemLabel_PaymentAccount;
            }
        }

        private string FileFormatToExtension(SaveFormat format)
        {
            // The format is converted with "Text_Extension_" as the converter parameter, and the
            // result's text is what the preview appends as its extension.
            var converter = new EnumToStringConverter();
            var ext = converter.Convert(format, format.GetType(), "Text_Extension_", CultureInfo.CurrentCulture);
            return ext.ToString();
        }

        private SaveSetting _saveSetting;

        /// <summary>
        /// ファイルネームにするの値を保存するのに使用する 接頭句及び後ろに続く複数レシートのページ番号を使用する
        /// </summary>
        public SaveSetting SaveSetting
        {
            get
            {
                return _saveSetting;
            }

            set
            {
                // Assigning a SaveSetting at once overwrites its FileNamingScheme with one built
                // from the current selections, even when the same object is set again.
                this.SetProperty(ref this._saveSetting, value);
                UpdateNamingSchemes();
            }
        }

        private IImageFile _file;

        /// <summary>
        /// ファイル名のプレビューをするための値を取得するのに使用する
        /// </summary>
        public IImageFile ImageFile
        {
            get
            {
                return _file;
            }

            set
            {
                // The preview is cleared only when a different, non-null file arrives. Setting
                // null keeps the previous preview text.
                if (this.SetProperty(ref this._file, value) && value != null)
                {
                    _filename = null;
                    this.RaisePropertyChanged(nameof(this.FileName));
                }
            }
        }

        private int _receiptImagePageCount;
        public int ReceiptImagePageCount
        {
            get
            {
                return _receiptImagePageCount;
            }

            set
            {
                // The counter piece is built from the page count, so a new count needs a rebuilt
                // scheme.
                if (this.SetProperty(ref this._receiptImagePageCount, value))
                {
                    UpdateNamingSchemes();
                }
            }
        }

        private ListCollectionView _firstNameComboItems;

        /// <summary>
        /// ベンダー名、日付、金額等をコンボボックスの第一項目にセットする
        /// </summary>
        public ListCollectionView FirstNameComboItems
        {
            get
            {
                return _firstNameComboItems;
            }

            set
            {
                this.SetProperty(ref this._firstNameComboItems, value);     
            }
        }

        private ListCollectionView _secondNameComboItems;

        /// <summary>
        /// ベンダー名、日付、金額等をコンボボックスの第二項目にセットする
        /// </summary>
        public ListCollectionView SecondNameComboItems
        {
            get
            {
                return _secondNameComboItems;
            }

            set
            {
                this.SetProperty(ref this._secondNameComboItems, value);
            }
        }

        private ListCollectionView _thirdNameComboItems;

        /// <summary>
        /// ベンダー名、日付、金額等をコンボボックスの第三項目にセットする
        /// </summary>
        public ListCollectionView ThirdNameComboItems
        {
            get
            {
                return _thirdNameComboItems;
            }

            set
            {
                this.SetProperty(ref this._thirdNameComboItems, value);
            }
        }

        private string _prefix;

        /// <summary>
        /// 保存するファイル名の先頭に付与するPrefixを取得・セットする
        /// </summary>
        public string Prefix
        {
            get
            {
                return _prefix;
            }

            set
            {
                // A new prefix reaches SaveSetting through UpdateNamingSchemes, so it is only
                // written once a SaveSetting is assigned.
                if (SetProperty(ref this._prefix, value))
                {
                    UpdateNamingSchemes();
                }
            }
        }

        // ファイル名のプレビューとセーブ処理に使用するフォーマット
        private string _filename;

        /// <summary>
        /// 保存するファイル名のプレビューを取得・セットする
        /// </summary>
        public string FileName
        {
            get
            {
                // The preview is built on demand. An empty cache with both SaveSetting and
                // ImageFile set triggers a rebuild, and a scheme of any other type leaves it null.
                if (string.IsNullOrEmpty(this._filename) && this.SaveSetting != null && this.ImageFile != null)
                {
                    if (this.SaveSetting.FileNamingScheme is FileNamingScheme2 scheme)
                    {
                        // The scheme renders the name from the image file's data, then the
                        // extension for the current format is appended.
                        this._filename = scheme.ToString(this.ImageFile);
                        this._filename += this.FileFormatToExtension(this.SaveSetting.Format);
                    } 
                }

                return _filename;
            }

            private set
            {
                this.SetProperty(ref this._filename, value);
            }
        }

        /// <summary>
        /// ファイルネームにするの値を保存するのに使用するクラスを生成する
        /// </summary>
        public MultiFileNameSettingControlViewModel(AccountingDocumentType documentType)
        {
            this.InitializeNamingSchemeDictionary(documentType);
        }

        /// <summary>
        /// ファイルネームの保存用ディクショナリが初期化する
        /// </summary>
        /// <param name="documentType">書類タイプ（保存ファイルの名前先頭固定文字に使用）</param>
        private void InitializeNamingSchemeDictionary(AccountingDocumentType documentType)
        {
            // Prefix is set before the combo views exist. SaveSetting is still null here, so
            // UpdateNamingSchemes returns before it would read them.
            var prefix = ReceiptUtility.GetSaveImagePrefix(documentType);
            this.Prefix = prefix;

            //　保存するファイル名のコンボボックスを作る
            var item1 = new FileNameComboItem(this.NoneSelectResourceString, null);
            var item2 = new FileNameComboItem(this.VenderResourceString,new ReceiptVenderNamingSchmeItem());
            var item3 = new FileNameComboItem(this.DateIssuedResourceString, new DateIssuedNamingSchmeItem());
            var item4 = new FileNameComboItem(this.TotalResourceString, new ReceiptTotalNamingSchmeItem());
            var item5 = new FileNameComboItem(this.TaxCategoryResourceString, new ReceiptTaxCategoryNamingSchmeItem());
            var item6 = new FileNameComboItem(this.CardTypeResourceString, new ReceiptCardTypeNamingSchmeItem());
            var item7 = new FileNameComboItem(this.PaymentMethodResourceString, new ReceiptPaymentMethodNamingSchmeItem());
            var item8 = new FileNameComboItem(this.CategoryResourceString, new ReceiptCategoryNamingSchmeItem());
            var item9 = new FileNameComboItem(this.SubCategoryResourceString, new ReceiptSubCategoryNamingSchmeItem());
            var item10 = new FileNameComboItem(this.DueDateResourceString, new DueDateNamingSchmeItem());
            var item11 = new FileNameComboItem(this.InvoiceNumberResourceString, new InvoiceNumberNamingSchmeItem());
            var item12 = new FileNameComboItem(this.PaymentAccountResourceString, new PaymentAccountSchmeItem());
            // Both lists share item instances and order. The full list only adds the no-field item
            // at index 0, so each position in it is one higher than in the first list.
            var nonNoneList = new List<FileNameComboItem>
            {
                item2, item3, item11, item10, item4, item5, item6, item12, item7, item8, item9
            };
            var list = new List<FileNameComboItem>
            {
                item1, item2, item3, item11, item10, item4, item5, item6, item12, item7, item8, item9
            };
            this.FirstNameComboItems = new ListCollectionView(nonNoneList);
            this.SecondNameComboItems = new ListCollectionView(list);
            // The second and third views wrap the same list but keep separate current items, so
            // they can be moved independently.
            this.ThirdNameComboItems = new ListCollectionView(list);

            // Default picks are first-list position 0 (vendor), full-list position 2 (date issued)
            // and full-list position 5 (total), giving prefix, vendor, date issued, total,
            // counter.
            this.FirstNameComboItems.MoveCurrentToFirst();
            this.SecondNameComboItems.MoveCurrentToPosition(2);
            this.ThirdNameComboItems.MoveCurrentToPosition(5);

            // Handlers are attached after the default positions are set, so setting those
            // positions triggers no scheme update during construction.
            this.FirstNameComboItems.CurrentChanged += this.ComboItems_CurrentChanged;
            this.SecondNameComboItems.CurrentChanged += this.ComboItems_CurrentChanged;
            this.ThirdNameComboItems.CurrentChanged += this.ComboItems_CurrentChanged;
        }

        private void ComboItems_CurrentChanged(object sender, EventArgs e)
        {
            this.UpdateNamingSchemes();
        }

        /// <summary>
        /// 保存設定を更新する
        /// </summary>
        private void UpdateNamingSchemes()
        {
            // Without a SaveSetting there is nothing to write to, and the cached preview is left
            // unchanged.
            if (this.SaveSetting != null)
            {
                var scheme = new FileNamingScheme2();
                // 接頭句があれば使用
                if (!string.IsNullOrEmpty(this.Prefix))
                {
                    // When a prefix exists it is the first piece of the scheme.
                    scheme.Add(new FixedStringCharacterNamingItem(this.Prefix, false));
                }

                // Pieces follow box order: first, second, third. A no-field choice adds nothing,
                // so choosing it in the second box puts the third field directly after the first.
                var lcvList = new[] { this.FirstNameComboItems, this.SecondNameComboItems, this.ThirdNameComboItems };
                foreach (var lcv in lcvList)
                {
                    if (lcv.CurrentItem is FileNameComboItem comboBoxItem && comboBoxItem.NamingSchemeItem != null)
                    {
                        scheme.Add(comboBoxItem.NamingSchemeItem);
                    }
                }
                // The counter built from the page count is always the last piece, even when only
                // the first box contributes a field.
                scheme.Add(new CounterCharacterNamingItem(4, this.ReceiptImagePageCount));

                this.SaveSetting.FileNamingScheme = scheme;
                // Clearing the cache and raising FileName makes bound views re-read the getter,
                // which rebuilds the preview from the new scheme.
                this._filename = null;
                this.RaisePropertyChanged("FileName");
            }
        }

        public void FileFormat_Changed(object sender, EventArgs e)
        {
            // A format change resets the picks to vendor, date issued and, at full-list position
            // 3, invoice number. Each move that changes a current item also rebuilds the scheme
            // through CurrentChanged.
            FirstNameComboItems?.MoveCurrentToFirst();
            SecondNameComboItems?.MoveCurrentToPosition(2);
            ThirdNameComboItems?.MoveCurrentToPosition(3);
            // The preview is cleared directly as well, so the new extension shows even when no
            // selection moved.
            this._filename = null;
            this.RaisePropertyChanged(nameof(this.FileName));
        }
    }
}
