using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Dialog;

namespace EPPlus.UI
{
    /// <summary>
    /// Edit view for one text item (a TemplateMessage). TemplateMessage is the working copy that
    /// edits change; TemplateItem is the committed item: each edit pushes its pre-edit state to
    /// the undo stack and then copies the working copy into it. The text is drawn by
    /// InnerCustomTextView in a Viewbox filling the view: a text frame is drawn at print
    /// resolution and shrunk to fit, word art is fitted to the view. Arc text covers the whole
    /// disc (the view is the disc's square) and runs along its edge.
    /// </summary>
    internal class TextEditView : EditViewItemBase
    {
        public enum TemplateType { Load = 1, Copy };

        // テキストスケールの最小値と最大値
        public float TEXT_SCALE_MIN
        {
            get { return 0.2f; }
        }

        public float TEXT_SCALE_MAX
        {
            get { return 2.0f; }
        }

        public TemplateMessage TemplateMessage
        {
            get { return _templateMessage; }
        }
        private TemplateMessage _templateMessage;

        public CustomTextView InnerCustomTextView { get; private set; }

        public bool IsArcText
        {
            get { return _templateMessage.arcInfo != null; }
        }

        public double StartAngle
        {
            get { return IsArcText ? _templateMessage.arcInfo.startAngle : CustomTextView.DefaultStartAngle; }
        }

        public double EndAngle
        {
            get { return IsArcText ? _templateMessage.arcInfo.endAngle : CustomTextView.DefaultEndAngle; }
        }

        /// <summary>
        /// Height of the band of arc text, in canvas units.
        /// </summary>
        public double TextBlockHeight
        {
            get { return InnerCustomTextView.LineHeight * InnerCustomTextView.ScaleY; }
        }

        private readonly double _viewScaleX;
        private readonly double _viewScaleY;
        private readonly double _radius;

        /// <summary>
        /// 新規作成: an empty text frame in the middle of the page.
        /// </summary>
        public static TextEditView CreateEditView(double scaleX, double scaleY, TemplateDataManager templateDataManager,
                                                  double radius, double centerRadius, Canvas parentCanvas)
        {
            var message = new TemplateMessage
            {
                type = TemplateMessage.Type.textframe,
                content = string.Empty,
            };
            var editView = new TextEditView(scaleX, scaleY, templateDataManager, message, radius, parentCanvas);
            editView.TemplateMessage.CenterX = (float)editView.ConvertToCenterCordinateX(editView.OutputCanvasSize.Width / 2.0);
            editView.TemplateMessage.CenterY = (float)editView.ConvertToCenterCordinateY(editView.OutputCanvasSize.Height / 2.0);
            editView.TemplateMessage.size = new int[] { (int)(editView.OutputCanvasSize.Width / 2.0), (int)(editView.OutputCanvasSize.Height / 8.0) };
            editView.TemplateItem = new TemplateMessage(editView.TemplateMessage);
            editView.InitializeEditView();
            editView.RegisterUndoAdd();
            return editView;
        }

        /// <summary>
        /// 読込／複製
        /// </summary>
        public static TextEditView CreateEditView(double scaleX, double scaleY, TemplateDataManager templateDataManager,
                                                  TemplateMessage message, double radius, double centerRadius, Canvas parentCanvas,
                                                  TemplateType templateType)
        {
            var editView = new TextEditView(scaleX, scaleY, templateDataManager, message, radius, parentCanvas);
            editView.InitializeEditView();
            // Only a copy is a new user action; loading adds no undo history.
            if (templateType == TemplateType.Copy)
            {
                editView.RegisterUndoAdd();
            }
            return editView;
        }

        private TextEditView(double scaleX, double scaleY, TemplateDataManager templateDataManager, TemplateMessage message,
                             double radius, Canvas parentCanvas)
            : base(templateDataManager, message, parentCanvas)
        {
            InitializeComponent();

            _viewScaleX = scaleX;
            _viewScaleY = scaleY;
            _radius = radius;
            _templateMessage = new TemplateMessage(message);
            InnerCustomTextView = new CustomTextView();
        }

        /// <summary>
        /// Builds the view from the working copy: the text, its size, place, angle and z-order.
        /// </summary>
        private void InitializeEditView()
        {
            RemoveChildlenItem(ImageDockPanel);
            var oldViewbox = InnerCustomTextView.Parent as Viewbox;
            if (oldViewbox != null)
            {
                oldViewbox.Child = null;
            }

            Window ownerWindow = GetOwnerWindow();
            // The text view draws and edits the working copy itself, so its edits and the view's
            // moves land in one message.
            InnerCustomTextView.TemplateMessage = _templateMessage;
            InnerCustomTextView.ScaleX = GetDPIScaleX(ownerWindow, PRINT_DPI);
            InnerCustomTextView.ScaleY = GetDPIScaleY(ownerWindow, PRINT_DPI);
            InnerCustomTextView.ArcRadius = _radius / InnerCustomTextView.ScaleX;

            var viewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                StretchDirection = _templateMessage.type == TemplateMessage.Type.wordart || IsArcText
                    ? StretchDirection.Both : StretchDirection.DownOnly,
                Child = InnerCustomTextView,
            };
            viewbox.SetBinding(WidthProperty, new Binding("Width") { Source = this });
            viewbox.SetBinding(HeightProperty, new Binding("Height") { Source = this });
            ImageDockPanel.Children.Add(viewbox);

            SetViewRect();

            RotateAngle = _templateMessage.angle;
            ZOrderIndex = _templateMessage.zindex;
            ItemId = _templateMessage.itemId;

            SetDependencyProperty();
        }

        /// <summary>
        /// Size and place of the view from the working copy's size, scale and centre.
        /// </summary>
        private void SetViewRect()
        {
            int[] size = _templateMessage.size;
            double width = (size != null && size.Length > 1 && size[0] > 0) ? size[0] : OutputCanvasSize.Width / 2.0;
            double height = (size != null && size.Length > 1 && size[1] > 0) ? size[1] : OutputCanvasSize.Height / 8.0;
            float scale = _templateMessage.scale > 0 ? _templateMessage.scale : 1.0f;

            Width = width * scale;
            Height = height * scale;
            MinItemSize = new Size(width * TEXT_SCALE_MIN, height * TEXT_SCALE_MIN);
            MaxItemSize = new Size(width * TEXT_SCALE_MAX, height * TEXT_SCALE_MAX);
            ScaleMin = TEXT_SCALE_MIN;
            ScaleMax = TEXT_SCALE_MAX;
            SetPositionByCenter(this, _templateMessage.CenterX, _templateMessage.CenterY, Width, Height);
        }

        /// <summary>
        /// 編集可否属性の再設定
        /// </summary>
        public void SetDependencyProperty()
        {
            IsSelectable = true;
            IsRemovable = true;
            IsArc = IsArcText;
            CanMove = !IsArcText;
            CanChangeMovableState = false;
            CanRotate = true;
            SetCanScale(ScaleCheckTypes.UpDown, _templateMessage.scale, TEXT_SCALE_MIN, TEXT_SCALE_MAX);
            CanZIndexUp = TemplateDataManager.CanMoveToUpper(TemplateItem);
            CanZIndexDown = TemplateDataManager.CanMoveToLower(TemplateItem);
        }

        /// <summary>
        /// Turns the working copy into arc text around the disc: the view becomes the disc's
        /// square, centred on the disc. With commit the result is stored in the template item.
        /// </summary>
        public void UpdateArcTemplateMessage(bool commit)
        {
            if (_templateMessage.arcInfo == null)
            {
                _templateMessage.arcInfo = new TemplateArcInfo { startAngle = CustomTextView.DefaultStartAngle, endAngle = CustomTextView.DefaultEndAngle };
            }
            _templateMessage.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2.0);
            _templateMessage.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 2.0);
            _templateMessage.size = new int[] { (int)(_radius * 2), (int)(_radius * 2) };
            _templateMessage.scale = 1.0f;
            InitializeEditView();
            if (commit)
            {
                _templateMessage.CopyTo(TemplateItem as TemplateMessage);
            }
        }

        /// <summary>
        /// Turns the working copy back into a text frame; a former arc text gets a new frame in
        /// the middle of the page. The result is stored in the template item.
        /// </summary>
        public void UpdateRectangleTemplateMessage()
        {
            // IsArc still tells how the view was last built; the text view may already have
            // dropped arcInfo.
            bool wasArc = IsArc;
            _templateMessage.arcInfo = null;
            if (wasArc)
            {
                _templateMessage.CenterX = (float)ConvertToCenterCordinateX(OutputCanvasSize.Width / 2.0);
                _templateMessage.CenterY = (float)ConvertToCenterCordinateY(OutputCanvasSize.Height / 2.0);
                _templateMessage.size = new int[] { (int)(OutputCanvasSize.Width / 2.0), (int)(OutputCanvasSize.Height / 8.0) };
                _templateMessage.scale = 1.0f;
            }
            InitializeEditView();
            _templateMessage.CopyTo(TemplateItem as TemplateMessage);
        }

        /// <summary>
        /// Word art is edited in the text dialog; a text frame is edited in place by the page.
        /// </summary>
        public override void DoubleClickEditView(Window ownerWindow)
        {
            base.DoubleClickEditView(ownerWindow);

            if (_templateMessage.type != TemplateMessage.Type.wordart)
            {
                return;
            }
            var dialog = new TextEditDialog(_viewScaleX * InnerCustomTextView.ScaleX, _viewScaleY * InnerCustomTextView.ScaleY,
                                            new TemplateMessage(_templateMessage))
            {
                Owner = ownerWindow,
                CanArc = TemplateDataManager.Data != null && TemplateDataManager.Data.IsArcTextSupported,
            };
            if (dialog.ShowDialog() == true)
            {
                RegisterUndoChange(TemplateItem as TemplateMessage);
                dialog.TemplateMessage.CopyTo(_templateMessage);
                InitializeEditView();
                _templateMessage.CopyTo(TemplateItem as TemplateMessage);
            }
        }

        /// <summary>
        /// 編集画面からの削除操作
        /// </summary>
        public override void DeleteTemplate()
        {
            TemplateMessage message = TemplateItem as TemplateMessage ?? _templateMessage;
            RegisterUndoRemove(message);
            TemplateDataManager.DeleteMessage(message);
        }

        protected override void UpdateTemplate()
        {
            UpdateTemplateDataCenter();
            RegisterUndoChange(TemplateItem as TemplateMessage);
            _templateMessage.CopyTo(TemplateItem as TemplateMessage);
        }

        protected override void UpdateTemplateDataCenter()
        {
            Point centerPoint = GetCenterPointInCenterCordinate();
            _templateMessage.CenterX = (float)centerPoint.X;
            _templateMessage.CenterY = (float)centerPoint.Y;
        }

        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            // Scale is the shown width over the unscaled width: 300 over 200 gives 1.5.
            _templateMessage.scale = (float)(Width / _templateMessage.size[0]);
            RegisterUndoChange(TemplateItem as TemplateMessage);
            _templateMessage.CopyTo(TemplateItem as TemplateMessage);
            SetCanScale(type, _templateMessage.scale, TEXT_SCALE_MIN, TEXT_SCALE_MAX);
        }

        protected override void UpdateTemplateDataAngle()
        {
            _templateMessage.angle = (float)RotateAngle;
            RegisterUndoChange(TemplateItem as TemplateMessage);
            _templateMessage.CopyTo(TemplateItem as TemplateMessage);
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            _templateMessage.zindex = TemplateItem.zindex;
        }

        public override TemplateItemBase GetCopyTemplateItem()
        {
            return new TemplateMessage(_templateMessage);
        }

        /// <summary>
        /// Applies another state of this item (from undo) without an undo entry.
        /// </summary>
        public override void SetVisualPropetryWithoutUndo(TemplateItemBase templateItem)
        {
            var message = templateItem as TemplateMessage;
            if (message == null)
            {
                return;
            }
            int zindex = _templateMessage.zindex;
            message.CopyTo(_templateMessage);
            _templateMessage.zindex = zindex;
            InitializeEditView();
            if (ZOrderIndex != message.zindex)
            {
                TemplateDataManager.MoveZOrder(TemplateItem, message.zindex);
                _templateMessage.zindex = TemplateItem.zindex;
            }
            _templateMessage.CopyTo(TemplateItem as TemplateMessage);
        }

        public override void MoveToLower()
        {
            if (!CanZIndexDown)
                return;

            var memento = new TemplateMessage(TemplateItem as TemplateMessage);
            TemplateDataManager.MoveToLower(TemplateItem);
            if (memento.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(memento);
            }
        }

        public override void MoveToUpper()
        {
            if (!CanZIndexUp)
                return;

            var memento = new TemplateMessage(TemplateItem as TemplateMessage);
            TemplateDataManager.MoveToUpper(TemplateItem);
            if (memento.zindex != TemplateItem.zindex)
            {
                RegisterUndoChange(memento);
            }
        }

        public override void ScaleDownEditViewItem()
        {
            float scale = GetDownScale(_templateMessage.size[0]);
            Width = _templateMessage.size[0] * scale;
            Height = _templateMessage.size[1] * scale;
            SetPositionByCenter(this, _templateMessage.CenterX, _templateMessage.CenterY, Width, Height);
            UpdateTemplateDataScale(ScaleCheckTypes.Down);
        }

        public override void ScaleUpEditViewItem()
        {
            float scale = GetUpScale(_templateMessage.size[0]);
            Width = _templateMessage.size[0] * scale;
            Height = _templateMessage.size[1] * scale;
            SetPositionByCenter(this, _templateMessage.CenterX, _templateMessage.CenterY, Width, Height);
            UpdateTemplateDataScale(ScaleCheckTypes.Up);
        }

        #region 元に戻すための保存処理

        private void RegisterUndoAdd()
        {
            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoAddDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, null)));
        }

        private void RegisterUndoChange(TemplateMessage before)
        {
            if (before == null) return;

            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, new TemplateMessage(before))));
        }

        private void RegisterUndoRemove(TemplateMessage current)
        {
            if (current == null) return;

            ProjectManager.GetInstance().UndoManager.Push(
                new EPPlus.Util.UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoRemoveDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, new TemplateMessage(current))));
        }

        #endregion
    }
}
