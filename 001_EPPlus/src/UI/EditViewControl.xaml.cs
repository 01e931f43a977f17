/*
 * Hosts the on-screen layout editor and also fills off-screen canvases used for print images and
 * thumbnails. LoadTemplateDataCore turns a TemplateDataManager's data into EditViewItemBase views
 * on a Canvas: framed photos, free photos, photo details, cliparts, texts, sender, addressee,
 * backgrounds and per-photo date stamps. Add, copy, cut, paste, rotate, move, z-order and delete
 * commands act on the first selected item in OutputCanvas, and each one updates both the view and
 * the template data. The shared state is _canvasRectInfo (size, scale and pan position, bound to
 * RootCanvas and DiskCenterCanvas), _templateDataManager (which must be set before any add or
 * load) and _copyTemplateItem (the clipboard). The undo DelegateCommand fields map stored
 * arguments back onto the views by ItemId.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using EPPlus.Views;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFRotation = System.Windows.Media.Imaging.Rotation;

namespace EPPlus.UI
{
    /// <summary>
    /// EditViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditViewControl : UserControl
    {
        /// <summary>
        /// 操作イベント
        /// </summary>
        internal event EditViewItemClickedHandler OnEditViewItemClicked;

        /// <summary>
        /// 選択変更イベントハンドラ
        /// </summary>
        internal EventHandler<SelectChangedEventArgs> SelectChanged;

        /// <summary>
        /// 作業可能リストの変更イベントハンドラ
        /// </summary>
        internal EventHandler<AllowedActionChangedEventArgs> AllowedActionChanged;

        // 移動方向
        private enum MoveDirection
        {
            /// <summary>
            /// 左
            /// </summary>
            Left,

            /// <summary>
            /// 上
            /// </summary>
            Up,

            /// <summary>
            /// 右
            /// </summary>
            Right,

            /// <summary>
            /// 下
            /// </summary>
            Down,
        };

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CanCopyProperty = DependencyProperty.Register("CanCopy", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CanCutProperty = DependencyProperty.Register("CanCut", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CanPasteProperty = DependencyProperty.Register("CanPaste", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty CanUndoProperty = DependencyProperty.Register("CanUndo", typeof(bool), typeof(EditViewControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public bool CanCopy
        {
            set { SetValue(CanCopyProperty, value); }
            get { return (bool)GetValue(CanCopyProperty); }
        }

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public bool CanCut
        {
            set { SetValue(CanCutProperty, value); }
            get { return (bool)GetValue(CanCutProperty); }
        }

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public bool CanPaste
        {
            set { SetValue(CanPasteProperty, value); }
            get { return (bool)GetValue(CanPasteProperty); }
        }

        /// <summary>
        /// コマンドボタンの状態を表す依存関係プロパティ
        /// </summary>
        public bool CanUndo
        {
            set { SetValue(CanUndoProperty, value); }
            get { return (bool)GetValue(CanUndoProperty); }
        }

        /// <summary>
        /// Registers ShowDateTimeView with a default of false. WPF calls
        /// OnShowDateTimeViewPropertyChanged only when the value actually changes, so setting it to
        /// its current value does not rebuild or hide anything.
        /// </summary>
        public static readonly DependencyProperty ShowDateTimeViewProperty = DependencyProperty.Register(
            "ShowDateTimeView",
            typeof(bool),
            typeof(EditViewControl),
            new FrameworkPropertyMetadata(false, OnShowDateTimeViewPropertyChanged)
        );

        /// <summary>
        /// Each DateTimeEditView created in AddDateTimeView binds its IsViewVisible to this
        /// property two-way, so this flag and every date stamp's visibility stay linked in both
        /// directions.
        /// </summary>
        public bool ShowDateTimeView
        {
            set { SetValue(ShowDateTimeViewProperty, value); }
            get { return (bool)GetValue(ShowDateTimeViewProperty); }
        }

        /// <summary>
        /// Showing rebuilds every photo's date stamp at its default size and position through
        /// UpdateShowDateTimeView(true). Hiding leaves the DateTimeEditView items on the canvas,
        /// but deselects each one and turns off selection and hit testing so clicks pass through
        /// them. Only OutputCanvas children are touched; print and thumbnail canvases are not
        /// affected.
        /// </summary>
        private static void OnShowDateTimeViewPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            LogUtil log = LogUtil.GetInstance();
            log.I("S");

            EditViewControl control = obj as EditViewControl;
            EditViewItemBase item = null;
            // NewValue is boxed, so this cast relies on the property being registered as bool.
            if (((bool)e.NewValue))
            {
                control.UpdateShowDateTimeView(true);
            }
            else
            {
                // Walks the direct children of OutputCanvas only; date views are siblings of the
                // photo views, not nested inside them.
                foreach (object child in control.OutputCanvas.Children)
                {
                    item = child as EditViewItemBase;
                    if (item != null && item is DateTimeEditView)
                    {
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                        item.IsSelectable = false;
                        item.IsHitTestVisible = false;
                    }
                }
            }

            log.I("E"); ;
        }

        /// <summary>
        /// Photo DateTimeの表示を更新する。
        /// </summary>
        /// <param name="shouldResetViewSize">TemplteDataのサイズにResizeするか。</param>
        public void UpdateShowDateTimeView(bool shouldResetViewSize)
        {
            // Searches the whole visual tree under this control, not just OutputCanvas. A null
            // result means nothing was found, and the method then does nothing.
            List<ImageEditView> imageEditViewList = VisualUtil.FindVisualChilds<ImageEditView>(this);
            if (imageEditViewList == null)
            {
                return;
            }

            foreach (ImageEditView imageEditView in imageEditViewList)
            {
                // Frames without a photo get no date stamp, so they are skipped.
                if (imageEditView.TemplatePhoto != null)
                {
                    // The date views are always created and refreshed on OutputCanvas. With true,
                    // each stamp's scale is reset and the stamp is moved back to the frame's lower
                    // right corner.
                    RefreshDateTimeView(OutputCanvas, imageEditView, shouldResetViewSize);
                }
            }
        }

        /// <summary>
        /// 選択されているアイテムの数。
        /// </summary>
        public int SelectedCount
        {
            get
            {
                // Counts selected items by scanning the canvas. Because EditView_Selected
                // unselects every other item, the result is normally 0 or 1.
                int count = 0;
                foreach (object child in OutputCanvas.Children)
                {
                    EditViewItemBase item = child as EditViewItemBase;
                    if (item != null && item.IsSelected)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Exposes the same object that serves as DataContext for RootCanvas and DiskCenterCanvas,
        /// so callers that change it also move the bound UI.
        /// </summary>
        public EditViewCanvasRectInfo CanvasRectInfo { get { return _canvasRectInfo; } }

        /// <summary>
        /// These are read-only pass-throughs to _canvasRectInfo. IsDiskLabel is set by
        /// LoadTemplateDataCore on each load.
        /// </summary>
        public bool IsDiskLabel { get { return _canvasRectInfo.IsDiskLabel; } }
        public Point Center { get { return _canvasRectInfo.Center; } }
        public double Radius { get { return _canvasRectInfo.Radius; } }
        public double CenterRadius { get { return _canvasRectInfo.CenterRadius; } }
        public Rect BaseRect { get { return _canvasRectInfo.BaseRect; } }
        public Rect DiskBaseRect { get { return _canvasRectInfo.DiskBaseRect; } }

        /// <summary>
        /// Holds the logical canvas size, zoom Scale and pan PosX/PosY. The scroll, drag and zoom
        /// handlers clamp PosX/PosY to GetRootCanvasMovableRange.
        /// </summary>
        private EditViewCanvasRectInfo _canvasRectInfo = new EditViewCanvasRectInfo();
        private LogUtil _logUtil = LogUtil.GetInstance();

        /// <summary>
        /// The order matters. Named elements exist only after InitializeComponent, so DataContext
        /// and event wiring come after it. The undo commands are created before Initialize, and
        /// Initialize empties OutputCanvas and hides RootGrid until LoadTemplateData shows it.
        /// </summary>
        public EditViewControl()
        {
            _logUtil.I("S");

            // UI初期化
            this.InitializeComponent();

            // Binding
            this.RootCanvas.DataContext = _canvasRectInfo;
            // Both canvases bind to _canvasRectInfo, so one change to Scale or PosX/PosY moves
            // them together.
            this.DiskCenterCanvas.DataContext = _canvasRectInfo;

            // 初期化:LoadedとUnloadedはEditViewで再定義してるので、AppConfigイベントの抜け防止
            this.Loaded += new RoutedEventHandler(EditViewControl_Loaded);
            // Loaded and Unloaded add and remove the AppConfig subscriptions as a pair. The
            // singleton's event holds delegates to this control, so without the removal it would
            // keep calling a control that is no longer shown.
            this.Unloaded += new RoutedEventHandler(EditViewControl_Unloaded);

            // 表示エリア取得
            this.MouseDown += new MouseButtonEventHandler(EditViewControl_MouseDown);

            // 表示エリア取得
            OutputCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(OutputCanvas_MouseLeftButtonDown);
            // Item clicks on OutputCanvas select and activate items. RootCanvas button and move
            // events implement panning. DiskCenterCanvas presses are hit-tested by hand for disk
            // labels.
            OutputCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(OutputCanvas_MouseLeftButtonUp);
            RootCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(RootCanvas_MouseLeftButtonDown);
            RootCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(RootCanvas_MouseLeftButtonUp);
            RootCanvas.MouseMove += new MouseEventHandler(RootCanvas_MouseMove);
            DiskCenterCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(DiskCenterCanvas_MouseLeftButtonDown);

            // DelegateCommand生成
            CreateUndoDelegateCommand();

            // 初期化
            Initialize();

            _logUtil.I("E");
        }

        /// <summary>
        /// 印刷結果画像生成時に、テンプレートデータを読み込む時に利用する TemplateDataManager を設定する。
        ///
        /// このTemplateDataManagerからリソースの画像ファイルなどを読み込むことになる。
        /// </summary>
        internal void SetTemplateDataManagerForPrint(TemplateDataManager tdm)
        {
            // Only stores the manager. AddEditViewItem and the date stamp code read this field
            // rather than a parameter, so it must be set before LoadTemplateDataForPrint or
            // LoadTemplateDataForEdit is called on an off-screen canvas.
            _logUtil.I("S");

            _templateDataManager = tdm;

            _logUtil.I("E");
        }

        private void EditViewControl_Loaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // Subscribes to Scale changes so the pan position is re-clamped and the item viewbox
            // scales are recomputed whenever the zoom changes.
            _canvasRectInfo.PropertyChanged += new PropertyChangedEventHandler(CanvasRectInfo_PropertyChanged);

            AppConfig.GetInstance().DateTimePropertyChanged += DateTime_PropertyChanged;
            AppConfig.GetInstance().DateTimeForIndexPropertyChanged += DateTimeForIndex_PropertyChanged;

            // Copies the saved preference into the dependency property. If it differs from the
            // current value, the change callback shows or hides the date stamps at once.
            ShowDateTimeView = AppConfig.GetInstance().IsShowPhotoFrameDateTime;

            _logUtil.I("E");
        }

        private void EditViewControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            // Removing a freshly created delegate works because delegate equality compares target
            // and method, so this cancels the subscription made in the Loaded handler.
            _canvasRectInfo.PropertyChanged -= new PropertyChangedEventHandler(CanvasRectInfo_PropertyChanged);

            AppConfig.GetInstance().DateTimePropertyChanged -= DateTime_PropertyChanged;
            AppConfig.GetInstance().DateTimeForIndexPropertyChanged -= DateTimeForIndex_PropertyChanged;


            _logUtil.I("E");
        }

        /// <summary>
        /// 初期化。
        /// </summary>
        public void Initialize()
        {
            // Returns the editor to its blank state: all children are removed from OutputCanvas,
            // listeners get an empty SelectChanged, and RootGrid stays hidden until a template is
            // loaded.
            _logUtil.I("S");

            // 編集ビュー初期化
            RemoveAllEditViewItem();

            // 表示領域の初期化
            RootGrid.Visibility = Visibility.Hidden;

            _logUtil.I("E");
        }

        /// <summary>
        /// 写真追加。
        /// </summary>
        public void AddPhotoView()
        {
            // Adds a free photo through the photo picker. The typed null selects the dialog path
            // in AddEditViewItem. Cancelling the dialog yields null. Only a view with a loaded
            // image is registered in the template and selected.
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                _logUtil.I("(_templateDataManager.Data == null) 【 return 】");
                return;
            }

            // Max数超えの場合、ダイアログ表示
            if (_templateDataManager.CanAddPhoto == false)
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A05);
                _logUtil.I(Properties.Resources.IDS_A05 + "【 return 】");
                return;
            }

            // AddEditViewItem dispatches on the compile-time type T and not on the value, so the
            // cast to TemplatePhoto is what routes this call to the photo branch.
            EditViewItemBase item = AddEditViewItem(OutputCanvas, null as TemplatePhoto);

            PhotoEditView photoItem = item as PhotoEditView;
            if (photoItem != null)
            {
                // An empty view means the image failed to load. It stays out of the template and
                // is not selected.
                if (photoItem.IsEmpty == false)
                {
                    // テンプレートに写真データ追加
                    _templateDataManager.AddPhoto(photoItem.TemplateItem as TemplatePhoto);

                    // 選択
                    photoItem.IsSelected = true;
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// イラスト追加。
        /// </summary>
        public void AddIllustrationView(Window owner)
        {
            // Works like AddPhotoView, but for cliparts. The null TemplateClipart makes
            // ClipartEditView.CreateEditView run its own creation path, and only a non-empty
            // result is registered and selected.
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                _logUtil.I("(_templateDataManager.Data == null) 【 return 】");
                return;
            }

            // Max数超えの場合、ダイアログ表示
            if (_templateDataManager.CanAddClipart == false)
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A06);
                _logUtil.I(Properties.Resources.IDS_A06 + "【 return 】");
                return;
            }

            EditViewItemBase item = AddEditViewItem(OutputCanvas, null as TemplateClipart);
            ClipartEditView clipartItem = item as ClipartEditView;
            if (clipartItem != null)
            {
                if (clipartItem.IsEmpty == false)
                {
                    // テンプレートにイラストデータ追加
                    _templateDataManager.AddClipart(clipartItem.TemplateItem as TemplateClipart);

                    // 選択
                    clipartItem.IsSelected = true;
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// At most one stamp tray is open at a time. The field is cleared both by CloseStampDialog
        /// and by the dialog's own Closed handler.
        /// </summary>
        StampDialog _stampDialog;

        /// <summary>
        /// Close stamp tray dialog
        /// </summary>
        public void CloseStampDialog()
        {
            // Close raises Closed, and that handler also sets the field to null. The extra
            // assignment keeps it null when no dialog was open.
            _stampDialog?.Close();
            _stampDialog = null;
        }

        /// <summary>
        /// 多数イラスト追加。
        /// </summary>
        public void AddMultiIllustrationView(Window owner)
        {
            // Opens a modeless stamp tray if none is open. A second call while it is open does
            // nothing. Each selection in the tray runs the OnSelected callback, so several
            // cliparts can be added in one session.
            _logUtil.I("S");
            if (_stampDialog == null)
            {
                if (_templateDataManager.Data == null)
                {
                    _logUtil.I("(_templateDataManager.Data == null) 【 return 】");
                    return;
                }
                _stampDialog = new StampDialog();
                // 親のウィンドウを設定
                _stampDialog.Owner = owner;
                // Places the tray along the owner's top edge with its right side 10 units inside
                // the owner's right edge. For example, owner origin x 100, width 1200 and tray
                // width 300 give Left = 100 + 1200 - 300 - 10 = 990.
                Point infoPoint = owner.PointToScreen(new Point(0, 0));
                _stampDialog.Left = infoPoint.X + owner.ActualWidth - _stampDialog.Width - 10;
                _stampDialog.Top = infoPoint.Y;
                _stampDialog.Closed += (sender, args) =>
                {
                    _stampDialog = null;
                };
                // The callback runs once for each stamp the user picks. It reads SelectedFile at
                // that moment, so it always uses the latest pick.
                _stampDialog.OnSelected = () =>
                {
                    var filePath = _stampDialog.SelectedFile.StampFilePath;
                    // Copies the stamp file into the template's resources and gets the created
                    // name. The temporary ClipartEditView is built only to produce a
                    // TemplateClipart for that name. If it is empty, an alert is shown, and the
                    // later IsEmpty check keeps it out of the template.
                    var createdFileName = _templateDataManager.AddResourceFile(filePath);
                    var tempClipart = new ClipartEditView(_templateDataManager, OutputCanvas, createdFileName);
                    if (tempClipart.IsEmpty)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }

                    if (_templateDataManager.CanAddClipart == false)
                    {
                        MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A06);
                        _logUtil.I(Properties.Resources.IDS_A06 + "【 return 】");
                        return;
                    }

                    // Casting to object picks the overload whose last parameter is the
                    // template-type arg. Without the cast, C# would infer V from the enum and
                    // route the value as dependItem, leaving arg null.
                    EditViewItemBase item = AddEditViewItem(OutputCanvas, tempClipart.TemplateItem as TemplateClipart, (object)ClipartEditView.TemplateType.Load);
                    ClipartEditView clipartItem = item as ClipartEditView;
                    // Registering in the template and selecting both happen only after a
                    // successful, non-empty view exists, so the template and the canvas stay in
                    // step.
                    if (clipartItem != null)
                    {
                        if (clipartItem.IsEmpty == false)
                        {
                            // テンプレートにイラストデータ追加
                            _templateDataManager.AddClipart(clipartItem.TemplateItem as TemplateClipart);

                            // 選択
                            clipartItem.IsSelected = true;
                        }
                    }
                };
                _stampDialog.Show();
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// Does the same work as the tray's OnSelected callback, but for a path given directly. A
        /// path that does not exist returns silently before any resource file is copied.
        /// </summary>
        public void AddStamp(string stampFilePath)
        {
            if (!File.Exists(stampFilePath))
            {
                return;
            }

            var filePath = stampFilePath;
            var createdFileName = _templateDataManager.AddResourceFile(filePath);
            var tempClipart = new ClipartEditView(_templateDataManager, OutputCanvas, createdFileName);
            if (tempClipart.IsEmpty)
            {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
            }


            // On the limit alert the copied resource file stays in place, but no view or template
            // entry is created.
            if (_templateDataManager.CanAddClipart == false)
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A06);
                _logUtil.I(Properties.Resources.IDS_A06 + "【 return 】");
                return;
            }

            EditViewItemBase item = AddEditViewItem(OutputCanvas, tempClipart.TemplateItem as TemplateClipart, (object)ClipartEditView.TemplateType.Load);
            ClipartEditView clipartItem = item as ClipartEditView;
            if (clipartItem != null)
            {
                if (clipartItem.IsEmpty == false)
                {
                    // テンプレートにイラストデータ追加
                    _templateDataManager.AddClipart(clipartItem.TemplateItem as TemplateClipart);

                    // 選択
                    clipartItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// QRコード追加。
        /// </summary>
        public void AddIllustrationViewForQrCode(Window owner, string qrText)
        {
            // With no text supplied, asks for it in QrCodeDialog. Only this dialog path checks the
            // clipart limit, and a cancelled dialog returns with no changes.
            if (string.IsNullOrEmpty(qrText))
            {
                QrCodeDialog dlg = new QrCodeDialog();
                dlg.Owner = owner;
                if (dlg.ShowDialog() == true)
                {
                    // Max数超えの場合、ダイアログ表示
                    if (_templateDataManager.CanAddClipart == false)
                    {
                        MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A06);
                        _logUtil.I(Properties.Resources.IDS_A06 + "【 return 】");
                        return;
                    }

                    qrText = dlg.QrText;
                }
                else
                {
                    return;
                }
            }

            // テンポラリファイル
            Guid tmpGuid = Guid.NewGuid();
            // A new GUID gives each generated code its own PNG name in the cache directory, so
            // repeated calls do not overwrite each other.
            string tmpPath = Path.Combine(CacheManager.GetInstance().CacheDirPath, string.Format("{0}.png", tmpGuid));

            // QRコード生成
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.M))
            using (QRCode qrCode = new QRCode(qrCodeData))
            {
                // The code is built with error-correction level M, 20 pixels per module, dark gray
                // modules on white and the quiet zone included, then saved to the temporary path.
                System.Drawing.Bitmap qrCodeImage = qrCode.GetGraphic(20, System.Drawing.Color.FromArgb(255, 80, 80, 80), System.Drawing.Color.White, true);
                qrCodeImage.Save(tmpPath);
            }

            // The PNG is copied into the template's resources, and the rest follows the same
            // load-and-register path as a stamp.
            var createdFileName = _templateDataManager.AddResourceFile(tmpPath);
            var tempClipart = new ClipartEditView(_templateDataManager, OutputCanvas, createdFileName);

            EditViewItemBase item = AddEditViewItem(OutputCanvas, tempClipart.TemplateItem as TemplateClipart, (object)ClipartEditView.TemplateType.Load);
            ClipartEditView clipartItem = item as ClipartEditView;
            if (clipartItem != null)
            {
                if (clipartItem.IsEmpty == false)
                {
                    // テンプレートにイラストデータ追加
                    _templateDataManager.AddClipart(clipartItem.TemplateItem as TemplateClipart);

                    // 選択
                    clipartItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// テキスト追加。
        /// </summary>
        internal TextEditView AddTextView()
        {
            // Returns the new text view, or null when no template is loaded or the message limit
            // is reached. Callers can receive a view whose IsEmpty is true; such a view is on the
            // canvas but is not registered in the template.
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                _logUtil.I("(_templateDataManager.Data == null) 【 return 】");
                return null;
            }

            // Max数超えの場合、ダイアログ表示
            if (_templateDataManager.CanAddMessage == false)
            {
                MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A07);
                _logUtil.I(Properties.Resources.IDS_A07 + "【 return 】");
                return null;
            }

            // The typed null sends AddEditViewItem into the branch that creates a new text and
            // computes the viewbox scale for it.
            EditViewItemBase item = AddEditViewItem(OutputCanvas, null as TemplateMessage);
            TextEditView textItem = item as TextEditView;
            if (textItem != null)
            {
                if (textItem.IsEmpty == false)
                {
                    // テンプレートにテキストデータ追加
                    _templateDataManager.AddMessage(textItem.TemplateItem as TemplateMessage);
                    // After registering, the outer view's TemplateMessage is copied into the inner
                    // custom text view so both start from the same settings.
                    textItem.TemplateMessage.CopyTo(textItem.InnerCustomTextView.TemplateMessage);
                }
            }
            _logUtil.I("E");
            return textItem;
        }

        /// <summary>
        /// Chooses the logical canvas size. Disk labels and disk jackets use fixed rectangles.
        /// Otherwise the printer's base rectangle is used as is for vertical layouts and with width
        /// and height swapped for horizontal ones. For example, a base of 1000×1400 gives 1000×1400
        /// vertical and 1400×1000 horizontal.
        /// </summary>
        public static Size GetOutputCanvasSize(TemplateDataManager templateDataManager)
        {
            if (templateDataManager.Data.IsDiskLabel)
            {
                //C2001-150 PrintSoftXDisk に追従するためのMERGE
                return new Size(EditViewCanvasRectInfo.DiskLabelRect.Width, EditViewCanvasRectInfo.DiskLabelRect.Height);
            }
            if (templateDataManager.Data.IsDiskJacket1P)
            {
                //C2001-150 PrintSoftXDisk に追従するためのMERGE
                return new Size(EditViewCanvasRectInfo.DiskJacketRect.Width, EditViewCanvasRectInfo.DiskJacketRect.Height);
            }

            PrintManager printManager = PrintManager.GetInstance();
            if (templateDataManager.Data.IsVerticalLayout)
            {
                return new Size(printManager.BaseRectWidth, printManager.BaseRectHeight);
            }
            else
            {
                return new Size(printManager.BaseRectHeight, printManager.BaseRectWidth);
            }
        }

        /// <summary>
        /// 各テンプレートデータの読み込み。
        /// </summary>
        public void LoadTemplateData(TemplateDataManager templateDataManager)
        {
            // Resets zoom to 1 and pan to the origin before loading, so each newly loaded template
            // starts unzoomed and centred.
            _templateDataManager = templateDataManager;
            _canvasRectInfo.Scale = 1;
            _canvasRectInfo.PosX = 0;
            _canvasRectInfo.PosY = 0;
            // The task is not awaited. For OutputCanvas every await inside the core is skipped, so
            // the load runs synchronously and is finished before the next line.
            LoadTemplateDataCore(_templateDataManager, OutputCanvas);

            // 表示領域の初期化
            RootGrid.Visibility = Visibility.Visible;

            // The handler keeps each view's ZOrderIndex in step with the template's zindex
            // whenever the manager reorders items.
            _templateDataManager.ZIndexChanged += new EventHandler(this.TemplateDataManager_ZIndexChanged);
        }

        /// <summary>
        /// 各テンプレートデータの読み込み。
        /// </summary>
        public async Task<bool> LoadTemplateDataForEdit(TemplateDataManager templateDataManager, Canvas canvas)
        {
            // Fills an arbitrary canvas in the same way the editor does, without resetting zoom or
            // showing RootGrid. _templateDataManager must already be set.
            return await LoadTemplateDataCore(templateDataManager, canvas);
        }

        /// <summary>
        /// 印刷結果画像生成時に各テンプレートデータの読み込み。
        /// </summary>
        public async Task<bool> LoadTemplateDataForPrint(TemplateDataManager templateDataManager, Canvas canvas)
        {
            // With isPrint true, the frames come from templateDataManager.ImageFrames rather than
            // from the data's own imageFrames list, and load failures throw instead of only being
            // reported.
            return await LoadTemplateDataCore(templateDataManager, canvas, false, true);
        }

        public async Task<bool> LoadTemplateDataForThumbnail(TemplateDataManager templateDataManager, Canvas canvas)
        {
            // Sets the field first because AddEditViewItem builds the views from
            // _templateDataManager and not from the parameter.
            _templateDataManager = templateDataManager;
            return await LoadTemplateDataCore(templateDataManager, canvas, true);
        }

        /// <summary>
        /// 各テンプレートデータの読み込み。
        /// </summary>
        private async Task<bool> LoadTemplateDataCore(TemplateDataManager templateDataManager, Canvas canvas, bool isThumbnail = false, bool isPrint = false)
        {
            // Rebuilds a canvas in a fixed order: clear, set the disk/edgeless flags, size, framed
            // photos, background image and pattern, free photos, photo details, cliparts, texts,
            // sender, addressee. On any canvas other than OutputCanvas, a failed image throws, and
            // print runs check for cancellation between steps and return false. On OutputCanvas,
            // failures are collected and shown as alerts.
            _logUtil.I("S");

            // XAMLでExceptionを使用できないので
            // System.OutOfMemory とメッセージを記録しておく。
            object errOutOfMemory = new object();

            // 編集ビュー初期化
            RemoveAllEditViewItem(canvas);

            // 表示対象のテンプレートデータ
            string path = templateDataManager.TemplateDataDirPath;
            TemplateData tempData = templateDataManager.Data;

            // 写真の数に対応する
            List<TemplateImageFrame> imageFrames = isPrint ? templateDataManager.ImageFrames : tempData.imageFrames;

            // 表示対象のキャンバスが画面に表示されているキャンバスかどうか
            bool isViewCanvas = (canvas == OutputCanvas);

            // 読込エラー情報
            List<object> errorList = new List<object>();
            // Cancellation is checked only for print canvases; thumbnails and OutputCanvas never
            // wait here.
            if (isViewCanvas == false && !isThumbnail)
            {
                if (await IsPrintCanceled())
                {
                    return false;
                }
            }

            // 印刷を検査する
            if (templateDataManager.Data.IsDiskLabel == true)
            {
                // C2001-150 PrintSoftXDisk に追従するためのMERGE
                CanvasRectInfo.IsDiskLabel = true;
                // A disk label is always treated as edgeless. These flags are stored in the shared
                // _canvasRectInfo even when an off-screen canvas is being filled.
                _canvasRectInfo.IsEdgeless = true;
            }
            else
            {
                // For other layouts, edgeless follows the current printer's borderless support.
                // That choice later decides whether date stamps are placed against BaseRect or
                // ClipRect.
                CanvasRectInfo.IsDiskLabel = false;

                // 印刷対象のプリンタが縁無し印刷に対応していない。
                _canvasRectInfo.IsEdgeless = PrintManager.GetInstance().IsBorderless;
            }

            // 編集領域サイズの計算
            Size outputCanvasSize = GetOutputCanvasSize(templateDataManager);
            // Only the on-screen canvas takes its size through the bound _canvasRectInfo.
            // Off-screen canvases get explicit Width and Height.
            if (isViewCanvas)
            {
                // 画面に表示されている編集領域の場合のみ、プレビューが変更されるので編集領域情報を更新
                _canvasRectInfo.Width = outputCanvasSize.Width;
                _canvasRectInfo.Height = outputCanvasSize.Height;
            }
            else
            {
                //サムネイルのときは尺取りので、あらかじめセットしておく。
                //OutPutCanvas以外は、1:1でないのでセットしておく
                canvas.Width = outputCanvasSize.Width;
                canvas.Height = outputCanvasSize.Height;

            }
            // Forces a layout pass so ActualWidth and ActualHeight are valid before the text
            // branch of AddEditViewItem divides by them.
            canvas.UpdateLayout();

            // 写真追加
            if (imageFrames != null)
            {
                foreach (var frame in imageFrames)
                {
                    TemplatePhoto item = null;
                    // A template without FramePhotos leaves item null, so every frame then loads
                    // as an empty frame.
                    if (tempData.FramePhotos != null)
                    {
                        item = tempData.GetFramePhoto(frame.index);
                    }

                    // Print canvases skip frames that have no photo. The editor and thumbnails
                    // show empty frames as well, so the user can fill them.
                    if (isThumbnail || isViewCanvas || item != null)
                    {
                        // 写真フレーム追加
                        EditViewItemBase editItem = AddEditViewItem(canvas, item, frame);
                        // A view that is empty although a photo was given means the image could
                        // not be loaded. The photo is recorded and removed from the template's
                        // photo list.
                        if (editItem != null && item != null && editItem.IsEmpty)
                        {
                            errorList.Add(item);
                            tempData.photos.Remove(item);
                            // Any canvas other than OutputCanvas throws here, including thumbnail
                            // canvases, so the await-based cancellation is never reached after a
                            // failed image.
                            if (isViewCanvas == false) // 印刷時には例外。
                            {
                                throw new LoadImageException(Properties.Resources.IDS_A14);
                            }
                        }
                        if (isViewCanvas == false && !isThumbnail)
                        {
                            if (await IsPrintCanceled())
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // 背景情報
            if (string.IsNullOrEmpty(tempData.backgroundData?.backgroundImage) == false)
            {
                // The background image is always drawn in the editor. Off-screen it is drawn only
                // when IsPAFunction returns false, and a missing file is skipped without an error.
                if (isViewCanvas == true || templateDataManager.IsPAFunction() == false)
                {
                    if (File.Exists(Path.Combine(path, tempData.backgroundData.backgroundImage)))
                    {
                        // メモ：BitmapImageクラスは「初期化する」必要がある
                        System.Windows.Controls.Image backgroundImageItem = new System.Windows.Controls.Image();
                        BitmapImage backgroundBitmapImage = new BitmapImage();
                        backgroundBitmapImage.BeginInit();
                        backgroundBitmapImage.CacheOption = BitmapCacheOption.OnLoad;//これを行わないとFileStreamがロックされて削除できない。
                        backgroundBitmapImage.UriSource = new Uri(Path.Combine(path, tempData.backgroundData.backgroundImage));
                        backgroundBitmapImage.EndInit();
                        backgroundImageItem.Source = backgroundBitmapImage;
                        // The image is placed at the template's Left/Top/Width/Height and stacked
                        // by backgroundData.zindex among the item views.
                        backgroundImageItem.SetValue(Canvas.LeftProperty, (double)tempData.Left);
                        backgroundImageItem.SetValue(Canvas.TopProperty, (double)tempData.Top);
                        backgroundImageItem.Width = tempData.Width;
                        backgroundImageItem.Height = tempData.Height;
                        Panel.SetZIndex(backgroundImageItem, tempData.backgroundData.zindex);
                        backgroundImageItem.IsHitTestVisible = false; // 背景画像を選択されないようにする
                        canvas.Children.Add(backgroundImageItem);
                        if (isViewCanvas == false && !isThumbnail)
                        {
                            if (await IsPrintCanceled())
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            // 背景色設定可能
            if (tempData.CanSpecifyBackgroundColor)
            {
                // 背景パターンの再現
                UpdateBackgroundPattern(canvas, templateDataManager);
            }

            // 追加写真情報
            if (tempData.AdditionalPhotos != null)
            {
                var photos = tempData.AdditionalPhotos;
                foreach (TemplatePhoto photo in photos)
                {
                    EditViewItemBase item = this.AddEditViewItem(canvas, photo, (object)PhotoEditView.TemplateType.Load);

                    // 追加写真に失敗した場合、テンプレートとキャッシュから削除する。
                    if (item == null)
                    {
                        // A null view removes the photo from the template. Every off-screen canvas
                        // throws at once, while the editor continues and reports the failure at
                        // the end.
                        errorList.Add(photo);
                        tempData.photos.Remove(photo);
                        if (isViewCanvas == false)
                        {
                            throw new LoadImageException(Properties.Resources.IDS_A14);
                        }
                    }
                    else if (item.IsOutOfMemory)
                    {
                        // AddEditViewItem returns an out-of-memory view without putting it on the
                        // canvas. Only the sentinel is recorded, so the photo data itself is kept.
                        errorList.Add(errOutOfMemory);
                        if (isViewCanvas == false)
                        {
                            throw new OutOfMemoryException(Properties.Resources.IDS_A09);
                        }
                    }

                    if (isViewCanvas == false && !isThumbnail)
                    {
                        if (await IsPrintCanceled())
                        {
                            return false;
                        }
                    }
                }
            }

            // 追加写真情報
            if (tempData.photoDetails != null)
            {
                foreach (TemplatePhotoDetails photoDetails in tempData.photoDetails)
                {
                    // Photo detail failures are recorded but never throw. The summary alert only
                    // checks for TemplatePhoto entries, so these failures show no message.
                    EditViewItemBase item = this.AddEditViewItem(canvas, photoDetails, (object)PhotoDetailEditView.TemplateType.Load);
                    if (item == null)
                    {
                        errorList.Add(photoDetails);
                    }
                }
            }

            // イラスト情報
            if (tempData.cliparts != null)
            {
                foreach (TemplateClipart clipart in tempData.cliparts)
                {
                    // イラストパスが存在しない場合、イラスト配置に失敗
                    if (clipart.clipartName != null)
                    {
                        // Cliparts whose name is null are skipped without being recorded as
                        // errors.
                        EditViewItemBase item = this.AddEditViewItem(canvas, clipart, (object)ClipartEditView.TemplateType.Load);
                        if (item == null)
                        {
                            errorList.Add(clipart);
                        }
                    }
                }
            }

            // イラスト配置後
            if (isViewCanvas == false && !isThumbnail)
            {
                if (await IsPrintCanceled())
                {
                    return false;
                }
            }

            // テキスト情報
            if (tempData.messages != null)
            {
                foreach (TemplateMessage message in tempData.messages)
                {
                    // The editor shows every text, including empty ones, so they stay editable.
                    // Print and thumbnail canvases skip texts whose content is null or empty.
                    if (isViewCanvas || (string.IsNullOrEmpty(message.content) == false))
                    {
                        EditViewItemBase item = this.AddEditViewItem(canvas, message, (object)TextEditView.TemplateType.Load);
                        if (item == null)
                        {
                            errorList.Add(message);
                        }
                    }
                }
            }

            // テキスト配置後
            if (isViewCanvas == false && !isThumbnail)
            {
                if (await IsPrintCanceled())
                {
                    return false;
                }
            }

            // 送り主情報
            if (tempData.sender != null && tempData.sender.addressGroup != null)
            {
                TemplateSender sender = tempData.sender;
                // && binds tighter than ||, so this reads: thumbnail, or editor, or (senderInfo
                // present and not empty and show set).
                if (isThumbnail || isViewCanvas || sender.senderInfo != null && sender.senderInfo.IsEmpty == false && tempData.sender.show == true)
                {
                    if (AddEditViewItem(canvas, sender) == null)
                    {
                        errorList.Add(sender);
                    }
                }
            }

            // 宛先情報
            if (tempData.address != null)
            {
                TemplateSendee sendee = tempData.address;
                // Off-screen non-thumbnail canvases draw the addressee only when IsPAFunction is
                // true and the addressee is not empty.
                if (isThumbnail || isViewCanvas || (templateDataManager.IsPAFunction() && sendee.IsEmpty == false))
                {
                    if (this.AddEditViewItem(canvas, sendee) == null)
                    {
                        errorList.Add(sendee);
                    }
                }
            }

            // The alerts run only when something failed. Each one sits in its own try, so a
            // failure to show the first alert does not stop the out-of-memory alert.
            if (errorList.Count > 0)
            {
                try
                {
                    // The comparison is on the exact type, so only TemplatePhoto entries trigger
                    // the image alert; the ?. handles null entries.
                    if (errorList.FindAll(x => typeof(TemplatePhoto).Equals(x?.GetType())).Count > 0)
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                }
                catch
                {
                }
                try
                {
                    // The sentinel is found by reference. A forced collection runs before the
                    // alert to free memory left by the failed image loads.
                    if (errorList.FindAll(x => x == errOutOfMemory).Count > 0)
                    {
                        GC.Collect();
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A09);
                    }
                }
                catch (Exception exception)
                {
                    _logUtil.I(exception.ToString());
                }
            }

            // 新規プロジェクトを作成した時だけ、ここがtrueになる
            if (templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout)
            {
                // When the flag is set, the manager saves its data for the update check once,
                // right after the first layout.
                templateDataManager.SaveDataForUpdateCheck();
            }

            // The flag is cleared on every successful load, so later loads never repeat the
            // snapshot.
            templateDataManager.IsNeedSaveDataForUpdateCheckWhenFirstLayout = false;

            _logUtil.I("E");
            return true;
        }

        /// <summary>
        /// Redraws the canvas Background from backgroundPattern.type. "C" is a solid colour, "D"
        /// tiles a pattern file from the template folder, and "O" tiles a user image turned by its
        /// orientation. A null backgroundData or an unknown type leaves the background as it is.
        /// </summary>
        private static void UpdateBackgroundPattern(Canvas canvas, TemplateDataManager templateDataManager)
        {
            string path = templateDataManager.TemplateDataDirPath;
            TemplateData tempData = templateDataManager.Data;
            switch (tempData.backgroundData?.backgroundPattern.type)
            {
                case "C":
                    // ソリッド
                    canvas.Background = new SolidColorBrush(tempData.BackgroundColor);
                    break;
                case "D":
                    try
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;//これを行わないとFileStreamがロックされて削除できない。
                        bitmapImage.UriSource = new Uri(Path.Combine(path, tempData.backgroundData.backgroundPattern.patternName));
                        bitmapImage.EndInit();
                        // Tiles use a square viewport in absolute units, 850 when the size is "L"
                        // and 567 otherwise. UniformToFill fills each tile without distortion.
                        int imageSize = tempData.backgroundData.backgroundPattern.size == "L" ? 850 : 567;
                        canvas.Background = new ImageBrush(bitmapImage)
                        {
                            TileMode = TileMode.Tile,
                            Stretch = Stretch.UniformToFill,
                            Viewport = new Rect(0, 0, imageSize, imageSize),
                            ViewportUnits = BrushMappingMode.Absolute,
                        };
                    }
                    catch
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                    break;
                case "O":
                    // ユーザ指定
                    try
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        string imagePath = Path.Combine(path, tempData.backgroundData.backgroundPattern.customImage.imageName);
                        bitmapImage.BeginInit();
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;//これを行わないとFileStreamがロックされて削除できない。
                        bitmapImage.UriSource = new Uri(imagePath);
                        // BitmapImage accepts Rotation only between BeginInit and EndInit, so the
                        // orientation is applied before EndInit. A value of 3 turns the image 180
                        // degrees, 6 turns it 90 and 8 turns it 270. Any other value leaves it as
                        // stored.
                        ushort orientation = ImageUtil.GetImageOrientation(imagePath);
                        switch (orientation)
                        {
                            case 3:
                                bitmapImage.Rotation = WPFRotation.Rotate180;
                                break;
                            case 6:
                            case 8:
                                bitmapImage.Rotation = orientation == 6 ? WPFRotation.Rotate90 : WPFRotation.Rotate270;
                                break;
                        }
                        bitmapImage.EndInit();
                        int imageSize = tempData.backgroundData.backgroundPattern.size == "L" ? 850 : 567;
                        canvas.Background = new ImageBrush(bitmapImage)
                        {
                            TileMode = TileMode.Tile,
                            Stretch = Stretch.UniformToFill,
                            Viewport = new Rect(0, 0, imageSize, imageSize),
                            ViewportUnits = BrushMappingMode.Absolute,
                        };
                    }
                    catch
                    {
                        MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A14);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Waits 50 ms before reading the cancel flag, which gives the UI time to render each step
        /// of a print load. The caller returns false when the flag is set.
        /// </summary>
        private static async Task<bool> IsPrintCanceled()
        {
            // ズームされて描画されているのを実感させるために少し待つ
            await TaskUtil.Delay(50);

            return PrintManager.GetInstance().IsCanceled;
        }

        /// <summary>
        /// Creates the date stamp for one photo frame. The view is created, bound to
        /// ShowDateTimeView and filled with the photo's date; its scale is reset, it is placed at
        /// the frame's lower right, stored into dateInfo, initialised and linked back to the photo
        /// view. It returns early when no template is loaded, the photo view is null or the frame
        /// has no DateInfo.
        /// </summary>
        internal void AddDateTimeView(Canvas canvas, ImageEditView imageEditView)
        {
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                return;
            }

            if (imageEditView == null)
            {
                return;
            }

            TemplateImageFrame templateImage = imageEditView.TemplateImage;
            TemplateImageDateTime dateInfo = templateImage.DateInfo;
            if (dateInfo == null)
            {
                return;
            }

            // AddEditViewItem puts the view on the canvas and wires the selection and action
            // events before any property is set.
            DateTimeEditView item = AddEditViewItem(canvas, dateInfo) as DateTimeEditView;

            // The two-way binding lets the view's visibility and this control's ShowDateTimeView
            // change together.
            item.SetBinding(DateTimeEditView.IsViewVisibleProperty, new Binding()
            {
                Source = this,
                Path = new PropertyPath("ShowDateTimeView"),
                Mode = BindingMode.TwoWay,
            });
            item.PhotoDateTime = imageEditView.GetPhotoDateTime();

            dateInfo.scale = 1; // dateInfo.scle は、DateInfoに0がセットされたりしていて不正な値になっているので、テキストボックスの大きさを判断する前にリセットしてしまう。

            // The text block is built from dateInfo with scale 1, so the returned size is the
            // unscaled size, and the placement below depends on it.
            Size tbSize = item.CreateTextBlock(dateInfo);

            // Edgeless layouts place the stamp within the full base rectangle. Other layouts use
            // the clip rectangle, so the stamp stays inside the printable area of the frame.
            Rect baseRect = _canvasRectInfo.IsEdgeless ? _canvasRectInfo.BaseRect : _canvasRectInfo.ClipRect;
            Rect templateRect = new Rect(templateImage.Left, templateImage.Top, templateImage.Width, templateImage.Height);
            Rect intersectRect = Rect.Intersect(baseRect, templateRect);

            // C2001-150 PrintSoftXDisk に追従するためのMERGE
            int marginX = _canvasRectInfo.IsEdgeless ? 40 : 5;
            // Edgeless layouts keep the stamp 40 units from the right and 30 from the bottom;
            // other layouts use 5 on both.
            int marginY = _canvasRectInfo.IsEdgeless ? 30 : 5;

            //C2001-150 PrintSoftXDisk に追従するためのMERGE
            double dateTimeX = intersectRect.Left + intersectRect.Width - marginX - tbSize.Width / 2.0; // 右下基準
            // The stored position is the text's centre. For example, an overlap at Left 100, Width
            // 400, Top 50, Height 300, edgeless, with an 80×20 text: X = 100 + 400 − 40 − 40 = 420
            // and Y = 50 + 300 − 30 − 10 = 310.
            double dateTimeY = intersectRect.Top + intersectRect.Height - marginY - tbSize.Height / 2.0; // 右下基準

            // 編集ビューで表した座標からテンプレートに格納されている座標へ変換
            double newCenterX = _templateDataManager.ConvertCordinateX(dateTimeX);
            // The editor coordinates are converted by the manager into the coordinate system the
            // template stores.
            double newCenterY = _templateDataManager.ConvertCordinateY(dateTimeY);

            dateInfo.center = new float[] { (float)newCenterX, (float)newCenterY };
            // The size is truncated to whole units, and the centre is narrowed to float, as the
            // template fields require.
            dateInfo.size = new int[] { (int)tbSize.Width, (int)tbSize.Height };

            item.InitializeEditView(dateInfo);

            // This link lets RefreshDateTimeView update the existing view in place and lets
            // RemoveDateTimeView find it.
            imageEditView.DateTimeEditView = item;

            _logUtil.I("E");
        }

        // shouldResetViewSize
        //    false : 写真を拡大・縮小するのならサイズは弄らない。
        //    true : 新規写真の配置なら、templateのサイズに合わせる。
        internal void RefreshDateTimeView(Canvas canvas, ImageEditView imageEditView, bool shouldResetViewSize)
        {
            // Keeps an existing date stamp in step with its photo, or creates one through
            // AddDateTimeView if the photo has none yet. The text is always rebuilt and the size
            // stored. Only with shouldResetViewSize is the scale reset and the centre moved back
            // to the frame's lower right; otherwise the user's position is kept.
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                return;
            }

            if (imageEditView == null)
            {
                return;
            }

            DateTimeEditView item = imageEditView.DateTimeEditView;
            // With no linked view, the first refresh acts as creation, which is how a newly filled
            // frame gets its stamp.
            if (item == null)
            {
                AddDateTimeView(canvas, imageEditView);
                return;
            }

            TemplateImageFrame templateImage = imageEditView.TemplateImage;
            TemplateImageDateTime dateInfo = templateImage.DateInfo;

            if (dateInfo == null)
            {
                return;
            }

            item.PhotoDateTime = imageEditView.GetPhotoDateTime();

            // The scale is reset before measuring, so the measured size and the later placement
            // both use scale 1.
            if (shouldResetViewSize)
            {
                dateInfo.scale = 1; // dateInfo.scle は、DateInfoに0がセットされたりしていて不正な値になっているので、テキストボックスの大きさを判断する前にリセットしてしまう。
            }
            Size tbSize = item.CreateTextBlock(dateInfo);

            if (shouldResetViewSize)
            {
                Rect baseRect = _canvasRectInfo.IsEdgeless ? _canvasRectInfo.BaseRect : _canvasRectInfo.ClipRect;
                Rect templateRect = new Rect(templateImage.Left, templateImage.Top, templateImage.Width, templateImage.Height);
                Rect intersectRect = Rect.Intersect(baseRect, templateRect);

                // C2001-150 PrintSoftXDisk に追従するためのMERGE
                int marginX = _canvasRectInfo.IsEdgeless ? 40 : 5;
                int marginY = _canvasRectInfo.IsEdgeless ? 30 : 5;

                //C2001-150 PrintSoftXDisk に追従するためのMERGE
                double dateTimeX = intersectRect.Left + intersectRect.Width - marginX - tbSize.Width / 2.0; // 右下基準
                double dateTimeY = intersectRect.Top + intersectRect.Height - marginY - tbSize.Height / 2.0; // 右下基準

                // 編集ビューで表した座標からテンプレートに格納されている座標へ変換
                double newCenterX = _templateDataManager.ConvertCordinateX(dateTimeX);
                double newCenterY = _templateDataManager.ConvertCordinateY(dateTimeY);
                dateInfo.center = new float[] { (float)newCenterX, (float)newCenterY };
            }

            // The size is stored in both modes, so a new date format updates the footprint even
            // when the position is kept.
            dateInfo.size = new int[] { (int)tbSize.Width, (int)tbSize.Height };

            item.InitializeEditView(dateInfo);

            imageEditView.DateTimeEditView = item;

            _logUtil.I("E");
        }

        /// <summary>
        /// Refreshes every framed photo's stamp on OutputCanvas with a full reset of size and
        /// position, searching the whole visual tree of this control.
        /// </summary>
        internal void RefreshAllDateTimeView()
        {
            List<ImageEditView> imageEditViewList = VisualUtil.FindVisualChilds<ImageEditView>(this);
            if (imageEditViewList == null)
            {
                return;
            }
            foreach (ImageEditView imageEditView in imageEditViewList)
            {
                if (imageEditView.TemplatePhoto != null)
                {
                    RefreshDateTimeView(OutputCanvas, imageEditView, true);
                }
            }
        }

        /// <summary>
        /// Takes the stamp off OutputCanvas and unlinks it. The next refresh of that photo will
        /// then create a new one.
        /// </summary>
        internal void RemoveDateTimeView(Canvas canvas, ImageEditView imageEditView)
        {
            _logUtil.I("S");

            if (_templateDataManager.Data == null)
            {
                return;
            }

            // Templateには持たないので TemplateDataManager.RemoveDateTime() はないが
            // DateTimeEditView だけは特別な事情が存在するので例外的に消す必要がある。
            if (OutputCanvas.Children.Contains(imageEditView.DateTimeEditView))
            {
                // The Contains check avoids removing a view that is not a child, and it also
                // handles a null DateTimeEditView.
                OutputCanvas.Children.Remove(imageEditView.DateTimeEditView);
            }
            imageEditView.DateTimeEditView = null;

            _logUtil.I("E");
        }

        /// <summary>
        /// Raised when an on-screen frame gets an image. A stamp is created or reset only when the
        /// template supports photo dates.
        /// </summary>
        private void ImageEditView_Added(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            if (_templateDataManager.Data.IsImageDateTimeSupported)
            {
                RefreshDateTimeView(OutputCanvas, sender as ImageEditView, true);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Raised when an on-screen frame loses its image. The stamp is removed no matter whether
        /// dates are supported.
        /// </summary>
        private void ImageEditView_Removed(object sender, RoutedEventArgs e)
        {
            _logUtil.I("S");

            RemoveDateTimeView(OutputCanvas, sender as ImageEditView);

            _logUtil.I("E");
        }

        /// <summary>
        /// Applies a new date display setting to the stamps. This runs only for templates without
        /// photoDetails; DateTimeForIndex_PropertyChanged covers the others.
        /// </summary>
        private void DateTime_PropertyChanged(object sender, AppConfig.DateTimePropertyChangedEventArgs e)
        {
            _logUtil.I("S");

            if (_templateDataManager.Data?.photoDetails == null)
            {
                EditViewItemBase item = null;
                foreach (object child in OutputCanvas.Children)
                {
                    item = child as EditViewItemBase;
                    if (item != null && item is ImageEditView)
                    {
                        ImageEditView ImageEditView = item as ImageEditView;

                        DateTimeEditView dateTimeEditView = ImageEditView.DateTimeEditView;
                        if (dateTimeEditView != null)
                        {
                            Size currentSize = dateTimeEditView.CreateTextBlock();
                            Size lastSize = dateTimeEditView.LastSize;
                            // Each size is narrowed to float before comparing, so differences
                            // below float precision do not count. Only a real change in text size,
                            // for example a longer date format, resets the stamp's position;
                            // otherwise the user's placement is kept.
                            bool shouldResetViewSize = (((float)lastSize.Width != (float)currentSize.Width) || ((float)lastSize.Height != (float)currentSize.Height));
                            RefreshDateTimeView(OutputCanvas, ImageEditView, shouldResetViewSize);
                        }
                    }
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// For templates with photoDetails the whole layout is rebuilt, because those dates are
        /// part of the loaded views rather than separate stamps.
        /// </summary>
        private void DateTimeForIndex_PropertyChanged(object sender, AppConfig.DateTimeForIndexPropertyChangedEventArgs e)
        {
            _logUtil.I("S");

            // LoadTemplateData also resets zoom and pan and subscribes ZIndexChanged again.
            if (_templateDataManager.Data?.photoDetails != null)
            {
                LoadTemplateData(_templateDataManager);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// The shorter overloads all forward to the four-argument method. Passing &lt;T, object&gt;
        /// makes null dependItem and null arg explicit.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T>(Canvas canvas, T item) where T : class
        {
            return AddEditViewItem<T, object>(canvas, item, null, null);
        }

        private EditViewItemBase AddEditViewItem<T, V>(Canvas canvas, T item, V dependItem) where T : class
        {
            return AddEditViewItem(canvas, item, dependItem, null);
        }

        /// <summary>
        /// Callers that pass a template-type enum must cast it to object to reach this overload.
        /// Otherwise the generic V overload wins and treats the enum as dependItem.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T>(Canvas canvas, T item, object arg) where T : class
        {
            return AddEditViewItem<T, object>(canvas, item, null, arg);
        }

        /// <summary>
        /// Builds the view for one template item and puts it on the canvas. The branch is chosen by
        /// typeof(T): a framed photo when dependItem is a TemplateImageFrame, a free photo, a photo
        /// detail, a clipart, a text, a sender, an addressee or a date stamp. Any other T throws
        /// ArgumentException. A result is put on the canvas and wired to the five selection and
        /// action events only when it is non-null and not out of memory, but it is returned either
        /// way.
        /// </summary>
        private EditViewItemBase AddEditViewItem<T, V>(Canvas canvas, T item, V dependItem, object arg) where T : class
        {
            _logUtil.I("S");

            // Only the on-screen canvas counts as a live editor, which enables image add and
            // remove events and the load-or-startup state.
            bool isViewCanvas = canvas == OutputCanvas;

            EditViewItemBase editItem = null;

            // 写真追加。
            if (typeof(T) == typeof(TemplatePhoto) && (dependItem as TemplateImageFrame) != null)
            {
                bool isLoadOrStartupState = isViewCanvas;

                // A frame with no photo gets an empty frame view that the user can fill later.
                if (item == null)
                {
                    TemplateImageFrame frame = dependItem as TemplateImageFrame;
                    editItem = ImageEditView.CreateEditView(_templateDataManager, canvas, frame, isLoadOrStartupState);
                }
                else
                {
                    TemplatePhoto photo = item as TemplatePhoto;
                    // A photo without a cache path cannot be drawn, so it falls through to an
                    // empty frame.
                    if (photo.CachePath != null)
                    {
                        TemplateImageFrame frame = dependItem as TemplateImageFrame;

                        // テンプレートにバグが発生するケースに対応する。
                        // 写真が２重に配置できる問題が発生した。
                        editItem = ImageEditView.CreateEditView(_templateDataManager, photo, canvas, frame, isLoadOrStartupState);
                        // If the photo cannot be placed into the frame, an empty frame view is
                        // used instead, so the frame is still shown.
                        if (editItem == null)
                        {
                            editItem = ImageEditView.CreateEditView(_templateDataManager, canvas, frame, isLoadOrStartupState);
                        }
                        else
                        {
                            // The date stamp is created on the same canvas before the photo view
                            // itself is added, so it becomes a sibling child of that canvas.
                            AddDateTimeView(canvas, editItem as ImageEditView);
                        }
                    }
                    else
                    {
                        TemplateImageFrame frame = dependItem as TemplateImageFrame;
                        editItem = ImageEditView.CreateEditView(_templateDataManager, canvas, frame, isLoadOrStartupState);
                    }
                }

                if (editItem != null)
                {
                    // The add and remove events keep the date stamps in step when the user fills
                    // or clears the frame in the editor.
                    if (isViewCanvas)
                    {
                        // 写真の存在／非存在が切り替わるとき、DateTimeEditView を加除する
                        (editItem as ImageEditView).ImageAdded += ImageEditView_Added;
                        (editItem as ImageEditView).ImageRemoved += ImageEditView_Removed;
                    }
                }
            }
            // 写真追加
            else if (typeof(T) == typeof(TemplatePhoto) && dependItem == null)
            {
                // 写真追加用ダイアログで作成した写真。
                if (item == null)
                {
                    // EditPhoto opens the photo dialog. When it returns false, the view is
                    // dropped, the undo entry it created is removed, and its cached file is
                    // deleted on a best-effort basis; a delete failure is ignored.
                    editItem = PhotoEditView.CreateEditView(_templateDataManager, canvas);
                    if (editItem != null)
                    {
                        PhotoEditView photoItem = editItem as PhotoEditView;
                        if (photoItem != null)
                        {
                            // 写真追加ダイアログでキャンセルされた場合
                            if (photoItem.EditPhoto() == false)
                            {
                                editItem = null;

                                // 追加されたアンドゥ情報を削除(再同期する)
                                ProjectManager.GetInstance().UndoManager.RemoveLast();

                                string filePath = Path.Combine(_templateDataManager.WorkingBaseDirPath, photoItem.TemplatePhoto.CachePath);
                                try
                                {
                                    File.Delete(filePath);
                                }
                                catch
                                { }
                            }
                        }
                    }
                }
                // テンプレートから作成した写真。
                else
                {
                    TemplatePhoto photo = item as TemplatePhoto;
                    if (photo.CachePath != null)
                    {
                        // The arg is unboxed to the enum, so it must be non-null here. Unboxing
                        // null throws NullReferenceException. A photo without a cache path leaves
                        // editItem null.
                        editItem = PhotoEditView.CreateEditView(_templateDataManager, photo, canvas, (PhotoEditView.TemplateType)arg);
                    }
                }

            }
            // 追加写真枠追加
            else if (typeof(T) == typeof(TemplatePhotoDetails))
            {
                // A null photo detail produces no view, and the caller records that as an error.
                if (item != null)
                {
                    TemplatePhotoDetails photoDetails = item as TemplatePhotoDetails;
                    editItem = PhotoDetailEditView.CreateEditView(_templateDataManager, photoDetails, canvas);
                }
            }
            // イラスト追加
            else if (typeof(T) == typeof(TemplateClipart))
            {
                // イラスト追加ダイアログで作成したイラスト。
                if (item == null)
                {
                    // A null TemplateClipart lets ClipartEditView.CreateEditView produce the
                    // clipart itself. A non-null one loads with the given template type.
                    editItem = ClipartEditView.CreateEditView(_templateDataManager, canvas);
                }
                // テンプレートから作成したイラスト。
                else
                {
                    TemplateClipart clipart = item as TemplateClipart;
                    editItem = ClipartEditView.CreateEditView(_templateDataManager, clipart, canvas, (ClipartEditView.TemplateType)arg);
                }

            }
            // テキスト追加
            else if (typeof(T) == typeof(TemplateMessage))
            {

                // The text scale is the displayed viewbox size over the canvas's logical size,
                // times the zoom. For example, viewbox width 500, canvas width 1000 and Scale 2
                // give 1.0. A canvas that has not been laid out (width 0) gives Infinity.
                double scaleX = EditViewbox.ActualWidth / canvas.ActualWidth * _canvasRectInfo.Scale;
                double scaleY = EditViewbox.ActualHeight / canvas.ActualHeight * _canvasRectInfo.Scale;
                double radius = _canvasRectInfo.Radius;
                double centerRadius = _canvasRectInfo.CenterRadius;

                // テキスト追加で作成したテキスト。
                if (item == null)
                {
                    // New texts and loaded texts both get the disk radius and centre radius, used
                    // by the arc text layout.
                    editItem = TextEditView.CreateEditView(scaleX, scaleY, _templateDataManager, radius, centerRadius, canvas);
                }
                // テンプレートから作成したテキスト。
                else
                {
                    TemplateMessage message = item as TemplateMessage;
                    editItem = TextEditView.CreateEditView(scaleX, scaleY, _templateDataManager, message, radius, centerRadius, canvas, (TextEditView.TemplateType)arg);
                }

            }
            // 送り主情報追加
            else if (typeof(T) == typeof(TemplateSender))
            {
                TemplateSender sender = item as TemplateSender;
                // Sender edits are persisted through OnUndoSenderInfoChanged as well as through
                // the undo change path.
                editItem = new SenderEditView(_templateDataManager, sender, canvas);
                (editItem as SenderEditView).SenderInfoChanged += OnUndoSenderInfoChanged;
            }
            // 宛先情報追加
            else if (typeof(T) == typeof(TemplateSendee))
            {
                TemplateSendee sendee = item as TemplateSendee;
                editItem = new SendeeEditView(_templateDataManager, sendee, canvas);
            }
            // DateTime追加
            else if (typeof(T) == typeof(TemplateImageDateTime))
            {
                TemplateImageDateTime dateInfo = item as TemplateImageDateTime;
                // Date stamps are created here for both the editor and off-screen canvases. Only
                // the editor later binds their visibility.
                editItem = DateTimeEditView.CreateEditView(_templateDataManager, dateInfo, canvas);
            }
            else
            {
                _logUtil.I("throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            // An out-of-memory view is returned to the caller for reporting but is never shown, so
            // the layout stays usable.
            if (editItem != null && editItem.IsOutOfMemory == false)
            {
                // キャンバスに追加
                canvas.Children.Add(editItem);

                // イベント設定
                editItem.Selected += EditView_Selected;
                editItem.Unselected += EditView_Unselected;
                editItem.AllowedActionChanged += EditView_AllowedActionChanged;
                editItem.ActionStarted += EditView_ActionStarted;
                editItem.ActionFinished += EditView_ActionFinished;
            }

            _logUtil.I("E");
            return editItem;
        }

        public void RemoveAllEditViewItem()
        {
            RemoveAllEditViewItem(OutputCanvas);
        }

        /// <summary>
        /// A null canvas returns without raising anything. Clearing OutputCanvas also raises an
        /// empty SelectChanged, so listeners drop the current selection.
        /// </summary>
        public void RemoveAllEditViewItem(Canvas canvas)
        {
            _logUtil.I("S");

            if (canvas == null)
            {
                _logUtil.I("【 return 】");
                return;
            }

            // The count is read once, because every RemoveAt(0) shifts the remaining children
            // down. For example, three children take three removals at index 0.
            int count = VisualTreeHelper.GetChildrenCount(canvas);

            // ループ回数を渡しておかなければならない
            for (int i = 0; i < count; i++)
            {
                canvas.Children.RemoveAt(0);
            }

            if (canvas == OutputCanvas)
            {
                if (SelectChanged != null)
                {
                    SelectChanged(this, new SelectChangedEventArgs());
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Copies or cuts the first selected item on OutputCanvas. It returns when the matching
        /// CanCopy/CanCut flag is off, which EditView_ActionStarted sets during drags. Any earlier
        /// clipboard photo or clipart file is deleted before the new clone is taken.
        /// </summary>
        public void CopyEditViewItem(bool isCut)
        {
            _logUtil.I("S");

            if (isCut == false && CanCopy == false)
            {
                return;
            }
            if (isCut == true && CanCut == false)
            {
                return;
            }

            // Cut removes at index i and then breaks, so the count captured here stays valid for
            // the part of the loop that runs.
            int count = OutputCanvas.Children.Count;

            // アイテムがない場合に終了
            if (count == 0)
            {
                _logUtil.I("【 return 】");
                return;
            }

            for (int i = 0; i < count; i++)
            {
                EditViewItemBase item = OutputCanvas.Children[i] as EditViewItemBase;
                if (item != null && item.IsSelected)
                {
                    // コピー情報の削除
                    if (_copyTemplateItem != null)
                    {
                        // テンポラリファイルのディレクトリパスの作成
                        string path = EditViewItemBase.CopyPasteCachePath;

                        // The old clipboard photo or clipart file is removed from the copy cache.
                        // Texts have no file.
                        if (_copyTemplateItem is TemplatePhoto)
                        {
                            TemplatePhoto photo = _copyTemplateItem as TemplatePhoto;
                            path = Path.Combine(path, photo.CachePath);
                            File.Delete(path);
                        }
                        else if (_copyTemplateItem is TemplateMessage)
                        {
                        }
                        else if (_copyTemplateItem is TemplateClipart)
                        {
                            TemplateClipart clipart = _copyTemplateItem as TemplateClipart;
                            path = Path.Combine(path, clipart.clipartName);
                            File.Delete(path);
                        }

                        _copyTemplateItem = null;
                    }

                    // GetCopyTemplateItem supplies the clone. A null clone leaves the clipboard
                    // empty and the item untouched, even for a cut.
                    _copyTemplateItem = item.GetCopyTemplateItem(); //clone
                    if (_copyTemplateItem != null && isCut) //only if real item to Cut
                    {
                        // テンプレートから削除
                        item.DeleteTemplate();

                        // アイテムの削除
                        if (item.IsRemovable)
                        {
                            // Removing at i is safe because the loop ends right after this item.
                            OutputCanvas.Children.RemoveAt(i);

                            // 列挙できない要素を無効化しておく
                            item.CanScaleUp = false;
                            item.CanScaleDown = false;
                            item.CanRotate = false;
                            item.CanZIndexUp = false;
                            item.CanZIndexDown = false;
                            item.CanCropping = false;
                            item.CanColorCorrection = false;
                            item.CanUniqueRemove = false;
                            item.IsRemovable = false;
                        }

                        // テキストの場合、インスタンスも削除する
                        if (item.CanUniqueRemove)
                        {
                            // Because CanUniqueRemove is set to false above for items removed from
                            // the canvas, RemoveItem runs only for items whose IsRemovable was
                            // false.
                            item.RemoveItem();
                        }
                    }

                    break;
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Adds a new item from the clipboard clone each time it is called, so the same copy can be
        /// pasted several times. Each paste gets a new item id and uses TemplateType.Copy. It
        /// returns when CanPaste is off or the clipboard is empty.
        /// </summary>
        public void PasteEditViewItem()
        {
            _logUtil.I("S");

            if (CanPaste == false)
            {
                _logUtil.I("(!this.CanPaste) 【 return 】");
                return;
            }

            if (_copyTemplateItem == null)
            {
                _logUtil.I("(_copyTemplateItem == null) 【 return 】");
                return;
            }

            // 写真
            if (_copyTemplateItem is TemplatePhoto)
            {
                if (_templateDataManager.Data == null)
                {
                    _logUtil.I("(_copyTemplateItem as TemplatePhoto != null) 【 return 】");
                    return;
                }

                if (_templateDataManager.CanAddPhoto == false)
                {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A05);
                    _logUtil.I(Properties.Resources.IDS_A05 + "【 return 】");
                    return;
                }

                // The copy constructor leaves _copyTemplateItem untouched, and SetNewItemId keeps
                // undo lookups by ItemId from matching the original.
                TemplatePhoto newItem = new TemplatePhoto(_copyTemplateItem as TemplatePhoto);
                newItem.SetNewItemId();
                PhotoEditView photoItem = AddEditViewItem(OutputCanvas, newItem, (object)PhotoEditView.TemplateType.Copy) as PhotoEditView;
                if (photoItem != null)
                {
                    if (photoItem.IsEmpty == false)
                    {
                        // テンプレートに写真データ追加
                        _templateDataManager.AddPhoto(photoItem.TemplateItem as TemplatePhoto);

                        // 選択
                        photoItem.IsSelected = true;
                    }
                }
            }
            // テキスト
            else if (_copyTemplateItem is TemplateMessage)
            {
                if (_templateDataManager.Data == null)
                {
                    _logUtil.I("(_copyTemplateItem as TemplateMessage != null) 【 return 】");
                    return;
                }

                if (_templateDataManager.CanAddMessage == false)
                {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A07);
                    _logUtil.I(Properties.Resources.IDS_A07 + "【 return 】");
                    return;
                }

                TemplateMessage newItem = new TemplateMessage(_copyTemplateItem as TemplateMessage);
                newItem.SetNewItemId();
                TextEditView textItem = AddEditViewItem(OutputCanvas, newItem, (object)TextEditView.TemplateType.Copy) as TextEditView;
                // Unlike photos and cliparts, a pasted text is registered and selected without
                // checking IsEmpty.
                if (textItem != null)
                {
                    // テンプレートにテキストデータ追加
                    _templateDataManager.AddMessage(textItem.TemplateItem as TemplateMessage);
                    textItem.TemplateMessage.CopyTo(textItem.InnerCustomTextView.TemplateMessage);

                    // 選択
                    textItem.IsSelected = true;
                }
            }
            // イラスト
            else if (_copyTemplateItem is TemplateClipart)
            {
                if (_templateDataManager.Data == null)
                {
                    _logUtil.I("(_copyTemplateItem as TemplateClipart != null) 【 return 】");
                    return;
                }
                // Hitting the clipart limit shows the alert and returns without logging.
                if (_templateDataManager.CanAddClipart == false)
                {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A06);
                    return;
                }

                TemplateClipart newItem = new TemplateClipart(_copyTemplateItem as TemplateClipart);
                newItem.SetNewItemId();
                ClipartEditView clipartItem = AddEditViewItem(OutputCanvas, newItem, (object)ClipartEditView.TemplateType.Copy) as ClipartEditView;
                if (clipartItem != null)
                {
                    if (clipartItem.IsEmpty == false)
                    {
                        // テンプレートにイラストデータ追加
                        _templateDataManager.AddClipart(clipartItem.TemplateItem as TemplateClipart);

                        // 選択
                        clipartItem.IsSelected = true;
                    }
                }
            }
            else
            {
                _logUtil.I("【 return 】");
                return;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Returns the first selected item in child order, or null. Every command in this control
        /// acts on this one item.
        /// </summary>
        public EditViewItemBase GetSelectedItem()
        {
            foreach (object child in OutputCanvas.Children)
            {
                EditViewItemBase item = child as EditViewItemBase;
                if (item != null && item.IsSelected)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the selected item one step back only when its CanZIndexDown allows it.
        /// TemplateDataManager_ZIndexChanged then copies the new order onto the views.
        /// </summary>
        public void ZIndexDownActiveEditViewItem()
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();

            if (item == null)
            {
                return;
            }

            if (item.CanZIndexDown)
            {
                item.MoveToLower();
            }

            _logUtil.I("E");
        }

        public void ZIndexUpActiveEditViewItem()
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();

            if (item == null)
            {
                return;
            }

            if (item.CanZIndexUp)
            {
                item.MoveToUpper();
            }

            _logUtil.I("E");
        }

        public void RotateLeftActiveEditViewItem()
        {
            _logUtil.I("S");

            RotateActiveEditViewItem(true);
           
            _logUtil.I("E");
        }

        public void RotateRightActiveEditViewItem()
        {
            _logUtil.I("S");

            RotateActiveEditViewItem(false);

            _logUtil.I("E");
        }


        /// <summary>
        /// Rotates the selected item by 90 degrees. Left subtracts and right adds, and an off-grid
        /// angle snaps to a multiple of 90. Photo frames then refit their content.
        /// </summary>
        public void RotateActiveEditViewItem(bool left)
        {
            _logUtil.I("S");

            double degree = left ? -90 : 90;

            EditViewItemBase item = GetSelectedItem();

            if (item == null)
            {
                return;
            }

            if (item.CanRotate)
            {
                double angle = item.RotateAngle;
                // Reducing modulo 360 first keeps the sum near the 0 to 360 range before it is
                // normalised.
                angle %= 360;
                angle += degree;

                // 負の場合は回して傾きを合わせる
                angle = angle >= 0 ? angle : 360 + angle;
                // The C# remainder takes the sign of the dividend. From 45 turning right: 135 % 90
                // = 45, minus 45 gives 90. From 45 turning left: −45 becomes 315, 315 % −90 = 45,
                // minus (45 − 90) gives 360, and then 0. From 0 turning left: 270 % −90 = 0, so
                // 270 is kept.
                if (angle % degree != 0)
                {
                    // 小数点以下の計算の誤差がある場合
                    angle -= angle % degree + (left ? degree : 0);
                }
                angle %= 360;

                // The final % 360 maps 360 back to 0, so the angle passed here is always in the
                // range 0 to 359.
                item.SetAngle(angle);

                // 写真ならトリミング対象も回転する必要がある
                if (typeof(ImageEditView) == item.GetType())
                {
                    // 回転止めて拡大縮小
                    item.AutoFit();
                }

                // Only an item of exactly ImageEditView type, not a subclass, refits its cropped
                // content after the turn. All items are then redrawn.
                item.InvalidateVisual();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Deletes the selected item from the template and then, if allowed, from the canvas. Views
        /// with CanUniqueRemove also get RemoveItem. Listeners always receive an empty
        /// SelectChanged.
        /// </summary>
        public void RemoveActiveEditViewItem()
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();

            if (item == null)
            {
                return;
            }

            // テンプレートから削除
            item.DeleteTemplate();

            // アイテムの削除
            if (item.IsRemovable)
            {
                // Items that are not removable, such as fixed frames, stay on the canvas after
                // their template content is deleted.
                OutputCanvas.Children.Remove(item);
            }

            // テキスト編集の場合、インスタンスも削除する。
            // 各キャンバスのテキスト数を減らすため。
            if (item.CanUniqueRemove)
            {
                item.RemoveItem();
            }

            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs());
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Delegates to the selected item's own scaling step and does nothing when no item is
        /// selected.
        /// </summary>
        public void ScaleDownEditViewItem()
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();
            if (item == null)
            {
                _logUtil.I("【 return 】");
                return;
            }

            item.ScaleDownEditViewItem();

            _logUtil.I("E");
        }

        /// <summary>
        /// 編集ビュー拡大。
        /// </summary>
        public void ScaleUpEditViewItem()
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();
            if (item == null)
            {
                _logUtil.I("【 return 】");
                return;
            }

            item.ScaleUpEditViewItem();

            _logUtil.I("E");
        }

        public void MoveUpActiveEditViewItem()
        {
            _logUtil.I("S");

            MoveActiveEditViewItem(MoveDirection.Up);

            _logUtil.I("E");
        }

        public void MoveDownActiveEditViewItem()
        {
            _logUtil.I("S");

            MoveActiveEditViewItem(MoveDirection.Down);

            _logUtil.I("E");
        }

        public void MoveLeftActiveEditViewItem()
        {
            _logUtil.I("S");

            MoveActiveEditViewItem(MoveDirection.Left);

            _logUtil.I("E");
        }

        public void MoveRightActiveEditViewItem()
        {
            _logUtil.I("S");

            MoveActiveEditViewItem(MoveDirection.Right);

            _logUtil.I("E");
        }


        /// <summary>
        /// Nudges the selected item by one displayed pixel, turned into canvas units. It does
        /// nothing when no item is selected, when the item cannot move or while it is in the middle
        /// of an action.
        /// </summary>
        private void MoveActiveEditViewItem(MoveDirection direction)
        {
            _logUtil.I("S");

            EditViewItemBase item = GetSelectedItem();

            if (item == null)
            {
                return;
            }

            if (!item.CanMove)
            {
                return;
            }

            // Skipping during an action keeps a key nudge from fighting an ongoing mouse drag.
            if (item.IsDuringAction)
            {
                return;
            }

            Point pos = item.GetTopLeftPoint();

            // キャンバス上を移動する画素数とViewboxの縮小率から実際に移動させるpx数 [px]を算出する。
            double scaleX = EditViewbox.ActualWidth / RootCanvas.ActualWidth * _canvasRectInfo.Scale;
            double scaleY = EditViewbox.ActualHeight / RootCanvas.ActualHeight * _canvasRectInfo.Scale;
            double moveX = 1.0 / ( scaleX * _canvasRectInfo.Scale);
            // scaleX already includes Scale and is multiplied by Scale again here. For example,
            // viewbox 500, RootCanvas 1000 and Scale 2 give scaleX 1.0 and a step of 1/(1.0 × 2) =
            // 0.5 canvas units.
            double moveY = 1.0 / ( scaleY * _canvasRectInfo.Scale);

            if (direction == MoveDirection.Left)
            {
                item.SetPosition(pos.X - moveX, pos.Y);
            }
            else if (direction == MoveDirection.Up)
            {
                item.SetPosition(pos.X, pos.Y - moveY);
            }
            else if (direction == MoveDirection.Right)
            {
                item.SetPosition(pos.X + moveX, pos.Y);
            }
            else if (direction == MoveDirection.Down)
            {
                item.SetPosition(pos.X, pos.Y + moveY);
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Enforces single selection by clearing every other item before listeners learn which item
        /// is now selected.
        /// </summary>
        private void EditView_Selected(object sender, EventArgs e)
        {
            _logUtil.I("S");

            UnselectItems(sender);
            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs(sender as EditViewItemBase, true));
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Only passes the event on. Other items are not touched.
        /// </summary>
        private void EditView_Unselected(object sender, EventArgs e)
        {
            _logUtil.I("S");

            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs(sender as EditViewItemBase, false));
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Passes on an item's change in allowed actions, wrapped with that item, so menus and
        /// buttons can refresh.
        /// </summary>
        private void EditView_AllowedActionChanged(object sender, EventArgs e)
        {
            _logUtil.I("S");

            if (AllowedActionChanged != null)
            {
                AllowedActionChanged(this, new AllowedActionChangedEventArgs(sender as EditViewItemBase));
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// All four command flags are turned off while an item is being manipulated, so copy, cut,
        /// paste and undo wait until the action ends.
        /// </summary>
        private void EditView_ActionStarted(object sender, EditViewItemBase.ActionEventArgs e)
        {
            _logUtil.I("S");

            CanCopy = false;
            CanCut = false;
            CanPaste = false;
            CanUndo = false;

            _logUtil.I("E");
        }

        private void EditView_ActionFinished(object sender, EditViewItemBase.ActionEventArgs e)
        {
            _logUtil.I("S");

            // All four flags are turned back on at the end of an action, whatever they were before
            // it started.
            CanCopy = true;
            CanCut = true;
            CanPaste = true;
            CanUndo = true;

            _logUtil.I("E");
        }

        /// <summary>
        /// A TargetItem of null together with IsSelected false means the whole selection was
        /// cleared.
        /// </summary>
        internal class SelectChangedEventArgs : EventArgs
        {
            public EditViewItemBase TargetItem { get; private set; }
            public bool IsSelected { get; private set; }

            public SelectChangedEventArgs()
            {
                this.TargetItem = null;
            }

            public SelectChangedEventArgs(EditViewItemBase targetItem, bool isSelected)
            {
                this.TargetItem = targetItem;
                this.IsSelected = isSelected;
            }
        }

        /// <summary>
        /// TargetItem is the item whose allowed actions changed; the parameterless form leaves it
        /// null.
        /// </summary>
        internal class AllowedActionChangedEventArgs : EventArgs
        {
            public EditViewItemBase TargetItem { get; private set; }

            public AllowedActionChangedEventArgs()
            {
                this.TargetItem = null;
            }

            public AllowedActionChangedEventArgs(EditViewItemBase targetItem)
            {
                this.TargetItem = targetItem;
            }
        }

        /// <summary>
        /// 画像読み込み失敗時の例外。
        /// </summary>
        [Serializable]
        internal class LoadImageException : Exception
        {
            public LoadImageException()
            {
            }

            /// <summary>
            /// Thrown by LoadTemplateDataCore when an image fails to load on a non-editor canvas,
            /// carrying the image-load message.
            /// </summary>
            public LoadImageException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Clears every item and reports an empty selection.
        /// </summary>
        private void UnselectAllItems()
        {
            _logUtil.I("S");

            UnselectItems(null);

            if (SelectChanged != null)
            {
                SelectChanged(this, new SelectChangedEventArgs());
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// excepted is compared by reference, and null excepts nothing. IsDragOver is also cleared
        /// on the unselected items.
        /// </summary>
        private void UnselectItems(object excepted)
        {
            _logUtil.I("S");

            foreach (object child in OutputCanvas.Children)
            {
                if (child != excepted && child is EditViewItemBase)
                {
                    (child as EditViewItemBase).IsSelected = false;
                    (child as EditViewItemBase).IsDragOver = false; // これもエディットビューが一つしかないから暫定処置で入れた処理
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Finds the nearest Window ancestor, or null when the control is not in one. Dialogs
        /// opened by items are owned by it.
        /// </summary>
        private Window GetOwnerWindow()
        {
            return VisualUtil.FindVisualParent<Window>(this);
        }

        /// <summary>
        /// Returns the current zoom factor.
        /// </summary>
        public double GetScale()
        {
            _logUtil.I("S");

            double scale = _canvasRectInfo.Scale;

            _logUtil.I("E");

            return scale;
        }

        public void ScrollUp()
        {
            _logUtil.I("S");

            // Each step is one tenth of the logical height, clamped by ScrollTo. For example, a
            // height of 1400 moves PosY by 140. Raising PosY here shifts the content down to
            // reveal its upper part.
            double nextPosY = _canvasRectInfo.PosY + _canvasRectInfo.Height / 10.0;
            ScrollTo(_canvasRectInfo.PosX, nextPosY);

            _logUtil.I("E");
        }

        public void ScrollDown()
        {
            _logUtil.I("S");

            // Lowers PosY by one tenth of the logical height, clamped by ScrollTo.
            double nextPosY = _canvasRectInfo.PosY - _canvasRectInfo.Height / 10.0;
            ScrollTo(_canvasRectInfo.PosX, nextPosY);

            _logUtil.I("E");
        }

        public void ScrollLeft()
        {
            _logUtil.I("S");

            // The horizontal step is one tenth of the logical width, added to PosX, then clamped.
            double nextPosX = _canvasRectInfo.PosX + _canvasRectInfo.Width / 10.0;
            ScrollTo(nextPosX, _canvasRectInfo.PosY);

            _logUtil.I("E");
        }

        public void ScrollRight()
        {
            _logUtil.I("S");

            // Lowers PosX by one tenth of the logical width, clamped by ScrollTo.
            double nextPosX = _canvasRectInfo.PosX - _canvasRectInfo.Width / 10.0;
            ScrollTo(nextPosX, _canvasRectInfo.PosY);

            _logUtil.I("E");
        }

        /// <summary>
        /// RootCanvas をスクロールしてウィンドウ内に見える場所を移動する。
        /// </summary>
        private void ScrollTo(double x, double y)
        {
            _logUtil.I("S");

            // The range depends on the current zoom and viewbox size, so it is recomputed on each
            // call rather than cached.
            Rect rect = GetRootCanvasMovableRange();

            // x は左右のスクロール座標
            if (x < rect.X)
            {
                x = rect.X;
            }
            else if ((rect.X + rect.Width) < x)
            {
                x = rect.X + rect.Width;
            }

            // y は上下のスクロール座標
            if (y < rect.Y)
            {
                y = rect.Y;
            }
            else if ((rect.Y + rect.Height) < y)
            {
                y = rect.Y + rect.Height;
            }

            // Writing through _canvasRectInfo moves both bound canvases.
            _canvasRectInfo.PosX = x;
            _canvasRectInfo.PosY = y;

            RootCanvas.InvalidateVisual();

            _logUtil.I("E");
        }

        /// <summary>
        /// Puts a new image into the selected photo frame; it does nothing if the selection is not
        /// an ImageEditView. A null or empty path only deselects the frame.
        /// </summary>
        public void SetFrameImage(string imagePath)
        {
            _logUtil.I("S");

            ImageEditView imgEditView = GetSelectedItem() as ImageEditView;
            if (imgEditView == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(imagePath))
            {
                imgEditView.IsSelected = false;
                return;
            }

            // 描画済み写真ファイルを差し替える（トリミング情報の指定なし、色編集は保持）
            imgEditView.UpdateEditView(GetOwnerWindow(), imagePath, null);

            _logUtil.I("imagePath = " + imagePath);

            _logUtil.I("E");
        }

        /// <summary>
        /// Reacts only to Scale. The allowed pan range shrinks or grows with the zoom, so PosX/PosY
        /// are clamped again. Every item named "editViewItemBase" gets the new viewbox scale. The
        /// PosX/PosY writes raise this handler again, but those property names do nothing here.
        /// </summary>
        private void CanvasRectInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _logUtil.I("S");
            _logUtil.I("e.PropertyName = " + e.PropertyName);

            if (e.PropertyName == "Scale")
            {
                _logUtil.I("e.PropertyName = " + e.PropertyName);
                if (OutputCanvas == null)
                {
                    _logUtil.I("【 return 】");
                    return;
                }

                Rect rect = GetRootCanvasMovableRange();

                // x については左右のスクロール位置
                if (_canvasRectInfo.PosX < rect.X)
                {
                    _canvasRectInfo.PosX = rect.X;
                }
                else if ((rect.X + rect.Width) < _canvasRectInfo.PosX)
                {
                    _canvasRectInfo.PosX = rect.X + rect.Width;
                }

                // y については上下のスクロール位置
                if (_canvasRectInfo.PosY < rect.Y)
                {
                    _canvasRectInfo.PosY = rect.Y;
                }
                else if ((rect.Y + rect.Height) < _canvasRectInfo.PosY)
                {
                    _canvasRectInfo.PosY = rect.Y + rect.Height;
                }

                // ViewBox の ActualWidth は、(Scale == 1.0) のときの OutputCanvas.ActualWidth と (Scale で拡縮された)EditViewbox.ActualWidth を比較すると
                // ViewBox の ActualWidth は多少上下にブレが発生する事が原因。
                // これを回避するために 仮想キャンバス(OutputCanvas) と 実キャンバス(EditViewbox) の比較により2.5倍への拡大を確認したうえで
                // 仮想キャンバス(OutputCanvas) に対する 実キャンバス(EditViewbox) の倍率を算出する。
                double scaleX = EditViewbox.ActualWidth / OutputCanvas.ActualWidth * _canvasRectInfo.Scale;
                // Both axes use the same formula, so a non-uniform viewbox gives different X and Y
                // scales.
                double scaleY = EditViewbox.ActualHeight / OutputCanvas.ActualHeight * _canvasRectInfo.Scale;
                foreach (var child in OutputCanvas.Children)
                {
                    var item = child as EditViewItemBase;
                    // Only views whose Name is "editViewItemBase" are updated; background images
                    // and other children are skipped.
                    if (item != null && item.Name == "editViewItemBase")
                    {
                        item.UpdateViewboxScale(scaleX, scaleY);
                    }
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Handles a size change of EditViewbox: it recomputes the viewbox scale of each item in
        /// the same way as a zoom change, without touching the pan position.
        /// </summary>
        private void EditViewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _logUtil.I("S");

            // ViewBox の ActualWidth は、(Scale == 1.0) のときの OutputCanvas.ActualWidth と (Scale で拡縮された)EditViewbox.ActualWidth を比較すると
            // ViewBox の ActualWidth は多少上下にブレが発生する事が原因。
            // これを回避するために 仮想キャンバス(OutputCanvas) と 実キャンバス(EditViewbox) の比較により2.5倍への拡大を確認したうえで
            // 仮想キャンバス(OutputCanvas) に対する 実キャンバス(EditViewbox) の倍率を算出する。
            double scaleX = EditViewbox.ActualWidth / OutputCanvas.ActualWidth * _canvasRectInfo.Scale;
            double scaleY = EditViewbox.ActualHeight / OutputCanvas.ActualHeight * _canvasRectInfo.Scale;
            foreach (var child in OutputCanvas.Children)
            {
                var item = child as EditViewItemBase;
                if (item != null && item.Name == "editViewItemBase")
                {
                    item.UpdateViewboxScale(scaleX, scaleY);
                }
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Changes the colour only when the loaded template allows background colours; otherwise
        /// the call is ignored. The canvas is not redrawn here.
        /// </summary>
        public void ChangeBackgroundColor(Color color)
        {
            _logUtil.I("S");
            if (_templateDataManager != null && _templateDataManager.Data != null && _templateDataManager.Data.CanSpecifyBackgroundColor)
            {
                _templateDataManager.Data.BackgroundColor = color;
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Switches the background pattern. The old pattern's resource file is removed, the new
        /// type and file are stored, and the canvas is redrawn. A null pattern resets the type to
        /// solid "C" and redraws straight away.
        /// </summary>
        public void ChangeBackgroundPattern(BackgroundPatternBase background)
        {
            TemplateData templateData = _templateDataManager?.Data;

            // Solidに戻す。
            if (background == null)
            {
                // The null case runs before the null and permission checks below, so it requires
                // loaded data that includes backgroundData and backgroundPattern.
                templateData.backgroundData.backgroundPattern.patternColor = null;
                templateData.backgroundData.backgroundPattern.type = "C";
                OutputCanvas.Background = null;
                UpdateBackgroundPattern(OutputCanvas, _templateDataManager);
                return;
            }

            if (templateData == null || !templateData.CanSpecifyBackgroundColor)
            {
                return;
            }
            if (templateData.backgroundData == null)
            {
                templateData.backgroundData = new TemplateBackgndData();
            }
            if (templateData.backgroundData.backgroundPattern == null)
            {
                templateData.backgroundData.backgroundPattern = new TemplateBackgndPattern();
            }
            // The background is cleared first. If UpdateBackgroundPattern fails to load the new
            // image, the canvas stays without a background.
            OutputCanvas.Background = null;
            // Cleanup depends on the old type: "D" drops the pattern file, "O" drops the custom
            // image file, and "C" has only the pattern colour to clear.
            switch (templateData.backgroundData.backgroundPattern.type)
            {
                case "C":
                    // ソリッドなので何もすることがない
                    templateData.backgroundData.backgroundPattern.patternColor = null;
                    break;
                case "D":
                    // パターン画像
                    {
                        string filePath = templateData.backgroundData.backgroundPattern.patternName;
                        _templateDataManager.RemoveResouceFile(filePath);
                        templateData.backgroundData.backgroundPattern.patternName = null;
                    }
                    break;
                case "O":
                    // ユーザ指定
                    {
                        string filePath = templateData.backgroundData.backgroundPattern.customImage?.imageName;
                        _templateDataManager.RemoveResouceFile(filePath);
                        templateData.backgroundData.backgroundPattern.customImage = null;
                    }
                    break;
                default:
                    break;
            }
            if (background is SolidColorBackgroundPattern)
            {
                templateData.backgroundData.backgroundPattern.type = "C";
                templateData.BackgroundColor = ((SolidColorBackgroundPattern)background).Color;
            }
            else if (background is BackgroundPattern)
            {
                string fileName = Path.GetFileName(((BackgroundPattern)background).BgPatternFilePath);

                // Preset patterns are added to the resources, and only the file name is stored,
                // which UpdateBackgroundPattern joins with the template directory.
                _templateDataManager.AddResourceFile(((BackgroundPattern)background).BgPatternFilePath);

                templateData.backgroundData.backgroundPattern.type = "D";
                templateData.backgroundData.backgroundPattern.patternName = fileName;
            }
            else if (background is OriginalBackgroundPattern)
            {
                // With the second argument set to true, the created name is what gets stored, so
                // "O" may refer to a name other than the source file's.
                string createdFileName = _templateDataManager.AddResourceFile(((OriginalBackgroundPattern)background).BgPatternFilePath,true);
                templateData.backgroundData.backgroundPattern.type = "O";
                string fileName = Path.GetFileName(createdFileName);
                templateData.backgroundData.backgroundPattern.customImage = new TemplatePhoto()
                {
                    imageName = fileName
                };
            }
            UpdateBackgroundPattern(OutputCanvas, _templateDataManager); //　新パターンで表示を生成。
        }

        /// <summary>
        /// 枠内画像焦点解除。
        /// </summary>
        public void ClearItemSelection()
        {
            // Focus is moved away first so that any item editor with the keyboard focus lets go
            // before the selection is cleared.
            GetFocus();

            UnselectAllItems();
        }

        /// <summary>
        /// 描画領域要素のフォーカス設定。
        /// </summary>
        private void GetFocus()
        {
            // Prefers the hosting page's own focus logic. Without a page, it clears the window's
            // focused element and gives the keyboard focus to the window itself.
            _logUtil.I("S");
            PageBase pageBase = VisualUtil.FindVisualParent<PageBase>(this);
            if (pageBase != null)
            {
                pageBase.GetFocus();
            }
            else
            {
                Window window = VisualUtil.FindVisualParent<Window>(this);
                if (window != null)
                {
                    // フォーカス除去
                    FocusManager.SetFocusedElement(window, null);

                    // フォーカス設定
                    Keyboard.Focus(window);
                }
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// The type test is exact, so only a click whose original source is exactly a Canvas keeps
        /// the selection; clicks anywhere else in the control clear it.
        /// </summary>
        private void EditViewControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //C2001-135 余白をクリックしてもフォーカスが当たったままになるのを修正
            if (e.OriginalSource.GetType() != typeof(Canvas))
                ClearItemSelection();
        }

        /// <summary>
        /// Handles a press on the on-screen canvas. A press on anything that is not an item clears
        /// the selection. On an item it records whether the item was already selected, then runs
        /// its single or double click handling and marks the event handled.
        /// </summary>
        private void OutputCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            GetFocus();

            // Items are recognised by the element Name "editViewItemBase" rather than by type.
            if ((e.Source as FrameworkElement).Name != "editViewItemBase")
            {
                UnselectAllItems();
                return;
            }

            EditViewItemBase item = e.Source as EditViewItemBase;
            // The value is taken before the click changes selection, so the button-up handler can
            // tell a first click from a click on an item that was already selected.
            _wasSelected = item.IsSelected;
            if (e.ClickCount == 1)
            {
                item.SingleClickEditView(GetOwnerWindow());
            }

            if (e.ClickCount == 2)
            {
                item.DoubleClickEditView(GetOwnerWindow());
            }

            // Marking the press handled stops it here, so handlers attached with += higher up do
            // not also react to it.
            e.Handled = true;
            _logUtil.I("E");
        }

        private void OutputCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is EditViewItemBase)
            {
                EditViewItemBase item = e.Source as EditViewItemBase;
                // Reports the released item together with its selection state before the press.
                OnEditViewItemClicked?.Invoke(item, _wasSelected);
            }
        }

        private TemplateDataManager _templateDataManager;
        /// <summary>
        /// Set on each item press in OutputCanvas_MouseLeftButtonDown and read on the matching
        /// release.
        /// </summary>
        private bool _wasSelected = false;

        /// <summary>
        /// The clipboard for copy, cut and paste. A photo or clipart here owns a file in the copy
        /// cache, which is deleted when the clipboard is replaced.
        /// </summary>
        private TemplateItemBase _copyTemplateItem = null;
        /// <summary>
        /// True only between a RootCanvas press and its release, while the mouse is captured.
        /// </summary>
        private bool _isRootCanvasDrag = false;
        private Point _rootCanvasDragBasePoint;
        /// <summary>
        /// Cached at the start of a drag so every move in that drag clamps against the same range.
        /// </summary>
        private Rect _rootCanvasMovableRange;

        //  ディスクセンターのドラッグ領域処理
        //     ・入力された座標から、可能性があるオブジェクトのリストを作る
        //     ・それらをtop→bottomの順に見ていく。
        //     ・シンプルな当たり判定で、Rectを生成する
        //     ・その四隅の座標をそのオブジェクトのAngleに応じて回転し、再度Rect化する。当たり判定する。
        private void DiskCenterCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hand-made hit testing for disk labels, where the centre canvas lies over the items.
            // Items are checked topmost first, as described above. The first item whose unrotated
            // box contains the point is chosen; an arc text also needs the point within its
            // angular span and radial band. The press is then re-raised on that item.
            _logUtil.I("S");

            if (IsDiskLabel == false)
            {
                _logUtil.I("(!IsDiskLabel) 【 return 】");
                return;
            }

            // 入力された座標を得る。
            Point point = e.GetPosition(OutputCanvas);

            // オブジェクトリストの作成
            Canvas canvas = OutputCanvas;
            // Reversing the visual child order puts the most recently added child first, so the
            // item drawn on top is tested first.
            List<EditViewItemBase> itemList = new List<EditViewItemBase>();
            int count = VisualTreeHelper.GetChildrenCount(canvas);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(canvas, i);
                if (child != null && (child is EditViewItemBase))
                {
                    itemList.Add(child as EditViewItemBase);
                }
            }
            itemList.Reverse();

            EditViewItemBase target = null;
            foreach (EditViewItemBase item in itemList)
            {
                // ディスクレーベルのときの写真へのドラッグを抑制。
                //CD/DVD の作成対象のディスクレーベル印刷で写真を配置する際、
                //画像の場所のドラッグ/ドロップを不可に...(#「MPrintC-885」)
                if (item is ImageEditView)
                {
                    // The loop stops at the first photo frame, so items after it in this order are
                    // never tested.
                    break;
                }
                // The box is the item's unrotated rectangle. The click is rotated into that frame
                // below instead of rotating the box.
                Point pos = item.GetTopLeftPoint();

                // シンプルな当たり判定のためのボックス
                Rect box = new Rect(pos.X, pos.Y, item.Width, item.Height);

                // 回転のため座標を得る。
                Point pos2 = item.GetCenterPoint();

                // 回転の起点となる 中央へクリック位置からの距離
                double distance = Math2D.GetDistance(point, pos2);

                // 回転角[°]
                double angle = item.RotateAngle % 360.0;

                // 点の角度を取る
                double angle2 = Math2D.R2D(Math2D.GetRadian(point, pos2)) - 90.0;

                // The polar angle of the click around the item centre is kept in the range 0 to
                // 360.
                angle2 = angle2 >= 0 ? angle2 : angle2 + 360.0;

                // 実際に見えている画像は、任意角度なので、そのとき画面に見えている
                // 座標を求める。
                Point point3 = new Point(
                    distance * Math.Cos(Math2D.D2R((angle2 + 270.0) % 360.0)) * Math.Cos(Math2D.D2R(-angle)) -
                    distance * Math.Sin(Math2D.D2R((angle2 + 270.0) % 360.0)) * Math.Sin(Math2D.D2R(-angle)) + pos2.X,
                    distance * Math.Cos(Math2D.D2R((angle2 + 270.0) % 360.0)) * Math.Sin(Math2D.D2R(-angle)) +
                    distance * Math.Sin(Math2D.D2R((angle2 + 270.0) % 360.0)) * Math.Cos(Math2D.D2R(-angle)) + pos2.Y);

                // 計算された座標がbox内なら、そのオブジェクトが選ばれたということになる。
                // テキストなら中央から TextBlockHeight 以内にない場合、そのテキストは選ばれない。
                if (box.Contains(point3))
                {
                    // A plain text wins on the box test alone. An arc text must also lie on its
                    // arc.
                    if (item is TextEditView) // テキストだったら半径が足りないと選択できない.
                    {
                        TextEditView textEditView = (TextEditView)item;
                        if (textEditView.IsArcText)
                        {
                            // なす角の計算
                            double areaAngle = 360.0 - Math.Abs((textEditView.StartAngle - textEditView.EndAngle));

                            // The span is 360 minus the angle gap, or the gap itself when
                            // inverted. For example, Start 30 and End 150 give 240, or 120 when
                            // inverted.
                            if (textEditView.IsInvert)
                            {
                                areaAngle = 360.0 - areaAngle;
                            }

                            // 領域をなす角を描く2辺から計算して取る。
                            double sideAngle1;
                            double sideAngle2;

                            if (textEditView.IsInvert == false)
                            {
                                sideAngle1 = (textEditView.StartAngle + angle) % 360.0;
                                sideAngle2 = sideAngle1 + areaAngle;
                                // Lets the span cross 0 degrees. For example, item angle 200 gives
                                // a span from 230 to 470, so a click at 10 becomes 370 and falls
                                // inside.
                                if ((sideAngle2 >= 360.0) && (angle2 < sideAngle1))
                                {
                                    angle2 = angle2 + 360.0;
                                }
                                // The radial band runs from half the width minus TextBlockHeight
                                // up to half the width, so clicks inside the ring but off the text
                                // line miss.
                                if ((sideAngle1 <= angle2) && (angle2 <= sideAngle2) &&
                                    (textEditView.Width / 2 >= distance) &&
                                    (distance >= textEditView.Width / 2 - textEditView.TextBlockHeight))
                                {
                                    target = item;
                                    break;
                                }
                            }
                            else
                            {
                                // An inverted arc measures its span from EndAngle rather than from
                                // StartAngle.
                                sideAngle1 = (textEditView.EndAngle + angle) % 360.0;
                                sideAngle2 = sideAngle1 + areaAngle;
                                if ((sideAngle2 >= 360.0) && (angle2 < sideAngle1))
                                {
                                    angle2 = angle2 + 360.0;
                                }
                                if ((sideAngle2 >= angle2) && (angle2 >= sideAngle1) &&
                                    (textEditView.Width / 2 >= distance) &&
                                    (distance >= textEditView.Width / 2 - textEditView.TextBlockHeight))
                                {
                                    target = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            target = item;
                            break;
                        }

                    }
                    else
                    {
                        target = item;
                        break;

                    }
                }
            }

            if (target != null)
            {
                // DOWNの再処理
                // ここはいまのところ「テキストだけ」の処理なので、ワラワラとDOWNを生成して
                // OutPutCanvasに直接だす。
                MouseButtonEventArgs downArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, e.Timestamp, MouseButton.Left);
                downArgs.RoutedEvent = Mouse.MouseDownEvent;
                target.RaiseEvent(downArgs);

                // ダブルクリックの時の再処理
                if (e.ClickCount == 2)
                {
                    // The double click is forwarded by hand, because the re-raised press carries
                    // no click count.
                    target.DoubleClickEditView(GetOwnerWindow());
                }

                e.Handled = true;
            }

            _logUtil.I("E");
        }

        //C2001-150 PrintSoftXDisk に追従するためのMERGE
        private void RootCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a pan: it stores the press point, captures the mouse so moves outside the
            // canvas still arrive, and caches the allowed range for the whole drag.
            _logUtil.I("S");

            UIElement el = sender as UIElement;
            if (el != null)
            {
                _logUtil.I("(el != null)");
                _isRootCanvasDrag = true;
                _rootCanvasDragBasePoint = e.GetPosition(el);
                el.CaptureMouse();

                _rootCanvasMovableRange = GetRootCanvasMovableRange();
            }

            _logUtil.I("E");
        }

        private void RootCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _logUtil.I("S");

            // Release only ends a drag that this canvas started; other releases do nothing.
            if (_isRootCanvasDrag)
            {
                _logUtil.I("_isRootCanvasDrag");
                UIElement el = sender as UIElement;
                el.ReleaseMouseCapture();
                _isRootCanvasDrag = false;
            }

            _logUtil.I("E");
        }

        private void RootCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            _logUtil.I("S");

            // Moves only while a pan is active.
            if (_isRootCanvasDrag)
            {
                _logUtil.I("_isRootCanvasDrag");

                Point p = Mouse.GetPosition(RootCanvas);
                // The pointer's offset from the press point is added to the current pan position.
                double nextPosX = _canvasRectInfo.PosX + p.X - _rootCanvasDragBasePoint.X;
                double nextPosY = _canvasRectInfo.PosY + p.Y - _rootCanvasDragBasePoint.Y;

                // The clamp uses the range cached at the press, not a freshly computed one.
                Rect rect = _rootCanvasMovableRange;

                // x は左右の場所を示している
                if (nextPosX < rect.X)
                {
                    nextPosX = rect.X;
                }
                else if ((rect.X + rect.Width) < nextPosX)
                {
                    nextPosX = rect.X + rect.Width;
                }

                // y は上下の場所を示している
                if (nextPosY < rect.Y)
                {
                    nextPosY = rect.Y;
                }
                else if ((rect.Y + rect.Height) < nextPosY)
                {
                    nextPosY = rect.Y + rect.Height;
                }

                _canvasRectInfo.PosX = nextPosX;
                _canvasRectInfo.PosY = nextPosY;

                RootCanvas.InvalidateVisual();
            }

            _logUtil.I("E");
        }

        private void TemplateDataManager_ZIndexChanged(object sender, EventArgs e)
        {
            // Copies each template item's zindex onto its view after the manager reorders items.
            // Views without a template item keep their order.
            _logUtil.I("S");

            // 再表示が必要なオブジェクトだけ、黒枠を再描画して更新する。
            foreach (object child in OutputCanvas.Children)
            {
                EditViewItemBase item = child as EditViewItemBase;
                if (item != null)
                {
                    if (item.TemplateItem != null)
                    {
                        item.ZOrderIndex = item.TemplateItem.zindex;
                    }
                }
            }

            _logUtil.I("E");
        }

        private Rect GetRootCanvasMovableRange()
        {
            _logUtil.I("S");

            // The default empty range pins PosX and PosY to 0 on each axis where the zoomed view
            // fits inside the grid.
            Rect result = new Rect(0.0, 0.0, 0.0, 0.0);

            // The grid's displayed size is what the zoomed view is compared with.
            double gridWidth = RootGrid.ActualWidth;
            double gridHeight = RootGrid.ActualHeight;

            // 拡大倍率が考慮された編集ビューの大きさ
            double outputWidth = EditViewbox.ActualWidth * _canvasRectInfo.Scale;
            double outputHeight = EditViewbox.ActualHeight * _canvasRectInfo.Scale;

            // スクロール量 = (論理座標) / _drawEditViewControl.Width;
            double ratio = _canvasRectInfo.Width / EditViewbox.ActualWidth;

            // Grid外に描くスペースを作るために余白を入れる。
            double margin = 20;
            // Adds a 20-unit margin on each side, so the edges can be panned slightly past the
            // grid.
            outputWidth += margin * 2;
            outputHeight += margin * 2;

            //  編集ビューがグリッドに対して小さい場合に移動可能距離を設定する。
            if (gridWidth < outputWidth)
            {
                // The range is centred on 0 and converted to logical units by ratio (logical width
                // over viewbox width), which is used for both axes. For example, grid 800 wide,
                // viewbox 600, Scale 2 and logical width 1200 give 1240 and ratio 2, so X = −440
                // and Width = 880.
                result.X = (outputWidth - gridWidth) / 2.0 * ratio * -1.0;   // 左右の場所
                result.Width = (outputWidth - gridWidth) * ratio;
            }
            if (gridHeight < outputHeight)
            {
                result.Y = (outputHeight - gridHeight) / 2.0 * ratio * -1.0;   // 上下の場所
                result.Height = (outputHeight - gridHeight) * ratio;
            }

            _logUtil.I("S");

            return result;
        }

        public EditViewItemBase GetEditViewItem(string ItemId)
        {
            _logUtil.I("S");

            // A linear search for the child whose ItemId matches. Returns null if none does, and
            // undo handlers then fall into their error branch.
            foreach (object child in OutputCanvas.Children)
            {
                EditViewItemBase item = child as EditViewItemBase;
                if (item != null)
                {
                    if (item.ItemId != null && item.ItemId.Equals(ItemId))
                    {
                        _logUtil.I("【 return 】");
                        return item;
                    }
                }
            }

            _logUtil.I("E");

            return null;
        }

        /// <summary>
        /// Carries the ItemId that locates the view, together with the stored template state for
        /// add, remove, change and Apf undos.
        /// </summary>
        internal class UndoCommonDelegateCommandArgs
        {
            public string ItemId;
            public TemplateItemBase TemplateItem;

            public UndoCommonDelegateCommandArgs(string itemId, TemplateItemBase tmpl)
            {
                ItemId = itemId;
                TemplateItem = tmpl;
            }
        }

        /// <summary>
        /// Holds the photo before and after an image replacement; the undo handler uses only Before
        /// and the view's current photo.
        /// </summary>
        internal class UndoReplaceImageDelegateCommandArgs
        {
            public string ItemId;
            public TemplateItemBase Before;
            public TemplateItemBase After;

            public UndoReplaceImageDelegateCommandArgs(string itemId, TemplateItemBase before, TemplateItemBase after)
            {
                ItemId = itemId;
                Before = before;
                After = after;
            }
        }

        /// <summary>
        /// ドラッグ操作のアンドゥ情報。
        /// （描画イベントが行われていないのでエディットビュー情報の値はボツ）
        /// </summary>
        internal class UndoDragDelegateCommandArgs
        {
            public string ItemId;
            public TemplateItemBase TemplateItem;

            public UndoDragDelegateCommandArgs(string itemId, TemplateItemBase tmpl)
            {
                ItemId = itemId;
                TemplateItem = tmpl;
            }
        }

        /// <summary>
        /// ドラッグ操作のアンドゥ情報。
        /// （描画イベントが行われていないのでエディットビュー情報の値はボツ）
        /// </summary>
        internal class UndoDragReplaceImageDelegateCommandArgs
        {
            public string ItemId;
            public TemplateItemBase Before;
            public TemplateItemBase After;

            public UndoDragReplaceImageDelegateCommandArgs(string itemId, TemplateItemBase before, TemplateItemBase after)
            {
                ItemId = itemId;
                Before = before;
                After = after;
            }
        }

        /// <summary>
        /// The commands are created in the constructor. Each handler throws ArgumentNullException
        /// when its argument is null.
        /// </summary>
        internal DelegateCommand<UndoCommonDelegateCommandArgs> UndoAddDelegateCommand;
        internal DelegateCommand<UndoCommonDelegateCommandArgs> UndoRemoveDelegateCommand;
        internal DelegateCommand<UndoCommonDelegateCommandArgs> UndoChangeDelegateCommand;
        internal DelegateCommand<UndoReplaceImageDelegateCommandArgs> UndoReplaceImageDelegateCommand;
        internal DelegateCommand<UndoCommonDelegateCommandArgs> UndoApfDelegateCommand;

        /// <summary>
        /// The drag variants cover only photo frames and ignore or reject other view types.
        /// </summary>
        internal DelegateCommand<UndoDragDelegateCommandArgs> UndoDragAddDelegateCommand;
        internal DelegateCommand<UndoDragDelegateCommandArgs> UndoDragRemoveDelegateCommand;
        internal DelegateCommand<UndoDragReplaceImageDelegateCommandArgs> UndoDragReplaceImageDelegateCommand;

        /// <summary>
        /// Binds each undo command to its handler. This must run before any undo entry can run.
        /// </summary>
        private void CreateUndoDelegateCommand()
        {
            UndoAddDelegateCommand = new DelegateCommand<UndoCommonDelegateCommandArgs>(OnUndoAddEventViewItem);
            UndoRemoveDelegateCommand = new DelegateCommand<UndoCommonDelegateCommandArgs>(OnUndoRemoveEditViewItem);
            UndoChangeDelegateCommand = new DelegateCommand<UndoCommonDelegateCommandArgs>(OnUndoChangeEventViewItem);
            UndoReplaceImageDelegateCommand = new DelegateCommand<UndoReplaceImageDelegateCommandArgs>(OnUndoReplaceImageEventViewItem);
            UndoApfDelegateCommand = new DelegateCommand<UndoCommonDelegateCommandArgs>(OnUndoApfEventViewItem);

            UndoDragAddDelegateCommand = new DelegateCommand<UndoDragDelegateCommandArgs>(OnUndoDragAddEventViewItem);
            UndoDragRemoveDelegateCommand = new DelegateCommand<UndoDragDelegateCommandArgs>(OnUndoDragRemoveEditViewItem);
            UndoDragReplaceImageDelegateCommand = new DelegateCommand<UndoDragReplaceImageDelegateCommandArgs>(OnUndoDragReplaceImageEventViewItem);
        }

        /// <summary>
        /// 編集結果の追加に対するアンドゥ。
        /// </summary>
        private void OnUndoAddEventViewItem(UndoCommonDelegateCommandArgs args)
        {
            // Reverses an add. A framed photo's image and template entry are deleted while the
            // frame view stays. A free photo or clipart also loses its resource file and leaves
            // the canvas, and a text is deleted from the template and the canvas.
            _logUtil.I("S");

            if (args == null)
            {
                throw new ArgumentNullException();
            }

            EditViewItemBase item = GetEditViewItem(args.ItemId);
            // A missing ItemId gives null, which matches no branch and throws ArgumentException.
            if (item is ImageEditView)
            {
                TemplatePhoto photoItem = item.TemplateItem as TemplatePhoto;

                _templateDataManager.RemoveResouceFile(photoItem.CachePath);
                _templateDataManager.DeletePhoto(photoItem);

                // XXX - OnUndoでは息子の破棄アンドゥが行われる
                (item as ImageEditView).DeleteTemplateWithoutUndo();
                item.RemoveItem();
            }
            else if (item is PhotoEditView)
            {
                // The cached file and the template entry are removed before the view leaves the
                // canvas.
                TemplatePhoto photoItem = item.TemplateItem as TemplatePhoto;

                _templateDataManager.RemoveResouceFile(photoItem.CachePath);
                _templateDataManager.DeletePhoto(photoItem);
                OutputCanvas.Children.Remove(item);
            }
            else if (item is ClipartEditView)
            {
                TemplateClipart clipartItem = item.TemplateItem as TemplateClipart;

                _templateDataManager.RemoveResouceFile(clipartItem.clipartName);
                _templateDataManager.DeleteClipart(clipartItem);
                OutputCanvas.Children.Remove(item);
            }
            else if (item is TextEditView)
            {
                TemplateMessage messageItem = item.TemplateItem as TemplateMessage;

                // Texts have no resource file, so only the template entry and the view are
                // removed.
                _templateDataManager.DeleteMessage(messageItem);
                OutputCanvas.Children.Remove(item);
            }
            else
            {
                _logUtil.I("throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 編集結果のデリートに対するアンドゥ。
        /// </summary>
        private void OnUndoRemoveEditViewItem(UndoCommonDelegateCommandArgs args)
        {
            // Reverses a delete by restoring the resource file and re-creating the view. A photo
            // with frameIndex above 0 goes back into its existing frame view. Free photos,
            // cliparts and texts are rebuilt with their old ItemId and stacking position.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentNullException()");
                throw new ArgumentNullException();
            }

            TemplateItemBase tmpl = args.TemplateItem;
            if (tmpl is TemplatePhoto)
            {
                TemplatePhoto photoItem = tmpl as TemplatePhoto;

                // The resource file must be restored before the view loads it from the cache path.
                _templateDataManager.RestoreResourceFileForUndo(photoItem.CachePath);
                _logUtil.I("photo.CachePath　= " + photoItem.CachePath);

                // XXX - 任意枠に撮っても前面に出て来ちゃ駄目。
                if (photoItem.frameIndex > 0)
                {
                    ImageEditView imageEditView = GetEditViewItem(args.ItemId) as ImageEditView;
                    _templateDataManager.AddPhoto(photoItem, imageEditView.TemplateImage);
                    imageEditView.SetPhotoWithoutUndo(photoItem);
                    _logUtil.I("(photo.image_index > 0) args.ItemId　= " + args.ItemId);
                }
                else
                {
                    // The old zindex is read before re-adding, so MoveZOrder can put the item back
                    // in its original stacking position afterwards.
                    int currentZIndex = photoItem.zindex;

                    PhotoEditView editItem = AddEditViewItem(OutputCanvas, photoItem, (object)PhotoEditView.TemplateType.Load) as PhotoEditView;
                    if (editItem != null)
                    {
                        _templateDataManager.AddPhoto(photoItem);

                        // Restoring the old ItemId lets later undo entries that refer to this item
                        // find it again.
                        editItem.ItemId = args.ItemId;

                        _templateDataManager.MoveZOrder(photoItem, currentZIndex);

                        // 回転はz_indexではないので考慮が必要
                        editItem.SetDependencyProperty();

                        _logUtil.I("else args.ItemId　= " + args.ItemId);
                    }
                }
            }
            else if (tmpl is TemplateClipart)
            {
                TemplateClipart clipartItem = tmpl as TemplateClipart;

                // Clipart undo follows the same restore order as a free photo: file, view,
                // template, ItemId, z-order.
                _templateDataManager.RestoreResourceFileForUndo(clipartItem.clipartName);

                int currentZIndex = clipartItem.zindex;

                ClipartEditView editItem = AddEditViewItem(OutputCanvas, clipartItem, (object)ClipartEditView.TemplateType.Load) as ClipartEditView;
                if (editItem != null)
                {
                    _templateDataManager.AddClipart(clipartItem);

                    editItem.ItemId = args.ItemId;

                    _templateDataManager.MoveZOrder(clipartItem, currentZIndex);

                    // 回転はz_indexではないので考慮が必要
                    editItem.SetDependencyProperty();

                    _logUtil.I(" else if (tmpl is TemplateClipart) args.ItemId　= " + args.ItemId);
                }
            }
            else if (tmpl is TemplateMessage)
            {
                TemplateMessage messageItem = tmpl as TemplateMessage;

                // Texts have no resource file to restore, so the z-order capture is the first
                // step.
                int currentZIndex = messageItem.zindex;

                TextEditView editItem = AddEditViewItem(OutputCanvas, messageItem, (object)TextEditView.TemplateType.Load) as TextEditView;
                if (editItem != null)
                {
                    _templateDataManager.AddMessage(messageItem);

                    editItem.ItemId = args.ItemId;

                    _templateDataManager.MoveZOrder(messageItem, currentZIndex);

                    // 回転はz_indexではないので考慮が必要
                    editItem.SetDependencyProperty();
                }
            }
            else
            {
                _logUtil.I("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// 編集結果の変更に対するアンドゥ。
        /// </summary>
        private void OnUndoChangeEventViewItem(UndoCommonDelegateCommandArgs args)
        {
            // Reapplies a stored visual state to the view with that ItemId without recording a new
            // undo entry. A sender change is also saved to user settings and sent to the project.
            // The view is then reported as selected.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            EditViewItemBase item = GetEditViewItem(args.ItemId);

            // 写真
            if (item is ImageEditView)
            {
                ImageEditView photoItem = item as ImageEditView;
                TemplatePhoto tmpl = args.TemplateItem as TemplatePhoto;
                photoItem.SetVisualPropetryWithoutUndo(tmpl);
            }
            // アドオン写真
            else if (item is PhotoEditView)
            {
                PhotoEditView photoItem = item as PhotoEditView;
                TemplatePhoto tmpl = args.TemplateItem as TemplatePhoto;
                photoItem.SetVisualPropetryWithoutUndo(tmpl);
            }
            // イラスト
            else if (item is ClipartEditView)
            {
                ClipartEditView clipartItem = item as ClipartEditView;
                TemplateClipart tmpl = args.TemplateItem as TemplateClipart;
                clipartItem.SetVisualPropetryWithoutUndo(tmpl);
            }
            // テキスト
            else if (item is TextEditView)
            {
                TextEditView textItem = item as TextEditView;
                TemplateMessage tmpl = args.TemplateItem as TemplateMessage;
                textItem.SetVisualPropetryWithoutUndo(tmpl);
            }
            // 送り主情報
            else if (item is SenderEditView)
            {
                SenderEditView senderItem = item as SenderEditView;
                TemplateSender tmpl = args.TemplateItem as TemplateSender;
                senderItem.SetVisualPropetryWithoutUndo(tmpl);

                //送り主情報をユーザーデフォルトの値に保存しておく(次回起動時に使用される)
                try
                {
                    // The sender info is saved as JSON into the user settings, and any failure is
                    // swallowed, so the undo still completes.
                    string jsonText = JsonConvert.SerializeObject(tmpl.senderInfo);
                    Properties.Settings.Default.SenderInfo = jsonText;
                    Properties.Settings.Default.Save();
                }
                catch { }

                ProjectManager.GetInstance().UpdateTemplateSenderData(tmpl);

            }
            // DateTime情報
            else if (item is DateTimeEditView)
            {
                DateTimeEditView dateTimeEditView = item as DateTimeEditView;
                TemplateImageDateTime tmpl = args.TemplateItem as TemplateImageDateTime;
                dateTimeEditView.SetVisualPropetryWithoutUndo(tmpl);
            }
            else
            {
                _logUtil.I("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            // This clears other selections and notifies listeners, but it does not set IsSelected
            // on the item itself.
            EditView_Selected(item, null);

            _logUtil.I("E");
        }

        private void OnUndoReplaceImageEventViewItem(UndoReplaceImageDelegateCommandArgs args)
        {
            // Reverses an image replacement in a frame: the current photo and its file are
            // removed, then the earlier photo's file is restored and put back into the same frame.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            EditViewItemBase item = GetEditViewItem(args.ItemId);

            // 写真
            if (item is ImageEditView)
            {
                ImageEditView photoItem = item as ImageEditView;
                TemplatePhoto before = args.Before as TemplatePhoto;
                TemplatePhoto after = photoItem.TemplateItem as TemplatePhoto;

                // The current photo is removed before the earlier one is added, so the frame's
                // template slot is free for it.
                _templateDataManager.RemoveResouceFile(after.CachePath);
                _templateDataManager.DeletePhoto(after);

                _templateDataManager.RestoreResourceFileForUndo(before.CachePath);
                _templateDataManager.AddPhoto(before, photoItem.TemplateImage);

                photoItem.SetPhotoWithoutUndo(before);
            }
            else
            {
                _logUtil.I("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// Apfボタンここから
        /// </summary>
        private void OnUndoApfEventViewItem(UndoCommonDelegateCommandArgs args)
        {
            // Reapplies stored Apf settings to a framed photo. An ItemId that is not an
            // ImageEditView is ignored without an error.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            // TemplatePhoto写真
            EditViewItemBase item = GetEditViewItem(args.ItemId);
            if (item is ImageEditView)
            {
                ImageEditView imageEditView = item as ImageEditView;
                TemplatePhoto tmpl = args.TemplateItem as TemplatePhoto;
                imageEditView.SetApfWithoutUndo(tmpl);
            }
            _logUtil.I("E");
        }

        /// <summary>
        /// ドラッグ操作の追加に対するアンドゥ。
        /// </summary>
        private void OnUndoDragAddEventViewItem(UndoDragDelegateCommandArgs args)
        {
            // The drag version of undoing an add handles only framed photos; other views are left
            // as they are.
            _logUtil.I("S");

            if (args == null)
            {
                throw new ArgumentNullException();
            }

            EditViewItemBase item = GetEditViewItem(args.ItemId);
            if (item is ImageEditView)
            {
                TemplatePhoto photoItem = item.TemplateItem as TemplatePhoto;

                _templateDataManager.RemoveResouceFile(photoItem.CachePath);
                _templateDataManager.DeletePhoto(photoItem);

                // XXX - OnUndoでは息子の破棄アンドゥが行われる
                (item as ImageEditView).DeleteTemplateWithoutUndo();
                item.RemoveItem();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// ドラッグ操作のデリートに対するアンドゥ。
        /// </summary>
        private void OnUndoDragRemoveEditViewItem(UndoDragDelegateCommandArgs args)
        {
            // The drag version of undoing a delete restores the file for any photo but re-inserts
            // only framed photos. A photo with frameIndex of 0 or less gets its file back and
            // nothing else; non-photos throw.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentNullException()");
                throw new ArgumentNullException();
            }

            TemplateItemBase tmpl = args.TemplateItem;
            if (tmpl is TemplatePhoto)
            {
                TemplatePhoto photoItem = tmpl as TemplatePhoto;

                _templateDataManager.RestoreResourceFileForUndo(photoItem.CachePath);
                _logUtil.I("photo.CachePath　= " + photoItem.CachePath);

                // XXX - 任意枠に撮っても前面に出て来ちゃ駄目。
                if (photoItem.frameIndex > 0)
                {
                    // The frame view must still exist under this ItemId, since the photo is
                    // written straight into it.
                    ImageEditView imageEditView = GetEditViewItem(args.ItemId) as ImageEditView;
                    _templateDataManager.AddPhoto(photoItem, imageEditView.TemplateImage);
                    imageEditView.SetPhotoWithoutUndo(photoItem);
                    _logUtil.I("(photo.image_index > 0) args.ItemId　= " + args.ItemId);
                }
            }
            else
            {
                _logUtil.I("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.I("E");
        }

        /// <summary>
        /// ドラッグ操作の変更に対するアンドゥ。
        /// </summary>
        private void OnUndoDragReplaceImageEventViewItem(UndoDragReplaceImageDelegateCommandArgs args)
        {
            // Works like OnUndoReplaceImageEventViewItem for drag-driven replacements: the current
            // photo is removed, then the earlier photo is restored into the same frame.
            _logUtil.I("S");

            if (args == null)
            {
                _logUtil.I("(args == null) throw new System.ArgumentException()");
                throw new ArgumentNullException();
            }

            EditViewItemBase item = GetEditViewItem(args.ItemId);

            // 写真
            if (item is ImageEditView)
            {
                ImageEditView photoItem = item as ImageEditView;
                TemplatePhoto before = args.Before as TemplatePhoto;
                TemplatePhoto after = photoItem.TemplateItem as TemplatePhoto;

                _templateDataManager.RemoveResouceFile(after.CachePath);
                _templateDataManager.DeletePhoto(after);

                _templateDataManager.RestoreResourceFileForUndo(before.CachePath);
                _templateDataManager.AddPhoto(before, photoItem.TemplateImage);

                photoItem.SetPhotoWithoutUndo(before);
            }
            else
            {
                _logUtil.I("else throw new System.ArgumentException()");
                throw new ArgumentException();
            }

            _logUtil.I("E");
        }

        private void OnUndoSenderInfoChanged(object sender, SenderEditView.SenderInfoChangedEventArgs e)
        {
            // Saves the sender info to user settings whenever a SenderEditView reports a change,
            // and then updates the project's sender data.
            _logUtil.I("S");

            //送り主情報をユーザーデフォルトの値に保存しておく(次回起動時に使用される)
            try
            {
                // A failure to serialise or save is logged, and the project update below still
                // runs.
                string jsonText = JsonConvert.SerializeObject(e.TemplateSender.senderInfo);
                Properties.Settings.Default.SenderInfo = jsonText;
                Properties.Settings.Default.Save();
            }
            catch (Exception exception)
            {
                _logUtil.I(exception.ToString());
            }

            ProjectManager.GetInstance().UpdateTemplateSenderData(e.TemplateSender);

            _logUtil.I("E");
        }

    }
}
