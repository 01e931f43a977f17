/*
 * Shows a photo's date and time as outlined text in a Viewbox on the editing canvas and keeps a
 * TemplateImageDateTime in step with the view's position, scale and Z order. The constructor only
 * stores the template data, so CreateTextBlock must run next to build the text block and size the
 * view, and only then InitializeEditView, which places that block and derives the unscaled item
 * size from the current Width and Height. Scaling from the context menu or from the base class
 * goes through UpdateTemplateDataScale, which writes the new scale into _templateImageDateTime,
 * pushes an undo entry and copies the data into TemplateItem. SetVisualPropetryWithoutUndo applies
 * another item's position, scale and Z order without pushing undo.
 */
using EPPlus.Data;
using EPPlus.Util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EPPlus.UI
{
    /// <summary>
    /// DatetimeEditView.xaml の相互作用ロジック
    /// </summary>
    public partial class DateTimeEditView : EditViewItemBase
    {
        /// <summary>
        /// Read only by CreateTextBlock when it builds the text, and no change callback is
        /// registered, so a later change to this value shows only after the text block is built
        /// again.
        /// </summary>
        static public readonly DependencyProperty PhotoDateTimeProperty =
            DependencyProperty.Register("PhotoDateTime", typeof(DateTime), typeof(DateTimeEditView), new FrameworkPropertyMetadata(null, null));
        public DateTime PhotoDateTime
        {
            get { return (DateTime)GetValue(PhotoDateTimeProperty); }
            set { SetValue(PhotoDateTimeProperty, value); }
        }
        static public readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(DateTimeEditView), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, null));
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }
        static public readonly DependencyProperty FontFamilyProperty =
            DependencyProperty.Register("FontFamily", typeof(string), typeof(DateTimeEditView), new FrameworkPropertyMetadata(FontUtil.DefaultFontFamilyNameForEditItem, null));
        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }
        /// <summary>
        /// CreateTextBlock takes the weight from here, while font family, size, fill and edge
        /// colour come from AppConfig.
        /// </summary>
        static public readonly DependencyProperty FontWeightProperty =
            DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(DateTimeEditView), new FrameworkPropertyMetadata(FontWeights.Normal, null));
        public FontWeight FontWeight
        {
            get { return (FontWeight)GetValue(FontWeightProperty); }
            set { SetValue(FontWeightProperty, value); }
        }
        static public readonly DependencyProperty FontSizeProperty =
            DependencyProperty.Register("FontSize", typeof(string), typeof(DateTimeEditView), new FrameworkPropertyMetadata("15", null));
        public string FontSize
        {
            get { return (string)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        static public readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Color), typeof(DateTimeEditView), new FrameworkPropertyMetadata(Colors.Black, null));
        public Color Stroke
        {
            get { return (Color)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }
        /// <summary>
        /// Used as the outline width only when AppConfig.IsDateTimeEdge is on; otherwise
        /// CreateTextBlock sets the thickness to 0.
        /// </summary>
        static public readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(DateTimeEditView), new FrameworkPropertyMetadata(1.0, null));
        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
        /// <summary>
        /// SetDataBinding binds this one-way to ImageDockPanel.Visibility through
        /// BooleanToVisibilityConverter, so false collapses the panel.
        /// </summary>
        static public readonly DependencyProperty IsViewVisibleProperty =
           DependencyProperty.Register("IsViewVisible", typeof(Boolean), typeof(DateTimeEditView), new FrameworkPropertyMetadata(true, null));
        public Boolean IsViewVisible
        {
            get { return (Boolean)GetValue(IsViewVisibleProperty); }
            set { SetValue(IsViewVisibleProperty, value); }
        }
        static public readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(String), typeof(DateTimeEditView), new FrameworkPropertyMetadata("", null));
        public String Format
        {
            get { return (String)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }
        static public readonly DependencyProperty IsHoursAndMinutesDisplayedProperty =
            DependencyProperty.Register("IsHoursAndMinutesDisplayed", typeof(bool), typeof(DateTimeEditView), new FrameworkPropertyMetadata(true, null));
        public bool IsHoursAndMinutesDisplayed
        {
            get { return (bool)GetValue(IsHoursAndMinutesDisplayedProperty); }
            set { SetValue(IsHoursAndMinutesDisplayedProperty, value); }
        }
        static public readonly DependencyProperty IsSecondsDisplayedProperty =
            DependencyProperty.Register("IsSecondsDisplayed", typeof(bool), typeof(DateTimeEditView), new FrameworkPropertyMetadata(true, null));
        public bool IsSecondsDisplayed
        {
            get { return (bool)GetValue(IsSecondsDisplayedProperty); }
            set { SetValue(IsSecondsDisplayedProperty, value); }
        }

        /// <summary>
        /// Set by CreateTextBlock and passed to the DPI scale helpers so on-screen size matches
        /// print size.
        /// </summary>
        private Window _ownerWindow;
        /// <summary>
        /// Built by CreateTextBlock and placed in the Viewbox by InitializeEditView; if
        /// CreateTextBlock has not run, the Viewbox is left empty.
        /// </summary>
        private OutlinedTextBlock _dateTimeTextBlock;

        /// <summary>
        /// Scale bounds relative to the unscaled size: with _itemSize 100x20, MinItemSize becomes
        /// 20x4 and MaxItemSize 200x40.
        /// </summary>
        public float TEXT_SCALE_MIN
        {
            get
            {
                return 0.2f;
            }
        }
        public float TEXT_SCALE_MAX
        {
            get
            {
                return 2.0f;
            }
        }

        /// <summary>
        /// Unscaled size of the text, found by dividing the view size by the template scale; for
        /// example, Width 150 at scale 1.5 gives 100, and every later scale is measured against
        /// this.
        /// </summary>
        public Size _itemSize;
        public Size ItemSize
        {
            get { return _itemSize; }
            set
            {
                _itemSize = value;
            }
        }
        /// <summary>
        /// View size after the last scale change, that is _itemSize times the current scale.
        /// </summary>
        public Size _lastSize;
        public Size LastSize
        {
            get { return _lastSize; }
            set { _lastSize = value; }
        }

        /// <summary>
        /// Working copy of the template data that edits write into; TemplateItem receives its
        /// values through CopyTo after each change.
        /// </summary>
        private TemplateImageDateTime _templateImageDateTime;
        public TemplateImageDateTime TemplateImageDateTime
        {
            get { return _templateImageDateTime; }
            set { _templateImageDateTime = value; }
        }

        #region public
        public static DateTimeEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItemBase, System.Windows.Controls.Canvas parentCanvas)
        {
            return new DateTimeEditView(templateDataManager, templateItemBase, parentCanvas);
        }
        #endregion

        /// <summary>
        /// The cast gives null when the item is not a TemplateImageDateTime; no visuals are built
        /// here.
        /// </summary>
        public DateTimeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItemBase, System.Windows.Controls.Canvas parentCanvas) : base(templateDataManager, parentCanvas)
        {
            InitializeComponent();
            _templateImageDateTime = templateItemBase as TemplateImageDateTime;
        }
        /// <summary>
        /// Needs CreateTextBlock to have set Width and Height first, because both the initial
        /// centre placement and _itemSize use them; a template scale of 0 would make _itemSize
        /// infinite.
        /// </summary>
        public void InitializeEditView(TemplateItemBase templateItemBase)
        {
            _templateImageDateTime = templateItemBase as TemplateImageDateTime;
            // TemplateItem gets its own object built from the working data, so CopyTo and the undo
            // snapshot have a target that is not _templateImageDateTime itself.
            this.TemplateItem = new TemplateImageDateTime(_templateImageDateTime);
            // Cleared so that calling this again does not stack a second Viewbox in the panel.
            ImageDockPanel.Children.Clear();

            Viewbox viewbox = new Viewbox();

            //生成済みのTextBlockを設定する
            viewbox.Child = _dateTimeTextBlock;

            //エディットビューの初期座標を設定
            DateTimeEditView.SetPositionByCenter(this, _templateImageDateTime.CenterX, _templateImageDateTime.CenterY, this.Width, this.Height);
            ImageDockPanel.Children.Add(viewbox);

            //Zオーダーの設定
            ZOrderIndex = _templateImageDateTime.zindex;

            //バインディング設定
            SetDataBinding();

            //拡大縮小設定
            _itemSize = new Size(this.Width / _templateImageDateTime.scale, this.Height / _templateImageDateTime.scale);
            //最小サイズ、最大サイズ設定
            MinItemSize = new Size(_itemSize.Width * TEXT_SCALE_MIN, _itemSize.Height * TEXT_SCALE_MIN);
            // Limits and SetCanScale share the same 0.2 to 2.0 range, so the menu enable state and
            // the size bounds agree.
            MaxItemSize = new Size(_itemSize.Width * TEXT_SCALE_MAX, _itemSize.Height * TEXT_SCALE_MAX);
            ScaleMin = TEXT_SCALE_MIN;
            ScaleMax = TEXT_SCALE_MAX;
            //拡大縮小可能判定
            this.SetCanScale(ScaleCheckTypes.UpDown, _templateImageDateTime.scale, TEXT_SCALE_MIN, TEXT_SCALE_MAX);
            //アイテムIDを設定
            ItemId = _templateImageDateTime.itemId;

            // Uniform stretch keeps the text's aspect ratio when the view is resized by scaling.
            viewbox.Stretch = Stretch.Uniform;
            _lastSize = new Size(this.Width, this.Height);

            // The view itself takes no mouse hits.
            this.IsHitTestVisible = false;
        }
        public Size CreateTextBlock()
        {
            return CreateTextBlock(_templateImageDateTime);
        }
        /// <summary>
        /// Builds the text from PhotoDateTime using AppConfig's format plus " HH:mm" when times are
        /// shown, styles it from AppConfig, measures it unconstrained and sets Width and Height to
        /// its natural size times the template scale and a DPI factor. For example, text 80 wide at
        /// scale 1.5 with a DPI factor of 1 gives Width 120. The returned size equals the new Width
        /// and Height.
        /// </summary>
        public Size CreateTextBlock(TemplateImageDateTime templateImageDateTime)
        {
            _ownerWindow = GetOwnerWindow();

            OutlinedTextBlock outlinedTextBlock = new OutlinedTextBlock();
            outlinedTextBlock.TextWrapping = TextWrapping.Wrap;

            outlinedTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            outlinedTextBlock.VerticalAlignment = VerticalAlignment.Top;

            // 日付を文字列に変換する
            string format = AppConfig.GetInstance().DateTimeFormat;
            if (AppConfig.GetInstance().TimeDisplays)
            {
                format += " HH:mm";
            }
            // Invariant culture keeps month and day names and separators the same whatever the
            // user's locale.
            outlinedTextBlock.Text = this.PhotoDateTime.ToString(format, System.Globalization.CultureInfo.InvariantCulture);

            var color = AppConfig.GetInstance().DateTimeColor;
            outlinedTextBlock.Fill = new SolidColorBrush(color);

            //設定を参照してフォントを設定する
            string fontFamilyName = AppConfig.GetInstance().DateTimeFontFamily;
            outlinedTextBlock.FontFamily = new FontFamily(fontFamilyName);

            //設定を参照してフォントサイズを設定する
            outlinedTextBlock.FontSize = System.Convert.ToDouble(AppConfig.GetInstance().DateTimeFontSize);

            //フォントボールドの設定
            outlinedTextBlock.FontWeight = FontWeight;

            //エッジ設定 色
            var color2 = AppConfig.GetInstance().DateTimeEdgeColor;
            outlinedTextBlock.Stroke = new SolidColorBrush(color2);
            //エッジ有無
            outlinedTextBlock.StrokeThickness = AppConfig.GetInstance().IsDateTimeEdge ? this.StrokeThickness : 0.0;

            outlinedTextBlock.TextAlignment = TextAlignment.Left;

            // Measuring with an effectively unlimited size gives the text's natural size, and
            // Arrange is needed so that ActualWidth and ActualHeight hold it when read below.
            outlinedTextBlock.Measure(new Size(int.MaxValue, int.MaxValue));
            outlinedTextBlock.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));

            _dateTimeTextBlock = outlinedTextBlock;

            //印刷DPIとの差異に対応するためGetDPIScaleX(), GetDPIScaleY()を採用する
            this.Width = outlinedTextBlock.ActualWidth * templateImageDateTime.scale * GetDPIScaleX(_ownerWindow, PRINT_DPI);
            this.Height = outlinedTextBlock.ActualHeight * templateImageDateTime.scale * GetDPIScaleY(_ownerWindow, PRINT_DPI);

            return new Size(this.Width, this.Height);
        }
        private void SetDataBinding()
        {
            Binding binding;

            //Visibility
            binding = new Binding();
            binding.Source = this;
            binding.Path = new PropertyPath("IsViewVisible");
            binding.Mode = BindingMode.OneWay;
            binding.Converter = new BooleanToVisibilityConverter();
            ImageDockPanel.SetBinding(DockPanel.VisibilityProperty, binding);
        }
        /// <summary>
        /// Rounds the scale to one decimal, away from zero, before comparing it with the bounds:
        /// 0.24 rounds to 0.2 and blocks scaling down, and 1.96 rounds to 2.0 and blocks scaling
        /// up.
        /// </summary>
        private void SetDependencyProperty()
        {
            this.IsSelectable = true;
            this.CanMove = false;

            //編集ビューを拡大したり縮小したりできるか？
            this.CanScaleUp = true;
            this.CanScaleDown = true;
            //Round(小数点第１位)と比較
            bool IsMin = (float)Math.Round(_templateImageDateTime.scale, 1, MidpointRounding.AwayFromZero) == TEXT_SCALE_MIN ? true : false;
            bool IsMax = (float)Math.Round(_templateImageDateTime.scale, 1, MidpointRounding.AwayFromZero) == TEXT_SCALE_MAX ? true : false;
            this.CanScaleUp = IsMax ? false : true;
            this.CanScaleDown = IsMin ? false : true;
        }
        //プロパティの反映
        protected override void UpdateTemplate()
        {
            this.UpdateTemplateDataCenter();

            //Undo処理のための操作前プロパティの保持
            RegisterUndoChange(TemplateItem as TemplateImageDateTime);

            _templateImageDateTime.CopyTo(TemplateItem as TemplateImageDateTime);
        }
        /// <summary>
        /// Converts the view's centre into template centre coordinates and stores it as float.
        /// </summary>
        protected override void UpdateTemplateDataCenter()
        {
            Point centerPoint = GetCenterPointInCenterCordinate();
            _templateImageDateTime.CenterX = (float)centerPoint.X;
            _templateImageDateTime.CenterY = (float)centerPoint.Y;
        }
        /// <summary>
        /// The new scale is the panel width over the unscaled width: a panel 150 wide with
        /// _itemSize.Width 100 gives scale 1.5 and _lastSize 150 by 1.5 times the unscaled height.
        /// The type argument tells SetCanScale which direction was used.
        /// </summary>
        protected override void UpdateTemplateDataScale(ScaleCheckTypes type)
        {
            double w = ImageDockPanel.Width;

            _templateImageDateTime.scale = (float)(w / _itemSize.Width);
            _lastSize = new Size(_itemSize.Width * _templateImageDateTime.scale, _itemSize.Height * _templateImageDateTime.scale);

            //Undo処理のための操作前プロパティの保持
            RegisterUndoChange(TemplateItem as TemplateImageDateTime);

            _templateImageDateTime.CopyTo(TemplateItem as TemplateImageDateTime);

            SetCanScale(type, _templateImageDateTime.scale, TEXT_SCALE_MIN, TEXT_SCALE_MAX);
        }
        public override void DeleteTemplate()
        {
            TemplateImageDateTime datetime;
            datetime = TemplateItem as TemplateImageDateTime;
            if (datetime == null)
            {
                datetime = _templateImageDateTime;
            }
        }
        //右クリックメニューから縮小
        public override void ScaleDownEditViewItem()
        {
            // GetDownScale gives the next step scale from the unscaled width; the view is resized
            // and then re-centred on the stored centre, so it shrinks around its middle before the
            // scale is saved.
            float height = (float)_itemSize.Width;
            float scale = GetDownScale(height);
            this.Width = _itemSize.Width * scale;
            this.Height = _itemSize.Height * scale;
            DateTimeEditView.SetPositionByCenter(this, _templateImageDateTime.CenterX, _templateImageDateTime.CenterY, this.Width, this.Height);
            this.UpdateTemplateDataScale(ScaleCheckTypes.Down);
        }
        //右クリックメニューから拡大
        public override void ScaleUpEditViewItem()
        {
            // Same steps as scaling down, with GetUpScale and the Up check type.
            float height = (float)_itemSize.Width;
            float scale = GetUpScale(height);
            this.Width = _itemSize.Width * scale;
            this.Height = _itemSize.Height * scale;
            DateTimeEditView.SetPositionByCenter(this, _templateImageDateTime.CenterX, _templateImageDateTime.CenterY, this.Width, this.Height);
            this.UpdateTemplateDataScale(ScaleCheckTypes.Up);
        }
        /// <summary>
        /// Does nothing when given null, for example when TemplateItem is not a
        /// TemplateImageDateTime; otherwise the command is given a TemplateImageDateTime
        /// constructed from the snapshot rather than the argument itself.
        /// </summary>
        private void RegisterUndoChange(TemplateImageDateTime before)
        {
            if (before == null)
            {
                return;
            }
            TemplateImageDateTime afterTimeLabelData = new TemplateImageDateTime(before);
            ProjectManager.GetInstance().UndoManager.Push(
                new UndoManager.UndoCommand<EditViewControl.UndoCommonDelegateCommandArgs>(
                    ParentEditViewControl.UndoChangeDelegateCommand,
                    new EditViewControl.UndoCommonDelegateCommandArgs(ItemId, new TemplateImageDateTime(afterTimeLabelData))
                    )
                );
        }

        /// <summary>
        /// Copies centre, scale and Z order from the given item into the working data and redraws
        /// without recording undo. Size is the template's base Width and Height times the scale.
        /// The scale is then read back from the new Width, so Width 80 at scale 1.5 gives 120 and
        /// again 1.5.
        /// </summary>
        public override void SetVisualPropetryWithoutUndo(TemplateItemBase templateItem)
        {
            if (templateItem == null)
            {
                return;
            }
            TemplateImageDateTime modified = templateItem as TemplateImageDateTime;
            TemplateImageDateTime org = _templateImageDateTime;

            org.CenterX = modified.CenterX;
            org.CenterY = modified.CenterY;
            org.scale = modified.scale;
            org.zindex = modified.zindex;

            this.Width = org.Width * org.scale;
            this.Height = org.Height * org.scale;

            DateTimeEditView.SetPositionByCenter(this, org.CenterX, org.CenterY, this.Width, this.Height);
            // MoveZOrder can adjust the index it is given, so the value TemplateItem actually ends
            // up with is taken back.
            if (this.ZOrderIndex != org.zindex)
            {
                TemplateDataManager.MoveZOrder(TemplateItem, org.zindex);
                org.zindex = TemplateItem.zindex; //zindex調整するので、現在値で更新
            }
            org.scale = (float)(this.Width / _templateImageDateTime.Width);
            SetCanScale(ScaleCheckTypes.UpDown, org.scale, TEXT_SCALE_MIN, TEXT_SCALE_MAX);

            org.CopyTo(TemplateItem as TemplateImageDateTime);
            this.InvalidateVisual();
        }
    }
}
