/*
 * Provides the canvas editing view for a template's sender item, plus a multi-value converter that
 * formats sender names for display. The constructor copies the template item into a working
 * TemplateSender, and InitializeEditView then builds the icon and address view, sizes and centers
 * the control, and sets scale bounds and edit permissions. A single or double click can open
 * SenderEditDialog. An accepted result is copied into the working sender and back into
 * TemplateItem, the address view is rebuilt through SetTemplateSender, and SenderInfoChanged is
 * raised. Scaling, moving and z-order operations write center, scale and zindex back into the
 * working sender and TemplateItem. SendeeNameConverter swaps hyphens for vertical text and spaces
 * out two- or three-character names when the alignment is not justified.
 */
namespace EPPlus.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Shapes;
    using EPPlus.Data;
    using EPPlus.Dialog;
    using EPPlus.Properties;

    /// <summary>
    /// 差出人情報編集ビュー
    /// </summary>
    internal partial class SenderEditView : EditViewItemBase
    {
        #region 差出し人情報プロパティ

        /// <summary>
        /// 差出し人アイテムの最小倍率
        /// </summary>
        public float SENDER_SCALE_MIN
        {
            // Lower scale bound. It is multiplied by the template's sender size for MinItemSize
            // and is also passed as ScaleMin and to SetCanScale.
            get { return 0.5f; }
        }

        /// <summary>
        /// 差出し人アイテムの最大倍率
        /// </summary>
        public float SENDER_SCALE_MAX
        {
            // Upper scale bound. With a template sender size of 100 by 40, MaxItemSize becomes 200
            // by 80 and MinItemSize becomes 50 by 20.
            get { return 2f; }
        }
        #endregion

        /// <summary>
        /// テンプレートアイテムからスケール倍していないサイズを取得、設定するプロパティです。
        /// </summary>
        public Size ItemSize
        {
            // Holds the unscaled size, while Width and Height hold the scaled one.
            // UpdateTemplateDataScale divides Width by this width, so it must stay the unscaled
            // size set in InitializeEditView.
            get { return this._itemSize; }
            set { this._itemSize = value; }
        }
        /// <summary>
        /// テンプレートアイテムからスケール倍していないサイズを保持します。
        /// </summary>
        public Size _itemSize;

        /// <summary>
        /// 現在の差出し人情報を保持します。
        /// </summary>
        private TemplateSender _templateSender;

        /// <summary>
        /// 差出し人のビュー情報を保持します。
        /// </summary>
        private SenderViewInfo _senderViewInfo;

        /// <summary>
        /// 差出し人情報の変更時に発生するイベントです。
        /// </summary>
        internal event EventHandler<SenderInfoChangedEventArgs> SenderInfoChanged;

        /// <summary>
        /// コントロールを作成します。
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータマネージャです。</param>
        /// <param name="templateItem">テンプレート差し出し人アイテムです。</param>
        /// <param name="parentCanvas">親キャンバスです。</param>
        public SenderEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas) : base(templateDataManager, templateItem, parentCanvas)
        {
            this.InitializeComponent();

            // The view works on a copy, so dialog edits and scaling change _templateSender first
            // and reach TemplateItem only through explicit CopyTo calls. This must run before
            // InitializeEditView, which returns early when the field is null.
            this._templateSender = new TemplateSender(templateItem as TemplateSender);
            this.InitializeEditView(templateDataManager, templateItem);
        }

        /// <summary>
        /// クリック時のイベントです。
        /// </summary>
        /// <param name="ownerWindow">呼び出し先の親ウィンドウです。</param>
        public override void SingleClickEditView(Window ownerWindow)
        {
            base.SingleClickEditView(ownerWindow);

            TemplateSenderInfo info = this._templateSender.senderInfo;
            // Same test as UpdateSenderInfo. A single click opens the dialog only while the sender
            // shows the placeholder icon, that is, when details are missing or empty or show is
            // off.
            if (info == null || info.IsEmpty || !this._templateSender.show)
            {
                var dialog = new SenderEditDialog(this._templateSender);
                dialog.Owner = ownerWindow;
                dialog.ShowInTaskbar = false;
                var dialogResult = dialog.ShowDialog();

                // ShowDialog returns a nullable bool. Only an explicit true applies changes; a
                // cancelled or closed dialog leaves both the view and the data untouched.
                if (dialogResult != null && dialogResult == true)
                {
                    TemplateSender updateTemplateSender = dialog.ResultTemplateSender;

                    // データの変更を反映
                    updateTemplateSender.CopyTo(this._templateSender);
                    // Order matters here. The dialog result goes into the working copy, then the
                    // working copy goes into TemplateItem, so the template data holds the edit
                    // before listeners are notified.
                    this._templateSender.CopyTo(this.TemplateItem as TemplateSender);

                    // SetTemplateSender keeps the dialog's object itself as _templateSender, so
                    // from here on the view works on ResultTemplateSender rather than the earlier
                    // copy.
                    this.SetTemplateSender(updateTemplateSender);

                    if (this.SenderInfoChanged != null)
                    {
                        // Handlers receive the dialog's result object, which is now also the
                        // view's working sender.
                        this.SenderInfoChanged(this, new SenderInfoChangedEventArgs(updateTemplateSender));
                    }
                }
            }
        }

        /// <summary>
        /// ダブルクリック時のイベントです。
        /// </summary>
        /// <param name="ownerWindow">呼び出し先の親ウィンドウです。</param>
        public override void DoubleClickEditView(Window ownerWindow)
        {
            base.DoubleClickEditView(ownerWindow);

            // Unlike the single click, a double click always opens the dialog, whether or not
            // sender details exist.
            var dialog = new SenderEditDialog(this._templateSender);
            dialog.Owner = ownerWindow;
            dialog.ShowInTaskbar = false;
            var dialogResult = dialog.ShowDialog();

            if (dialogResult != null && dialogResult == true)
            {
                TemplateSender updateTemplateSender = dialog.ResultTemplateSender;

                // データの変更を反映
                updateTemplateSender.CopyTo(this._templateSender);
                this._templateSender.CopyTo(this.TemplateItem as TemplateSender);

                this.SetTemplateSender(updateTemplateSender);

                if (this.SenderInfoChanged != null)
                {
                    this.SenderInfoChanged(this, new SenderInfoChangedEventArgs(updateTemplateSender));
                }
            }
        }

        /// <summary>
        /// 画面表示時に毎回呼ばれているので、注意する。
        /// </summary>
        /// <param name="templateDataManager">データマネージャです。</param>
        /// <param name="templateItemBase">テンプレートアイテムです。</param>
        private void InitializeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItemBase)
        {
            // Nothing is built when there is no working sender.
            if (this._templateSender == null) { return; }

            // Image content is cleared on every call. The icon path is added only when the icon
            // panel is empty, so repeated calls do not stack icons.
            this.ImageDockPanel.Children.Clear();

            if (this.IconDockPanel.Children.Count <= 0)
            {
                var path = new System.Windows.Shapes.Path();
                path.Style = this.Resources["SenderEditView_IconStyle"] as Style;
                this.IconDockPanel.Children.Add(path);
            }

            // The panel is bound to this view info, but SetTemplateSender below creates another
            // one for the AddressInfoView it builds.
            this._senderViewInfo = new SenderViewInfo(this._templateSender);
            this.ImageDockPanel.DataContext = this._senderViewInfo;

            // 後処理
            this.SetTemplateSender(this._templateSender);

            // アイテムの表示位置とサイズを設定
            this.ItemSize = new Size(this._templateSender.Width, this._templateSender.Height);
            // Width and Height take the scaled size while ItemSize keeps the unscaled one; their
            // ratio is the scale stored later.
            this.Width = this._templateSender.ScaledWidth;
            this.Height = this._templateSender.ScaledHeight;
            // Initial placement uses the center in the template data's sender section. Scaling
            // later re-centers on the working sender's CenterX and CenterY.
            SetPositionByCenter(this, templateDataManager.Data.sender.center[0], templateDataManager.Data.sender.center[1], this.Width, this.Height);

            // アイテムのスケーリングで使用する値を設定
            this.MinItemSize = new Size(templateDataManager.Data.sender.size[0] * SENDER_SCALE_MIN, templateDataManager.Data.sender.size[1] * SENDER_SCALE_MIN);
            // Size bounds are derived from the template data's sender size, not from the working
            // sender's own Width and Height.
            this.MaxItemSize = new Size(templateDataManager.Data.sender.size[0] * SENDER_SCALE_MAX, templateDataManager.Data.sender.size[1] * SENDER_SCALE_MAX);
            this.ScaleMin = SENDER_SCALE_MIN;
            this.ScaleMax = SENDER_SCALE_MAX;

            // アイテムの操作関連で設定
            this.ZOrderIndex = this._templateSender.zindex;
            this.IsSelectable = true;
            // When IsPAFunction is true, the item stays selectable but cannot be moved or scaled,
            // and the resize thumb is collapsed below.
            this.CanMove = !templateDataManager.IsPAFunction();
            this.CanChangeMovableState = false;
            this.CanScaleUp = !templateDataManager.IsPAFunction();
            this.CanScaleDown = !templateDataManager.IsPAFunction();
            this.CanRotate = false;
            // 差し出し人オブジェクトは常に1個認めているため、不安定になるが変更させる場面が出たら要変更
            this.CanUniqueRemove = false;
            // Z-order availability is asked of the data manager for this item's current position
            // and is set only when the view is initialized.
            this.CanZIndexUp = this.TemplateDataManager.CanMoveToUpper(this.TemplateItem);
            this.CanZIndexDown = this.TemplateDataManager.CanMoveToLower(this.TemplateItem);

            // PA関連
            if (templateDataManager.IsPAFunction())
            {
                this.ResizeThumbVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 差出し人の情報をセットし、ビューに反映します。
        /// </summary>
        /// <param name="sender">差出し人の情報です。</param>
        public void SetTemplateSender(TemplateSender sender)
        {
            // Stores the given object itself rather than a copy, so later scale, center and zindex
            // updates write into the caller's object.
            this._templateSender = sender;
            this._senderViewInfo = new SenderViewInfo(this._templateSender);

            // 現在埋め込んでいるコントロールを削除
            RemoveChildlenItem(this.ImageDockPanel);

            // A new AddressInfoView is built on each call after the previous children are removed
            // from the image panel.
            var ctrl = new AddressInfoView();
            var ownerWindow = GetOwnerWindow();
            // Scale factors are taken from the owner window against PRINT_DPI and are assigned
            // before the name set and font size are initialized.
            this._senderViewInfo.ScaleX = GetDPIScaleX(ownerWindow, PRINT_DPI);
            this._senderViewInfo.ScaleY = GetDPIScaleY(ownerWindow, PRINT_DPI);
            this._senderViewInfo.InitializeNameSet();
            this._senderViewInfo.InitializeFontSize();

            ctrl.DataContext = this._senderViewInfo;
            // The control is measured and arranged at the unscaled sender size and laid out
            // immediately, so it has a finished layout before it joins the panel.
            ctrl.Measure(new Size(this._templateSender.Width, this._templateSender.Height));
            ctrl.Arrange(new Rect(new Size(this._templateSender.Width, this._templateSender.Height)));
            ctrl.UpdateLayout();
            this.ImageDockPanel.Children.Add(ctrl);

            // Panel visibility and the tooltip are refreshed for the new sender.
            this.UpdateSenderInfo();
        }

        /// <summary>
        /// TemplateSender.zindexにitemに書かれたzindeを上書き保存します。
        /// </summary>
        protected override void UpdateWorkTemplateZIndex()
        {
            // Copies the z-order held by TemplateItem into the working sender, so a later CopyTo
            // back to TemplateItem does not overwrite it with a stale value.
            this._templateSender.zindex = this.TemplateItem.zindex;
        }

        /// <summary>
        /// テンプレートデータに差し出し人情報を保存します。
        /// </summary>
        protected override void UpdateTemplate()
        {
            // The center is converted and stored in the working sender before that sender is
            // copied into TemplateItem, so the saved data includes the latest position.
            this.UpdateTemplateDataCenter();
            this._templateSender.CopyTo(this.TemplateItem as TemplateSender);
        }

        /// <summary>
        /// センターの座標をテンプレートの座標系に変換してテンプレートデータへ保存します。
        /// </summary>
        protected override void UpdateTemplateDataCenter()
        {
            // The control's center is read in the center-based coordinate system and narrowed to
            // float for the template data.
            Point p = this.GetCenterPointInCenterCordinate();
            this._templateSender.CenterX = (float)p.X;
            this._templateSender.CenterY = (float)p.Y;
        }

        /// <summary>
        /// 現在の値をテンプレートデータへ保存します。
        /// </summary>
        /// <param name="type">スケールのタイプです。</param>
        protected override void UpdateTemplateDataScale(EditViewItemBase.ScaleCheckTypes type)
        {
            // The scale is the current width over the unscaled width; for example, 150 over an
            // ItemSize width of 100 gives 1.5.
            this._templateSender.Scale = (float)(this.Width / this.ItemSize.Width);
            this._templateSender.CopyTo(this.TemplateItem as TemplateSender);

            // Passes the sender's scale and the 0.5 to 2 range so that SetCanScale can update the
            // scale-up and scale-down state.
            this.SetCanScale(ScaleCheckTypes.UpDown, this._templateSender.scale, this.SENDER_SCALE_MIN, this.SENDER_SCALE_MAX);
        }

        /// <summary>
        /// ビューとデータ、両方の縮小処理を行います。
        /// </summary>
        public override void ScaleDownEditViewItem()
        {
            // The next smaller scale comes from GetDownScale for the unscaled width. Applying it
            // to both sides keeps the aspect ratio.
            var width = (float)this._itemSize.Width;
            var scale = this.GetDownScale(width);
            this.Width = this.ItemSize.Width * scale;
            this.Height = this.ItemSize.Height * scale;

            // Re-centering on the working sender's stored center keeps the item's center fixed
            // while its size changes.
            SetPositionByCenter(this, this._templateSender.CenterX, this._templateSender.CenterY, this.Width, this.Height);

            // Stores the new scale in the data and refreshes which scale directions remain
            // allowed.
            this.UpdateTemplateDataScale(EditViewItemBase.ScaleCheckTypes.Down);
        }

        /// <summary>
        /// ビューとデータ、両方の拡大処理を行います。
        /// </summary>
        public override void ScaleUpEditViewItem()
        {
            var width = (float)this._itemSize.Width;
            // Mirrors ScaleDownEditViewItem, using GetUpScale for the next larger scale.
            var scale = this.GetUpScale(width);
            this.Width = this.ItemSize.Width * scale;
            this.Height = this.ItemSize.Height * scale;

            SetPositionByCenter(this, this._templateSender.CenterX, this._templateSender.CenterY, this.Width, this.Height);

            this.UpdateTemplateDataScale(EditViewItemBase.ScaleCheckTypes.Up);
        }

        /// <summary>
        /// Z-INDEXをデクリメントします。
        /// </summary>
        public override void MoveToLower()
        {
            // 自分自身が最小Z-インデックスの場合は移動しない
            if (!this.CanZIndexDown)
            {
                return;
            }

            // キャスト出来ない場合は移動しない
            if (new TemplateSender(this.TemplateItem as TemplateSender) == null)
            {
                return;
            }

            // The data manager performs the reorder on TemplateItem itself; this view's working
            // sender is not changed here.
            this.TemplateDataManager.MoveToLower(this.TemplateItem);
        }

        /// <summary>
        /// Z-INDEXをインクリメントします。
        /// </summary>
        public override void MoveToUpper()
        {
            // 自分自身が最大Z-インデックスの場合は移動しない
            if (!this.CanZIndexUp)
            {
                return;
            }

            // キャスト出来ない場合は移動しない
            if (new TemplateSender(this.TemplateItem as TemplateSender) == null)
            {
                return;
            }

            this.TemplateDataManager.MoveToUpper(this.TemplateItem);
        }

        /// <summary>
        /// 差出し人情報を表示します。
        /// </summary>
        private void UpdateSenderInfo()
        {
            TemplateSenderInfo info = this._templateSender.senderInfo;

            // サンプル情報の場合
            if (info == null || info.IsEmpty || !this._templateSender.show)
            {
                // Placeholder state: the image panel is hidden but keeps its layout space, the
                // icon is shown, and the IDS_EDIT_SENDER resource string becomes the tooltip.
                this.ImageDockPanel.Visibility = Visibility.Hidden;
                this.IconDockPanel.Visibility = Visibility.Visible;
                this.ToolTip = EPPlus.Properties.Resources.IDS_EDIT_SENDER;
            }
            else
            {
                // Real sender details: the address view is shown, the icon is hidden, and the
                // tooltip is removed.
                this.ImageDockPanel.Visibility = Visibility.Visible;
                this.IconDockPanel.Visibility = Visibility.Hidden;
                this.ToolTip = null;
            }
        }

        /// <summary>
        /// リサイズノブがドラッグしている時のイベントです。
        /// </summary>
        /// <param name="sender">送信元オブジェクトです。</param>
        /// <param name="e">イベント情報です。</param>
        protected override void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // 拡大縮小できる場合でのみ処理する
            if (this.CanScaleUp || this.CanScaleDown)
            {
                // The base drag-resize runs only while at least one scale direction is allowed.
                // When IsPAFunction is true, both are false and dragging does nothing.
                base.ResizeThumb_DragDelta(sender, e);
            }
        }

        /// <summary>
        /// 差出し人情報の変更時に発生するイベントのパラメータを保持するクラスです。
        /// </summary>
        internal class SenderInfoChangedEventArgs : EventArgs
        {
            /// <summary>
            /// 差出し人アイテムを取得または設定します。
            /// </summary>
            public TemplateSender TemplateSender { get; private set; }

            /// <summary>
            /// イベントのパラメータを初期化します。
            /// </summary>
            /// <param name="templateSender">差出し人アイテムです。</param>
            public SenderInfoChangedEventArgs(TemplateSender templateSender)
            {
                // The setter is private, so handlers can read the sender but cannot replace it on
                // the arguments.
                this.TemplateSender = templateSender;
            }
        }
    }

    /// <summary>
    /// 差出人の名前を変換するコンバータです。
    /// </summary>
    internal class SendeeNameConverter : IMultiValueConverter
    {
        /// <summary>
        /// 差出人の名前を変換します。
        /// </summary>
        /// <param name="values">差出人の名前と矩形情報です。</param>
        /// <param name="targetType">変換の対象になる型です。</param>
        /// <param name="parameter">使用されません。</param>
        /// <param name="culture">カルチャ情報です。</param>
        /// <returns>差出人の名前です。</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[0] is the name and values[1] a SenderRect. A missing or empty name yields
            // null before values[1] is read; otherwise at least two values must be supplied.
            string name = values[0] as string;

            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            SenderRect rect = values[1] as SenderRect;
            if (rect == null)
            {
                // Without a rect, neither the direction nor the alignment is known, so the name is
                // returned unchanged.
                return name;
            }

            // 縦書きの場合に記号を変換
            if (rect.Direction == SenderTextDirection.Vertical)
            {
                // 記号「-」「－」は縦表示用の記号へ
                name = name.Replace("-", "・");
                // Both replacements run on every vertical name; horizontal names keep their
                // hyphens.
                name = name.Replace("－", "―");
            }

            // 均等割付が有効でない場合にのみ間を空ける
            if (rect.Alignment != SenderTextAlignment.Justify)
            {
                // 文字列数を取得
                System.Globalization.StringInfo names = new System.Globalization.StringInfo(name);
                // Counting text elements rather than chars means a surrogate pair or a combining
                // sequence counts as a single character.
                int length = names.LengthInTextElements;

                // 取得できた文字列数が2文字か3文字かを調べ、
                // 合致するようであれば間を入れて1文字として処理
                if (2 <= length && length <= 3)
                {
                    // For example, a two-element name "AB" becomes "A B" and "ABC" becomes "A B
                    // C". Names of one element, or of four or more, stay unchanged.
                    string cvt_name = "";

                    for (int i = 0; i < length; i++)
                    {
                        // Each text element is taken whole, so surrogate pairs are never split by
                        // the inserted spaces.
                        string s = names.SubstringByTextElements(i, 1);

                        if (i > 0)
                        {
                            cvt_name = cvt_name + " ";
                        }
                        cvt_name = cvt_name + s;
                    }

                    name = cvt_name;
                }
            }

            return name;
        }

        /// <summary>
        /// 逆変換はサポートしていません。
        /// </summary>
        /// <param name="value">変換対象の値です。</param>
        /// <param name="targetTypes">変換する型配列です。</param>
        /// <param name="parameter">使用されません。</param>
        /// <param name="culture">カルチャ情報です。</param>
        /// <returns>値を返しません。</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way use is supported; any binding that calls back to the source gets
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
