/*
 * Places a stamp image from a resource file on the template editing canvas as an item that can be
 * scaled, rotated and reordered, and keeps two copies of its data: _templateClipart, the working
 * copy the view edits, and TemplateItem, the object handed to TemplateDataManager for Z order and
 * deletion. The static factories choose the path: a new stamp picked in the file dialog, an
 * existing item loaded, or a pasted copy read back from the copy-paste cache that
 * GetCopyTemplateItem fills. Each edit updates the working copy first, then pushes an undo
 * snapshot of TemplateItem, then copies the working copy over TemplateItem.
 */
using EPPlus.Data;
using EPPlus.Dialog;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Properties;

namespace EPPlus.UI
{
    /// <summary>
    /// Only the static CreateEditView methods check IsEmpty and return null on failure; a
    /// constructor called directly can leave a view whose ImageDockPanel is empty.
    /// </summary>
    internal class ClipartEditView : EditViewItemBase
    {
        /// <summary>
        /// Picks the item-based path: Load rebuilds the view from existing data with no undo entry,
        /// while Copy registers the pasted file and records an add; Copy takes the value 2.
        /// </summary>
        public enum TemplateType { Load = 1, Copy };

        // 印影スケールの最小値
        public float STAMP_SCALE_MIN
        {
            // Lower scale bound relative to the natural image size; a 200-pixel-wide image cannot
            // shrink below 40 pixels (see MinItemSize).
            get { return 0.2f; }
        }

        // 印影スケールの最大値
        public float STAMP_SCALE_MAX
        {
            // Upper scale bound; the same 200-pixel image stops at 400 pixels.
            get { return 2.0f; }
        }

        /// <summary>
        /// Exposes the working copy, not TemplateItem; assigning it swaps the working data without
        /// redrawing the view.
        /// </summary>
        public TemplateClipart TemplateClipart
        {
            get { return _templateClipart; }
            set { _templateClipart = value; }
        }
        /// <summary>
        /// Working copy edited by the view; it reaches TemplateItem only through CopyTo after an
        /// undo snapshot.
        /// </summary>
        private TemplateClipart _templateClipart;

        /// <summary>
        /// 新規作成
        /// </summary>
        public static ClipartEditView CreateEditView(TemplateDataManager templateDataManager, Canvas parentCanvas)
        {
            // The dialog is owned by the window that contains the canvas, found by walking up the
            // visual tree.
            Window parentWindow = EPPlus.Util.VisualUtil.FindVisualParent<Window>(parentCanvas);
            StampDialog stampDialog = new StampDialog();
            stampDialog.Owner = parentWindow;
            bool? dialogResult = stampDialog.ShowDialog();

            // A cancelled or closed dialog (false or null) falls through to return null with
            // nothing added.
            if (dialogResult == true)
            {
                string filepath = stampDialog.SelectedFile.StampFilePath;
                // The file is registered with the data manager first; the returned value, not the
                // dialog's path, is what the image is loaded from and what clipartName is taken
                // from.
                string file = templateDataManager.AddResourceFile(filepath, false);

                // 印影作成
                ClipartEditView editView = new ClipartEditView(templateDataManager, parentCanvas, file);

                // 元ファイルが読み込めなかった場合
                if (editView.IsEmpty)
                {
                    // An unloadable file gets an alert, then falls through to return null.
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14);
                }

                // 作成できなかった場合
                if (!editView.IsEmpty)
                {
                    return editView;
                }
            }

            return null;
        }

        /// <summary>
        /// 読込／複製
        /// </summary>
        public static ClipartEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem,
                                              Canvas parentCanvas, TemplateType templateType)
        {
            // Load works silently: there is no alert on failure and no undo entry either way.
            if (templateType == TemplateType.Load)
            {
                // 印影作成
                ClipartEditView editView = new ClipartEditView(templateDataManager, templateItem, parentCanvas, templateType);

                // 作成できなかった場合
                if (!editView.IsEmpty)
                {
                    return editView;
                }
            }
            else if (templateType == TemplateType.Copy)
            {
                var orgStamp = templateItem as TemplateClipart;
                // Reads the file that GetCopyTemplateItem wrote into the copy-paste cache under
                // the same clipartName.
                string cacheFile = Path.Combine( CopyPasteCachePath, orgStamp.clipartName );

                string file = templateDataManager.AddResourceFile(cacheFile, false);

                // Changes the passed-in item in place, so the constructor below uses the name the
                // file was registered under rather than the cached name.
                orgStamp.clipartName = Path.GetFileName(file);

                // 印影作成
                ClipartEditView editView = new ClipartEditView(templateDataManager, orgStamp, parentCanvas, templateType);

                // 元ファイルが読み込めなかった場合
                if (editView.IsEmpty)
                {
                    MessageBoxUtil.ShowAlert(EPPlus.Properties.Resources.IDS_A14);
                }

                // 作成できなかった場合
                if (!editView.IsEmpty)
                {
                    return editView;
                }
            }
            return null;
        }

        /// <summary>
        /// 新規作成
        /// </summary>
        public ClipartEditView(TemplateDataManager templateDataManager, Canvas parentCanvas, string file)
            : base(templateDataManager, parentCanvas)
        {
            InitializeComponent();

            // Placeholder; CreateImage(file) replaces it once the bitmap loads, so it survives
            // only when loading fails.
            _templateClipart = new TemplateClipart();

            // 新規作成したときのEditViewを作成
            InitializeEditView(CreateImage(file));

            #region 共通データ
            // TemplateItem gets its own copy, so edits to the working copy reach it only through
            // CopyTo.
            this.TemplateItem = new TemplateClipart(_templateClipart);
            #endregion

            // 編集操作の履歴を登録
            RegisterUndoAdd();
        }

        /// <summary>
        /// 読込／複製
        /// </summary>
        public ClipartEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem,
                              Canvas parentCanvas, TemplateType templateType)
            : base(templateDataManager, templateItem, parentCanvas)
        {
            InitializeComponent();

            // Copying keeps the working data separate from the item passed in.
            _templateClipart = new TemplateClipart(templateItem as TemplateClipart);

            // 読込／複製したときのEditViewを作成
            InitializeEditView(CreateImage());

            // 編集操作の履歴を登録(複製時のみ)
            if (templateType == TemplateType.Copy && !IsEmpty)
            {
                // Only a successful copy records an add; a loaded item gets no undo entry, and a
                // failed copy has nothing to undo.
                RegisterUndoAdd();
            }
        }

        /// <summary>
        /// Sizes and positions the view from the working copy; a null image leaves ImageDockPanel
        /// empty and skips every other setting.
        /// </summary>
        private void InitializeEditView(Image image)
        {
            ImageDockPanel.Children.Clear();
            if (image == null)
                return;

            // スケール済みのクリップアートの幅と高さ
            double stampWidth = (double)_templateClipart.Width * _templateClipart.scale;
            // Displayed size is the natural size times the scale: Width 200, Height 100 and scale
            // 1.5 give 300 by 150, centred on CenterX, CenterY.
            double stampHeight = (double)_templateClipart.Height * _templateClipart.scale;

            // 指定centerでセットする
            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, stampWidth, stampHeight);

            // ビットマップの配置
            ImageDockPanel.Children.Add(image);

            // スケールに関する設定
            MinItemSize = new Size(_templateClipart.Width * STAMP_SCALE_MIN, _templateClipart.Height * STAMP_SCALE_MIN);
            // Limits follow the natural size, not the current one: a 200×100 image gets a 40×20
            // minimum and a 400×200 maximum.
            MaxItemSize = new Size(_templateClipart.Width * STAMP_SCALE_MAX, _templateClipart.Height * STAMP_SCALE_MAX);
            ScaleMin = STAMP_SCALE_MIN;
            ScaleMax = STAMP_SCALE_MAX;

            // 回転角度
            RotateAngle = _templateClipart.angle;

            // Z順
            ZOrderIndex = _templateClipart.zindex;

            // アイテムIDの保持
            ItemId = _templateClipart.itemId;

            #region タグでのプロパティ設定
            // Runs last because the scale buttons are enabled from the scale set above.
            this.SetDependencyProperty();
            #endregion
        }

        /// <summary>
        /// 編集可否属性の再設定
        /// </summary>
        public void SetDependencyProperty()
        {
            // The scale is rounded to one decimal, with halves going away from zero, before it is
            // compared with the limits: 0.24 becomes 0.2 and disables scale-down, 0.25 becomes 0.3
            // and leaves it on, and 1.96 becomes 2.0 and disables scale-up.
            bool isMinimum = (float)Math.Round(_templateClipart.scale, 1, MidpointRounding.AwayFromZero) == STAMP_SCALE_MIN;
            bool isMaximum = (float)Math.Round(_templateClipart.scale, 1, MidpointRounding.AwayFromZero) == STAMP_SCALE_MAX;
            this.IsSelectable = true;
            this.IsRemovable = true;
            this.CanMove = false;
            this.CanChangeMovableState = true;
            this.CanScaleUp = !isMaximum;
            this.CanScaleDown = !isMinimum;
            this.CanRotate = true;
            // Z-order availability is asked of the data manager for TemplateItem, not for the
            // working copy.
            this.CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            this.CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
        }

        /// <summary>
        /// 新規作成時の印影作成
        /// </summary>
        private Image CreateImage(string file)
        {
            // Any failure while loading returns null, which keeps the placeholder data and leaves
            // the view empty.
            try
            {
                // Loaded at natural size; the image's own Width and Height then become the stamp's
                // stored size.
                var image = EditViewItemBase.CreateBitmapImage(file, this, Stretch.UniformToFill);

                // The working copy is replaced only after the bitmap has loaded.
                _templateClipart = new TemplateClipart();

                _templateClipart.type = TemplateClipart.Kind.stamp;
                _templateClipart.clipartName = Path.GetFileName(file);
                _templateClipart.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2.0);
                // New stamps are centred horizontally, a quarter of the way down the output
                // canvas: on an 800×600 canvas that is (400, 150) before conversion to
                // centre-based coordinates.
                _templateClipart.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 4.0);
                _templateClipart.Width = (int)image.Width;
                // Sizes are truncated to whole pixels, so 120.7 becomes 120.
                _templateClipart.Height = (int)image.Height;
                _templateClipart.angle = 0.0f;
                _templateClipart.scale = 1.0f;
                // New stamps start at natural size, scale 1.
                _templateClipart.maxScale = 1.0f;

                return image;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 読込／複製の印影作成
        /// </summary>
        private Image CreateImage()
        {
            TemplateClipart stamp = _templateClipart;
            // The file is looked up by its stored name in the template data directory.
            string srcPath = Path.Combine(TemplateDataManager.TemplateDataDirPath, stamp.clipartName);

            try
            {
                var image = EditViewItemBase.CreateBitmapImage(srcPath, this, Stretch.Uniform);
                // Unlike a new stamp, the image is sized explicitly: Width 120 at scale 0.5 gives
                // 60.
                image.Width = stamp.Width * stamp.scale;
                image.Height = stamp.Height * stamp.scale;

                return image;
            }
            catch
            {
                // A missing or unreadable file yields null and an empty view, which the Copy
                // factory reports with an alert.
                return null;
            }
        }

        /// <summary>
        /// 編集画面からの削除操作
        /// </summary>
        public override void DeleteTemplate()
        {
            // 操作対象データの取り出し
            TemplateClipart stamp = TemplateItem as TemplateClipart;
            // Falls back to the working copy when TemplateItem is not a TemplateClipart; nothing
            // is deleted if the chosen data has no clipartName.
            if (stamp == null)
                stamp = _templateClipart;

            // 削除
            if (stamp != null && stamp.clipartName != null)
            {
                // 編集操作の履歴を登録
                RegisterUndoRemove(stamp);

                // UndoManagerに引数として渡したTemplateDataをTemplateDataManagerから削除
                TemplateDataManager.DeleteClipart(stamp);
            }
        }

        /// <summary>
        /// テンプレートデータの更新
        /// </summary>
        protected override void UpdateTemplate()
        {
            // Position is updated first, so the copy step below carries the new centre.
            UpdateTemplateDataCenter();

            // 編集前のTemplateDataを退避し、Undo履歴登録後に、編集前の印影のサイズ/位置情報を作業データにコピー
            RegisterUndoChange(TemplateItem as TemplateClipart);
            // Must follow RegisterUndoChange: the snapshot is taken of TemplateItem before this
            // line overwrites it, and swapping the two would store the new state as the undo
            // point.
            _templateClipart.CopyTo(TemplateItem as TemplateClipart);
        }

        // テンプレートデータの中心座標を設定
        protected override void UpdateTemplateDataCenter()
        {
            Point centerPoint = GetCenterPointInCenterCordinate();
            _templateClipart.CenterX = (float)centerPoint.X;
            _templateClipart.CenterY = (float)centerPoint.Y;
        }

        /// <exclude />
        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            // Expects the image to be the first child of ImageDockPanel, as InitializeEditView
            // places it.
            var image = ImageDockPanel.Children[0] as Image;
            // The scale comes from the displayed image width: 150 over a natural 200 gives 0.75.
            _templateClipart.scale = (float)(image.Width / _templateClipart.Width);

            // 編集前のTemplateDataを退避し、Undo履歴登録後に、編集前の印影のサイズ/位置情報を作業データにコピー
            RegisterUndoChange(TemplateItem as TemplateClipart);
            // Same order as UpdateTemplate: snapshot of the old TemplateItem first, then
            // overwrite.
            _templateClipart.CopyTo(TemplateItem as TemplateClipart);

            // テンプレートデータのスケールにより各ボタンの操作可不可設定を変更
            SetCanScale(type, _templateClipart.scale, STAMP_SCALE_MIN, STAMP_SCALE_MAX);
        }

        /// <exclude />
        protected override void UpdateTemplateDataAngle()
        {
            // The angle is taken from the view's current rotation.
            _templateClipart.angle = (float)this.RotateAngle;

            // 編集前のTemplateDataを退避し、Undo履歴登録後に、編集前の印影のサイズ/位置情報を作業データにコピー
            RegisterUndoChange(TemplateItem as TemplateClipart);
            _templateClipart.CopyTo(TemplateItem as TemplateClipart);
        }

        /// <exclude />
        public override TemplateItemBase GetCopyTemplateItem()
        {
            // 作業データからコピー
            TemplateClipart copyStamp = new TemplateClipart(_templateClipart);

            // The source is the stamp's file in the template data directory.
            string srcPath = Path.Combine( TemplateDataManager.TemplateDataDirPath, copyStamp.clipartName );

            string cacheCopyStamp = CopyPasteCachePath;
            // フォルダが無ければ フォルダを作成
            Directory.CreateDirectory(CopyPasteCachePath);
            cacheCopyStamp = Path.Combine(cacheCopyStamp, copyStamp.clipartName);
            // Overwrite is false, so if the cache already holds a file with this name, File.Copy
            // throws an IOException and no item is returned.
            System.IO.File.Copy( srcPath, cacheCopyStamp, false );
            
            // 得た座標をセット
            copyStamp.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2.0);
            // The copy goes to the same default spot a new stamp gets, at width/2 and height/4 of
            // the output canvas; size, scale and angle stay as copied.
            copyStamp.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 4.0);
            return copyStamp;
        }

        /// <exclude />
        public override void SetVisualPropetryWithoutUndo(TemplateItemBase templateItem)
        {
            if (templateItem == null)
                return;

            TemplateClipart stampData = templateItem as TemplateClipart;
            TemplateClipart stampDataWork = _templateClipart;

            // Only position, scale, angle and Z order are taken over; the name and natural size
            // stay this view's own.
            stampDataWork.CenterX = stampData.CenterX;
            stampDataWork.CenterY = stampData.CenterY;
            stampDataWork.scale = stampData.scale;
            stampDataWork.angle = stampData.angle;
            stampDataWork.zindex = stampData.zindex;

            // テンプレートデータから編集画面を描画
            this.Width = stampDataWork.Width * stampDataWork.scale;
            // The view size is the natural size times the incoming scale, and the view is then
            // recentred.
            this.Height = stampDataWork.Height * stampDataWork.scale;
            EditViewItemBase.SetPositionByCenter(this, stampDataWork.CenterX, stampDataWork.CenterY, this.Width, this.Height);
            RotateAngle = stampDataWork.angle;
            // Z order moves through the data manager, and the working copy takes back whatever
            // index TemplateItem ends up with.
            if (ZOrderIndex != stampDataWork.zindex)
            {
                TemplateDataManager.MoveZOrder(TemplateItem, stampDataWork.zindex);
                stampDataWork.zindex = TemplateItem.zindex;
            }

            // The scale is recomputed from the width the view now has, then the scale buttons are
            // updated for both directions.
            stampDataWork.scale = (float)(this.Width / _templateClipart.Width);
            SetCanScale(ScaleCheckTypes.UpDown, stampDataWork.scale, STAMP_SCALE_MIN, STAMP_SCALE_MAX);

            // Writes straight into TemplateItem with no undo snapshot, unlike the Update methods.
            stampDataWork.CopyTo(TemplateItem as TemplateClipart);

            this.InvalidateVisual();
        }

        /// <exclude />
        protected override void UpdateWorkTemplateZIndex()
        {
            // Pulls the index back after the data manager changed TemplateItem, keeping the
            // working copy in step.
            _templateClipart.zindex = TemplateItem.zindex;
        }

        /// <exclude />
        public override void MoveToLower()
        {
            if (!CanZIndexDown)
                return;

            // The snapshot is taken before the move, so undo gets the old index.
            TemplateClipart memento = new TemplateClipart(TemplateItem as TemplateClipart);

            if (memento == null) return;

            // Z順変更
            TemplateDataManager.MoveToLower(TemplateItem);
            // An undo entry is pushed only when the index actually changed.
            if (memento.zindex != TemplateItem.zindex)
            {
                // Undo履歴登録
                RegisterUndoChange(memento);
            }
        }

        /// <exclude />
        public override void MoveToUpper()
        {
            if (!CanZIndexUp)
                return;

            // Snapshot before the move, as in MoveToLower.
            TemplateClipart memento = new TemplateClipart(TemplateItem as TemplateClipart);

            if (memento == null) return;

            // Z順変更
            TemplateDataManager.MoveToUpper(TemplateItem);

            if (memento.zindex != TemplateItem.zindex)
            {
                // Undo履歴登録
                RegisterUndoChange(memento);
            }
        }

        /// <exclude />
        public override void ScaleDownEditViewItem()
        {
            float width = _templateClipart.Width;
            // The new size is the natural width times the factor from GetDownScale: Width 200 with
            // a factor of 0.9 gives 180.
            float downScale = GetDownScale(width);

            this.Width = _templateClipart.Width * downScale;
            this.Height = _templateClipart.Height * downScale;
            // Recentring on the stored centre makes the stamp shrink around its middle.
            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, this.Width, this.Height);

            // The scale, the undo entry and the button states then follow from the new size.
            UpdateTemplateDataScale(ScaleCheckTypes.Down);
        }

        /// <exclude />
        public override void ScaleUpEditViewItem()
        {
            float width = _templateClipart.Width;
            float upScale = GetUpScale(width);

            this.Width = _templateClipart.Width * upScale;
            this.Height = _templateClipart.Height * upScale;
            // Grows around the stored centre, mirroring ScaleDownEditViewItem.
            SetPositionByCenter(this, _templateClipart.CenterX, _templateClipart.CenterY, this.Width, this.Height);

            UpdateTemplateDataScale(ScaleCheckTypes.Up);
        }

        #region 元に戻すための保存処理

        // 追加した項目に対するUndoの情報を登録
        private void RegisterUndoAdd()
        {
                       // 元に戻すのスタックに追加コマンド登録
            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EPPlus.UI.EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand, 
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, null)));
        }

        // 編集した項目に対するUndoの情報を登録
        private void RegisterUndoChange(TemplateClipart before)
        {
            // A null snapshot, when TemplateItem is not a clipart, records nothing.
            if (before == null) return;

            // The pushed data is a fresh copy, so later CopyTo calls into TemplateItem cannot
            // change the stored undo state.
            TemplateClipart data = new TemplateClipart(before);
            // 元に戻すのスタックに変更コマンド登録
            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EPPlus.UI.EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand,
                    new EPPlus.UI.EditViewControl.UndoCommonDelegateCommandArgs(
                        ItemId, new TemplateClipart(data))));
        }

        // 削除操作に対するUndoの情報を登録
        private void RegisterUndoRemove(TemplateClipart current)
        {
            if (current == null) return;

            // The copy is taken before DeleteClipart runs, so the command keeps the full data
            // after deletion.
            TemplateClipart data = new TemplateClipart(current);
            // プロジェクト作業フォルダからクリップアートを削除
            TemplateDataManager.RemoveResourceFileForUndo(data.clipartName);
            // 元に戻すのスタックに削除コマンド登録
            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EPPlus.UI.EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand,
                    new EPPlus.UI.EditViewControl.UndoCommonDelegateCommandArgs(
                        ItemId, new TemplateClipart(data)),
                    new string[] { data.clipartName}
                    ));
        }

        #endregion
    }
}
