/*
 * Puts the page's addressee item on the editing canvas as a fixed-size address block. The
 * constructor copies the template item into a private working copy and measures an AddressInfoView
 * for it at the item's stored size. It then centres the view on the item's stored centre. After a
 * move, UpdateTemplate writes the new centre into both the working copy and the committed
 * TemplateItem. Z-order changes go through TemplateDataManager, and UpdateWorkTemplateZIndex
 * copies the resulting zindex back into the working copy.
 */
namespace EPPlus.UI
{
    using System.Windows;
    using System.Windows.Controls;
    using EPPlus.Data;

    /// <summary>
    /// 宛名情報編集ビュー: shows the addressee of the page (laid out from the address book by the
    /// project). It can be selected and, outside the address-label templates, moved; it is never
    /// deleted, scaled or turned here.
    /// </summary>
    internal class SendeeEditView : EditViewItemBase
    {
        /// <summary>
        /// 現在の宛名情報を保持します。
        /// </summary>
        private readonly TemplateSendee _templateSendee;

        /// <summary>
        /// コントロールを作成します。
        /// </summary>
        /// <param name="templateDataManager">テンプレートデータマネージャです。</param>
        /// <param name="templateItem">テンプレート宛名アイテムです。</param>
        /// <param name="parentCanvas">親キャンバスです。</param>
        public SendeeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
            : base(templateDataManager, templateItem, parentCanvas)
        {
            this.InitializeComponent();

            // Working copy of the addressee; the view info and layout below read from it, not from
            // the passed item.
            this._templateSendee = new TemplateSendee(templateItem as TemplateSendee);

            var sendeeViewInfo = new SendeeViewInfo(this._templateSendee);
            var ownerWindow = GetOwnerWindow();
            // The scales must be set before the two Initialize calls, which measure with them.
            sendeeViewInfo.ScaleX = GetDPIScaleX(ownerWindow, PRINT_DPI);
            sendeeViewInfo.ScaleY = GetDPIScaleY(ownerWindow, PRINT_DPI);
            sendeeViewInfo.InitializeNameSet();
            sendeeViewInfo.InitializeFontSize();

            // size holds width then height, so the array needs at least two entries.
            var size = new Size(this._templateSendee.size[0], this._templateSendee.size[1]);
            var ctrl = new AddressInfoView { DataContext = sendeeViewInfo };
            // Measure, Arrange and UpdateLayout lay out the address block at exactly the item's
            // size before it joins the panel.
            ctrl.Measure(size);
            ctrl.Arrange(new Rect(size));
            ctrl.UpdateLayout();
            this.ImageDockPanel.Children.Add(ctrl);

            this.Width = size.Width;
            this.Height = size.Height;
            SetPositionByCenter(this, this._templateSendee.center[0], this._templateSendee.center[1], this.Width, this.Height);

            this.ZOrderIndex = this._templateSendee.zindex;
            this.ItemId = this._templateSendee.itemId;
            this.IsSelectable = true;
            this.CanMove = !templateDataManager.IsPAFunction();
            this.CanChangeMovableState = false;
            this.CanRotate = false;
            this.ResizeThumbVisibility = Visibility.Collapsed;
            // The z-order button states are worked out once here, from the committed item.
            this.CanZIndexUp = this.TemplateDataManager.CanMoveToUpper(this.TemplateItem);
            this.CanZIndexDown = this.TemplateDataManager.CanMoveToLower(this.TemplateItem);
        }

        /// <summary>
        /// テンプレートデータに宛名の位置を保存します。
        /// </summary>
        protected override void UpdateTemplate()
        {
            Point p = this.GetCenterPointInCenterCordinate();
            // Each copy gets its own array, so a later change to one centre does not show in the
            // other.
            this._templateSendee.center = new float[] { (float)p.X, (float)p.Y };
            (this.TemplateItem as TemplateSendee).center = new float[] { (float)p.X, (float)p.Y };
        }

        protected override void UpdateWorkTemplateZIndex()
        {
            // The committed item holds the z-order; the working copy only follows it.
            this._templateSendee.zindex = this.TemplateItem.zindex;
        }

        public override void MoveToLower()
        {
            // The flag was fixed in the constructor, so a request that was not possible then is
            // ignored.
            if (this.CanZIndexDown)
            {
                this.TemplateDataManager.MoveToLower(this.TemplateItem);
            }
        }

        public override void MoveToUpper()
        {
            if (this.CanZIndexUp)
            {
                this.TemplateDataManager.MoveToUpper(this.TemplateItem);
            }
        }
    }
}
