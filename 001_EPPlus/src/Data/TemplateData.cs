using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// テンプレート(.etdx の _info.json)のルート
    /// </summary>
    /// <remarks>
    /// Lower-case members are the JSON fields; upper-case members are computed and not written.
    /// paperSizeList holds the layouts the template offers, editedPaperSize the page being edited
    /// (null in a template that was never edited).
    /// </remarks>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateDataRoot
    {
        [JsonProperty]
        public string id { get; set; }

        /// <summary>
        /// "PA" (address side) or "CH", like the category's function; other values have no effect.
        /// </summary>
        [JsonProperty]
        public string function { get; set; }

        /// <summary>
        /// 0: either, 1: with border, 2: borderless
        /// </summary>
        [JsonProperty]
        public int borderType { get; set; }

        /// <summary>
        /// The layout may be turned between portrait and landscape.
        /// </summary>
        [JsonProperty]
        public bool rotatable { get; set; }

        [JsonProperty]
        public string thumbnail { get; set; }

        [JsonProperty]
        public List<TemplateData> paperSizeList { get; set; }

        [JsonProperty]
        public TemplateData editedPaperSize { get; set; }
    }

    /// <summary>
    /// One layout: a paper size with its items.
    /// </summary>
    /// <remarks>
    /// size and topleft are the layout area in print coordinates. Item centres are relative to the
    /// centre of the paper (see TemplateDataManager.ConvertCordinateX). The item lists are never
    /// null unless the file says so: the layout code walks them unchecked.
    /// </remarks>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateData
    {
        private static readonly string DISK_LABEL_PAPER_SIZE_ID = "DL";
        private static readonly string DISK_JACKET_PAPER_SIZE_ID = "JK";
        private static readonly string DISK_JACKET_1P_PAPER_SIZE_ID = "JK1P";

        [JsonProperty]
        public string paperSizeId { get; set; }

        [JsonProperty]
        public int[] size { get; set; }

        [JsonProperty]
        public int[] topleft { get; set; }

        /// <summary>
        /// 0: portrait (vertical), 1: landscape
        /// </summary>
        [JsonProperty]
        public int orientation { get; set; }

        [JsonProperty]
        public TemplateVergeData vergeData { get; set; }

        [JsonProperty]
        public TemplateBackgndData backgroundData { get; set; }

        [JsonProperty]
        public List<TemplatePhoto> photos { get; set; } = new List<TemplatePhoto>();

        [JsonProperty]
        public List<TemplateImageFrame> imageFrames { get; set; } = new List<TemplateImageFrame>();

        [JsonProperty]
        public List<TemplateMessage> messages { get; set; } = new List<TemplateMessage>();

        [JsonProperty]
        public List<TemplateClipart> cliparts { get; set; } = new List<TemplateClipart>();

        [JsonProperty]
        public List<TemplatePhotoDetails> photoDetails { get; set; } = new List<TemplatePhotoDetails>();

        [JsonProperty]
        public TemplateSender sender { get; set; }

        [JsonProperty]
        public TemplateSendee address { get; set; }

        public TemplateData()
        {
        }

        /// <summary>
        /// A deep copy: the items are copied too, so edits of the copy never reach the source.
        /// </summary>
        public TemplateData(TemplateData src)
        {
            if (src == null)
            {
                return;
            }
            paperSizeId = src.paperSizeId;
            size = src.size?.ToArray();
            topleft = src.topleft?.ToArray();
            orientation = src.orientation;
            vergeData = src.vergeData == null ? null : new TemplateVergeData(src.vergeData);
            backgroundData = src.backgroundData == null ? null : new TemplateBackgndData(src.backgroundData);
            photos = src.photos?.Select(o => new TemplatePhoto(o)).ToList();
            imageFrames = src.imageFrames?.Select(o => new TemplateImageFrame(o)).ToList();
            messages = src.messages?.Select(o => new TemplateMessage(o)).ToList();
            cliparts = src.cliparts?.Select(o => new TemplateClipart(o)).ToList();
            photoDetails = src.photoDetails?.Select(o => new TemplatePhotoDetails(o)).ToList();
            sender = src.sender == null ? null : new TemplateSender(src.sender);
            address = src.address == null ? null : new TemplateSendee(src.address);
        }

        public string PaperSizeID => paperSizeId;

        public int Left => topleft != null ? topleft[0] : 0;
        public int Top => topleft != null ? topleft[1] : 0;
        public int Width => size != null ? size[0] : 0;
        public int Height => size != null ? size[1] : 0;

        public bool IsVerticalLayout
        {
            get { return orientation != 1; }
            set { orientation = value ? 0 : 1; }
        }

        public bool IsDiskLabel => paperSizeId == DISK_LABEL_PAPER_SIZE_ID;
        public bool IsDiskJacket1P => paperSizeId == DISK_JACKET_1P_PAPER_SIZE_ID;
        public bool IsDiskJacket => paperSizeId == DISK_JACKET_PAPER_SIZE_ID || IsDiskJacket1P;

        /// <summary>
        /// Arc text is offered on disc labels.
        /// </summary>
        public bool IsArcTextSupported => IsDiskLabel;

        public bool IsPhotoDetails => photoDetails != null && photoDetails.Count > 0;

        public bool IsImageDateTimeSupported => !IsDiskLabel && !IsPhotoDetails;

        /// <summary>
        /// A layout drawn on a background image of its own takes no background colour or pattern.
        /// </summary>
        public bool CanSpecifyBackgroundColor => string.IsNullOrEmpty(backgroundData?.backgroundImage);

        /// <summary>
        /// The solid background colour (pattern type "C"); white when none is set.
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                var color = backgroundData?.backgroundPattern?.patternColor;
                return color != null ? TemplateFontInfo.ToColor(color) : Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
            }
            set
            {
                if (backgroundData == null)
                {
                    backgroundData = new TemplateBackgndData();
                }
                if (backgroundData.backgroundPattern == null)
                {
                    backgroundData.backgroundPattern = new TemplateBackgndPattern();
                }
                backgroundData.backgroundPattern.type = "C";
                backgroundData.backgroundPattern.patternColor = TemplateFontInfo.FromColor(value);
            }
        }

        /// <summary>
        /// The frame (white border) is on when vergeData says so; its width is VergeWidth.
        /// </summary>
        public bool IsFrameEnabled
        {
            get { return vergeData != null && vergeData.enabled; }
            set
            {
                if (vergeData == null)
                {
                    vergeData = new TemplateVergeData();
                }
                vergeData.enabled = value;
            }
        }

        /// <summary>
        /// Width of the frame in 1/360 inch.
        /// </summary>
        public int VergeWidth
        {
            get { return vergeData != null ? vergeData.width : 0; }
            set { vergeData.width = value; }
        }

        /// <summary>
        /// Photos placed in a frame (frameIndex 1 and up).
        /// </summary>
        public List<TemplatePhoto> FramePhotos => photos?.Where(o => o.frameIndex > 0).ToList();

        /// <summary>
        /// Photos placed freely (frameIndex 0 or below).
        /// </summary>
        public List<TemplatePhoto> AdditionalPhotos => photos?.Where(o => o.frameIndex <= 0).ToList();

        public TemplatePhoto GetFramePhoto(int frameIndex)
        {
            return photos?.FirstOrDefault(o => o.frameIndex > 0 && o.frameIndex == frameIndex);
        }

        public TemplateImageFrame GetPhotoFrame(int frameIndex)
        {
            return imageFrames?.FirstOrDefault(o => o.index == frameIndex);
        }
    }

    /// <summary>
    /// Base of every item of a layout.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateItemBase
    {
        [JsonProperty]
        public string itemId { get; set; }

        [JsonProperty]
        public int zindex { get; set; }

        /// <summary>
        /// A new item gets an id of its own; a copy keeps the id of its source.
        /// </summary>
        public TemplateItemBase()
        {
            SetNewItemId();
        }

        protected TemplateItemBase(TemplateItemBase src) : this()
        {
            if (src != null)
            {
                itemId = src.itemId;
                zindex = src.zindex;
            }
        }

        public void SetNewItemId()
        {
            itemId = Guid.NewGuid().ToString();
        }

        protected void CopyBaseTo(TemplateItemBase dst)
        {
            dst.itemId = itemId;
            dst.zindex = zindex;
        }
    }

    /// <summary>
    /// 余白(フチ)
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateVergeData
    {
        [JsonProperty]
        public bool enabled { get; set; }

        /// <summary>
        /// 1/360 inch
        /// </summary>
        [JsonProperty]
        public int width { get; set; }

        public TemplateVergeData()
        {
        }

        public TemplateVergeData(TemplateVergeData src)
        {
            if (src != null)
            {
                enabled = src.enabled;
                width = src.width;
            }
        }
    }

    /// <summary>
    /// 背景
    /// </summary>
    public class TemplateBackgndData : TemplateItemBase
    {
        /// <summary>
        /// File name of the template's own background image in the template folder.
        /// </summary>
        [JsonProperty]
        public string backgroundImage { get; set; }

        [JsonProperty]
        public TemplateBackgndPattern backgroundPattern { get; set; }

        public TemplateBackgndData()
        {
        }

        public TemplateBackgndData(TemplateBackgndData src) : base(src)
        {
            if (src != null)
            {
                backgroundImage = src.backgroundImage;
                backgroundPattern = src.backgroundPattern == null ? null : new TemplateBackgndPattern(src.backgroundPattern);
            }
        }
    }

    /// <summary>
    /// 背景パターン
    /// </summary>
    /// <remarks>
    /// type "C": solid colour patternColor (R, G, B, A); "D": tiled pattern file patternName; "O":
    /// tiled user image customImage.imageName. size "L" tiles large, anything else small.
    /// </remarks>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateBackgndPattern
    {
        [JsonProperty]
        public string type { get; set; }

        [JsonProperty]
        public string patternName { get; set; }

        [JsonProperty]
        public int[] patternColor { get; set; }

        [JsonProperty]
        public TemplatePhoto customImage { get; set; }

        [JsonProperty]
        public string size { get; set; }

        public TemplateBackgndPattern()
        {
        }

        public TemplateBackgndPattern(TemplateBackgndPattern src)
        {
            if (src != null)
            {
                type = src.type;
                patternName = src.patternName;
                patternColor = src.patternColor?.ToArray();
                customImage = src.customImage == null ? null : new TemplatePhoto(src.customImage);
                size = src.size;
            }
        }
    }
}
