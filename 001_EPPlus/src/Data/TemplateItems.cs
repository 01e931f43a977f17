/*
 * Data classes for the items placed on a template, read and written as JSON with Newtonsoft.Json:
 * photos with their crop and auto-correction settings, photo frames, date stamps, text, arc text,
 * cliparts and photo-detail boxes. The item types derive from TemplateItemBase and each has a copy
 * constructor that builds a deep copy. Arrays are cloned with ToArray and nested objects are
 * rebuilt through their own copy constructors, so editing a copy never changes its source.
 * PascalCase properties are views over the lowercase JSON members and read and write the same
 * storage. The helper classes use opt-in serialization, so only their [JsonProperty] members reach
 * the JSON.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EPPlus.Data
{
    /// <summary>
    /// 写真
    /// </summary>
    /// <remarks>
    /// frameIndex 0 is a freely placed photo, 1 and up the photo of the frame with that index.
    /// imageName (CachePath) is the file name of the copy in the template folder, imagepath the
    /// file the user chose. center is relative to the centre of the paper.
    /// </remarks>
    public class TemplatePhoto : TemplateItemBase
    {
        [JsonProperty]
        public string imagepath { get; set; }

        [JsonProperty]
        public string imageName { get; set; }

        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        [JsonProperty]
        public float angle { get; set; }

        /// <summary>
        /// Relative to the decoded and rotated size of the image.
        /// </summary>
        [JsonProperty]
        public float scale { get; set; } = 1.0f;

        [JsonProperty]
        public double decodeScale { get; set; } = 1.0;

        [JsonProperty]
        public int originalWidth { get; set; }

        [JsonProperty]
        public int originalHeight { get; set; }

        [JsonProperty]
        public int frameIndex { get; set; }

        [JsonProperty]
        public TemplateApfInfo apfInfo { get; set; }

        [JsonProperty]
        public TemplatePhotoCrop crop { get; set; }

        public TemplatePhoto()
        {
        }

        /// <summary>
        /// Chains to the base copy constructor and then to CopyTo; a null source leaves every
        /// member at its default, so a null center stays a two-element array.
        /// </summary>
        public TemplatePhoto(TemplatePhoto src) : base(src)
        {
            src?.CopyTo(this);
        }

        /// <summary>
        /// Another name for imageName; reading or writing either one changes the same value.
        /// </summary>
        public string CachePath
        {
            get { return imageName; }
            set { imageName = value; }
        }

        /// <summary>
        /// These accessors index center directly. CopyTo carries a null center over as null, so
        /// center must hold two entries before they are used.
        /// </summary>
        public float CenterX
        {
            get { return center[0]; }
            set { center[0] = value; }
        }

        public float CenterY
        {
            get { return center[1]; }
            set { center[1] = value; }
        }

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public double DecodeScale
        {
            get { return decodeScale; }
            set { decodeScale = value; }
        }

        public int OriginalWidth
        {
            get { return originalWidth; }
            set { originalWidth = value; }
        }

        public int OriginalHeight
        {
            get { return originalHeight; }
            set { originalHeight = value; }
        }

        /// <summary>
        /// Copies the base part through CopyBaseTo and then each photo member. center is cloned and
        /// apfInfo and crop are rebuilt, so dst shares no mutable object with this photo. A member
        /// added to TemplatePhoto must also be added here, or copies will drop it.
        /// </summary>
        public void CopyTo(TemplatePhoto dst)
        {
            CopyBaseTo(dst);
            dst.imagepath = imagepath;
            dst.imageName = imageName;
            dst.center = center?.ToArray();
            dst.angle = angle;
            dst.scale = scale;
            dst.decodeScale = decodeScale;
            dst.originalWidth = originalWidth;
            dst.originalHeight = originalHeight;
            dst.frameIndex = frameIndex;
            // A null apfInfo stays null in the copy; no empty settings object is created for it.
            dst.apfInfo = apfInfo == null ? null : new TemplateApfInfo(apfInfo);
            dst.crop = crop == null ? null : new TemplatePhotoCrop(crop);
        }
    }

    /// <summary>
    /// 写真の切り抜き
    /// </summary>
    /// <remarks>
    /// rect is x, y, width, height in pixels of the original image.
    /// </remarks>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplatePhotoCrop
    {
        /// <summary>
        /// The numeric values are what the JSON stores in type, since type is an int and not this
        /// enum.
        /// </summary>
        public enum CropType
        {
            Rectangle = 0,
            Ellipse = 1,
        }

        [JsonProperty]
        public int type { get; set; }

        [JsonProperty]
        public int[] rect { get; set; }

        public TemplatePhotoCrop()
        {
        }

        /// <summary>
        /// A null source leaves type at 0 (Rectangle) and rect null.
        /// </summary>
        public TemplatePhotoCrop(TemplatePhotoCrop src)
        {
            src?.CopyTo(this);
        }

        /// <summary>
        /// The getter needs exactly four entries. For example, rect [10, 20, 300, 200] gives
        /// Int32Rect(10, 20, 300, 200), while a null rect or one of any other length gives
        /// Int32Rect.Empty. The setter always replaces the array with a new four-entry one.
        /// </summary>
        public Int32Rect Rect
        {
            get { return rect != null && rect.Length == 4 ? new Int32Rect(rect[0], rect[1], rect[2], rect[3]) : Int32Rect.Empty; }
            set { rect = new int[] { value.X, value.Y, value.Width, value.Height }; }
        }

        /// <summary>
        /// Only the crop shapes this version knows are valid.
        /// </summary>
        public bool IsValid => Enum.IsDefined(typeof(CropType), type);

        /// <summary>
        /// rect is cloned, so later edits to either crop's array do not reach the other.
        /// </summary>
        public void CopyTo(TemplatePhotoCrop dst)
        {
            dst.type = type;
            dst.rect = rect?.ToArray();
        }

        /// <summary>
        /// The outline of the crop shape in a unit square; the caller stretches it to the photo.
        /// </summary>
        public static Geometry GetCropTypePathData(int type)
        {
            // Any int can be cast here. Values that are not Ellipse fall into the default branch:
            // type 1 gives an ellipse, while 0 or an unknown value such as 5 gives a rectangle.
            // This differs from IsValid, which rejects 5.
            switch ((CropType)type)
            {
                case CropType.Ellipse:
                    return new EllipseGeometry(new Rect(0, 0, 1, 1));
                default:
                    return new RectangleGeometry(new Rect(0, 0, 1, 1));
            }
        }
    }

    /// <summary>
    /// 自動画像補正(APF)の設定
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateApfInfo
    {
        /// <summary>
        /// The lowercase member names are the strings written to JSON by the StringEnumConverter on
        /// mode, so renaming one changes the file format.
        /// </summary>
        public enum ModeEnum
        {
            off,
            auto,
            hdr,
        }

        /// <summary>
        /// Serialized as "off", "auto" or "hdr" instead of 0, 1 or 2.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public ModeEnum mode { get; set; }

        public TemplateApfInfo()
        {
        }

        /// <summary>
        /// A null source leaves mode at off, the enum's zero value.
        /// </summary>
        public TemplateApfInfo(TemplateApfInfo src)
        {
            src?.CopyTo(this);
        }

        public void CopyTo(TemplateApfInfo dst)
        {
            dst.mode = mode;
        }
    }

    /// <summary>
    /// 写真フレーム
    /// </summary>
    /// <remarks>
    /// topleft and size are in canvas coordinates (top-left origin). index numbers the frames from
    /// 1; a photo of the frame has the same frameIndex.
    /// </remarks>
    public class TemplateImageFrame : TemplateItemBase
    {
        /// <summary>
        /// Stored as the text "fill" or "fit" through the converter on fitting, so these names are
        /// part of the JSON format.
        /// </summary>
        public enum Fitting
        {
            fill,
            fit,
        }

        [JsonProperty]
        public int index { get; set; }

        [JsonProperty]
        public float[] topleft { get; set; } = new float[2];

        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float angle { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public Fitting fitting { get; set; }

        /// <summary>
        /// The date stamp shown on the frame's photo, if any.
        /// </summary>
        [JsonProperty]
        public TemplateImageDateTime DateInfo { get; set; }

        public TemplateImageFrame()
        {
        }

        /// <summary>
        /// Unlike the other items, the frame copies its members right here and has no CopyTo.
        /// topleft and size are cloned and DateInfo is rebuilt, so a new frame member has to be
        /// added to this block.
        /// </summary>
        public TemplateImageFrame(TemplateImageFrame src) : base(src)
        {
            if (src != null)
            {
                index = src.index;
                topleft = src.topleft?.ToArray();
                size = src.size?.ToArray();
                angle = src.angle;
                fitting = src.fitting;
                DateInfo = src.DateInfo == null ? null : new TemplateImageDateTime(src.DateInfo);
            }
        }

        /// <summary>
        /// These read-only accessors index the arrays directly and throw if topleft or size was
        /// copied as null or has fewer than two entries.
        /// </summary>
        public float Left => topleft[0];
        public float Top => topleft[1];
        public int Width => size[0];
        public int Height => size[1];
    }

    /// <summary>
    /// 写真の日付
    /// </summary>
    public class TemplateImageDateTime : TemplateItemBase
    {
        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float scale { get; set; } = 1.0f;

        public TemplateImageDateTime()
        {
        }

        /// <summary>
        /// Copies through the base constructor and then CopyTo; with a null source, center and size
        /// keep their new two-element arrays and scale stays 1.
        /// </summary>
        public TemplateImageDateTime(TemplateImageDateTime src) : base(src)
        {
            src?.CopyTo(this);
        }

        public float CenterX
        {
            get { return center[0]; }
            set { center[0] = value; }
        }

        public float CenterY
        {
            get { return center[1]; }
            set { center[1] = value; }
        }

        /// <summary>
        /// Unlike the clipart, the size here can only be changed through the size array itself.
        /// </summary>
        public int Width => size[0];
        public int Height => size[1];

        /// <summary>
        /// CopyBaseTo runs first, then the stamp's own members; both arrays are cloned.
        /// </summary>
        public void CopyTo(TemplateImageDateTime dst)
        {
            CopyBaseTo(dst);
            dst.center = center?.ToArray();
            dst.size = size?.ToArray();
            dst.scale = scale;
        }
    }

    /// <summary>
    /// テキスト
    /// </summary>
    /// <remarks>
    /// A textframe is a text box of the template and may stay empty; wordart is text the user
    /// adds. arcInfo is set for text along an arc.
    /// </remarks>
    public class TemplateMessage : TemplateItemBase
    {
        /// <summary>
        /// Written to JSON by name ("textframe" or "wordart") through the converter on type.
        /// </summary>
        public enum Type
        {
            textframe,
            wordart,
        }

        [JsonProperty]
        public string content { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public Type type { get; set; }

        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float angle { get; set; }

        [JsonProperty]
        public float scale { get; set; } = 1.0f;

        [JsonProperty]
        public TemplateArcInfo arcInfo { get; set; }

        // The text's look, which the text view draws and the text panel edits: font, size and
        // colour, bold, vertical writing, alignment (TextViewAlignment) and the edge colour (none
        // without an edge).
        [JsonProperty]
        public TemplateFontInfo fontInfo { get; set; }

        [JsonProperty]
        public bool bold { get; set; }

        [JsonProperty]
        public bool vertical { get; set; }

        /// <summary>
        /// Kept as a plain int in the JSON; the comment above fontInfo names TextViewAlignment as
        /// its meaning.
        /// </summary>
        [JsonProperty]
        public int alignment { get; set; }

        [JsonProperty]
        public int[] edgeColor { get; set; }

        public TemplateMessage()
        {
        }

        /// <summary>
        /// A null source leaves content, fontInfo, arcInfo and edgeColor null and scale at 1.
        /// </summary>
        public TemplateMessage(TemplateMessage src) : base(src)
        {
            src?.CopyTo(this);
        }

        public float CenterX
        {
            get { return center[0]; }
            set { center[0] = value; }
        }

        public float CenterY
        {
            get { return center[1]; }
            set { center[1] = value; }
        }

        /// <summary>
        /// All three arrays are cloned, and arcInfo and fontInfo are rebuilt through their copy
        /// constructors. A new text member must be added here too.
        /// </summary>
        public void CopyTo(TemplateMessage dst)
        {
            CopyBaseTo(dst);
            dst.content = content;
            dst.type = type;
            dst.center = center?.ToArray();
            dst.size = size?.ToArray();
            dst.angle = angle;
            dst.scale = scale;
            dst.arcInfo = arcInfo == null ? null : new TemplateArcInfo(arcInfo);
            dst.fontInfo = fontInfo == null ? null : new TemplateFontInfo(fontInfo);
            dst.bold = bold;
            dst.vertical = vertical;
            dst.alignment = alignment;
            // A null edgeColor stays null, which the comment above fontInfo describes as having no
            // edge.
            dst.edgeColor = edgeColor?.ToArray();
        }
    }

    /// <summary>
    /// 円弧テキスト(角度は度)
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateArcInfo
    {
        [JsonProperty]
        public float startAngle { get; set; }

        [JsonProperty]
        public float endAngle { get; set; }

        public TemplateArcInfo()
        {
        }

        /// <summary>
        /// Copies both angles field by field; a null source leaves both at 0.
        /// </summary>
        public TemplateArcInfo(TemplateArcInfo src)
        {
            if (src != null)
            {
                startAngle = src.startAngle;
                endAngle = src.endAngle;
            }
        }
    }

    /// <summary>
    /// スタンプ(イラスト)
    /// </summary>
    /// <remarks>
    /// clipartName is the file name in the template folder; size is the image's own size, which
    /// scale multiplies.
    /// </remarks>
    public class TemplateClipart : TemplateItemBase
    {
        public enum Kind
        {
            stamp,
            qrcode,
        }

        /// <summary>
        /// A name, not a path; code that loads the image joins it with the template folder.
        /// </summary>
        [JsonProperty]
        public string clipartName { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        public Kind type { get; set; }

        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float angle { get; set; }

        [JsonProperty]
        public float scale { get; set; } = 1.0f;

        /// <summary>
        /// Saved and copied together with scale; this class itself sets no limit on scale.
        /// </summary>
        [JsonProperty]
        public float maxScale { get; set; } = 1.0f;

        public TemplateClipart()
        {
        }

        public TemplateClipart(TemplateClipart src) : base(src)
        {
            src?.CopyTo(this);
        }

        public float CenterX
        {
            get { return center[0]; }
            set { center[0] = value; }
        }

        public float CenterY
        {
            get { return center[1]; }
            set { center[1] = value; }
        }

        /// <summary>
        /// The setters write into the size array in place, which is safe after CopyTo because each
        /// copy has its own array.
        /// </summary>
        public int Width
        {
            get { return size[0]; }
            set { size[0] = value; }
        }

        public int Height
        {
            get { return size[1]; }
            set { size[1] = value; }
        }

        /// <summary>
        /// Copies the base part first and then every clipart member, cloning center and size.
        /// </summary>
        public void CopyTo(TemplateClipart dst)
        {
            CopyBaseTo(dst);
            dst.clipartName = clipartName;
            dst.type = type;
            dst.center = center?.ToArray();
            dst.size = size?.ToArray();
            dst.angle = angle;
            dst.scale = scale;
            dst.maxScale = maxScale;
        }
    }

    /// <summary>
    /// 写真の詳細(撮影日・ファイル名)の表示枠
    /// </summary>
    public class TemplatePhotoDetails : TemplateItemBase
    {
        [JsonProperty]
        public TemplatePhotoDetailsItems details { get; set; }

        [JsonProperty]
        public TemplateFontInfo fontInfo { get; set; }

        /// <summary>
        /// The frame whose photo is described.
        /// </summary>
        [JsonProperty]
        public int frameIndex { get; set; }

        [JsonProperty]
        public float[] topleft { get; set; } = new float[2];

        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float angle { get; set; }

        public TemplatePhotoDetails()
        {
        }

        /// <summary>
        /// Copies field by field like the frame. TemplatePhotoDetailsItems has no copy constructor,
        /// so its date and name flags are copied inline on the next line, and any flag added to
        /// that class has to be added there as well.
        /// </summary>
        public TemplatePhotoDetails(TemplatePhotoDetails src) : base(src)
        {
            if (src != null)
            {
                // A new items object is built, so toggling date or name on the copy does not
                // change the source.
                details = src.details == null ? null : new TemplatePhotoDetailsItems { date = src.details.date, name = src.details.name };
                fontInfo = src.fontInfo == null ? null : new TemplateFontInfo(src.fontInfo);
                frameIndex = src.frameIndex;
                topleft = src.topleft?.ToArray();
                size = src.size?.ToArray();
                angle = src.angle;
            }
        }
    }

    /// <summary>
    /// 写真の詳細に表示する項目
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplatePhotoDetailsItems
    {
        /// <summary>
        /// Shows the shooting date of the frame's photo when true.
        /// </summary>
        [JsonProperty]
        public bool date { get; set; }

        /// <summary>
        /// Shows the file name of the frame's photo when true.
        /// </summary>
        [JsonProperty]
        public bool name { get; set; }
    }
}
