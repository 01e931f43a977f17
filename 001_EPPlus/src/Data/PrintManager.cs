/*
 * Holds one shared set of print settings and runs print jobs. The selected printer model and media
 * come from PrinterDriver; whenever either changes, InitPrinterSettings rebuilds every option list
 * from that model, resets each value to its default and recomputes the page and printable
 * rectangles in screen pixels. Value setters raise PropertyChanged and, for driver-backed values,
 * SettingValueChanged. A job must run in order: PreparePrint opens an XPS visuals collator on the
 * queue named after the model, MakePrintingCanvas and AddPrintingPage build and queue the pages,
 * PerformPrint writes them, and then FinishPrint sends the job or AbortPrint cancels it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Media;
using EPPlus.Util;
using MivolixPrint;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// 印刷設定（プリンタ、用紙、用紙種類、給紙方法、品質、余白なし）と印刷の実行
    /// </summary>
    /// <remarks>
    /// What each printer model offers comes from its driver (MivolixPrint); the pages are printed
    /// through System.Printing on the print queue named after the model.
    /// </remarks>
    public class PrintManager : INotifyPropertyChanged
    {
        #region Nested types
        /// <summary>
        /// Model quirks queried through IsModelDependedTarget. UpdateCanvasSize uses the A5 flag to
        /// choose a 10 mm margin.
        /// </summary>
        public enum ModelDependedFlag
        {
            A5_10mmMargine,
        }

        /// <summary>
        /// InitPrinterSettings raises SettingListChanged once for each value, in declaration order,
        /// after rebuilding the lists.
        /// </summary>
        public enum ListItemType
        {
            MediaCategory,
            PaperFeeder,
            MediaType,
            PrintQuality,
            Borderless,
        }

        /// <summary>
        /// Carried by SettingValueChanged to tell which selection changed. PrinterType and
        /// MediaCategory are raised only after the lists have been rebuilt.
        /// </summary>
        public enum ListValueType
        {
            PrinterType,
            MediaCategory,
            PaperFeeder,
            MediaType,
            PrintQuality,
            Borderless,
        }

        /// <summary>
        /// Match also covers a printer that does not report its loaded media.
        /// </summary>
        public enum PrinterStatusType
        {
            Match,
            MisMatch,
            CommunicationError,
        }

        public class PrinterType
        {
            public string Name { get; set; }
        }

        /// <summary>用紙（媒体大区分）</summary>
        public class MediaCategory
        {
            public string MediaId { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Compared with PrintMedia.Value when MediaCategoryValue is set.
            /// </summary>
            public int Value { get; set; }
        }

        /// <summary>設定リストの一項目</summary>
        public class ListItem<T>
        {
            public string Name { get; set; }
            public T Value { get; set; }
            /// <summary>
            /// DefaultValue uses the first item with this flag as the initial selection.
            /// </summary>
            public bool IsDefault { get; set; }
        }

        public class ListItemChangedEventArgs : EventArgs
        {
            public ListItemType Type { get; private set; }
            public ListItemChangedEventArgs(ListItemType type) { Type = type; }
        }

        public class ListValueChangedEventArgs : EventArgs
        {
            public ListValueType Type { get; private set; }
            public ListValueChangedEventArgs(ListValueType type) { Type = type; }
        }

        public class ShowMismatchedCheckStatusEventArgs : EventArgs
        {
            public PrinterStatusType MismatchedCheckStatus { get; private set; }
            /// <summary>プリンタにセットされている用紙の名前</summary>
            public string SelectedMedias { get; private set; }

            public ShowMismatchedCheckStatusEventArgs(PrinterStatusType status, string selectedMedias)
            {
                MismatchedCheckStatus = status;
                SelectedMedias = selectedMedias;
            }
        }

        [Serializable]
        public class PrintCanceledException : Exception { }

        /// <summary>
        /// Thrown by PreparePrint for every failure to start a job.
        /// </summary>
        [Serializable]
        public class PreparePrintException : Exception { }

        /// <summary>/set: で渡される印刷設定ファイルの内容</summary>
        private class SettingsData
        {
            /// <summary>
            /// A value left null in the file keeps the current setting. A missing MediaId keeps the
            /// current media when the model lists it.
            /// </summary>
            public string PrinterType { get; set; }
            public string MediaId { get; set; }
            public int? MediaType { get; set; }
            public int? PaperFeeder { get; set; }
            public int? PrintQuality { get; set; }
            public bool? IsBorderless { get; set; }
            public int? Pages { get; set; }
        }
        #endregion

        private static PrintManager _instance = null;
        private static readonly LogUtil _logUtil = LogUtil.GetInstance();
        /// <summary>余白ありで印刷するときの余白(mm)</summary>
        private static readonly double MarginMm = 3.0;
        /// <summary>
        /// Used instead of MarginMm for A5 media on models flagged A5_10mmMargine.
        /// </summary>
        private static readonly double A5MarginMm = 10.0;

        public event PropertyChangedEventHandler PropertyChanged;
        // Plain delegates, not events: the pages clear them when they leave.
        public EventHandler<ListItemChangedEventArgs> SettingListChanged;
        public EventHandler<ListValueChangedEventArgs> SettingValueChanged;
        public EventHandler<ShowMismatchedCheckStatusEventArgs> ShowMismatchedCheckStatus;

        /// <summary>
        /// May be null when no usable driver is installed; the lists are then empty and IsPrintable
        /// is false.
        /// </summary>
        private PrinterModel _model;
        /// <summary>
        /// After InitPrinterSettings this is one of the current model's media, or null when the
        /// model has none.
        /// </summary>
        private PrintMedia _media;
        /// <summary>
        /// Set by PreparePrint and cleared by FinishPrint or AbortPrint.
        /// </summary>
        private SerializerWriterCollator _collator;
        /// <summary>
        /// Pages queued by AddPrintingPage for the next PerformPrint. The queue is cleared when a
        /// job starts, after writing and on abort.
        /// </summary>
        private readonly List<Canvas> _printingPages = new List<Canvas>();

        private PrintManager()
        {
            var stored = Properties.Settings.Default.PrinterType;
            // If the stored printer name is not found, the first installed model that is not a
            // simple driver and supports photo printing is used. _model stays null when no model
            // qualifies.
            _model = PrinterDriver.FindModel(stored)
                ?? PrinterDriver.GetInstalledModels().FirstOrDefault(model => !model.IsSimpleDriver && model.IsPicSupported);
            Pages = 1;
            PrintPageValue = 0;
            // With null, the model's first media is chosen and every list and value is set up.
            InitPrinterSettings(null);
        }

        public static PrintManager GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PrintManager();
            }
            return _instance;
        }

        #region Driver checks
        /// <summary>
        /// 写真印刷に使えるプリンタドライバがインストールされているか。isExists には何かのドライバがあるかを返す。
        /// </summary>
        public static bool IsInstalledPrinterDriver(ref bool isExists)
        {
            var models = PrinterDriver.GetInstalledModels();
            // isExists and the return value are the same: whether any model is installed at all.
            isExists = models.Any();
            return isExists;
        }

        /// <summary>インストールされているドライバがすべてシンプルドライバか</summary>
        public static bool AllSimpleDriver()
        {
            var models = PrinterDriver.GetInstalledModels();
            // Any() makes this false when nothing is installed, since All alone is true for an
            // empty set.
            return models.Any() && models.All(model => model.IsSimpleDriver);
        }

        public static bool IsSimpleDriver(string printerType)
        {
            return PrinterDriver.FindModel(printerType)?.IsSimpleDriver == true;
        }

        public static bool IsPicSupportedDriver(string printerType)
        {
            return PrinterDriver.FindModel(printerType)?.IsPicSupported == true;
        }

        /// <summary>指定の（省略時は選択中の）プリンタのドライバが使えるか</summary>
        public bool IsPrintDriverEnabled(string printerType = null)
        {
            // A null argument checks the selected printer; an unknown name gives false.
            return PrinterDriver.FindModel(printerType ?? PrinterTypeValue) != null;
        }

        public bool IsPrinterTypeChanged(string printerType)
        {
            // A plain name comparison, so passing null while no model is selected counts as
            // unchanged.
            return printerType != PrinterTypeValue;
        }

        /// <summary>プリンタを変える。いまの用紙をそのプリンタが扱えなければ false を返し、何も変えない。</summary>
        public bool ChangePrinterType(string printerType)
        {
            // Unlike the PrinterTypeValue setter, this refuses a model that lacks the current
            // media. For example, with A5 selected and a new model that offers no A5, it returns
            // false and leaves the model, lists and values untouched. Choosing the current model
            // again still rebuilds the lists and resets every value to its default.
            var model = PrinterDriver.FindModel(printerType);
            if (model == null || (_media != null && !model.Medias.Any(media => media.Id == _media.Id)))
            {
                return false;
            }
            _model = model;
            InitPrinterSettings(_media?.Id);
            RaiseValueChanged(ListValueType.PrinterType);
            return true;
        }

        public bool IsSupportedPaperSize(string paperSizeId, int borderType)
        {
            // No model or an unknown media id gives false.
            var media = _model?.Medias.FirstOrDefault(m => m.Id == paperSizeId);
            // borderType 1: 余白なし専用のテンプレート
            return media != null && (borderType != 1 || media.CanBorderless);
        }

        public bool IsModelDependedTarget(ModelDependedFlag flag)
        {
            switch (flag)
            {
                case ModelDependedFlag.A5_10mmMargine:
                    return _model?.IsA5With10mmMargin == true;
                default:
                    return false;
            }
        }

        public bool IsCompositeImagePrintSupported
        {
            get { return _model?.IsCompositeImagePrintSupported == true; }
        }

        public bool IsPrintable
        {
            // Pages is the copy count, so zero copies makes the settings unprintable.
            get { return _model != null && _media != null && Pages > 0; }
        }
        #endregion

        #region Printer and lists
        public ObservableCollection<PrinterType> PrinterTypes
        {
            get
            {
                // A new collection is built on every read. It lists every installed model,
                // including ones the constructor would not pick by default.
                return new ObservableCollection<PrinterType>(
                    PrinterDriver.GetInstalledModels().Select(model => new PrinterType { Name = model.Name }));
            }
        }

        public string PrinterTypeValue
        {
            get { return _model?.Name; }
            set
            {
                // An unknown name or the current model is ignored. Otherwise the media with the
                // same id is kept if the new model has it, else the new model's first media is
                // used, and every value resets to its default.
                var model = PrinterDriver.FindModel(value);
                if (model != null && model != _model)
                {
                    _model = model;
                    InitPrinterSettings(_media?.Id);
                    RaiseValueChanged(ListValueType.PrinterType);
                }
            }
        }

        /// <summary>印刷ログ用のドライバ名</summary>
        public string SelectedPrinterDirverName
        {
            get { return PrinterTypeValue; }
        }

        /// <summary>
        /// InitPrinterSettings replaces these collections rather than clearing them, so a binding
        /// must read the property again after PropertyChanged or SettingListChanged.
        /// </summary>
        public ObservableCollection<MediaCategory> MediaCategories { get; private set; } = new ObservableCollection<MediaCategory>();
        public ObservableCollection<ListItem<int>> PaperFeeders { get; private set; } = new ObservableCollection<ListItem<int>>();
        public ObservableCollection<ListItem<int>> MediaTypes { get; private set; } = new ObservableCollection<ListItem<int>>();
        public ObservableCollection<ListItem<int>> PrintQualities { get; private set; } = new ObservableCollection<ListItem<int>>();
        public ObservableCollection<ListItem<bool>> Borderlesses { get; private set; } = new ObservableCollection<ListItem<bool>>();

        /// <summary>
        /// A fixed list; its default matches the false that InitPrinterSettings restores.
        /// </summary>
        public ObservableCollection<ListItem<bool>> CutoffLines { get; } = new ObservableCollection<ListItem<bool>>
        {
            new ListItem<bool> { Name = "Print cutoff lines", Value = true },
            new ListItem<bool> { Name = "No cutoff lines", Value = false, IsDefault = true },
        };

        /// <summary>1: 表示中のページのみ、0: すべてのページ</summary>
        public ObservableCollection<ListItem<int>> PrintPages { get; } = new ObservableCollection<ListItem<int>>
        {
            new ListItem<int> { Name = "All pages", Value = 0, IsDefault = true },
            new ListItem<int> { Name = "Current page", Value = 1 },
        };

        /// <summary>
        /// 用紙に合わせて設定リストを作り直し、既定値を選ぶ。paperSizeId が扱えなければ最初の用紙。
        /// </summary>
        public void InitPrinterSettings(string paperSizeId)
        {
            var medias = _model?.Medias ?? new List<PrintMedia>();
            // The media is picked in this order: the requested id, then the current media, then
            // the model's first media. For example, "A5" on a model that lists A5 gives its A5,
            // and null keeps the current media.
            _media = medias.FirstOrDefault(m => m.Id == paperSizeId) ?? _media ?? medias.FirstOrDefault();
            // After a printer change, the current media may belong to the previous model. It is
            // replaced by the entry with the same id in this model's list, or by the first entry
            // when that id is missing.
            if (_media != null && !medias.Contains(_media))
            {
                _media = medias.FirstOrDefault(m => m.Id == _media.Id) ?? medias.FirstOrDefault();
            }

            MediaCategories = new ObservableCollection<MediaCategory>(medias.Select(ToMediaCategory));
            PaperFeeders = ToList(_model?.PaperFeeders);
            MediaTypes = ToList(_model?.MediaTypes);
            PrintQualities = ToList(_model?.PrintQualities);
            // Borderless is offered first, as the default, only when the media allows it. "With
            // border" is always present and is the default otherwise, so exactly one item is the
            // default and First below always finds it.
            Borderlesses = new ObservableCollection<ListItem<bool>>();
            if (_media?.CanBorderless == true)
            {
                Borderlesses.Add(new ListItem<bool> { Name = "Borderless", Value = true, IsDefault = true });
            }
            Borderlesses.Add(new ListItem<bool> { Name = "With border", Value = false, IsDefault = _media?.CanBorderless != true });

            // The fields are written directly, bypassing the setters, so no per-value events fire
            // during the reset. The single PropertyChanged(null) at the end tells WPF bindings
            // that every property changed.
            _mediaCategoryValue = _media?.Value ?? 0;
            _mediaCategoryValueForBind = _mediaCategoryValue;
            // Each value becomes its list's default item, or else the first item, or 0 for an
            // empty list.
            _paperFeederValue = DefaultValue(PaperFeeders);
            _mediaTypeValue = DefaultValue(MediaTypes);
            _printQualityValue = DefaultValue(PrintQualities);
            _isBorderless = Borderlesses.First(item => item.IsDefault).Value;
            _isCutoffLine = false;
            // Runs after _isBorderless is set, because the margin depends on it.
            UpdateCanvasSize();

            foreach (ListItemType type in Enum.GetValues(typeof(ListItemType)))
            {
                SettingListChanged?.Invoke(this, new ListItemChangedEventArgs(type));
            }
            RaisePropertyChanged(null);
        }

        /// <summary>
        /// 選択中のプリンタが扱う用紙のうち、ディスクレーベルか否かと mediaIds（null ならすべて）で絞ったもの
        /// </summary>
        public ObservableCollection<MediaCategory> GetEnabledMediaCategories(bool isDiskLabel, string[] mediaIds)
        {
            // A null mediaIds applies no id filter, while an empty array filters out every media.
            var medias = (_model?.Medias ?? new List<PrintMedia>())
                .Where(media => media.IsDiscLabel == isDiskLabel)
                .Where(media => mediaIds == null || mediaIds.Contains(media.Id));
            return new ObservableCollection<MediaCategory>(medias.Select(ToMediaCategory));
        }

        /// <summary>
        /// 印刷設定ファイル（JSON: PrinterType, MediaId, MediaType, PaperFeeder, PrintQuality, IsBorderless, Pages）を読み込む
        /// </summary>
        public bool LoadSettingsData(string path)
        {
            try
            {
                // A missing file, bad JSON or any other exception is logged and gives false.
                var data = JsonConvert.DeserializeObject<SettingsData>(File.ReadAllText(path));
                if (data == null)
                {
                    return false;
                }
                if (data.PrinterType != null)
                {
                    var model = PrinterDriver.FindModel(data.PrinterType);
                    // An unknown printer name returns false before any setting is touched.
                    if (model == null)
                    {
                        return false;
                    }
                    _model = model;
                }
                // Rebuilds the lists for the file's media id or the current one. The optional
                // values then go through the setters, which raise their events; IsBorderless true
                // is ignored when the media cannot print borderless.
                InitPrinterSettings(data.MediaId ?? _media?.Id);
                if (data.MediaType.HasValue) MediaTypeValue = data.MediaType.Value;
                if (data.PaperFeeder.HasValue) PaperFeederValue = data.PaperFeeder.Value;
                if (data.PrintQuality.HasValue) PrintQualityValue = data.PrintQuality.Value;
                if (data.IsBorderless.HasValue) IsBorderless = data.IsBorderless.Value;
                if (data.Pages.HasValue) Pages = data.Pages.Value;
                // A file that loads but sets Pages to 0 still returns false.
                return IsPrintable;
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
                return false;
            }
        }
        #endregion

        #region Values
        private int _mediaCategoryValue;
        /// <summary>確定した用紙（MediaCategory.Value）</summary>
        public int MediaCategoryValue
        {
            get { return _mediaCategoryValue; }
            set
            {
                // Looks the value up among the model's media; an unknown value or the current
                // media is ignored. A new media rebuilds every list and resets paper feeder, media
                // type, quality and borderless to their defaults.
                var media = _model?.Medias.FirstOrDefault(m => m.Value == value);
                if (media == null || media == _media)
                {
                    return;
                }
                InitPrinterSettings(media.Id);
                RaiseValueChanged(ListValueType.MediaCategory);
            }
        }

        /// <summary>
        /// Setting this only raises PropertyChanged. The media does not change until
        /// MediaCategoryValue is set, which also resets this value to the confirmed one.
        /// </summary>
        private int _mediaCategoryValueForBind;
        /// <summary>用紙のコンボボックスで選ばれている値（確定前）</summary>
        public int MediaCategoryValueForBind
        {
            get { return _mediaCategoryValueForBind; }
            set { SetValue(ref _mediaCategoryValueForBind, value, nameof(MediaCategoryValueForBind), null); }
        }

        /// <summary>確定した用紙のID</summary>
        public string MediaId
        {
            get { return _media?.Id; }
        }

        public bool IsDiskJacket
        {
            get { return _media?.IsDiscJacket == true; }
        }

        private int _paperFeederValue;
        public int PaperFeederValue
        {
            get { return _paperFeederValue; }
            // CreatePrintTicket maps 1 to the cassette bin and any other value to automatic
            // selection.
            set { SetValue(ref _paperFeederValue, value, nameof(PaperFeederValue), ListValueType.PaperFeeder); }
        }

        private int _mediaTypeValue;
        public int MediaTypeValue
        {
            get { return _mediaTypeValue; }
            set { SetValue(ref _mediaTypeValue, value, nameof(MediaTypeValue), ListValueType.MediaType); }
        }

        private int _printQualityValue;
        public int PrintQualityValue
        {
            get { return _printQualityValue; }
            set { SetValue(ref _printQualityValue, value, nameof(PrintQualityValue), ListValueType.PrintQuality); }
        }

        private bool _isBorderless;
        public bool IsBorderless
        {
            get { return _isBorderless; }
            set
            {
                // Turning borderless on is refused when the media cannot do it; turning it off is
                // always allowed. The rectangles are recomputed only when the value actually
                // changed, after the change events have been raised.
                if (value && _media?.CanBorderless != true)
                {
                    return;
                }
                if (SetValue(ref _isBorderless, value, nameof(IsBorderless), ListValueType.Borderless))
                {
                    UpdateCanvasSize();
                }
            }
        }

        private bool _isCutoffLine;
        public bool IsCutoffLine
        {
            get { return _isCutoffLine; }
            set { SetValue(ref _isCutoffLine, value, nameof(IsCutoffLine), null); }
        }

        private int _printPageValue;
        public int PrintPageValue
        {
            get { return _printPageValue; }
            set { SetValue(ref _printPageValue, value, nameof(PrintPageValue), null); }
        }

        /// <summary>部数</summary>
        public int Pages { get; set; }

        /// <summary>
        /// PreparePrint sets this as the description of the queue's current job settings.
        /// </summary>
        public string JobName { get; set; }

        private bool _isMismatchedPrintSettings;
        public bool IsMismatchedPrintSettings
        {
            get { return _isMismatchedPrintSettings; }
            // Written by CheckPrinterSettingsASync from its task.
            set { SetValue(ref _isMismatchedPrintSettings, value, nameof(IsMismatchedPrintSettings), null); }
        }

        private bool _isCancelable = true;
        public bool IsCancelable
        {
            get { return _isCancelable; }
            // FinishPrint and AbortPrint reset this to true.
            set { SetValue(ref _isCancelable, value, nameof(IsCancelable), null); }
        }

        /// <summary>
        /// Checked before each page in PerformPrint; pages already written stay in the job.
        /// </summary>
        public bool IsCanceled { get; set; }
        #endregion

        #region Canvas size
        /// <summary>用紙全体（縦置き、画面の座標）</summary>
        public Rect BaseRect { get; private set; }

        /// <summary>印刷される範囲（余白なしなら用紙全体）</summary>
        public Rect ClipRect { get; private set; }

        public double BaseRectWidth
        {
            // With no media, BaseRect is Rect.Empty, whose Width and Height are negative infinity
            // rather than zero.
            get { return BaseRect.Width; }
        }

        public double BaseRectHeight
        {
            get { return BaseRect.Height; }
        }

        /// <summary>用紙と余白の設定から BaseRect と ClipRect を求め直す</summary>
        public void UpdateCanvasSize()
        {
            if (_media == null)
            {
                BaseRect = Rect.Empty;
                ClipRect = Rect.Empty;
                return;
            }
            // The media's millimetres are converted by ScreenUtil.MM2PX, in portrait orientation.
            BaseRect = new Rect(0, 0, ScreenUtil.MM2PX(_media.WidthMm), ScreenUtil.MM2PX(_media.HeightMm));
            // Borderless printing and disc labels use no margin; A5 on a flagged model uses 10 mm,
            // and everything else uses 3 mm. Example: a 148 x 210 mm A5 with the flag gives a
            // printable area of 128 x 190 mm starting 10 mm from the top left, and without the
            // flag 142 x 204 mm starting at 3 mm.
            double margin = IsBorderless || _media.IsDiscLabel ? 0
                : ScreenUtil.MM2PX(_media.Id == "A5" && IsModelDependedTarget(ModelDependedFlag.A5_10mmMargine) ? A5MarginMm : MarginMm);
            // Math.Max keeps the size at zero if the margins are wider than the media.
            ClipRect = new Rect(margin, margin, Math.Max(0, BaseRect.Width - margin * 2), Math.Max(0, BaseRect.Height - margin * 2));
        }
        #endregion

        #region Printer status
        /// <summary>プリンタにセットされた用紙と設定を比べ、結果を ShowMismatchedCheckStatus で知らせる</summary>
        public void CheckPrinterSettingsSync()
        {
            // The media name is set only on a mismatch; otherwise it is null.
            var status = CheckPrinterSettings(out string loadedMediaName);
            ShowMismatchedCheckStatus?.Invoke(this, new ShowMismatchedCheckStatusEventArgs(status, loadedMediaName));
        }

        /// <summary>同じ比較を裏で行い、IsMismatchedPrintSettings に反映する</summary>
        public Task CheckPrinterSettingsASync()
        {
            return TaskUtil.Run(() =>
            {
                // A communication error does not count as a mismatch here.
                IsMismatchedPrintSettings = CheckPrinterSettings(out string loadedMediaName) == PrinterStatusType.MisMatch;
            });
        }

        private PrinterStatusType CheckPrinterSettings(out string loadedMediaName)
        {
            loadedMediaName = null;
            // Not being connected takes precedence over everything else, and a printer that
            // reports no loaded media counts as a match. A different media id is reported by the
            // model's media name, or by the raw id if this model does not list it.
            var status = PrinterDriver.GetStatus(PrinterTypeValue);
            if (!status.IsConnected)
            {
                return PrinterStatusType.CommunicationError;
            }
            if (status.LoadedMediaId != null && status.LoadedMediaId != MediaId)
            {
                loadedMediaName = _model.Medias.FirstOrDefault(m => m.Id == status.LoadedMediaId)?.Name ?? status.LoadedMediaId;
                return PrinterStatusType.MisMatch;
            }
            return PrinterStatusType.Match;
        }
        #endregion

        #region Print
        /// <summary>印刷ジョブを開始する。プリンタが見つからなければ PreparePrintException。</summary>
        public void PreparePrint()
        {
            // Pages left from an earlier job are dropped before a new job starts.
            _printingPages.Clear();
            try
            {
                // The queue is matched by exact name on the local print server; no match throws
                // PreparePrintException.
                var queue = new LocalPrintServer().GetPrintQueues().FirstOrDefault(q => q.Name == PrinterTypeValue)
                    ?? throw new PreparePrintException();
                var ticket = CreatePrintTicket(queue);
                queue.CurrentJobSettings.Description = JobName;
                // The same ticket serves as both the document-sequence and the document ticket.
                // BeginBatchWrite keeps the job open, so each Write adds a page until
                // EndBatchWrite.
                _collator = PrintQueue.CreateXpsDocumentWriter(queue).CreateVisualsCollator(ticket, ticket);
                _collator.BeginBatchWrite();
            }
            catch (PreparePrintException)
            {
                // Rethrown unchanged and not logged. Any other failure is logged and turned into a
                // PreparePrintException, so callers only need to catch one type.
                throw;
            }
            catch (Exception e)
            {
                _logUtil.E(e.ToString());
                throw new PreparePrintException();
            }
        }

        private PrintTicket CreatePrintTicket(PrintQueue queue)
        {
            // Clone leaves the queue's own default ticket unchanged.
            var ticket = queue.DefaultPrintTicket.Clone();
            // PageMediaSize takes 1/96-inch units; BaseRect's size is passed in as it is.
            ticket.PageMediaSize = new PageMediaSize(BaseRect.Width, BaseRect.Height);
            ticket.PageBorderless = IsBorderless ? PageBorderless.Borderless : PageBorderless.None;
            // MediaTypeValue 340 maps to plain paper and any other value to photographic; a
            // PrintQualityValue of 2 or more maps to high quality.
            ticket.PageMediaType = MediaTypeValue == 340 ? PageMediaType.Plain : PageMediaType.Photographic;
            ticket.OutputQuality = PrintQualityValue >= 2 ? OutputQuality.High : OutputQuality.Normal;
            ticket.InputBin = PaperFeederValue == 1 ? InputBin.Cassette : InputBin.AutoSelect;
            // Pages is the copy count, not a page count.
            ticket.CopyCount = Pages;
            // Always portrait; MakePrintingCanvas turns landscape layouts instead.
            ticket.PageOrientation = PageOrientation.Portrait;
            return ticket;
        }

        /// <summary>
        /// 用紙の大きさ（縦置き）のキャンバスに canvas を載せる。横向きのレイアウトは90度回す。
        /// </summary>
        public Canvas MakePrintingCanvas(Canvas canvas, bool isVerticalLayout)
        {
            // The white background fills any area the layout does not cover.
            var root = new Canvas { Width = BaseRect.Width, Height = BaseRect.Height, Background = Brushes.White };
            // A horizontal canvas is sized page height by page width. Rotating 90 degrees about
            // the origin maps (x, y) to (-y, x), and shifting by the page width W gives (W - y,
            // x), which fills the page. Example: on a 100 x 148 page, the corner (148, 100) lands
            // on (0, 148).
            if (!isVerticalLayout)
            {
                // This replaces any RenderTransform the canvas already had.
                canvas.RenderTransform = new TransformGroup
                {
                    Children =
                    {
                        new RotateTransform(90),
                        new TranslateTransform(BaseRect.Width, 0),
                    }
                };
            }
            // A WPF element can have only one parent, so the canvas must not already belong to
            // another panel.
            root.Children.Add(canvas);
            return root;
        }

        public void AddPrintingPage(Canvas canvas)
        {
            _printingPages.Add(canvas);
        }

        public int GetAddedPrintingPageCount()
        {
            return _printingPages.Count;
        }

        /// <summary>追加済みのページをジョブに書き込む</summary>
        public Task<AsyncCompletedEventArgs> PerformPrint(bool isApfApplied)
        {
            // Writing is synchronous, and the returned task is already complete.
            Exception error = null;
            foreach (var page in _printingPages)
            {
                // A cancel or the first write error stops the loop. The error and the cancel flag
                // are returned in the AsyncCompletedEventArgs.
                if (IsCanceled)
                {
                    break;
                }
                try
                {
                    _collator.Write(page);
                }
                catch (Exception e)
                {
                    error = e;
                    break;
                }
            }
            // The queue is emptied on every outcome, so a later PerformPrint never writes these
            // pages again.
            _printingPages.Clear();
            return Task.FromResult(new AsyncCompletedEventArgs(error, IsCanceled, null));
        }

        /// <summary>ジョブを閉じてプリンタに送る</summary>
        public void FinishPrint(bool isApfApplied)
        {
            // With no open job, the null check skips EndBatchWrite.
            _collator?.EndBatchWrite();
            _collator = null;
            IsCancelable = true;
        }

        /// <summary>ジョブを中止する</summary>
        public void AbortPrint()
        {
            try
            {
                // A failing Cancel is only logged; the state below is reset either way.
                _collator?.Cancel();
            }
            catch (Exception e)
            {
                _logUtil.I(e.ToString());
            }
            _collator = null;
            _printingPages.Clear();
            IsCancelable = true;
        }
        #endregion

        #region Private
        private static MediaCategory ToMediaCategory(PrintMedia media)
        {
            return new MediaCategory { MediaId = media.Id, Name = media.Name, Value = media.Value };
        }

        private static ObservableCollection<ListItem<int>> ToList(IEnumerable<SettingItem> items)
        {
            // A null list from the driver gives an empty collection.
            return new ObservableCollection<ListItem<int>>((items ?? new SettingItem[0])
                .Select(item => new ListItem<int> { Name = item.Name, Value = item.Value, IsDefault = item.IsDefault }));
        }

        private static int DefaultValue(IEnumerable<ListItem<int>> items)
        {
            // Example: items with values 1, 2 and 3 where 2 is the default give 2; with no default
            // they give 1; an empty list gives 0.
            return (items.FirstOrDefault(item => item.IsDefault) ?? items.FirstOrDefault())?.Value ?? 0;
        }

        private bool SetValue<T>(ref T field, T value, string propertyName, ListValueType? valueType)
        {
            // Equal values change nothing and raise nothing. The bool result lets callers react
            // only to real changes, as IsBorderless does.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            // PropertyChanged is raised first, then SettingValueChanged when a type is given.
            RaisePropertyChanged(propertyName);
            if (valueType.HasValue)
            {
                RaiseValueChanged(valueType.Value);
            }
            return true;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // A null name, which InitPrinterSettings passes, tells WPF bindings that every
            // property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void RaiseValueChanged(ListValueType type)
        {
            SettingValueChanged?.Invoke(this, new ListValueChangedEventArgs(type));
        }
        #endregion
    }
}
