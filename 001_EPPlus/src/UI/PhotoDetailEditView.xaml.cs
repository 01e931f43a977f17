/*
 * Shows a fixed, non-interactive caption for a template photo-details item: the date and/or file
 * name of the photo in the item's frame, each as a text block docked at the top of ImageDockPanel.
 * The constructor runs InitializeEditView, which looks up the frame's photo through the data
 * manager and builds each enabled caption with CreateTextBlock using the item's font settings. It
 * then places, sizes and rotates the view from the template values and turns off every editing
 * flag through SetDependencyProperty.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;
using System.Globalization;

namespace EPPlus.UI
{
    /// <summary>
    /// PhotoDetailEditView.xaml class
    /// </summary>
    internal partial class PhotoDetailEditView : EditViewItemBase
    {
        public Size _itemSize;
        private TemplatePhotoDetails _templatePhotodetails;

        /// <summary>
        /// min text size scale
        /// </summary>
        public float TEXT_SCALE_MIN => (float)(FontUtil.GetMinFontSize()/FontUtil.GetMaxFontSize());
        /// <summary>
        /// max text size scale
        /// </summary>
        public float TEXT_SCALE_MAX => 1.0f;

        /// <summary>
        /// item size
        /// </summary>
        public Size ItemSize {
            get => _itemSize;
            set => _itemSize = value;
        }

        public TemplatePhotoDetails TemplatePhotoDetails
        {
            get => _templatePhotodetails;
            set => _templatePhotodetails = value;
        }

        /// <summary>
        /// factory function for editviewitem
        /// </summary>
        /// <param name="templateDataManager"></param>
        /// <param name="templateItem"></param>
        /// <param name="parentCanvas"></param>
        /// <returns></returns>
        public static PhotoDetailEditView CreateEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)
            => new PhotoDetailEditView(templateDataManager, templateItem, parentCanvas);

        /// <summary>
        /// constructor
        /// </summary>
        public PhotoDetailEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItem, Canvas parentCanvas)  : base(templateDataManager,templateItem, parentCanvas)
        {
            InitializeComponent();
            InitializeEditView(templateDataManager, templateItem);
        }

        /// <summary>
        /// initialize view elements
        /// </summary>
        private void InitializeEditView(TemplateDataManager templateDataManager, TemplateItemBase templateItemBase)
        {
            // The item is taken as TemplatePhotoDetails, and TemplateItem gets a new object built
            // from it, so the working field and the item registered with the base are separate
            // instances.
            _templatePhotodetails= templateItemBase as TemplatePhotoDetails;

            TemplateItem = new TemplatePhotoDetails(_templatePhotodetails);

            // Drops any caption already in the panel before rebuilding.
            ImageDockPanel.Children.Clear();

            // Despite its name, "date" is the frame's photo record; it supplies both the cached
            // file for the date and the image path for the name.
            var date = TemplateDataManager.Data.GetFramePhoto(_templatePhotodetails.frameIndex);

            // With no photo in the frame, the method returns before any caption, position, size,
            // scale limit, id or flag is set.
            if (date == null)
            {
                return;
            }

            if (TemplatePhotoDetails.details.date)
            {
                TextBlock text = CreateTextBlock();

                // Example: a configured format "yyyy/MM/dd" becomes "yyyy/MM/dd HH:mm" when time
                // display is on.
                var dateTimeFormat = AppConfig.GetInstance().DateTimeFormat;
                if (AppConfig.GetInstance().TimeDisplays)
                {
                    dateTimeFormat += " HH:mm";
                }

                // The date is read from the cached copy in the template data directory, not from
                // the original image path.
                var date2 = ImageUtil.GetDateTime(Path.Combine(TemplateDataManager.TemplateDataDirPath, date.CachePath));

                // Invariant culture keeps month names and separators in the output independent of
                // the user's regional settings.
                text.Text = date2.ToString(dateTimeFormat,CultureInfo.InvariantCulture);
                // Both captions dock Top in the order they are added, so the date sits above the
                // file name.
                DockPanel.SetDock(text, Dock.Top);
                ImageDockPanel.Children.Add(text);
            }

            if (TemplatePhotoDetails.details.name)
            {
                TextBlock text = CreateTextBlock();
                // Only the file name of the original image path is shown; its directory is
                // dropped.
                text.Text = Path.GetFileName(date.imagepath);
                DockPanel.SetDock(text, Dock.Top);
                ImageDockPanel.Children.Add(text);
            }



            // topleft holds [x, y] and size holds [width, height] in canvas units from the
            // template.
            Canvas.SetLeft(this, _templatePhotodetails.topleft[0]);
            Canvas.SetTop(this, _templatePhotodetails.topleft[1]);
            this.Width = _templatePhotodetails.size[0];
            this.Height = _templatePhotodetails.size[1];
            this.RotateAngle = _templatePhotodetails.angle;
            this.ZOrderIndex = _templatePhotodetails.zindex;

            //target size for drawing, and used for calculation
            _itemSize = new Size(Width, Height);
            // Example: a 300 x 60 item with a minimum ratio of 0.25 gets a 75 x 15 minimum. The
            // maximum equals the template size because TEXT_SCALE_MAX is 1, so the text can shrink
            // but never grow past it.
            MinItemSize = new Size(_itemSize.Width * TEXT_SCALE_MIN, _itemSize.Height * TEXT_SCALE_MIN);
            MaxItemSize = new Size(_itemSize.Width * TEXT_SCALE_MAX, _itemSize.Height * TEXT_SCALE_MAX);
            this.ScaleMin = TEXT_SCALE_MIN;
            this.ScaleMax = TEXT_SCALE_MAX;

            this.ItemId = _templatePhotodetails.itemId;

            // Runs last so the flags apply after the item's layout values are in place.
            SetDependencyProperty();
        }

        private TextBlock CreateTextBlock()
        {
            Window win = GetOwnerWindow();

            TextBlock text = new TextBlock
            {
                TextWrapping = TextWrapping.NoWrap,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top

            };

            var fontInfo = _templatePhotodetails.fontInfo;

            // The font color array is read as [R, G, B, A]: index 3 is passed as alpha and indexes
            // 0 to 2 as red, green and blue.
            var color = Color.FromArgb((byte)fontInfo.color[3], (byte)fontInfo.color[0], (byte)fontInfo.color[1], (byte)fontInfo.color[2]);

            text.Foreground = new SolidColorBrush(color);
            text.FontFamily = new FontFamily(fontInfo.fontName);
            // The stored size is multiplied by FontUtil.GetDIP(). The layout transform then scales
            // the text by the base class's PRINT_DPI factors for the owner window.
            text.FontSize = Convert.ToDouble(fontInfo.size) * FontUtil.GetDIP();
            text.FontWeight = FontWeights.Normal;
            // Because wrapping is off, text wider than the view is cut with an ellipsis instead of
            // spilling over.
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.TextAlignment = TextAlignment.Left;
            text.LayoutTransform = new ScaleTransform(
                GetDPIScaleX(win, PRINT_DPI), GetDPIScaleY(win, PRINT_DPI));

            return text;
        }

        /// <summary>
        /// set dependency property with initialize view
        /// </summary>
        public void SetDependencyProperty()
        {
            // Every interaction flag is off, so the caption can't be selected, removed, moved,
            // scaled, rotated or reordered in z.
            this.IsSelectable = false;
            this.IsRemovable = false;
            this.CanMove = false;
            this.CanChangeMovableState = false;
            this.CanScaleUp = false;
            this.CanScaleDown = false;
            this.CanRotate = false;
            this.CanZIndexUp = false;
            this.CanZIndexDown = false;
        }

        /// <summary>
        /// Same Load and Copy values as PhotoEditView.TemplateType.
        /// </summary>
        public enum TemplateType
        {
            Load = 1,
            Copy = 2
        };
    }
}
