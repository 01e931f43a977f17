using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using DocumentCaptureCore;

namespace ScanManager
{
    /// <summary>
    /// What the save settings controls edit: the file name (naming scheme), the file type, the
    /// folder and, for searchable PDF, the recognition languages. They start from the default save
    /// settings (ApplicationUtility.GetSaveSettingPath) and write into SaveSettings.
    /// </summary>
    public class SaveSettingsControlViewModel : ViewModelBase
    {
        /// <summary>Kinds of entries in the language list (languageComboItem.ItemType).</summary>
        public enum languageListType
        {
            LANGUAGE_ITEM = 1,
            SEPARATOR = -1,
            LANGUAGE_SELECT_MENU = -2,
        }

        /// <summary>A file name in the file name list: a suggestion or an earlier name.</summary>
        public class FileComboItem
        {
            public FileComboItem(FileNamingScheme value, string historyOrSuggest)
            {
                Value = value;
                this.historyOrSuggest = historyOrSuggest;
            }

            public FileNamingScheme Value { get; }

            /// <summary>Resources.SAVE_SUGGESSTION or Resources.SAVE_HISTORY.</summary>
            public string historyOrSuggest { get; }

            public override string ToString()
            {
                return Value.ToString();
            }
        }

        /// <summary>A folder in the folder list; its text is the folder path.</summary>
        public class DirectoryFileComboItem
        {
            public DirectoryFileComboItem(string path)
            {
                Path = path;
            }

            public string Path { get; }

            public override string ToString()
            {
                return Path;
            }
        }

        /// <summary>Formats offered when the destination does not name its own.</summary>
        private static readonly SaveFormat[] DefaultSaveFormats =
        {
            ScanManager.SaveFormat.PDF, ScanManager.SaveFormat.SPDF, ScanManager.SaveFormat.JPEG, ScanManager.SaveFormat.TIFF,
            ScanManager.SaveFormat.MultiTiff, ScanManager.SaveFormat.PNG, ScanManager.SaveFormat.BMP,
        };

        private EnumInfoWithIconPath saveFormat;
        private Visibility showDirectoryIcon = Visibility.Visible;
        private Visibility showFilenameIcon = Visibility.Visible;
        private Visibility showFiletypeIcon = Visibility.Visible;
        private Visibility languageIconVisible = Visibility.Visible;
        private Visibility isShowLanguage = Visibility.Collapsed;
        private languageComboItem selectedLanguage;
        private FileComboItem hoveringComboItem;
        private FileComboItem selectedFilenameComboItem;
        private DirectoryFileComboItem directoryHoveringComboItem;
        private DirectoryFileComboItem selectedDirectoryComboItem;

        public SaveSettingsControlViewModel()
        {
            var path = ApplicationUtility.GetSaveSettingPath();
            SaveSettings = File.Exists(path) ? new SaveSetting(path) : new SaveSetting();
            InitializeSaveFormats(DefaultSaveFormats);

            foreach (var name in AppGlobalSettings.Instance.FileNameHistory ?? new string[0])
            {
                var scheme = new FileNamingScheme();
                scheme.Add(new FixedStringCharacterNamingItem(name, false));
                FileComboItems.Add(new FileComboItem(scheme, Properties.Resources.SAVE_HISTORY));
            }

            Languages.Add(AppGlobalSettings.Instance.OcrLanguages != null
                ? OCRViewViewModel.LangComboItemFromIds(AppGlobalSettings.Instance.OcrLanguages)
                : OCRViewViewModel.DefautLangComboItem());
            Languages.Add(new languageComboItem(null, null, (int)languageListType.SEPARATOR));
            Languages.Add(new languageComboItem(new List<string> { Properties.Resources.SAVE_OTHER_LANG }, new List<string>(), (int)languageListType.LANGUAGE_SELECT_MENU));
            selectedLanguage = Languages[0];
        }

        public SaveSetting SaveSettings { get; }

        /// <summary>The file types offered, by name and icon.</summary>
        public ObservableCollection<EnumInfoWithIconPath> SaveFormats { get; } = new ObservableCollection<EnumInfoWithIconPath>();

        /// <summary>Earlier file names and suggestions.</summary>
        public ObservableCollection<FileComboItem> FileComboItems { get; } = new ObservableCollection<FileComboItem>();

        /// <summary>
        /// Offers these formats; the current format stays chosen when it is among them, else the
        /// first one is.
        /// </summary>
        public void InitializeSaveFormats(SaveFormat[] formats)
        {
            SaveFormats.Clear();
            foreach (var format in formats)
            {
                SaveFormats.Add(new EnumInfoWithIconPath((int)format, PropertyFormatter.GetString(format), PropertyFormatter.GetIconPath(format)));
            }
            var current = formats.Contains(SaveSettings.Format) ? SaveSettings.Format : formats.FirstOrDefault();
            SaveFormat = EnumInfoWithIconPath.Find(SaveFormats, (int)current);
        }

        /// <summary>The chosen file type; it sets the format of SaveSettings.</summary>
        public EnumInfoWithIconPath SaveFormat
        {
            get { return saveFormat; }
            set
            {
                saveFormat = value;
                SaveSettings.Format = (SaveFormat)value.Value;
                RaisePropertyChanged();
            }
        }

        public FileNamingScheme NamingScheme
        {
            get { return SaveSettings.FileNamingScheme; }
            set
            {
                SaveSettings.FileNamingScheme = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>The folder to save in; setting one makes it the custom target folder.</summary>
        public string TargetFolder
        {
            get { return SaveSettings.GetSaveFolder(); }
            set
            {
                SaveSettings.TargetFolderIndex = TargetFolderIndex.Custom;
                SaveSettings.TargetFolder = value;
                RaisePropertyChanged();
            }
        }

        public Visibility ShowDirectoryIcon { get { return showDirectoryIcon; } set { SetProperty(ref showDirectoryIcon, value); } }

        public Visibility ShowFilenameIcon { get { return showFilenameIcon; } set { SetProperty(ref showFilenameIcon, value); } }

        public Visibility ShowFiletypeIcon { get { return showFiletypeIcon; } set { SetProperty(ref showFiletypeIcon, value); } }

        public Visibility languageIconVisibility { get { return languageIconVisible; } set { SetProperty(ref languageIconVisible, value); } }

        /// <summary>The language list shows for searchable PDF only.</summary>
        public Visibility IsShowLanguage { get { return isShowLanguage; } set { SetProperty(ref isShowLanguage, value); } }

        public ObservableCollection<languageComboItem> Languages { get; } = new ObservableCollection<languageComboItem>();

        public languageComboItem SelectedLanguage { get { return selectedLanguage; } set { SetProperty(ref selectedLanguage, value); } }

        public FileComboItem HoveringComboItem { get { return hoveringComboItem; } set { SetProperty(ref hoveringComboItem, value); } }

        public FileComboItem SelectedFilenameComboItem { get { return selectedFilenameComboItem; } set { SetProperty(ref selectedFilenameComboItem, value); } }

        public DirectoryFileComboItem DirectoryHoveringComboItem { get { return directoryHoveringComboItem; } set { SetProperty(ref directoryHoveringComboItem, value); } }

        public DirectoryFileComboItem SelectedDirectoryComboItem { get { return selectedDirectoryComboItem; } set { SetProperty(ref selectedDirectoryComboItem, value); } }

        /// <summary>A suggested name was picked.</summary>
        public void SelectRecommemdedFileNamePropertyChanged()
        {
            RaisePropertyChanged(nameof(NamingScheme));
        }

        /// <summary>An earlier name was picked.</summary>
        public void InputBoxSelectionChangedPropertyChanged()
        {
            RaisePropertyChanged(nameof(NamingScheme));
        }

        /// <summary>A name was typed.</summary>
        public void InputBoxTextChangedPropertyChanged()
        {
            RaisePropertyChanged(nameof(NamingScheme));
        }
    }
}
