/*
 * Holds the application's user settings and fixed layout values in one place, served through one
 * shared instance and static helpers. Constants cover folder names, file filters, panel sizes and
 * disc size ranges. Properties and Get/Set methods read Properties.Settings.Default and call Save
 * after every write, so each change reaches disk at once. Setters notify listeners either through
 * INotifyPropertyChanged or through the date/time delegate fields, usually only when the stored
 * value actually changed. Other helpers resolve folders with fallbacks to standard user folders,
 * join and split folder lists with a private separator, and build support and help URIs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Media;
using System.ComponentModel;
using System.Threading;
using System.Collections.ObjectModel;
using EPPlus.Data;

namespace EPPlus.Util
{
    /// <summary>
    /// Instance members are reached through GetInstance, so bindings and listeners share one object
    /// and one set of notifications. The public constructor still allows separate instances, and
    /// their subscribers would not be shared.
    /// </summary>
    public class AppConfig : INotifyPropertyChanged
    {
        #region フィールド

        /// <summary>
        /// Created lazily by GetInstance and kept for the rest of the process.
        /// </summary>
        private static AppConfig _instance = null;

        /// <summary>
        /// 静的フィールド、静的プロパティ
        /// </summary>
        public static readonly string TemplatesDirName = "templates";

        public static readonly string StampsDirName = "stamps";

        public static readonly string BgPatternsDirName = "backgrounds";

        /// <summary>
        /// Same value as TemplatesDirName, so categories are looked up in the templates folder
        /// rather than in a folder of their own.
        /// </summary>
        public static readonly string CategoriesDirName = TemplatesDirName;

        public static readonly string TemplateThumbnailsDirName = "infofiles";

        public static readonly string CustomDataDirName = "CustomData";

        public static readonly string CustomBackgroundDirName = "Backgournds";

        /// <summary>
        /// Written without a leading dot, unlike the entries of SupportedPhotoFrameFileExtList.
        /// Callers comparing against Path.GetExtension output must add or strip the dot themselves.
        /// </summary>
        public static readonly string TemplateFileNameExtension = "etdx";

        private static readonly string DefaultSaveDirName = "Mivolix";

        public static readonly string EPToolFileName = "EPPlusTool.exe";

        public static readonly string EPPlusDebugFileName = "EPPlus.debug";

        /// <summary>
        /// Upper limits of 100 selected images and 100 edit pages; the code that reads these values
        /// has to enforce them.
        /// </summary>
        public static readonly int MaxSelectedImageNum = 100;
        public static readonly int MaxEditPageNum = 100;
        
        #region アプリ全般の定数値

        /// <summary>
        /// Lower-case extensions with a leading dot, the form Path.GetExtension returns.
        /// List.Contains compares strings case-sensitively, so ".JPG" only matches after the caller
        /// lowers its case.
        /// </summary>
        public static readonly List<string> SupportedPhotoFrameFileExtList = new List<string>(new string[] { ".jpg", ".jpeg", ".tif", ".tiff", ".bmp", ".png", ".gif" });
        /// <summary>
        /// File dialog filter in the "description|patterns" form: the text before the pipe is shown
        /// to the user, and the semicolon-separated patterns after it select files. The types
        /// listed match SupportedPhotoFrameFileExtList.
        /// </summary>
        public static readonly string PhotoFrameFileExtFilter =
                                        "(JPEG,TIFF,BMP,PNG,GIF)" +
                                        "|" +
                                        "*.JPEG;*.JPG;*.TIFF;*.TIF;*.BMP;*.PNG;*.GIF";
        /// <summary>
        /// Identical text to PhotoFrameFileExtFilter; changing one does not change the other.
        /// </summary>
        public static readonly string AdditionalPhotoFileExtFilter =
                                        "(JPEG,TIFF,BMP,PNG,GIF)" +
                                        "|" +
                                        "*.JPEG;*.JPG;*.TIFF;*.TIF;*.BMP;*.PNG;*.GIF";

        /// <summary>
        /// ToolBarExpander
        /// </summary>
        public static readonly double ToolBarExpander_MinHeight = 40;
        /// <summary>
        /// Derived from the minimum, so 40 + 30 gives 70, and changing the minimum moves the
        /// maximum with it.
        /// </summary>
        public static readonly double ToolBarExpander_MaxHeight = ToolBarExpander_MinHeight + 30;

        public static readonly double FolderViewExpander_MinWidth = 48;
        /// <summary>
        /// 48 + 172 gives 220; FolderViewExpander_CloseLength and FolderViewExpander_OpenLength
        /// return this pair.
        /// </summary>
        public static readonly double FolderViewExpander_MaxWidth = FolderViewExpander_MinWidth + 172;

        public static readonly double TemplateCategoryViewExpander_MinWidth = 48;
        /// <summary>
        /// Also 48 + 172 = 220, returned by the TemplateCategoryViewExpander Close/Open length
        /// properties.
        /// </summary>
        public static readonly double TemplateCategoryViewExpander_MaxWidth = TemplateCategoryViewExpander_MinWidth + 172;

        public static readonly double EditTypeButtonsExpander_MinWidth = 48;
        /// <summary>
        /// 48 + 132 gives 180.
        /// </summary>
        public static readonly double EditTypeButtonsExpander_MaxWidth = EditTypeButtonsExpander_MinWidth + 132;

        /// <summary>
        /// DiscSettingDialog
        /// </summary>
        public static readonly int DiscInsideDiameter_OriginalSize = 18;
        /// <summary>
        /// The original sizes (inner 18, outer 120) are what the DiscSettingDialog preview canvas
        /// properties return. The Min/Max pairs below bound what may be chosen.
        /// </summary>
        public static readonly int DiscOutsideDiameter_OriginalSize = 120;

        public static readonly int DiscInsideDiameter_MinSize = 18;
        public static readonly int DiscInsideDiameter_MaxSize = 50;
        /// <summary>
        /// Read from Settings once, when the static fields are initialized, so later changes to
        /// that setting are only seen after a restart.
        /// </summary>
        public static readonly int DiscInsideDiameter_DefaultSize = Properties.Settings.Default.DiscInsideDiameter_Default;

        public static readonly int DiscOutsideDiameter_MinSize = 70;
        public static readonly int DiscOutsideDiameter_MaxSize = 120;
        public static readonly int DiscOutsideDiameter_DefaultSize = Properties.Settings.Default.DiscOutsideDiameter_Default;

        /// <summary>
        /// Offsets range from -2.0 to 2.0 around a default of 0.0. The offset setters further down
        /// do not clamp, so callers must keep values inside this range.
        /// </summary>
        public static readonly double DiscOffset_MinValue = -2.0;
        public static readonly double DiscOffset_MaxValue = 2.0;
        public static readonly double DiscOffset_DefaultValue = 0.0;
        
        public static readonly bool IsShowPhotoFrameDateTime_Default = false;
        #endregion

        /// <summary>
        /// Opaque mid-gray (128, 128, 128) brush; a single instance is shared by every user of this
        /// field.
        /// </summary>
        public static readonly Brush DiskJacketCutoffLineBrush = new SolidColorBrush(Color.FromArgb(0xFF, 0x80, 0x80, 0x80));
        #region その他の設定値
        //ディレクトリ名のセパレータ文字。
        //複数のフォルダ名を1つの設定値に連結して保存する際に使っています。
        //通常のパスで使われているものは予約語としています。あとは適当に連結しやすそうなものを選定しています。
        private static string _dirNameSeparator = @"/\*";
        #endregion

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppConfig() { }

        /// <summary>
        /// グローバルなインスタンスを取得する
        /// </summary>
        /// <returns>グローバルインスタンス</returns>
        public static AppConfig GetInstance()
        {
            // Creates the instance on the first call; later calls return the same object from any
            // thread.
            if (_instance == null)
            {
                // Only the creating call is checked, and it must come from a foreground thread. On
                // a background thread it throws before anything is cached, so a later foreground
                // call can still create the instance.
                if (System.Threading.Thread.CurrentThread.IsBackground)
                {
                    // コンテキストスレッドで呼ばれなかった。
                    throw new Exception("Prohibit to generate AppConfig in background thread.");
                }

                _instance = new AppConfig();
            }
            return _instance;
        }
        #endregion
        #region プロパティ

        /// <summary>
        /// Raised by the date/time setters when their stored value changes. It is a plain delegate
        /// field rather than an event, so assigning with = instead of += replaces every existing
        /// handler.
        /// </summary>
        public EventHandler<DateTimePropertyChangedEventArgs> DateTimePropertyChanged;

        /// <summary>
        /// Carries no data; handlers re-read the date/time properties to see the new state.
        /// </summary>
        public class DateTimePropertyChangedEventArgs : System.Windows.RoutedEventArgs
        {
        }

        /// <summary>
        /// Raised after DateTimePropertyChanged, and only by the DateTimeFormat and TimeDisplays
        /// setters.
        /// </summary>
        public EventHandler<DateTimeForIndexPropertyChangedEventArgs> DateTimeForIndexPropertyChanged;

        public class DateTimeForIndexPropertyChangedEventArgs : System.Windows.RoutedEventArgs
        {
        }

        /// <summary>
        /// Raised by IsUseSurveyValid only when the stored answer actually flips.
        /// </summary>
        public EventHandler UseSurveyChanged;

        // プロパティ変化イベント
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ変化通知
        /// </summary>
        /// <param name="propertyName">プロパティ名</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            //イベント発生
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// アンケートへの回答可否
        /// </summary>
        public bool IsUseSurveyValid
        {
            get
            {
                return Properties.Settings.Default.UseSurvey;
            }
            // Saves on every assignment, but raises UseSurveyChanged only when the value differs
            // from the previous setting. This property never raises PropertyChanged.
            set
            {
                var oldValue = Properties.Settings.Default.UseSurvey;
                Properties.Settings.Default.UseSurvey = value;
                Properties.Settings.Default.Save();

                if(oldValue != value && UseSurveyChanged != null)
                {
                    UseSurveyChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// テンプレート更新情報通知ダイアログの起動時確認チェック状態を取得または設定する
        /// </summary>
        public bool ConfirmsTemplateUpdateOnLaunch
        {
            get
            {
                return Properties.Settings.Default.ConfirmsTemplateUpdateOnLaunch;
            }
            set
            {
                var oldValue = Properties.Settings.Default.ConfirmsTemplateUpdateOnLaunch;
                Properties.Settings.Default.ConfirmsTemplateUpdateOnLaunch = value;
                Properties.Settings.Default.Save();

                // Assigning the same value saves again but raises no PropertyChanged, so bindings
                // are left untouched.
                if (oldValue != value)
                    NotifyPropertyChanged("ConfirmsTemplateUpdateOnLaunch");
            }
        }

        /// <summary>
        /// 上部ツールバーの表示状態
        /// </summary>
        public bool? IsTopBarExpanded
        {
            get
            {
                return Properties.Settings.Default.IsTopBarExpanded;
            }
            set
            {
                // The property is nullable but the setting is a plain bool, so null is saved as
                // false. PropertyChanged is raised on every assignment, including one that changes
                // nothing.
                Properties.Settings.Default.IsTopBarExpanded = value ?? false;
                Properties.Settings.Default.Save();

                NotifyPropertyChanged("IsTopBarExpanded");
            }
        }

        //他アプリケーションの"下部ツールバー"に相当する要素は、現状、本アプリケーションには存在しない。
        //将来的な使われ方が明確になるまでこのゲッターを無効化します。
       public bool? IsBottomBarExpanded
        {
            get
            {
                return false;
            }
            set
            {
                Properties.Settings.Default.IsBottomBarExpanded = value ?? false; // !< 将来的に復活する？可能性もあるので設定の更新だけしています。
                Properties.Settings.Default.Save();
                NotifyPropertyChanged("IsBottomBarExpanded");
            }
        }

        /// <summary>
        /// フォルダツリー表示欄の表示状態
        /// </summary>
        private bool? _isFolderViewExpanded = true;
        /// <summary>
        /// Kept only in memory, starting as true. Nothing is written to Settings, so each new
        /// instance begins expanded.
        /// </summary>
        public bool? IsFolderViewExpanded
        {
            get
            {
                return _isFolderViewExpanded;
            }
            set
            {
                _isFolderViewExpanded = value;

                NotifyPropertyChanged("IsFolderViewExpanded");
            }
        }

        /// <summary>
        /// テンプレートカテゴリ表示欄の表示状態
        /// </summary>
        private bool? _isTemplateCategoryViewExpanded = true;
        /// <summary>
        /// Same in-memory behaviour as IsFolderViewExpanded; nothing is written to Settings.
        /// </summary>
        public bool? IsTemplateCategoryViewExpanded
        {
            get
            {
                return _isTemplateCategoryViewExpanded;
            }
            set
            {
                _isTemplateCategoryViewExpanded = value;

                NotifyPropertyChanged("IsTemplateCategoryViewExpanded");
            }
        }

        /// <summary>
        /// 編集種別ボタン表示欄の表示状態
        /// </summary>
        private bool? _isEditTypeButtonsExpanded = true;
        public bool? IsEditTypeButtonsExpanded
        {
            get
            {
                return false;
            }
            set
            {
                _isEditTypeButtonsExpanded = value;

                NotifyPropertyChanged("IsEditTypeButtonsExpanded");
            }
        }

        /// <summary>
        /// フレーム枠内画像機能のプロパティ類
        /// -日時表示に関する機能の設定値-
        /// </summary>
        public bool IsAutoPhotoLayout
        {
            get
            {
                return Properties.Settings.Default.IsAutoPhotoLayout;
            }
            // Unlike the date/time setters, PropertyChanged is raised on every assignment, whether
            // or not the value changed.
            set
            {
                var oldValue = Properties.Settings.Default.IsAutoPhotoLayout;
                Properties.Settings.Default.IsAutoPhotoLayout = value;
                Properties.Settings.Default.Save();

                NotifyPropertyChanged("IsAutoPhotoLayout");
            }
        }

        /// <summary>
        /// Saved and notified on every assignment, the same way as IsAutoPhotoLayout.
        /// </summary>
        public bool IsShowPhotoFrameDateTime
        {
            get
            {
                return Properties.Settings.Default.IsShowPhotoFrameDateTime;
            }
            set
            {
                var oldValue = Properties.Settings.Default.IsShowPhotoFrameDateTime;
                Properties.Settings.Default.IsShowPhotoFrameDateTime = value;
                Properties.Settings.Default.Save();

                NotifyPropertyChanged("IsShowPhotoFrameDateTime");
            }
        }

        public string DateTimeFontFamily    //< フォント
        {
            get
            {
                var oldValue = Properties.Settings.Default.DateTimeFontFamily;
                // A null or empty stored name falls back to
                // FontUtil.DefaultFontFamilyNameForEditItem, so the getter never hands out an
                // empty family name.
                if (string.IsNullOrEmpty(oldValue))
                {
                    // 空文字ならデフォルト値を返す
                    return FontUtil.DefaultFontFamilyNameForEditItem;
                }
                return oldValue;
            }
            set
            {
                var oldValue = Properties.Settings.Default.DateTimeFontFamily;

                var valString = value;
                Properties.Settings.Default.DateTimeFontFamily = value;
                Properties.Settings.Default.Save();

                // The setter stores the value as given, empty included, and compares raw stored
                // strings. Setting "" over a stored name therefore raises DateTimePropertyChanged,
                // even though the getter then reports the default font.
                if (DateTimePropertyChanged != null && oldValue != valString)
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
            }
        }

        public int DateTimeFontSize    //< フォントサイズ
        {
            get
            {
                return Properties.Settings.Default.DateTimeFontSize;
            }
            // No range check: any int, zero or negative included, is saved and later reported.
            set
            {
                var oldValue = Properties.Settings.Default.DateTimeFontSize;

                var valInt = value;
                Properties.Settings.Default.DateTimeFontSize = value;
                Properties.Settings.Default.Save();

                if (DateTimePropertyChanged != null && oldValue != valInt)
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// テキスト形式
        /// </summary>
        public ObservableCollection<string> DateTimeFormats = new ObservableCollection<string>() {
            "yyyy.MM.dd",
            "MM.dd.yyyy",
            "dd.MM.yyyy",
            "yyyy/MM/dd",
            "MM/dd/yyyy",
            "dd/MM/yyyy",
            "yyyy-MM-dd",
            "MM-dd-yyyy",
            "dd-MM-yyyy"
        };

        /// <summary>
        /// Normally one of the custom patterns in DateTimeFormats, where yyyy, MM and dd stand for
        /// year, month and day. The setter accepts any string.
        /// </summary>
        public string DateTimeFormat    //< テキスト形式
        {
            get
            {
                return Properties.Settings.Default.DateTimeFormat;
            }
            set
            {
                var oldValue = Properties.Settings.Default.DateTimeFormat;

                var valString = value;
                Properties.Settings.Default.DateTimeFormat = value;
                Properties.Settings.Default.Save();

                // A changed format raises DateTimePropertyChanged and then
                // DateTimeForIndexPropertyChanged, in that order.
                if (this.DateTimePropertyChanged != null && oldValue != valString)
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                    DateTimeForIndexPropertyChanged(this, new DateTimeForIndexPropertyChangedEventArgs());
                }
            }
        }

        public bool TimeDisplays    //< 時間表示
        {
            get
            {
                return Properties.Settings.Default.TimeDisplays;
            }
            set
            {
                var oldValue = Properties.Settings.Default.TimeDisplays;

                var valBool = value;

                Properties.Settings.Default.TimeDisplays = value;
                Properties.Settings.Default.Save();

                // Raises the same pair of events as DateTimeFormat, and only when the flag flips.
                if (DateTimePropertyChanged != null && oldValue != valBool)
                {
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
                    DateTimeForIndexPropertyChanged(this, new DateTimeForIndexPropertyChangedEventArgs());
                }
            }
        }

        /// <summary>
        /// Settings stores the colour as a 32-bit ARGB int. The getter decodes it with
        /// System.Drawing.Color and rebuilds a WPF colour with alpha forced to 255, so the stored
        /// alpha byte is ignored.
        /// </summary>
        public Color DateTimeColor
        {
            get
            {
                var percent = Color.FromArgb((byte)255, 0, 0, 0);
                var gdiColor = System.Drawing.Color.FromArgb(Properties.Settings.Default.DateTimeColor);
                percent = Color.FromArgb((byte)255, gdiColor.R, gdiColor.G, gdiColor.B);

                return percent;
            }
            set
            {
                var mediaColor = value;

                // Packs R, G and B under an alpha of 0xFF. For example, R=0x12, G=0x34, B=0x56
                // gives the bits 0xFF123456, stored as a negative int because the top bit is set.
                var intVal = (int)(0xFF000000 | (uint)(mediaColor.R << 16) | (uint)(mediaColor.G << 8) | mediaColor.B);
                // Rebuilt from the getter, whose alpha is always 255, so both sides carry the same
                // top byte. The check therefore detects RGB changes only, and any alpha passed to
                // the setter is dropped.
                var oldValue = (DateTimeColor.A << 24) | (DateTimeColor.R << 16) | (DateTimeColor.G << 8) | DateTimeColor.B;

                Properties.Settings.Default.DateTimeColor = intVal;
                Properties.Settings.Default.Save();

                if (DateTimePropertyChanged != null && oldValue != intVal)
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
            }
        }

        public bool IsDateTimeEdge
        {
            get { return Properties.Settings.Default.IsDateTimeEdge; }
            set
            {
                var setVal = value;
                var oldVal = Properties.Settings.Default.IsDateTimeEdge;

                Properties.Settings.Default.IsDateTimeEdge = value;
                Properties.Settings.Default.Save();

                if (DateTimePropertyChanged != null && oldVal != setVal)
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
            }
        }

        public Color DateTimeEdgeColor
        {
            get
            {
                var percent = Color.FromArgb(0, 0, 0, 0);
                var gdiColor = System.Drawing.Color.FromArgb(Properties.Settings.Default.DateTimeEdgeColor);
                // Decoded the same way as DateTimeColor, so the edge colour always comes back
                // fully opaque.
                percent = Color.FromArgb((byte)255, gdiColor.R, gdiColor.G, gdiColor.B);

                return percent;
            }
            set
            {
                var mediaColor = value;

                var intVal = (int)(0xFF000000 | (uint)(mediaColor.R << 16) | (uint)(mediaColor.G << 8) | mediaColor.B);

                // Packed with the same 0xFF top byte as the new value, so the change check
                // compares RGB only.
                var oldValue = (DateTimeEdgeColor.A << 24) | (DateTimeEdgeColor.R << 16) | (DateTimeEdgeColor.G << 8) | DateTimeEdgeColor.B;

                Properties.Settings.Default.DateTimeEdgeColor = intVal;
                Properties.Settings.Default.Save();

                if (DateTimePropertyChanged != null && oldValue != intVal)
                    DateTimePropertyChanged(this, new DateTimePropertyChangedEventArgs());
            }
        }

        /// <summary>
        /// Instance wrappers over the static width constants, reachable through the shared
        /// instance: 48 when closed and 220 when open.
        /// </summary>
        public double FolderViewExpander_CloseLength
        {
            get
            {
                return FolderViewExpander_MinWidth;
            }
        }
        public double FolderViewExpander_OpenLength
        {
            get
            {
                return FolderViewExpander_MaxWidth;
            }
        }
        public double TemplateCategoryViewExpander_CloseLength
        {
            get
            {
                return TemplateCategoryViewExpander_MinWidth;
            }
        }
        public double TemplateCategoryViewExpander_OpenLength
        {
            get
            {
                return TemplateCategoryViewExpander_MaxWidth;
            }
        }
        /// <summary>
        /// Always the original outer size of 120, not the chosen diameter, which is read through
        /// GetDiscOutsideDiameter.
        /// </summary>
        public int DiscSettingDialog_PreviewCanvasOutsideDiameter
        {
            get
            {
                return DiscOutsideDiameter_OriginalSize;
            }
        }
        public int DiscSettingDialog_PreviewCanvasInsideDiameter
        {
            get
            {
                return DiscInsideDiameter_OriginalSize;
            }
        }

        /// <summary>
        /// AppLaunchModeProperty
        /// </summary>
        private LaunchMode _launchMode = LaunchMode.NormalMode;
        /// <summary>
        /// Held in memory only and set to NormalMode until assigned; it is not saved to Settings.
        /// </summary>
        public LaunchMode AppLaunchMode
        {
            get
            {
                return _launchMode;
            }
            set
            {
                _launchMode = value;
            }
        }
        /// <summary>
        /// EtdxPath
        /// </summary>
        private string _etdxPath = "";
        /// <summary>
        /// In-memory path, empty until assigned; nothing here checks that the file exists.
        /// </summary>
        public string EtdxPath
        {
            get
            {
                return _etdxPath;
            }
            set
            {
                _etdxPath = value;
            }
        }

        /// <summary>
        /// SettingsDataPath
        /// </summary>
        private string _settingsDataPath = "";
        public string SettingsDataPath
        {
            get
            {
                return _settingsDataPath;
            }
            set
            {
                _settingsDataPath = value;
            }
        }

        /// <summary>
        /// 圧縮フォルダが編集できないモード（true）かどうかを取得または設定する
        /// </summary>
        private bool _isUnableArchiveMode;
        /// <summary>
        /// False until assigned, and never saved.
        /// </summary>
        public bool IsUnableArchiveMode
        {
            get { return _isUnableArchiveMode; }
            set { _isUnableArchiveMode = value; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// 初回起動かどうかを判定する
        /// </summary>
        /// <returns>初回起動ならtrue、先に実行しているならfalse</returns>
        public static bool IsFirstLaunch()
        {
            // Reads a saved flag that stays true until SetFirstLaunch clears it; nothing shown
            // sets it back to true.
            return Properties.Settings.Default.FirstLaunch;
        }

        /// <summary>
        /// 設定フラグを初回起動ではないように更新する
        /// </summary>
        public static void SetFirstLaunch()
        {
            // Saved immediately, so the cleared flag survives even if the process ends abnormally
            // later in the run.
            Properties.Settings.Default.FirstLaunch = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// データの保存先ディレクトリを取得する
        /// </summary>
        /// <returns>データ保存先ディレクトリのパス</returns>
        public static string GetDefaultSaveDir()
        {
            // Returns the last recorded save folder while it exists; otherwise it uses a default
            // folder under the user's documents and creates it if needed. The fallback is not
            // written back, so LastSaveDir keeps its old value until SetDefaultSaveDir is called.
            string lastSaveDir = Properties.Settings.Default.LastSaveDir;

            // 初回起動時またはlast saveディレクトリが削除されている場合は、
            // マイドキュメント配下にsaveデータ保存ディレクトリを作成／取得する。
            if (lastSaveDir == null || !Directory.Exists(lastSaveDir))
            {
                // Environment.SpecialFolder.Personal resolves to the user's Documents folder.
                lastSaveDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DefaultSaveDirName);
                if (!Directory.Exists(lastSaveDir))
                    Directory.CreateDirectory(lastSaveDir);
            }

            return lastSaveDir;
        }

        /// <summary>
        /// 最終アクセスディレクトリを記録する
        /// </summary>
        /// <param name="dirPath">保存先ディレクトリのパス</param>
        public static void SetDefaultSaveDir(string dirPath)
        {
            // No validation: any string is saved, even one naming a missing folder, and
            // GetDefaultSaveDir later ignores such a folder.
            Properties.Settings.Default.LastSaveDir = dirPath;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// ビルトインテンプレートのインストール先ディレクトリを取得する
        /// </summary>
        /// <returns>ビルトインテンプレートのインストール先ディレクトリのパス</returns>
        public static string GetBuiltinTemplateInstallDirPath()
        {
            // The folder holding the running assembly, taken from the assembly location rather
            // than from a registry value.
            return AppRegistry.GetInstallDir();
        }

        /// <summary>
        /// 追加テンプレートのインストール先ディレクトリリストを取得する
        /// </summary>
        /// <returns>追加テンプレートのインストール先ディレクトリのパスのリスト</returns>
        public static List<string> GetExtTemplateInstallDirPathList()
        {
            // May return null when the registry key cannot be opened, or an empty list when no
            // subkey qualifies; callers must handle both cases.
            return AppRegistry.GetExtTemplateDirList();
        }

        #region 画像選択ダイアログで使用する関数
        /// <summary>
        /// 最終アクセスディレクトリを記録する
        /// </summary>
        /// <param name="dirPath">保存先ディレクトリのパス</param>
        public static void SetDefaultPhotoDialogDir(string dirPath)
        {
            Properties.Settings.Default.PhotoDialogDir = dirPath;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// 以前に開いたファイルのディレクトリ名を取得する。
        /// 指定保存先の取得に失敗したとき、マイピクチャのディレクトリを返す
        /// </summary>
        /// <returns>フォルダ名</returns>
        public static string GetDefaultPhotoDialogDir()
        {
            string localDir = Properties.Settings.Default.PhotoDialogDir;
            // Falls back to the user's Pictures folder when nothing was saved or the saved folder
            // is gone. Unlike GetDefaultSaveDir, it creates nothing and saves nothing.
            if (localDir == null || !Directory.Exists(localDir))
            {
                localDir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }

            return localDir;
        }
        #endregion

        #region メニューから参照するURIを取得する処理

        /// <summary>
        /// プリンタから使えるリソースが公開されている情報ページ用のURIを取得する。
        /// </summary>
        /// <returns>プリンタから使えるリソースが公開されている情報ページ用のURI</returns>
        public static string GetMivolixGalleryUri()
        {
            // PrinterTypeValue must not be null, because Replace is called on it directly.
            string type = PrintManager.GetInstance().PrinterTypeValue;

            // Removes a fixed prefix so that only the rest of the printer type goes into the query
            // string.
            type = type.Replace("MIVOLIX ", "");
            // Invariant culture keeps the formatting independent of the user's locale. Spaces or
            // other characters left in the type are escaped in the next step.
            var tmpUri = string.Format(CultureInfo.InvariantCulture, "http://support.printvendor.example/dvc_sn/?DeviceID={0}&PINF=fun&EXE=Photoplus", type);
            // エスケープが必要です。
            var escapsedUri = Uri.EscapeUriString(tmpUri);
            return escapsedUri;
        }


        /// <summary>
        /// アプリケーション　オンラインヘルプが公開されているページ用のURIを取得する。
        /// </summary>
        /// <returns>アプリケーション　オンラインヘルプが公開されているページ用のURI</returns>
        public static string GetMivolixHelpUri()
        {
            // Read from the project resources, so a culture-specific resource set can supply a
            // different value.
            return EPPlus.Properties.Resources.IDS_URL_HELP;
        }


        /// <summary>
        /// アプリケーション　データ取り込み情報の案内ページ用のURI
        /// </summary>
        public static readonly string ADDRESS_INFORMSTION_URL = @"http://support.printvendor.example/appinfo/photoplus/import/";

        /// <summary>
        /// アプリケーション　データ取り込み情報の案内ページ用のURIを取得する。
        /// </summary>
        /// <returns>アプリケーション　データ取り込み情報の案内ページ用のURI</returns>
        public static string GetMivolixAddressUri()
        {
            // Returns the fixed constant above; unlike the help URI, it does not come from
            // resources.
            return ADDRESS_INFORMSTION_URL;
        }

        #endregion

        #region 画像属性
        /// <summary>
        /// 末尾の再選択用の"前回選択された画像が格納されているフォルダ一覧"に名前を保存する。
        /// </summary>
        /// <param name="dirNames">"前回選択された画像が格納されているフォルダ"一覧</param>
        public static void SetLastSelectImageDirName(string[] dirNames)
        {
            // Builds one settings string by appending the separator after each name, then keeping
            // only the first (length minus separator length) characters as measured by StringUtil.
            // This drops the trailing separator.
            string dirName = "";
            foreach (string tempDirName in dirNames)
            {
                // The separator follows each name, so a name containing the separator would be
                // split apart by GetLastSelectImageDir.
                dirName = dirName + tempDirName + _dirNameSeparator;
            }
            var returnValue = StringUtil.Substring(dirName, 0, StringUtil.GetLength(dirName) - StringUtil.GetLength(_dirNameSeparator));

            Properties.Settings.Default.LastSelectImageDirName = returnValue;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// 最後に選択した画像の名前を末尾の再選択用の"前回選択された画像が格納されているフォルダ一覧"から取得する。
        /// </summary>
        /// <returns>最後に選択した画像の名前</returns>
        public static string[] GetLastSelectImageDir()
        {
            // Splits the saved string back into names at each separator; an empty setting gives an
            // empty array.
            string dirName = Properties.Settings.Default.LastSelectImageDirName;

            List<string> lastSelectImageDir = new List<string>();

            // Each pass removes one name and its separator from the front, and the loop ends when
            // the string is used up. For example, "A", separator, "B" yields "A" and then "B".
            while (StringUtil.GetLength(dirName) >= 1)
            {
                if (dirName.IndexOf(_dirNameSeparator, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var tempDirName = dirName.Substring(0, dirName.IndexOf(_dirNameSeparator, StringComparison.OrdinalIgnoreCase));
                    lastSelectImageDir.Add(tempDirName);
                    // Two adjacent separators produce an empty name, which is added as an empty
                    // string.
                    dirName = dirName.Remove(0, StringUtil.GetLength(tempDirName) + _dirNameSeparator.Length);
                }
                else
                {
                    // With no separator left, the remainder is the last name, and clearing the
                    // string ends the loop.
                    lastSelectImageDir.Add(dirName);
                    dirName = dirName.Remove(0, StringUtil.GetLength(dirName));
                }
            }

            return lastSelectImageDir.ToArray();
        }

        #endregion

        #region 盤面設定
        /// <summary>
        /// 最終ディスク設定ウィンドウの外側直径を設定する
        /// </summary>
        /// <param name="diameter">外側直径</param>
        public static void SetDiscOutsideDiameter(int diameter)
        {
            // Saved as given; nothing here checks it against the 70 to 120 outer range, so callers
            // must keep it inside.
            Properties.Settings.Default.DiscOutsideDiameter = diameter;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// ディスクの外側直径を取得する
        /// </summary>
        /// <returns>ディスクの外側直径</returns>
        public static int GetDiscOutsideDiameter()
        {
            return Properties.Settings.Default.DiscOutsideDiameter;

        }

        /// <summary>
        /// ディスクの内側直径を設定する
        /// </summary>
        /// <param name="diameter">内側直径</param>
        public static void SetDiscInsideDiameter(int diameter)
        {
            // Also saved unchecked; the inner range of 18 to 50 is left to the caller.
            Properties.Settings.Default.DiscInsideDiameter = diameter;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// ディスクの内側直径を取得する
        /// </summary>
        /// <returns>ディスクの内側直径</returns>
        public static int GetDiscInsideDiameter()
        {
            return Properties.Settings.Default.DiscInsideDiameter;
        }

        /// <summary>
        /// ディスクの高さオフセット量を設定する
        /// </summary>
        /// <param name="offset">ディスクの高さオフセット量</param>
        public static void SetDiscVerticalOffset(double offset)
        {
            // Saved unclamped; keeping it within -2.0 to 2.0 is up to the caller, as for the
            // horizontal offset.
            Properties.Settings.Default.DiscVerticalOffset = offset;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// ディスクの高さオフセット量を取得する
        /// </summary>
        /// <returns>ディスクの高さオフセット量</returns>
        public static double GetDiscVerticalOffset()
        {
            return Properties.Settings.Default.DiscVerticalOffset;
        }

        /// <summary>
        /// ディスクの幅オフセット量を設定する
        /// </summary>
        /// <param name="offset">ディスクの幅オフセット量</param>
        public static void SetDiscHorizontalOffset(double offset)
        {
            Properties.Settings.Default.DiscHorizontalOffset = offset;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// ディスクの幅オフセット値を取得する
        /// </summary>
        /// <returns>ディスクの幅オフセット値</returns>
        public static double GetDiscHorizontalOffset()
        {
            return Properties.Settings.Default.DiscHorizontalOffset;
        }
        #endregion

        #region その他のパス取得用の関数
        /// <summary>
        /// デバッグ情報を記録するディレクトリのパスを作成して返す
        /// </summary>
        public static string GetDebugDirPath()
        {
            // Only builds a path under the user's temp folder; the folder is not created here.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Mivolix.PhotoPlus.Debug");
        }

        /// <summary>
        /// Plain in-memory flag, false until set and never saved.
        /// </summary>
        public bool IsDebugPrint
        {
            get;
            set;
        }

        #endregion 
        #endregion
        /// <summary>
        /// Values start at 1, so default(LaunchMode), which is 0, matches no named member;
        /// _launchMode starts as NormalMode.
        /// </summary>
        public enum LaunchMode : int
        {
            NormalMode = 1,
            EditMode = 2,
            SilentMode = 3
        }
    }
}
