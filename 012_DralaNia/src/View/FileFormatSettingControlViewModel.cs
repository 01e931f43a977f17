/*
 * View model for picking a save format from a fixed list of SPDF and PDF entries. SaveFormat is
 * not stored: it is found by looking up SaveSetting.Format in that list, and setting it writes
 * back into the SaveSetting object and raises FileFormatChanged. When SaveSetting is replaced, or
 * SaveFormat is set to null, UpdateSaveFormat switches to PDF if the current format is not in the
 * list. Display names and icon paths come from EnumToStringConverter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ScanManager;
using DralaNia.ViewModel;

namespace DralaNia.View
{
    public class FileFormatSettingControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Fallback used by UpdateSaveFormat. It must be one of the entries in
        /// AvailableSaveFormats, or the fallback finds nothing and leaves the format unchanged.
        /// </summary>
        private const SaveFormat DefaultSaveFormat = ScanManager.SaveFormat.PDF;

        /// <summary>
        /// Raised separately from PropertyChanged, only when the SaveFormat setter actually changes
        /// SaveSetting.Format, with the property name "Format".
        /// </summary>
        public event PropertyChangedEventHandler FileFormatChanged;

        /// <summary>
        /// 利用可能な保存フォーマットを取得します。
        /// </summary>
        public ReadOnlyCollection<FileFormatComboItem> AvailableSaveFormats
        {
            // Assigned once in the constructor.
            get;
            private set;
        }

        private SaveSetting _saveSetting;
        /// <summary>
        /// 保存設定を取得または設定します。
        /// </summary>
        public SaveSetting SaveSetting
        {
            get
            {
                return _saveSetting;
            }
            set
            {
                // The new setting is stored first, then UpdateSaveFormat may rewrite its Format to
                // PDF, and then SaveFormat is announced so the combo reselects. A fallback
                // therefore modifies the incoming SaveSetting object and also raises
                // FileFormatChanged.
                SetProperty(ref _saveSetting, value, nameof(SaveSetting));
                // 保存設定の変更時には、現在設定されているフォーマットが利用可能かをチェック
                UpdateSaveFormat();
                RaisePropertyChanged(nameof(SaveFormat));
            }
        }

        /// <summary>
        /// 保存フォーマットを取得または設定します。未設定の場合はnull
        /// </summary>
        public FileFormatComboItem SaveFormat
        {
            get
            {
                // A null SaveSetting, or a format not in the list, yields null, which the combo
                // shows as no selection.
                try
                {
                    return FileFormatComboItem.Find(AvailableSaveFormats, SaveSetting.Format);
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // A null from the binding does not clear the setting. Instead the fallback is
                // reapplied and the change is announced again, so the combo shows a valid item.
                if (value == null)
                {
                    UpdateSaveFormat();
                    RaisePropertyChanged(nameof(SaveFormat));
                    return;
                }

                // Reselecting the format already stored does nothing, so no duplicate events are
                // raised.
                if (SaveSetting.Format != value.SaveFormat)
                {
                    SaveSetting.Format = value.SaveFormat;
                    RaisePropertyChanged(nameof(SaveFormat));
                    FileFormatChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SaveSetting.Format)));
                }
            }
        }

        /// <summary>
        /// 現在設定中の保存フォーマットが利用不可能な場合に標準設定へ戻します。
        /// </summary>
        private void UpdateSaveFormat()
        {
            // Example: a Format outside SPDF and PDF makes SaveFormat null, so PDF is found and
            // assigned. A Format of SPDF is kept as is. The check on the list skips the work
            // before the list exists.
            if (SaveFormat == null && AvailableSaveFormats != null)
            {
                var format = FileFormatComboItem.Find(AvailableSaveFormats, DefaultSaveFormat);
                if (format != null)
                {
                    SaveFormat = format;
                }
            }
        }

        public FileFormatSettingControlViewModel()
        {
            // List order is the order shown in the combo: SPDF first, then PDF.
            var availableFormats = new List<FileFormatComboItem>()
            {
                new FileFormatComboItem(
                    ScanManager.SaveFormat.SPDF,
                    FileFormatToName(
                        ScanManager.SaveFormat.SPDF),
                        FileFormatToIconPath(ScanManager.SaveFormat.SPDF)),
                new FileFormatComboItem(
                    ScanManager.SaveFormat.PDF,
                    FileFormatToName(ScanManager.SaveFormat.PDF),
                        FileFormatToIconPath(ScanManager.SaveFormat.PDF)),
            };
            AvailableSaveFormats = new ReadOnlyCollection<FileFormatComboItem>(availableFormats);
        }
        private string FileFormatToName(SaveFormat format)
        {
            // The same converter, given a different prefix as its parameter, produces the display
            // name here and the icon path below. Its result is turned into text with ToString.
            EnumToStringConverter converter = new EnumToStringConverter();
            return converter.Convert(
                format,
                format.GetType(),
                "Text_Format_",
                CultureInfo.CurrentCulture).ToString();
        }
        private string FileFormatToIconPath(SaveFormat format)
        {
            EnumToStringConverter converter = new EnumToStringConverter();
            return converter.Convert(
                format,
                format.GetType(),
                "Icon_Path_",
                CultureInfo.CurrentCulture).ToString();
        }

        /// <summary>
        /// ファイルフォーマットコンボボックスの要素情報。
        /// </summary>
        public class FileFormatComboItem
        {
            /// <summary>
            /// Equals compares only SaveFormat against another FileFormatComboItem, so two items
            /// with the same format but different names are equal. Any other object falls back to
            /// reference equality.
            /// </summary>
            public SaveFormat SaveFormat { get; private set; }
            public string Name { get; private set; }

            public string IconPath { get; private set; }
            public FileFormatComboItem(SaveFormat format, string name, string iconPath)
            {
                SaveFormat = format;
                Name = name;
                IconPath = iconPath;
            }

            public override bool Equals(object obj)
            {
                try
                {
                    if (obj is FileFormatComboItem item)
                    {
                        return SaveFormat == item.SaveFormat;
                    }
                }
                catch { }
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public override string ToString()
            {
                // Name is the text the combo shows when no template overrides it.
                return Name;
            }

            /// <summary>
            /// Returns the first item whose format matches, or null when none does. The items
            /// sequence itself must not be null.
            /// </summary>
            public static FileFormatComboItem Find(IEnumerable<FileFormatComboItem> items, SaveFormat format)
            {
                return items.Where((item) => item.SaveFormat == format).FirstOrDefault();
            }
        }
    }
}
