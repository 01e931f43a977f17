/*
 * Saves scanned images as OCR output in one format, chosen by the view's mode, using a recognition
 * language set the user picks from a combo box. OCRView's constructor sets up the save-settings
 * view model for that mode and hands it to both save-setting controls. OCRViewViewModel fills the
 * combo from up to five persisted language slots, then adds a separator and an "Other Language"
 * menu entry. Picking that entry opens a language dialog, and its result goes to the top of the
 * list. On send, the selected codes are written into the format settings and the document is
 * saved; on success, the list is written back to the same slots, selected item first.
 */
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;


namespace ScanManager
{
    /// <summary>
    /// 言語コンボボックスの項目のデータ構造
    /// </summary>
    public class languageComboItem
    {
        /// <summary>
        /// Display names, kept in the same order as languageCodes when the item is built by
        /// LangComboItemFromIds or the language dialog.
        /// </summary>
        public List<string> Names;//言語名のリスト
        public List<string> languageCodes;
        public int ItemType { get; set; }//1:言語アイテム、-1:セパレーター、-2:言語設定メニュー
        public Guid Id { get; private set; }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Two items are equal when their joined display names match, so the same languages in a
        /// different order count as different items. A non-item argument makes b null, which
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            
            var b = obj as languageComboItem;
            return Name.Equals(b?.Name);
        }
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
        /// <summary>
        /// A null left operand compares unequal to anything, including another null. Otherwise the
        /// comparison is delegated to Equals.
        /// </summary>
        public static bool operator == (languageComboItem a0, languageComboItem a1)
        {
            if (a0 is null) return false;
            return a0.Equals(a1);
        }
        public static bool operator != (languageComboItem a0, languageComboItem a1)
        {
            if (a0 is null) return true ;
            return !(a0.Equals(a1));
        }
        public string MivolixLangCode { get; set; }


        public languageComboItem(List<string> names, List<string> codes, int itemType)
        {
            this.Names = names;
            this.languageCodes = codes;
            this.ItemType = itemType;
        }

        /// <summary>
        /// This form fills MivolixLangCode but leaves languageCodes null, so an item built here
        /// cannot be used as SelectedLanguage when saving.
        /// </summary>
        public languageComboItem(string name, string mivolixCode)
        {
            Names = new List<string>();
            Names.Add(name);
            this.MivolixLangCode = mivolixCode;
            ItemType = 1;
        }

        /// <summary>
        /// Joins Names with ", ", so ["English", "Japanese"] gives "English, Japanese". The
        /// separator has null Names and yields an empty string.
        /// </summary>
        public string Name
        {
            get
            {
                string langStr = string.Empty;
                if (Names != null)
                {
                    foreach (var n in Names)
                    {
                        if (langStr != string.Empty)
                        {
                            langStr += ", ";
                        }
                        langStr += n;
                    }
                }
                return langStr;
            }
        }
    }

    /// <summary>
    /// OCRView.xaml の相互作用ロジック
    /// </summary>
    public partial class OCRView : ActionViewBase
    {
        public static readonly Guid ExcelTypeId = new Guid("AEB2BBA0-6A3B-45EE-8EAD-BA76649F4431");
        public static readonly Guid WordTypeId = new Guid("28804912-21D5-49FE-BBAD-80A3F80A4790");
        public static readonly Guid PowerPointTypeId = new Guid("94ACDB59-8D29-472D-AF13-11CBBB251D6C");
        public static readonly Guid SearchablePDFTypeId = new Guid("86A5D3CB-9B99-4E6D-AB31-0D01E3077D7F");

        public enum OCRMode
        {
            ocrSearchablePDF,
            ocrExcel,
            ocrWord,
            ocrPowerPoint
        };
        /// <summary>
        /// Chosen once at construction; it fixes the single save format and the captions the view
        /// shows.
        /// </summary>
        private OCRMode ocrMode;
        private OCRViewViewModel viewModel = new OCRViewViewModel();

        internal OCRView(ImageDatabase database, OCRMode mode, Guid actionID, ProjectManager projectMgr, EditMode editmode)
        {
            ocrMode = mode;
            InitializeComponent();
            // Photo mode support comes from the device capabilities. It falls back to false when
            // the project manager has no device capability object.
            InitializeView(viewModel, database, previewControl, actionID, true, editmode, projectMgr.DevCap?.IsSupportPhotoMode ?? false);
            this.DataContext = viewModel;

            // Each mode offers exactly one save format, so the user never switches format inside
            // this view.
            SaveFormat[] savefomarts;
            switch (mode)
            {
                case OCRMode.ocrExcel:
                    savefomarts = new SaveFormat[] { SaveFormat.XLSX };
                    ViewModel.SaveButtonString = Properties.Resources.SAVE_EXCEL_BUTTON;
                    viewModel.ActionTitle = Properties.Resources.SAVE_EXCEL_TITLE;
                    viewModel.ActionDescription = Properties.Resources.SAVE_EXCEL_DESC;
                    ViewModel.ActionIconImagePath = new Uri("/Resources/icn_transfer_la_xlsx.png", UriKind.Relative);
                    break;
                case OCRMode.ocrWord:
                    savefomarts = new SaveFormat[] { SaveFormat.DOCX };
                    ViewModel.SaveButtonString = Properties.Resources.SAVE_WORD_BUTTON;
                    viewModel.ActionTitle = Properties.Resources.SAVE_WORD_TITLE;
                    viewModel.ActionDescription = Properties.Resources.SAVE_WORD_DESC;
                    ViewModel.ActionIconImagePath = new Uri("/Resources/icn_transfer_la_docx.png", UriKind.Relative);
                    break;
                case OCRMode.ocrPowerPoint:
                    savefomarts = new SaveFormat[] { SaveFormat.PPTX };
                    ViewModel.SaveButtonString = Properties.Resources.SAVE_POWERPOINT_BUTTON;
                    viewModel.ActionTitle = Properties.Resources.SAVE_POWERPOINT_TITLE;
                    viewModel.ActionDescription = Properties.Resources.SAVE_POWERPOINT_DESC;
                    ViewModel.ActionIconImagePath = new Uri("/Resources/icn_transfer_la_pptx.png", UriKind.Relative);
                    break;
                default:
                    savefomarts = new SaveFormat[] { SaveFormat.PDF };
                    ViewModel.SaveButtonString = Properties.Resources.SAVE_EXCEL_BUTTON;
                    viewModel.ActionTitle = Properties.Resources.SAVE_EXCEL_TITLE;
                    viewModel.ActionDescription = Properties.Resources.SAVE_EXCEL_DESC;
                    ViewModel.ActionIconImagePath = new Uri("/Resources/icn_transfer_la_xlsx.png", UriKind.Relative);
                    break;
            }
            // The same save-settings view model is handed to both controls, so format and
            // directory edits land in one SaveSettings object.
            ViewModel.saveSettingsViewModel.InitializeSaveFormats(savefomarts);
            saveSettingsControl.ViewModel = ViewModel.saveSettingsViewModel;
            saveSettingDirectory.ViewModel = ViewModel.saveSettingsViewModel;
        }

        /// <summary>
        /// Replacing the view model also rebinds DataContext, so the XAML bindings follow the new
        /// instance.
        /// </summary>
        public OCRViewViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                viewModel = value;
                this.DataContext = viewModel;
            }
        }

        /// <summary>
        /// 送るボタンクリック時の動作
        /// OCRファイル保存（非同期）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void sendButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole async save so a second click cannot start an overlapping
            // save. Every exit path below re-enables it.
            sendButton.IsEnabled = false;
            //後でDidActionに渡すための保存タイプ
            SaveFormat cacheSaveFormat = ViewModel.saveSettingsViewModel.SaveSettings.Format;

            if (!WillSave(ViewModel.saveSettingsViewModel.SaveSettings, viewModel.IsNeedSave))
            {
                sendButton.IsEnabled = true;
                return;
            }
            // Only OCR-capable formats get a language setting. This relies on SelectedLanguage
            // being a combo item with non-null languageCodes.
            if ((SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value == SaveFormat.SPDF
                || (SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value == SaveFormat.DOCX
                || (SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value == SaveFormat.PPTX
                || (SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value == SaveFormat.XLSX
                )
            {
                // Each code is followed by a comma, so codes ["en", "ja"] become "en,ja," with a
                // trailing comma.
                StringBuilder newFile = new StringBuilder();
                foreach (var code in this.viewModel.SelectedLanguage.languageCodes)
                {
                    newFile.Append(code);
                    newFile.Append(",");
                }

                if ((SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value == SaveFormat.SPDF)
                {
                    // A searchable PDF is saved as a plain PDF with the HasSearchText flag set.
                    ViewModel.saveSettingsViewModel.SaveSettings.Format = SaveFormat.PDF;
                    ViewModel.saveSettingsViewModel.SaveSettings.FileFormatSettings.SetData(SaveFormat.PDF, "HasSearchText", "True");
                }
                // The language string is keyed by the combo's format value. For searchable PDF
                // that key is SPDF itself, not the PDF the format was changed to.
                ViewModel.saveSettingsViewModel.SaveSettings.FileFormatSettings.SetData((SaveFormat)ViewModel.saveSettingsViewModel.SaveFormat.Value, "NuLanguageSetting", newFile.ToString());
            }
            if (await ViewModel.Save())
            {
                // Runs only after a successful save, so a failed save leaves the persisted
                // language slots unchanged.
                UpdateLanguageSetting();
                //アクション実施済みに設定
                DidAction(cacheSaveFormat, true);

            }
            sendButton.IsEnabled = true;
        }

        /**
        * @brief		言語リスト選択時に呼び出される
        * @param	object		sender
        * @param	EventArgs	e
        * @return	-
        */
        private void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection becomes null while items are removed or the collection changes, and there
            // is nothing to act on then.
            if (viewModel.SelectedLanguage == null)
            {
                return;
            }
            switch (viewModel.SelectedLanguage.ItemType)
            {
                // Only the "Other Language" entry reacts. Language items (1) and the separator
                // (-1) do nothing here.
                case -2:
                    LangSettingsComboMenu_Click(null, null);
                    break;
                default:
                    break;
            }
        }

        /** 言語追加一覧を表示
        */
        private void LangSettingsComboMenu_Click(object sender, RoutedEventArgs e)
        {
            LanguageSelectView modal = new LanguageSelectView();
            modal.Owner = Window.GetWindow(this);
            var nullableBool = modal.ShowDialog();
            bool isSuccess = true;
            // ShowDialog returns a nullable bool. Only an explicit true counts as success, so
            // closing the dialog falls into the else branch.
            if (nullableBool == isSuccess)
            {
                var result = modal.SelectedLangages();

                // The names and codes are appended in dialog order, so Names[i] and
                // languageCodes[i] describe the same language.
                languageComboItem newLanguage = new languageComboItem(new List<string> { }, new List<string> { }, 1);
                foreach (var res in result)
                {
                    newLanguage.Names.Add(res.LangName);
                    newLanguage.languageCodes.Add(res.LangID);
                }

                //既に追加済みの言語かどうかチェック
                if (viewModel.Languages.Contains(newLanguage) == false)//新規
                {
                    viewModel.Languages.Insert(0,newLanguage);
                    // Setting the selection here raises SelectionChanged again. The new item has
                    // type 1, so the dialog is not reopened.
                    viewModel.SelectedLanguage = newLanguage;
                }
                else
                {
                    //追加済みならそれを設定
                    this.ViewModel.SelectedLanguage = viewModel.Languages[viewModel.Languages.IndexOf(newLanguage)];
                }
                // The last two entries are always the separator and the menu item, so Count - 2 is
                // the number of language entries. Example: five languages plus two gives 7;
                // inserting makes 8; 8 - 2 = 6 > 5, so RemoveAt(5) drops the sixth and oldest
                // language. At most one item is removed per call.
                if ((viewModel.Languages.Count - 2) > 5)//3->5に拡張
                {
                    this.ViewModel.Languages.RemoveAt(5);
                }
            }
            else
            {
                // On cancel, the selection moves off the "Other Language" entry back to the top
                // language, so the menu entry never stays selected.
                this.ViewModel.SelectedLanguage = viewModel.Languages[0];
            }
        }


        /// <summary>
        /// 言語セッティングを保存する
        /// </summary>
        private void UpdateLanguageSetting()
        {
            // All five slots are cleared first, so slots beyond the current language count read
            // back as null and are skipped on the next load.
            AppGlobalSettings.Instance.OcrLanguages = null;
            AppGlobalSettings.Instance.OcrLanguages1 = null;
            AppGlobalSettings.Instance.OcrLanguages2 = null;
            AppGlobalSettings.Instance.OcrLanguages3 = null;
            AppGlobalSettings.Instance.OcrLanguages4 = null;

            // Names are compared rather than references. The selected item is moved to the front
            // so it becomes the default next time the view model is constructed.
            if (this.ViewModel.Languages[0].Name != this.ViewModel.SelectedLanguage.Name)
            {
                ViewModel.Languages.Move(ViewModel.Languages.IndexOf(viewModel.SelectedLanguage), 0);
            }

            // Slots are filled from indices 0 to 4 while a language entry exists there. Example:
            // [C, A, B, separator, menu] gives Count - 2 = 3, so slots 0–2 get C, A, B and slots 3
            // and 4 stay null.
            if ((viewModel.Languages.Count-2) > 0)
            {
                AppGlobalSettings.Instance.OcrLanguages = viewModel.Languages[0].languageCodes.ToArray();
            }

            if ((viewModel.Languages.Count - 2) > 1)
            {
                AppGlobalSettings.Instance.OcrLanguages1 = viewModel.Languages[1].languageCodes.ToArray();
            }

            if ((viewModel.Languages.Count - 2) > 2)
            {
                AppGlobalSettings.Instance.OcrLanguages2 = viewModel.Languages[2].languageCodes.ToArray();
            }

            if ((viewModel.Languages.Count - 2) > 3)
            {
                AppGlobalSettings.Instance.OcrLanguages3 = viewModel.Languages[3].languageCodes.ToArray();
            }

            if ((viewModel.Languages.Count - 2) > 4)
            {
                AppGlobalSettings.Instance.OcrLanguages4 = viewModel.Languages[4].languageCodes.ToArray();
            }


        }

    }

    public class OCRViewViewModel : ActionViewModelBase
    {
        private Uri iconpath;
        /// <summary>
        /// Raises change notification so an icon set after binding still updates the view.
        /// </summary>
        public Uri ActionIconImagePath
        {
            get
            {
                return this.iconpath;
            }
            set
            {

                this.iconpath = value;
                this.RaisePropertyChanged("ActionIconImagePath");
            }
        }
        private string saveButtonString;
        public string SaveButtonString
        {
            get
            {
                return this.saveButtonString;
            }
            set
            {

                this.saveButtonString = value;
                this.RaisePropertyChanged("SaveButtonString");
            }
        }
        /// <summary>
        /// Unlike the two properties above, these raise no change notification. They are set during
        /// OCRView construction.
        /// </summary>
        public string ActionTitle { get; set; }
        public string ActionDescription { get; set; }
        /// <summary>
        /// Maps the current culture's three-letter Windows language name to a short language code.
        /// Some languages accept two spellings. For example, "JPN" gives "ja", and any unlisted
        /// name falls back to "en".
        /// </summary>
        public static string GetCurrentNuanceLanguId()
        {
            switch (CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName)
            {
                case "RUS":
                    return "ru";
                case "TUR":
                    return "tr";
                case "GRE":
                case "ELL":
                    return "el";
                case "JPN":
                    return "ja";
                case "KRN":
                case "KOR":
                    return "ko";
                case "CHS":
                    return "zh-CN";
                case "CHT":
                    return "zh-TW";
                case "ENG":
                    return "en";
                case "FRE":
                case "FRA":
                    return "fr";
                case "GER":
                case "DEU":
                    return "de";
                case "SPA":
                    return "es";
                case "ITA":
                    return "it";
                case "POR":
                    return "pt";
                case "DUT":
                case "NLD":
                    return "nl";
                case "NOR":
                    return "no";
                case "SWE":
                    return "sv";
                case "FIN":
                    return "fi";
                case "UKR":
                    return "uk";
                case "POL":
                    return "pl";
                case "CZH":
                case "CES":
                    return "cs";
                case "HUN":
                    return "hu";
                case "ROM":
                case "RON":
                    return "ro";
                case "SLK":
                case "SLO":
                    return "sk";
                case "DAN":
                    return "da";

                case "VIE":
                    return "vi";
                case "ARA":
                    return "ar";
                case "MLY":
                case "MSA":
                    return "ms";
                case "THA":
                    return "th";
                case "HEB":
                    return "he";
                default:
                    return "en";

            }
        }

        /// <summary>
        /// Builds a single-language item for the current culture's language, used when no first
        /// slot is persisted.
        /// </summary>
        public static languageComboItem DefautLangComboItem()
        {
            var lang = CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;

            return LangComboItemFromIds(new string[] { GetCurrentNuanceLanguId() });
        }

        /// <summary>
        /// Each code is looked up for its display name. The codes are copied in the same order, so
        /// names and codes stay index-aligned. The array must be non-null.
        /// </summary>
        public static languageComboItem LangComboItemFromIds(string[] languages)
        {
            List<string> names = new List<string>();
            List<string> codes = new List<string>();

            foreach (var language in languages)
            {
                names.Add(LanguageNames.GetLangName(language));

            }
            codes.AddRange(languages);

            return new languageComboItem(names, codes, 1);
        }

        /// <summary>
        /// Uses the name-and-code constructor, so the item has a MivolixLangCode but no
        /// languageCodes.
        /// </summary>
        public static languageComboItem LangComboItemFromId(string language)
        {
            return new languageComboItem(LanguageNames.GetLangName(language), MivolixLanguageNames.GetLangName(language));

        }

        /// <summary>
        /// Order matters: language entries come first, then the separator and the menu entry as the
        /// last two. Count - 2 arithmetic elsewhere depends on this.
        /// </summary>
        private ObservableCollection<languageComboItem> languages = new ObservableCollection<languageComboItem>();

        public OCRViewViewModel() : base()
        {

            languageComboItem defaultLanguage = null;
            // The first slot, or the culture default when it is unset, always supplies one entry.
            // This guarantees index 0 is a language item.
            if (AppGlobalSettings.Instance.OcrLanguages != null)
            {
                defaultLanguage = LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages);
                this.Languages.Add(defaultLanguage);
            }
            else
            {
                // No defaults configured, default to the current working language.
                defaultLanguage = DefautLangComboItem();
                this.Languages.Add(defaultLanguage);
            }

            // Null slots are skipped rather than left as gaps, so later slots shift up in the
            // combo list.
            if (AppGlobalSettings.Instance.OcrLanguages1 != null)
            {
                this.Languages.Add(LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages1));
            }

            if (AppGlobalSettings.Instance.OcrLanguages2 != null)
            {
                this.Languages.Add(LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages2));
            }

            if (AppGlobalSettings.Instance.OcrLanguages3 != null)
            {
                this.Languages.Add(LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages3));
            }
            if (AppGlobalSettings.Instance.OcrLanguages4 != null)
            {
                this.Languages.Add(LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages4));
            }


            // separator
            this.Languages.Add(new languageComboItem(null, null, -1));

            // 'Language Settings' menu item
            this.Languages.Add(new languageComboItem( new List<string>{"Other Language" }, new List<string>{"setting" },-2));

            // start off with the default language selected
            SelectedLanguage = defaultLanguage;

        }


        /// <summary>
        /// Replacing the collection notifies bindings. The view's code also mutates it in place
        /// through Insert, Move and RemoveAt.
        /// </summary>
        public ObservableCollection<languageComboItem> Languages
        {
            get { return languages; }
            set { languages = value; this.RaisePropertyChanged("Languages"); }
        }

        private languageComboItem selected;
        /// <summary>
        /// Raises change notification on every set, including when the same item is assigned again.
        /// </summary>
        public languageComboItem SelectedLanguage
        {
            get { return selected; }
            set { selected = value; this.RaisePropertyChanged("SelectedLanguage"); }
        }

    }
}
