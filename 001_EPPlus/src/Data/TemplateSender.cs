/*
 * Data model for the sender and recipient blocks of a postcard template, read and written as JSON
 * with Newtonsoft.Json. Every class with a copy constructor makes a deep copy: nested objects are
 * rebuilt through their own copy constructors, and arrays and lists are duplicated with ToArray or
 * ToList, so changing a copy never alters the source's nested objects or collections. Font changes
 * made on a TemplateSender reach both the block's font and the sender info's font. Colours are
 * kept as integer arrays and converted to and from the WPF Color type on access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;

namespace EPPlus.Data
{
    /// <summary>
    /// 差出人
    /// </summary>
    /// <remarks>
    /// addressGroup and postcodeGroup are the template's boxes; the text comes from senderInfo.
    /// size is the unscaled size of the block, scale its zoom.
    /// </remarks>
    public class TemplateSender : TemplateItemBase
    {
        [JsonProperty]
        public TemplateSenderInfo senderInfo { get; set; }

        [JsonProperty]
        public TemplateFontInfo fontInfo { get; set; }

        [JsonProperty]
        public bool show { get; set; } = true;

        [JsonProperty]
        public TemplateAddressGroup addressGroup { get; set; }

        [JsonProperty]
        public TemplatePostcodeGroup postcodeGroup { get; set; }

        /// <summary>
        /// Two elements, X at index 0 and Y at index 1, read and written in place by CenterX and
        /// CenterY.
        /// </summary>
        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        /// <summary>
        /// Width at index 0 and height at index 1; ScaledWidth and ScaledHeight multiply these by
        /// scale.
        /// </summary>
        [JsonProperty]
        public int[] size { get; set; } = new int[2];

        [JsonProperty]
        public float scale { get; set; } = 1.0f;

        public TemplateSender()
        {
        }

        /// <summary>
        /// When src is null the fields keep their initialisers: show is true, scale is 1, and
        /// center and size are fresh two-element arrays of zeros.
        /// </summary>
        public TemplateSender(TemplateSender src) : base(src)
        {
            src?.CopyTo(this);
        }

        public float CenterX
        {
            // Indexes the array directly, so center must hold at least two elements.
            get { return center[0]; }
            set { center[0] = value; }
        }

        public float CenterY
        {
            get { return center[1]; }
            set { center[1] = value; }
        }

        /// <summary>
        /// Read-only views over size; change the size array itself to resize the block.
        /// </summary>
        public int Width => size[0];
        public int Height => size[1];

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        /// <summary>
        /// Example: size {200, 100} with scale 1.5 gives ScaledWidth 300.0 and ScaledHeight 150.0.
        /// </summary>
        public double ScaledWidth => Width * scale;
        public double ScaledHeight => Height * scale;

        public void SetFont(string fontName)
        {
            // Goes through SetOnFonts so the block font and the sender info font get the same
            // name.
            SetOnFonts(font => font.fontName = fontName);
        }

        public void SetFontColor(Color color)
        {
            SetOnFonts(font => font.Color = color);
        }

        /// <summary>Applies a change to the block's font and to the sender info's font.</summary>
        private void SetOnFonts(Action<TemplateFontInfo> set)
        {
            set(fontInfo ?? (fontInfo = new TemplateFontInfo()));
            // Without sender info only the block font changes; no TemplateSenderInfo is created
            // here, though a missing fontInfo is.
            if (senderInfo != null)
            {
                set(senderInfo.fontInfo ?? (senderInfo.fontInfo = new TemplateFontInfo()));
            }
        }

        /// <summary>
        /// Deep copy into dst: each nested object is rebuilt and each array duplicated, and a null
        /// member stays null on dst.
        /// </summary>
        public void CopyTo(TemplateSender dst)
        {
            CopyBaseTo(dst);
            dst.senderInfo = senderInfo == null ? null : new TemplateSenderInfo(senderInfo);
            dst.fontInfo = fontInfo == null ? null : new TemplateFontInfo(fontInfo);
            dst.show = show;
            dst.addressGroup = addressGroup == null ? null : new TemplateAddressGroup(addressGroup);
            dst.postcodeGroup = postcodeGroup == null ? null : new TemplatePostcodeGroup(postcodeGroup);
            // ToArray gives dst its own arrays, so setting CenterX on the copy leaves the source
            // where it was.
            dst.center = center?.ToArray();
            dst.size = size?.ToArray();
            dst.scale = scale;
        }
    }

    /// <summary>
    /// 宛先(宛名面)
    /// </summary>
    /// <remarks>
    /// The address lines, company, department and title are held as the content of the
    /// addressGroup boxes; the names and the postcode directly.
    /// </remarks>
    public class TemplateSendee : TemplateItemBase
    {
        [JsonProperty]
        public string familyName { get; set; }

        [JsonProperty]
        public string firstName { get; set; }

        [JsonProperty]
        public string honorific { get; set; }

        [JsonProperty]
        public List<string> jointNames { get; set; }

        [JsonProperty]
        public List<string> jointHonorifics { get; set; }

        [JsonProperty]
        public TemplateAddressGroup addressGroup { get; set; }

        [JsonProperty]
        public TemplatePostcodeGroup postcodeGroup { get; set; }

        [JsonProperty]
        public float[] center { get; set; } = new float[2];

        /// <summary>
        /// No initialiser, unlike TemplateSender.size, so this stays null unless it is set or read
        /// from JSON.
        /// </summary>
        [JsonProperty]
        public int[] size { get; set; }

        public TemplateSendee()
        {
        }

        /// <summary>
        /// Deep copy; when src is null the center array stays two zeros and the other fields stay
        /// null.
        /// </summary>
        public TemplateSendee(TemplateSendee src) : base(src)
        {
            if (src != null)
            {
                familyName = src.familyName;
                firstName = src.firstName;
                honorific = src.honorific;
                // New lists holding the same strings; adding or removing names on the copy leaves
                // the source list as it was.
                jointNames = src.jointNames?.ToList();
                jointHonorifics = src.jointHonorifics?.ToList();
                addressGroup = src.addressGroup == null ? null : new TemplateAddressGroup(src.addressGroup);
                postcodeGroup = src.postcodeGroup == null ? null : new TemplatePostcodeGroup(src.postcodeGroup);
                center = src.center?.ToArray();
                size = src.size?.ToArray();
            }
        }

        /// <summary>
        /// No name, postcode or address line is filled in.
        /// </summary>
        public bool IsEmpty =>
            string.IsNullOrWhiteSpace(familyName) && string.IsNullOrWhiteSpace(firstName) &&
            string.IsNullOrWhiteSpace(postcodeGroup?.postCode) &&
            string.IsNullOrWhiteSpace(addressGroup?.address1?.content) &&
            string.IsNullOrWhiteSpace(addressGroup?.address2?.content);
    }

    /// <summary>
    /// 住所ブロックの各枠
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateAddressGroup
    {
        [JsonProperty]
        public TemplateAddressItem address1 { get; set; }

        [JsonProperty]
        public TemplateAddressItem address2 { get; set; }

        [JsonProperty]
        public TemplateAddressItem company { get; set; }

        [JsonProperty]
        public TemplateAddressItem department { get; set; }

        [JsonProperty]
        public TemplateAddressItem title { get; set; }

        /// <summary>
        /// Name box used when no company, department or title is shown; nameSetCompany takes its
        /// place otherwise.
        /// </summary>
        [JsonProperty]
        public TemplateAddressItem nameSet { get; set; }

        /// <summary>
        /// The name box used when a company, department or title is shown.
        /// </summary>
        [JsonProperty]
        public TemplateAddressItem nameSetCompany { get; set; }

        [JsonProperty]
        public TemplateAddressItem phone { get; set; }

        [JsonProperty]
        public TemplateAddressItem email { get; set; }

        public TemplateAddressGroup()
        {
        }

        /// <summary>
        /// Copies each of the nine boxes through Copy, so a box missing on src stays null here.
        /// </summary>
        public TemplateAddressGroup(TemplateAddressGroup src)
        {
            if (src != null)
            {
                address1 = Copy(src.address1);
                address2 = Copy(src.address2);
                company = Copy(src.company);
                department = Copy(src.department);
                title = Copy(src.title);
                nameSet = Copy(src.nameSet);
                nameSetCompany = Copy(src.nameSetCompany);
                phone = Copy(src.phone);
                email = Copy(src.email);
            }
        }

        /// <summary>
        /// Yields the boxes in this fixed order with null ones skipped; a group with no boxes
        /// yields an empty sequence.
        /// </summary>
        internal IEnumerable<TemplateAddressItem> Items =>
            new[] { address1, address2, company, department, title, nameSet, nameSetCompany, phone, email }.Where(o => o != null);

        /// <summary>
        /// Keeps null as null instead of creating an empty item, so a box that is absent stays
        /// absent after the copy.
        /// </summary>
        private static TemplateAddressItem Copy(TemplateAddressItem src)
        {
            return src == null ? null : new TemplateAddressItem(src);
        }
    }

    /// <summary>
    /// 住所ブロックの枠
    /// </summary>
    /// <remarks>
    /// relativeCoordinates is the top-left relative to the block; layout "vertical" or
    /// "horizontal".
    /// </remarks>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateAddressItem
    {
        [JsonProperty]
        public string content { get; set; }

        /// <summary>
        /// Offsets are relative to the block's top-left.
        /// </summary>
        [JsonProperty]
        public List<int> relativeCoordinates { get; set; }

        [JsonProperty]
        public List<int> size { get; set; }

        [JsonProperty]
        public string layout { get; set; }

        [JsonProperty]
        public TemplateFontInfo fontInfo { get; set; }

        /// <summary>
        /// Only stored and copied here; nothing in this class converts content.
        /// </summary>
        [JsonProperty]
        public bool convertFullWidth { get; set; }

        [JsonProperty]
        public bool convertChineseNumeral { get; set; }

        public TemplateAddressItem()
        {
        }

        /// <summary>
        /// Copies the font through its copy constructor and duplicates the coordinate and size
        /// lists, so the copy can be moved without moving src.
        /// </summary>
        public TemplateAddressItem(TemplateAddressItem src)
        {
            if (src != null)
            {
                content = src.content;
                relativeCoordinates = src.relativeCoordinates?.ToList();
                size = src.size?.ToList();
                layout = src.layout;
                fontInfo = src.fontInfo == null ? null : new TemplateFontInfo(src.fontInfo);
                convertFullWidth = src.convertFullWidth;
                convertChineseNumeral = src.convertChineseNumeral;
            }
        }
    }

    /// <summary>
    /// 郵便番号の枠(7 または 9 個)
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplatePostcodeGroup
    {
        /// <summary>
        /// The postcode text; the boxes in postcodes hold only layout and font.
        /// </summary>
        [JsonProperty]
        public string postCode { get; set; }

        [JsonProperty]
        public List<TemplateAddressItem> postcodes { get; set; }

        public TemplatePostcodeGroup()
        {
        }

        public TemplatePostcodeGroup(TemplatePostcodeGroup src)
        {
            if (src != null)
            {
                postCode = src.postCode;
                // Each box goes through the TemplateAddressItem copy constructor, so a null entry
                // becomes a blank item rather than staying null.
                postcodes = src.postcodes?.Select(o => new TemplateAddressItem(o)).ToList();
            }
        }
    }

    /// <summary>
    /// 差出人情報(ユーザー設定 SenderInfo にも JSON で保存される)
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateSenderInfo
    {
        [JsonProperty]
        public TemplateAddressInfo addressInfo { get; set; }

        [JsonProperty]
        public TemplateNameInfo nameInfo { get; set; }

        /// <summary>
        /// Joint names.
        /// </summary>
        [JsonProperty]
        public List<TemplateFamilyInfo> familyInfo { get; set; }

        [JsonProperty]
        public List<string> phone { get; set; }

        [JsonProperty]
        public List<string> email { get; set; }

        [JsonProperty]
        public TemplateFontInfo fontInfo { get; set; }

        public TemplateSenderInfo()
        {
        }

        /// <summary>
        /// Delegates to CopyTo; a null src leaves every member null.
        /// </summary>
        public TemplateSenderInfo(TemplateSenderInfo src)
        {
            src?.CopyTo(this);
        }

        /// <summary>
        /// Nothing that would be printed is filled in.
        /// </summary>
        public bool IsEmpty =>
            string.IsNullOrWhiteSpace(addressInfo?.post) &&
            string.IsNullOrWhiteSpace(addressInfo?.address1) &&
            string.IsNullOrWhiteSpace(addressInfo?.address2) &&
            string.IsNullOrWhiteSpace(nameInfo?.familyName) &&
            string.IsNullOrWhiteSpace(nameInfo?.firstName) &&
            (familyInfo == null || familyInfo.All(o => string.IsNullOrWhiteSpace(o?.name))) &&
            (phone == null || phone.All(string.IsNullOrWhiteSpace)) &&
            (email == null || email.All(string.IsNullOrWhiteSpace));

        /// <summary>
        /// TemplateAddressInfo, TemplateNameInfo and TemplateFamilyInfo have no copy constructors,
        /// so they are rebuilt field by field here, and a null member stays null.
        /// </summary>
        public void CopyTo(TemplateSenderInfo dst)
        {
            dst.addressInfo = addressInfo == null ? null : new TemplateAddressInfo
            {
                post = addressInfo.post,
                address1 = addressInfo.address1,
                address2 = addressInfo.address2,
            };
            dst.nameInfo = nameInfo == null ? null : new TemplateNameInfo
            {
                familyName = nameInfo.familyName,
                firstName = nameInfo.firstName,
            };
            // Null entries stay null, which keeps the joint names at the same positions as in the
            // source.
            dst.familyInfo = familyInfo?.Select(o => o == null ? null : new TemplateFamilyInfo { name = o.name }).ToList();
            dst.phone = phone?.ToList();
            dst.email = email?.ToList();
            dst.fontInfo = fontInfo == null ? null : new TemplateFontInfo(fontInfo);
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateAddressInfo
    {
        [JsonProperty]
        public string post { get; set; }

        [JsonProperty]
        public string address1 { get; set; }

        [JsonProperty]
        public string address2 { get; set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateNameInfo
    {
        [JsonProperty]
        public string familyName { get; set; }

        [JsonProperty]
        public string firstName { get; set; }
    }

    /// <summary>
    /// 連名
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateFamilyInfo
    {
        [JsonProperty]
        public string name { get; set; }
    }

    /// <summary>
    /// フォント(color は R, G, B, A の 0-255)
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TemplateFontInfo
    {
        [JsonProperty]
        public string fontName { get; set; }

        /// <summary>
        /// Font size and the smallest size allowed; both are only stored and copied here.
        /// </summary>
        [JsonProperty]
        public float size { get; set; }

        [JsonProperty]
        public float minSize { get; set; }

        /// <summary>
        /// Null means no colour is set; see Color.
        /// </summary>
        [JsonProperty]
        public int[] color { get; set; }

        public TemplateFontInfo()
        {
        }

        /// <summary>
        /// Duplicates the colour array so that a change to the copy's Color does not recolour src.
        /// </summary>
        public TemplateFontInfo(TemplateFontInfo src)
        {
            if (src != null)
            {
                fontName = src.fontName;
                size = src.size;
                minSize = src.minSize;
                color = src.color?.ToArray();
            }
        }

        /// <summary>
        /// Black when no colour is set.
        /// </summary>
        public Color Color
        {
            // A null array yields opaque black, {255, 255, 255, 255} in the stored form.
            get { return color != null ? ToColor(color) : Color.FromArgb(0xFF, 0, 0, 0); }
            set { color = FromColor(value); }
        }

        /// <summary>
        /// Alpha defaults to 255 when only three entries are given; example {255, 0, 0} gives
        /// opaque red.
        /// </summary>
        internal static Color ToColor(int[] rgba)
        {
            byte a = rgba.Length > 3 ? (byte)rgba[3] : (byte)0xFF;
            return Color.FromArgb(a, (byte)rgba[0], (byte)rgba[1], (byte)rgba[2]);
        }

        internal static int[] FromColor(Color value)
        {
            // Always writes four entries, so alpha is kept when the array is read back through
            // ToColor.
            return new int[] { value.R, value.G, value.B, value.A };
        }
    }
}
