/*
 * Turns a print template's sender block into display values for a postcard preview: postcode
 * characters spread over 7 or 9 boxes, rectangles from template coordinates, converted address and
 * name strings, and font sizes shrunk until text fits its box. Fitting measures each character
 * with a WPF TextBlock (horizontal) or TategakiText (vertical), sums heights or widths, multiplies
 * by ScaleX or ScaleY, and lowers the size by 1 per pass. Set ScaleX and ScaleY first, since they
 * start at 0 and scale every measurement. Name rectangles and joint-name lists exist only after
 * InitializeNameSet, and replacing the template through CurLayout does not refresh them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tategaki;
using System.Windows.Controls;
using EPPlus.Data;
using System.Windows.Documents;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// プレビューに渡す差出人用のViewオブジェクト
    /// </summary>
    public class SenderViewInfo
    {
        /// <summary>
        /// 郵便番号の位置が左側に順に並んでいる枠種
        /// <para>左から順に７桁</para>
        /// </summary>
        private const Int32 POSTCODETYPE_7 = 7;
        
        /// <summary>
        /// 郵便番号の位置が中心に縦書きの場合の枠種
        /// <para>上から順に９桁</para>
        /// </summary>
        private const Int32 POSTCODETYPE_9 = 9;

        /// <summary>
        /// プリントテンプレートの差出人情報
        /// </summary>
        private TemplateSender _senderInfo;


        #region コンストラクタ
/// <summary>
/// コンストラクタ
/// </summary>
/// <param name="templateSender">プリントテンプレートの差出人情報</param>
public SenderViewInfo(TemplateSender templateSender)
        {
            // Keeps a TemplateSender built from the argument by its copy constructor instead of
            // the argument itself; every property below reads from this instance, and CurLayout
            // can swap it out later.
            this._senderInfo = new TemplateSender(templateSender);
        }

        #endregion

        #region プロパティ群      
 
        #region 郵便番号表示関係

        /// <summary>
        /// 郵便番号１文字目を取得します。
        /// </summary>
        public String PostCode1
        {
            get
            {
                // The frame type comes from how many postcode boxes the template has. With 7, each
                // box shows one digit from the left. With 9, the vertical frame, slot 1 holds the
                // 〒 mark, slots 2 to 4 the first three digits, slot 5 a hyphen and slots 6 to 9
                // the last four. For post "1234567" the 9-box slots read 〒,1,2,3,-,4,5,6,7. A null
                // or empty post gives null; a non-empty post with any other box count gives an
                // empty string.
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 0
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(0, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 0
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        // The mark is returned for any non-empty post, even a one-digit one, so
                        // the 9-box frame starts with it as soon as a postcode exists.
                        return "〒";
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号２文字目を取得します。
        /// </summary>
        public String PostCode2
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 1
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo?.addressInfo.post.Substring(1, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 0
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        // In the 9-box frame every digit slot sits one place behind the 7-box
                        // numbering because slot 1 holds the mark, so slot 2 shows the first
                        // digit, index 0.
                        return this._senderInfo.senderInfo?.addressInfo.post.Substring(0, 1);
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号３文字目を取得します。
        /// </summary>
        public String PostCode3
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 2
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(2, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 1
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(1, 1);
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号４文字目を取得します。
        /// </summary>
        public String PostCode4
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 3
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(3, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 2
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(2, 1);
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号５文字目を取得します。
        /// </summary>
        public String PostCode5
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 4
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(4, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 3
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        // The hyphen only appears once the post has a fourth character, the same
                        // guard slot 6 uses. A three-digit post in the 9-box frame therefore shows
                        // the mark and three digits with no trailing hyphen.
                        return "-";
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号６文字目を取得します。
        /// </summary>
        public String PostCode6
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 5
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(5, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 3
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        // Slot 6 is the first character after the hyphen, so it reads post index 3
                        // rather than 5.
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(3, 1);
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// 郵便番号７文字目を取得します。
        /// </summary>
        public String PostCode7
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post))
                {
                    if (this._senderInfo.senderInfo.addressInfo.post.Length > 6
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_7)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(6, 1);
                    }
                    else if (this._senderInfo.senderInfo.addressInfo.post.Length > 4
                        && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                    {
                        return this._senderInfo.senderInfo.addressInfo.post.Substring(4, 1);
                    }
                    return "";
                }
                return null;
            }
        }

        /// <summary>
        /// Slots 8 and 9 exist only in the 9-box frame and hold post indexes 5 and 6. Unlike slots
        /// 1 to 7, they return null rather than an empty string when the frame is not 9-box or the
        /// post is too short.
        /// </summary>
        public String PostCode8
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post)
                    && this._senderInfo.senderInfo.addressInfo.post.Length > 5
                    && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                {
                    return this._senderInfo.senderInfo.addressInfo.post.Substring(5, 1);
                }
                return null;
            }
        }

        public String PostCode9
        {
            get
            {
                if (!String.IsNullOrEmpty(this._senderInfo?.senderInfo?.addressInfo?.post)
                    && this._senderInfo.senderInfo.addressInfo.post.Length > 6
                    && this._senderInfo?.postcodeGroup?.postcodes?.Count == POSTCODETYPE_9)
                {
                    return this._senderInfo.senderInfo.addressInfo.post.Substring(6, 1);
                }
                return null;
            }
        }

        #endregion

        #region 住所情報


        /// <summary>
        /// 住所1の相対矩形
        /// </summary>
        public Rect Address1Rect
        {
            get
            {
                // Builds the rectangle straight from the template: relativeCoordinates gives x and
                // y, size gives width and height. No ScaleX or ScaleY is applied, and addressGroup
                // and address1 are read without null checks, so the template must carry them. The
                // phone, email and name rectangles below follow the same pattern.
                return new System.Windows.Rect(
                this._senderInfo.addressGroup.address1.relativeCoordinates[0],
                this._senderInfo.addressGroup.address1.relativeCoordinates[1],
                this._senderInfo.addressGroup.address1.size[0],
                this._senderInfo.addressGroup.address1.size[1]);
            }
        }

        /// <summary>
        /// 住所2の相対矩形
        /// </summary>
        public Rect Address2Rect
        {
            get
            {
                return new System.Windows.Rect(
                this._senderInfo.addressGroup.address2.relativeCoordinates[0],
                this._senderInfo.addressGroup.address2.relativeCoordinates[1],
                this._senderInfo.addressGroup.address2.size[0],
                this._senderInfo.addressGroup.address2.size[1]);
            }
        }

        /// <summary>
        /// TEL番号の矩形
        /// </summary>
        public Rect PhoneRect
        {
            get
            {
                return new System.Windows.Rect(
                this._senderInfo.addressGroup.phone.relativeCoordinates[0],
                this._senderInfo.addressGroup.phone.relativeCoordinates[1],
                this._senderInfo.addressGroup.phone.size[0],
                this._senderInfo.addressGroup.phone.size[1]);
            }
        }

        /// <summary>
        /// Eメールの矩形
        /// </summary>
        public Rect EmailRect
        {
            get
            {
                return new System.Windows.Rect(
                this._senderInfo.addressGroup.email.relativeCoordinates[0],
                this._senderInfo.addressGroup.email.relativeCoordinates[1],
                this._senderInfo.addressGroup.email.size[0],
                this._senderInfo.addressGroup.email.size[1]);
            }
        }
        
        /// <summary>
        /// 差出人名(姓＋名)の相対矩形
        /// </summary>
        public Rect NameRect
        {
            get
            {
                return new System.Windows.Rect(
                    this._senderInfo.addressGroup.nameSet.relativeCoordinates[0],
                    this._senderInfo.addressGroup.nameSet.relativeCoordinates[1],
                    this._senderInfo.addressGroup.nameSet.size[0],
                    this._senderInfo.addressGroup.nameSet.size[1]);
            }
        }

        /// <summary>
        /// 差出人情報のフォントカラーを取得します。
        /// </summary>
        public Color FontColor
        {
            get
            {
                // Falls back to black when any link in the chain leading to the font info is null.
                if (this._senderInfo?.senderInfo?.fontInfo?.Color == null)
                {
                    return Colors.Black;
                }
                return this._senderInfo.senderInfo.fontInfo.Color;
            }
        }

        /// <summary>
        /// 差出人情報のフォントを取得します。
        /// </summary>
        public String FontName
        {
            get
            {
                // A blank or whitespace-only font name falls back to the editor default.
                // CreateBaseTextBlock builds its controls with this name, so every measurement in
                // this class uses the same font this property reports.
                if (String.IsNullOrWhiteSpace(this._senderInfo?.senderInfo?.fontInfo?.fontName))
                {
                    return FontUtil.DefaultFontFamilyNameForEditItem;
                }
                return this._senderInfo.senderInfo.fontInfo.fontName;
            }
        }

        /// <summary>
        /// 郵便番号のフォントサイズを取得します。
        /// </summary>
        public Double PostcodeFontSize
        {
            get
            {
                // Uses the size of the first postcode box only and multiplies it by ScaleX, so the
                // template needs at least one postcode entry and the result is 0 while ScaleX is
                // unset.
                return this._senderInfo.postcodeGroup.postcodes[0].fontInfo.size * this.ScaleX;
            }
        }

        /// <summary>
        /// 住所１
        /// </summary>
        public String Address1
        {
            get
            {
                // The address text may be null through the ?. chain, but the conversion flags are
                // read from addressGroup.address1 without checks. FontUtil.ConvertString applies
                // the template's full-width and kanji-numeral options, so the fitting in
                // InitializeFontSize measures the converted text that is actually shown.
                return FontUtil.ConvertString(this._senderInfo?.senderInfo?.addressInfo?.address1, this._senderInfo.addressGroup.address1.convertFullWidth, this._senderInfo.addressGroup.address1.convertChineseNumeral);
            }
        }

        /// <summary>
        /// 住所２
        /// </summary>
        public String Address2
        {
            get
            {
                return FontUtil.ConvertString(this._senderInfo?.senderInfo?.addressInfo?.address2, this._senderInfo.addressGroup.address2.convertFullWidth, this._senderInfo.addressGroup.address2.convertChineseNumeral);
            }
        }

        /// <summary>
        /// 電話番号
        /// </summary>
        public String Phone
        {
            get
            {
                if (this._senderInfo?.senderInfo?.phone == null)
                {
                    return null;
                }
                // Only the first phone entry is shown. A missing list gives null, which
                // GetTextSizes turns into no measurement, so GetFontSize then keeps the template
                // size for the phone box.
                return this._senderInfo?.senderInfo?.phone[0];
            }
        }

        /// <summary>
        /// Eメール
        /// </summary>
        public String Email
        {
            get
            {
                if (this._senderInfo?.senderInfo?.email == null)
                {
                    return null;
                }
                return this._senderInfo?.senderInfo.email[0];
            }
        }

        /// <summary>
        /// 差出人の姓(代表者姓の取得結果を返します)
        /// </summary>
        public String FamilyName
        {
            get
            {
                // Family and first name both use the nameSet conversion flags, so
                // InitializeNameSet measures them in the same converted form as the joint names it
                // builds.
                return FontUtil.ConvertString(this._senderInfo?.senderInfo?.nameInfo?.familyName, this._senderInfo.addressGroup.nameSet.convertFullWidth, this._senderInfo.addressGroup.nameSet.convertChineseNumeral);
            }
        }

        /// <summary>
        /// 差出人の名(代表者名の取得結果を返します)
        /// </summary>
        public String FirstName
        {
            get
            {
                return FontUtil.ConvertString(this._senderInfo?.senderInfo?.nameInfo?.firstName, this._senderInfo.addressGroup.nameSet.convertFullWidth, this._senderInfo.addressGroup.nameSet.convertChineseNumeral);
            }
        }

        /// <summary>
        /// 現在の差出人情報を取得または設定します
        /// </summary>
        public TemplateSender CurLayout
        {
            get
            {
                return _senderInfo;
            }
            set
            {
                // Setting replaces the template wholesale; font sizes, name rectangles and joint
                // lists computed earlier stay as they were until InitializeFontSize and
                // InitializeNameSet run again.
                _senderInfo = value;
            }
        }

        /// <summary>
        /// 用紙と表示部分の横の拡縮倍率
        /// </summary>
        public double ScaleX { get { return this._scaleX; } set { this._scaleX = value; } }
        /// <summary>
        /// 用紙と表示部分の横の拡縮倍率
        /// </summary>
        private double _scaleX;

        /// <summary>
        /// 用紙と表示部分の縦の拡縮倍率
        /// </summary>
        public double ScaleY { get { return this._scaleY; } set { this._scaleY = value; } }
        /// <summary>
        /// 用紙と表示部分の縦の拡縮倍率
        /// </summary>
        private double _scaleY;

        /// <summary>
        /// 宛名のフォントサイズを取得または設定します
        /// <para>範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// <para>差出人情報が多い場合は更に縮小を行う</para>
        /// </summary>
        public double SendeeFontSize { get; set; }

        /// <summary>
        /// InitializeNameSet stores SendeeFontSize in template units; this is the same value
        /// multiplied by ScaleX for display, so 20 at ScaleX 0.5 gives 10.
        /// </summary>
        public double ScaledSendeeFontSize
        {
            get { return this.SendeeFontSize * this.ScaleX; }
        }

        /// <summary>
        /// 対象の差出人情報で、最も文字数の多い文字列（行）を取得します。
        /// </summary>
        /// <param name="name">検索対象の文字列リスト</param>
        /// <param name="fontSize">対象文字列のフォントサイズ</param>
        /// <param name="layout">対象文字列の配置状態</param>
        /// <returns>対象の差出人情報で、最も文字数の多い文字列（行）</returns>
        public String GetLongestString(List<String> name, float fontSize, String layout)
        {
            // Picks the name that takes the most room in the layout direction. An empty list gives
            // an empty string, which GetTextSizes turns into null, so callers end up measuring
            // nothing for it.
            if (!name.Any())
            {
                return "";
            }
            // The first pass keeps every string at least as long in characters as the first
            // element, compared with that element rather than a running maximum. For
            // ["ab","abc","x"] it keeps "ab" and "abc" and drops "x"; the second pass chooses
            // among these by measured size.
            var longestList = new List<String>();

            var longest = name[0];

            foreach (var v in name)
            {
                if (longest.Length <= v.Length)
                {
                    longestList.Add(v);
                }
            }
            
            double maxWidth = 0;
            foreach(var variable in longestList)
            {
                var length = 0.0;
                double width = 0;
                var sizeList = GetTextSizes(variable, fontSize, layout);

                if (sizeList != null)
                { 
                    foreach(var size in sizeList)
                    {
                        // Horizontal text grows by the sum of character widths and any other
                        // layout by the sum of heights. The values stay unscaled here because only
                        // the comparison between candidates matters.
                        if (layout == "horizontal")
                        { 
                            width += size.Width;
                        }
                        else
                        {
                            length += size.Height;
                        }
                    }
                }
                if (layout == "horizontal")
                {
                    // The comparison uses <=, so among equal measurements the later candidate
                    // wins, and a candidate with nothing measurable still replaces the first
                    // element because 0 <= 0.
                    if (maxWidth <= width)
                    {
                        longest = variable;
                        maxWidth = width;
                    }
                }
                else
                { 
                    if (maxWidth <= length)
                    {
                        longest = variable;
                        maxWidth = length;
                    }
                }

            }
            return longest;
        }

        /// <summary>
        /// フォントサイズの初期化を行う
        /// </summary>
        public void InitializeNameSet()
        {
            // Starts from the template name size on every call, so calling again does not keep
            // shrinking it. The layout string selects a column arrangement for "vertical" and a
            // row arrangement for anything else.
            this.SendeeFontSize = this._senderInfo.addressGroup.nameSet.fontInfo.size;
            if (this._senderInfo.addressGroup.nameSet.layout == "vertical")
            {
                // name holds every string that competes for space: the first name plus each
                // non-empty family member name. jointName holds only the family members and
                // becomes JointNameList. Family members with null or empty names are skipped in
                // both lists.
                var name = new List<String>();
                var jointName = new List<String>();
                if (FirstName != null)
                {
                    name.Add(FirstName);
                }
                if (this._senderInfo.senderInfo?.familyInfo != null)
                {
                    for (int i = 0; i < this._senderInfo.senderInfo.familyInfo.Count; i++)
                    {
                        if (this._senderInfo.senderInfo.familyInfo[i].name != null
                            && this._senderInfo.senderInfo.familyInfo[i].name.Length > 0)
                        {
                            name.Add(FontUtil.ConvertString(this._senderInfo.senderInfo.familyInfo[i].name, this._senderInfo.addressGroup.nameSet.convertFullWidth, this._senderInfo.addressGroup.nameSet.convertChineseNumeral));
                            jointName.Add(FontUtil.ConvertString(this._senderInfo.senderInfo.familyInfo[i].name, this._senderInfo.addressGroup.nameSet.convertFullWidth, this._senderInfo.addressGroup.nameSet.convertChineseNumeral));
                        }
                    }
                }
                // _jointNameList is replaced on every call, even by an empty list, so
                // JointNameList is non-null once this method has run.
                this._jointNameList = jointName;
                

                double nWidth = this._senderInfo.addressGroup.nameSet.size[0];
                double nameHeight = this._senderInfo.addressGroup.nameSet.size[1];
                if (name.Count > 0)
                {
                    // Each name gets its own column: with a box 90 wide, a first name and two
                    // joint names, nWidth is 30.
                    nWidth = nWidth / name.Count;
                }

                double familyNameWidth = 0.0;
                var familyNameLength = 0.0;

                var titleWidth = 0.0;
                var partition = 0.0;
                double sendeeFontSize = this._senderInfo.addressGroup.nameSet.fontInfo.size;
                // longest is the tallest of the names. Together with the family name above it, it
                // must fit the column height, because the other names stand below the family name.
                var longest = GetLongestString(name, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);

                var sizeList = GetTextSizes(FamilyName, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                if (sizeList != null)
                {
                    foreach (var size in sizeList)
                    {
                        // Vertical text height is the sum of per-character heights times ScaleY.
                        // Its width is the first character's width times ScaleX, because
                        // GetTextSizes gives every vertical character the same size.
                        familyNameLength += size.Height;
                    }
                    familyNameLength *= ScaleY;
                    familyNameWidth = sizeList[0].Width * ScaleX;
                }
                
                var longestsizeList = GetTextSizes(longest, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                if (longestsizeList != null)
                {
                    foreach (var size in longestsizeList)
                    {
                        titleWidth += size.Height;
                    }
                    titleWidth *= ScaleY;
                }
                
                // partition stays 0, so nameHeight is the full box height.
                nameHeight = nameHeight - partition;
                var maxLength = familyNameLength + titleWidth;
                var maxWidth = familyNameWidth;            

                // Shrinks while the family name plus the longest name reach the column height or
                // the family name reaches the column width. Each pass lowers the size by 1 and
                // measures FamilyName + longest as one string.
                if (nameHeight <= maxLength || nWidth <= maxWidth)
                {
                    while (nameHeight <= maxLength || nWidth <= maxWidth)
                    {
                        maxLength = 0;
                        sendeeFontSize = sendeeFontSize - 1;
                        sizeList = GetTextSizes(FamilyName + longest, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                        foreach(var size in sizeList)
                        { 
                            maxLength += size.Height;
                        }
                        if (sizeList != null)
                        {
                            maxLength *= ScaleY;
                            maxWidth = sizeList[0].Width * ScaleX;
                        }
                    }
                    // After the loop the family name and FirstName are measured again at the
                    // reduced size, so the height split below uses their real lengths. From here
                    // titleWidth comes from FirstName rather than from longest.
                    familyNameLength = 0;
                    familyNameWidth = 0;
                    sizeList = GetTextSizes(FamilyName, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                    foreach (var size in sizeList)
                    {
                        familyNameLength += size.Height;
                    }
                    if (sizeList != null)
                    {
                        familyNameLength *= ScaleY;
                        familyNameWidth = sizeList[0].Width * ScaleX;
                    }

                    titleWidth = 0;
                    var nameHonolificSizeList = GetTextSizes(FirstName, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                    if (nameHonolificSizeList != null)
                    {
                        foreach (var size in nameHonolificSizeList)
                        {
                            titleWidth += size.Height;
                        }
                        titleWidth *= ScaleY;
                    }
                }

                // Clamps only the stored size to minSize; the rectangles below are still built
                // from the lengths measured at the unclamped size.
                if (sendeeFontSize < this._senderInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    this.SendeeFontSize = this._senderInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    this.SendeeFontSize = sendeeFontSize;
                }
                // Splits the column height between the family name and the names below it. If both
                // fit in half, each gets half. If the family name needs more than half, the lower
                // part gets the rest; otherwise the lower part keeps its length and the family
                // name gets the remainder. With nameHeight 200, lengths 60 and 80 become 100 and
                // 100, while 120 and 80 stay 120 and 80.
                if (nameHeight / 2 >= familyNameLength && nameHeight / 2 >= titleWidth)
                {
                    familyNameLength = nameHeight / 2;
                    titleWidth = nameHeight / 2;
                }
                else if (nameHeight / 2 <= familyNameLength)
                {
                    titleWidth = nameHeight - familyNameLength;
                }
                else
                {
                    familyNameLength = nameHeight - titleWidth;
                }
                // The family and first names take the rightmost column at x = nWidth * joint
                // count, with the first name directly under the family name. Joint names fill the
                // columns to the left at the first name's height. With nWidth 30 and two joint
                // names, the first name sits at x 60 and the joint names at x 30 and 0.
                if (JointNameList != null)
                {
                    //差出人名を基に各Rectを作成
                    this._familyNameRect = new Rect(nWidth * JointNameList.Count, 0, nWidth, familyNameLength);
                    this._firstNameRect = new Rect(nWidth * JointNameList.Count, familyNameLength, nWidth, titleWidth);
                
                    //連名数
                    if (JointNameList.Any())
                    {
                        var jointRectList = new List<Rect>();
                        for (var i = 1; i <= JointNameList.Count; i++)
                        {
                            //横幅をずらしながら格納する
                            jointRectList.Add(new Rect(nWidth * (JointNameList.Count - i), familyNameLength, nWidth, titleWidth));
                        }
                        // JointNameRectList is only assigned when joint names exist; otherwise it
                        // keeps its earlier value, which is null on a new instance.
                        this.JointNameRectList = jointRectList;                        
                    }
                }
                else
                { 
                    this._familyNameRect = new Rect(0, 0, nWidth, familyNameLength);
                    this._firstNameRect = new Rect(0, familyNameLength, nWidth, titleWidth);
                }
            }
            else
            {
                // The row layout follows the column layout with width and height exchanged. name
                // measures the raw family member names while jointName stores converted ones.
                // honorific is never filled, so HonorificList is empty, honolificLongest is an
                // empty string and honorificWidth stays 0.
                var name = new List<String>();
                var jointName = new List<String>();
                var honorific = new List<String>();
                var honorificName = new List<String>();
                if (FirstName != null)
                {
                    name.Add(FirstName);
                }

                if (this._senderInfo.senderInfo?.familyInfo != null)
                {
                    for (int i = 0; i < this._senderInfo.senderInfo.familyInfo.Count; i++)
                    {
                        if (this._senderInfo.senderInfo.familyInfo[i].name != null
                            && this._senderInfo.senderInfo.familyInfo[i].name.Length > 0)
                        {
                            name.Add(this._senderInfo.senderInfo.familyInfo[i].name);
                            jointName.Add(FontUtil.ConvertString(this._senderInfo.senderInfo.familyInfo[i].name, this._senderInfo.addressGroup.nameSet.convertFullWidth, this._senderInfo.addressGroup.nameSet.convertChineseNumeral));
                        }
                    }
                }
                this._jointNameList = jointName;
                this._honorificList = honorificName;
                double nWidth = this._senderInfo.addressGroup.nameSet.size[0];
                double nameHeight = this._senderInfo.addressGroup.nameSet.size[1];
                if (name.Count > 0)
                {
                    // Each name gets its own row: a box 90 high holding three names gives rows 30
                    // high.
                    nameHeight = nameHeight / name.Count;
                }

                double familyNameWidth = 0.0;
                var familyNameLength = 0.0;
                var honorificWidth = 0.0;

                var titleWidth = 0.0;
                var titleLength = 0.0;
                double sendeeFontSize = this._senderInfo.addressGroup.nameSet.fontInfo.size;
                var longest = GetLongestString(name, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                var honolificLongest = GetLongestString(honorific, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);

                var familySizeList = GetTextSizes(FamilyName, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                if (familySizeList != null)
                {
                    foreach (var size in familySizeList)
                    {
                        // Horizontal text width is the sum of character widths times ScaleX. Its
                        // height is the first character's height times ScaleY.
                        familyNameWidth += size.Width;
                    }
                    familyNameLength = familySizeList[0].Height * ScaleY;
                    familyNameWidth *= ScaleX;
                }

                var titleSizeList = GetTextSizes(longest, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                if (titleSizeList != null)
                {
                    foreach (var size in titleSizeList)
                    {
                        titleWidth += size.Width;
                    }
                    titleWidth *= ScaleX;
                }

                var honolificSizeList = GetTextSizes(honolificLongest, this._senderInfo.addressGroup.nameSet.fontInfo.size, this._senderInfo.addressGroup.nameSet.layout);
                if (honolificSizeList != null)
                {
                    foreach (var size in honolificSizeList)
                    {
                        honorificWidth += size.Width;
                    }
                    honorificWidth *= ScaleX;
                }

                // The honorific width is reserved at the right of every row before the names are
                // fitted.
                nWidth = nWidth - honorificWidth;
                titleLength = familyNameLength;
                var maxWidth = familyNameWidth + titleWidth;

                // Shrinks while the family name plus the longest name reach the remaining width or
                // their height reaches the row height. Each pass lowers the size by 1 and measures
                // FamilyName + longest as one string.
                if (nWidth <= maxWidth || nameHeight <= titleLength)
                {
                    while (nWidth <= maxWidth || nameHeight <= titleLength)
                    {
                        maxWidth = 0;
                        sendeeFontSize = sendeeFontSize - 1;
                        familySizeList = GetTextSizes(FamilyName + longest, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                        foreach (var size in familySizeList)
                        {
                            maxWidth += size.Width;
                        }
                        if (familySizeList != null)
                        {
                            titleLength = familySizeList[0].Height * ScaleY;
                            maxWidth *= ScaleX;
                        }
                    }

                    familyNameLength = 0;
                    familyNameWidth = 0;

                    // The family name and FirstName are measured again at the reduced size, so the
                    // width split below uses their real widths.
                    familySizeList = GetTextSizes(FamilyName, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                    foreach (var size in familySizeList)
                    {
                        familyNameWidth += size.Width;
                    }
                    if (familySizeList != null)
                    {
                        familyNameLength = familySizeList[0].Height * ScaleY;
                        familyNameWidth *= ScaleX;
                    }

                    titleWidth = 0;
                    var nameHonolificSizeList = GetTextSizes(FirstName, sendeeFontSize, this._senderInfo.addressGroup.nameSet.layout);
                    if (nameHonolificSizeList != null)
                    {
                        foreach (var size in nameHonolificSizeList)
                        {
                            titleWidth += size.Width;
                        }
                        titleWidth *= ScaleX;
                    }
                }

                if (sendeeFontSize < this._senderInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    this.SendeeFontSize = this._senderInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    this.SendeeFontSize = sendeeFontSize;
                }

                // Splits the width the same way the vertical branch splits height: equal halves
                // when both fit, otherwise the wider part keeps its width and the other gets what
                // is left. With nWidth 200, widths 60 and 80 become 100 each, while 130 and 50
                // become 130 and 70.
                if (nWidth / 2 >= familyNameWidth && nWidth / 2 >= titleWidth)
                {
                    familyNameWidth = nWidth / 2;
                    titleWidth = nWidth / 2;
                }
                else if (nWidth / 2 <= familyNameWidth)
                {
                    titleWidth = nWidth - familyNameWidth;
                }
                else
                {
                    familyNameWidth = nWidth - titleWidth;
                }

                // The family name, first name and honorific sit side by side in the top row. Joint
                // name i sits in row i at y = nameHeight * i, aligned with the first name column,
                // with its honorific rectangle to its right. With rows 30 high, two joint names
                // land at y 30 and 60.
                if (JointNameList != null)
                {
                    //差出人名を基に各Rectを作成
                    this._familyNameRect = new Rect(0, 0, familyNameWidth, nameHeight);
                    this._firstNameRect = new Rect(familyNameWidth, 0, titleWidth, nameHeight);
                    this._honorific = new Rect(familyNameWidth+ titleWidth, 0, honorificWidth, nameHeight);
                    if (JointNameList.Count > 0)
                    {
                        var jointRectList = new List<Rect>();
                        var honorificRectList = new List<Rect>();
                        for (var i = 1; i <= JointNameList.Count; i++)
                        {
                            jointRectList.Add(new Rect(familyNameWidth, nameHeight * i, titleWidth, nameHeight));
                            honorificRectList.Add(new Rect(familyNameWidth + titleWidth, nameHeight * i, honorificWidth, nameHeight));
                        }
                        this.JointNameRectList = jointRectList;
                        this.HonorificRectList = honorificRectList;
                    }
                }
                else
                { 
                    this._familyNameRect = new Rect(0, 0, nWidth, familyNameWidth);
                    this._firstNameRect = new Rect(familyNameWidth, 0, nWidth, titleWidth);
                    this._honorific = new Rect(familyNameWidth+titleWidth, 0, nWidth, honorificWidth);
                }
            }
        }

        /// <summary>
        /// 対象文字列の指定レイアウト内にフォントサイズを調整し、結果を返す
        /// </summary>
        /// <param name="layout">表示種別</param>
        /// <param name="text">対象の文字列</param>
        /// <param name="fontsize">調整前のフォントサイズ</param>
        /// <param name="sizeList">収める枠のサイズ(幅、高さ)</param>
        /// <returns>調整後のフォントサイズ</returns>
        public Double GetFontSize(String layout, String text, Double fontsize, List<int> sizeList)
        {
            // Returns the first size, stepping down by 1 from fontsize, at which the text is
            // strictly smaller than the box in both directions. sizeList holds the box width then
            // height and is compared with scaled measurements. Null or empty text measures 0 both
            // ways, so fontsize comes back unchanged whenever the box is larger than 0.
            var length = 0.0;
            var width = 0.0;
            //縦ならば
            if (layout == "vertical")
            {
                var SizeList = GetTextSizes(text, fontsize, layout);
                if (SizeList != null)
                {
                    foreach (var size in SizeList)
                    {
                        length += size.Height;
                    }
                    length *= ScaleY;
                    width = SizeList[0].Width * ScaleX;
                }
                // For vertical text only length is reset before each pass, because width is
                // overwritten from the first character; the horizontal branch resets width for the
                // same reason. At ScaleY 1, five characters 44 high give 220, which reaches a
                // 200-high box, so the size drops until the sum falls below 200.
                while (sizeList[0] <= width || sizeList[1] <= length)
                {
                    length = 0;
                    fontsize = fontsize - 1;
                    SizeList = GetTextSizes(text, fontsize, layout);
                    if (SizeList != null)
                    {
                        foreach (var size in SizeList)
                        {
                            length += size.Height;
                        }
                        length *= ScaleY;
                        width = SizeList[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var SizeList = GetTextSizes(text, fontsize, layout);
                if (SizeList != null)
                {
                    foreach (var size in SizeList)
                    {
                        width += size.Width;
                    }
                    length = SizeList[0].Height * ScaleY;
                    width *= ScaleX;
                }
                while (sizeList[0] <= width || sizeList[1] <= length)
                {
                    width = 0;
                    fontsize = fontsize - 1;
                    SizeList = GetTextSizes(text, fontsize, layout);
                    if (SizeList != null)
                    {
                        foreach (var size in SizeList)
                        {
                            width += size.Width;
                        }
                        length = SizeList[0].Height * ScaleY;
                        width *= ScaleX;
                    }
                }
            }
            return fontsize;
        }
        /// <summary>
        /// フォントサイズの初期化を行う
        /// </summary>
        public void InitializeFontSize()
        {
            // Every call restarts from the template sizes, so calling again after ScaleX changes
            // does not compound the earlier scaling.
            this._address1FontSize = this._senderInfo.addressGroup.address1.fontInfo.size;
            this._address2FontSize = this._senderInfo.addressGroup.address2.fontInfo.size;
            this._phoneFontSize = this._senderInfo.addressGroup.phone.fontInfo.size;
            this._emailFontSize = this._senderInfo.addressGroup.email.fontInfo.size;

            var addressLength = 0.0;
            var addressWidth = 0.0;

            var addressLength2 = 0.0;
            var addressWidth2 = 0.0;

            //縦ならば
            if (this._senderInfo.addressGroup.address1.layout == "vertical")
            {
                var address1_SizeList = GetTextSizes(this.Address1, this.Address1FontSize, this._senderInfo.addressGroup.address1.layout);
                if (address1_SizeList != null)
                {
                    foreach (var size in address1_SizeList)
                    {
                        addressLength += size.Height;
                    }
                    addressLength *= ScaleY;
                    addressWidth = address1_SizeList[0].Width * ScaleX;
                }
                while (this._senderInfo.addressGroup.address1.size[0] <= addressWidth
                    || this._senderInfo.addressGroup.address1.size[1] <= addressLength)
                {
                    addressLength = 0;
                    this._address1FontSize = this.Address1FontSize - 1;
                    address1_SizeList = GetTextSizes(this.Address1, this.Address1FontSize, this._senderInfo.addressGroup.address1.layout);
                    if (address1_SizeList != null)
                    {
                        foreach (var size in address1_SizeList)
                        {
                            addressLength += size.Height;
                        }
                        addressLength *= ScaleY;
                        addressWidth = address1_SizeList[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var address1_SizeList = GetTextSizes(this.Address1, this.Address1FontSize, this._senderInfo.addressGroup.address1.layout);
                if (address1_SizeList != null)
                {
                    foreach (var size in address1_SizeList)
                    {
                        addressWidth += size.Width;
                    }
                    addressLength = address1_SizeList[0].Height * ScaleY;
                    addressWidth *= ScaleX;
                }
                while (this._senderInfo.addressGroup.address1.size[0] <= addressWidth
                    || this._senderInfo.addressGroup.address1.size[1] <= addressLength)
                {
                    addressWidth = 0;
                    this._address1FontSize = this.Address1FontSize - 1;
                    address1_SizeList = GetTextSizes(this.Address1, this.Address1FontSize, this._senderInfo.addressGroup.address1.layout);
                    if (address1_SizeList != null)
                    {
                        foreach (var size in address1_SizeList)
                        {
                            addressWidth += size.Width;
                        }
                        addressLength = address1_SizeList[0].Height * ScaleY;
                        addressWidth *= ScaleX;
                    }
                }
            }

            if (this._senderInfo.addressGroup.address2.layout == "vertical")
            {
                var address2_SizeList = GetTextSizes(this.Address2, this.Address2FontSize, this._senderInfo.addressGroup.address2.layout);
                if (address2_SizeList != null)
                {
                    foreach (var size in address2_SizeList)
                    {
                        addressLength2 += size.Height;
                    }
                    addressLength2 *= ScaleY;
                    addressWidth2 = address2_SizeList[0].Width * ScaleX;
                }
                while (this._senderInfo.addressGroup.address2.size[0] <= addressWidth2
                    || this._senderInfo.addressGroup.address2.size[1] <= addressLength2)
                {
                    addressLength2 = 0;
                    this._address2FontSize = this.Address2FontSize - 1;
                    address2_SizeList = GetTextSizes(this.Address2, this.Address2FontSize, this._senderInfo.addressGroup.address2.layout);
                    if (address2_SizeList != null)
                    {
                        foreach (var size in address2_SizeList)
                        {
                            addressLength2 += size.Height;
                        }
                        addressLength2 *= ScaleY;
                        addressWidth2 = address2_SizeList[0].Width * ScaleX;
                    }
                }
            }
            else
            {
                var address2_SizeList = GetTextSizes(this.Address2, this.Address2FontSize, this._senderInfo.addressGroup.address2.layout);
                if (address2_SizeList != null)
                {
                    foreach (var size in address2_SizeList)
                    {
                        addressWidth2 += size.Width;
                    }
                    addressLength2 = address2_SizeList[0].Height * ScaleY;
                    addressWidth2 *= ScaleX;
                }
                while (this._senderInfo.addressGroup.address2.size[0] <= addressWidth2
                    || this._senderInfo.addressGroup.address2.size[1] <= addressLength2)
                {
                    addressWidth2 = 0;
                    this._address2FontSize = this.Address2FontSize - 1;
                    address2_SizeList = GetTextSizes(this.Address2, this.Address2FontSize, this._senderInfo.addressGroup.address2.layout);
                    if (address2_SizeList != null)
                    {
                        foreach (var size in address2_SizeList)
                        {
                            addressWidth2 += size.Width;
                        }
                        addressLength2 = address2_SizeList[0].Height * ScaleY;
                        addressWidth2 *= ScaleX;
                    }
                }
            }

            //電話番号とEメールのフォントサイズ調整
            this._emailFontSize = GetFontSize(this._senderInfo.addressGroup.email.layout, this.Email
                , this.EmailFontSize, this._senderInfo.addressGroup.email.size);
            // Email, just above, and phone are fitted with GetFontSize against their template
            // boxes. Both start from the template sizes read at the top of this method.
            this._phoneFontSize = GetFontSize(this._senderInfo.addressGroup.phone.layout, this.Phone
                , this.PhoneFontSize, this._senderInfo.addressGroup.phone.size);

            // Both address lines end up with the same size: the smaller fitted size times ScaleX,
            // truncated. Phone and email are each scaled and truncated on their own. Fitted sizes
            // 12 and 10 at ScaleX 1.5 give 15 for both address lines. Unlike SendeeFontSize, these
            // stored sizes are already in display units.
            if (this.Address1FontSize > this.Address2FontSize)
            {
                this._address1FontSize = Math.Truncate(this._address2FontSize * ScaleX);
                this._address2FontSize = Math.Truncate(this._address1FontSize);
                this._phoneFontSize = Math.Truncate(this._phoneFontSize * ScaleX);
                this._emailFontSize = Math.Truncate(this._emailFontSize * ScaleX);
            }
            else
            {
                this._address1FontSize = Math.Truncate(this._address1FontSize * ScaleX);
                this._address2FontSize = Math.Truncate(this._address1FontSize);
                this._phoneFontSize = Math.Truncate(this._phoneFontSize * ScaleX);
                this._emailFontSize = Math.Truncate(this._emailFontSize * ScaleX);
            }
        }

        /// <summary>
        /// 差出人名（姓）の矩形情報を取得/設定する
        /// </summary>
        public Rect FamilyNameRect
        {
            get { return this._familyNameRect; }
            set { this._familyNameRect = value; }
        }

        /// <summary>
        /// 差出人名（名）の矩形情報を取得/設定する
        /// </summary>
        public Rect FirstNameRect
        {
            get { return this._firstNameRect; }
            set { this._firstNameRect = value; }
        }

        /// <summary>
        /// 敬称型用名の矩形リスト
        /// </summary>
        public List<Rect> HonorificRectList { get; set; }

        /// <summary>
        /// 敬称の矩形
        /// </summary>
        public Rect HonorificRect
        {
            // Only the horizontal branch of InitializeNameSet sets this rectangle; the vertical
            // branch leaves it as it was.
            get { return this._honorific; }
            set { this._honorific = value; }
        }

        /// <summary>
        /// 連名名のリスト
        /// </summary>
        public List<String> JointNameList
        {
            // InitializeNameSet fills this list, so it is null before that method has run.
            get { return this._jointNameList; }
        }

        /// <summary>
        /// 連名名の敬称リスト
        /// </summary>
        public List<String> HonorificList
        {
            // The horizontal branch of InitializeNameSet sets this to a list that stays empty; the
            // vertical branch leaves it as it was.
            get { return this._honorificList; }
        }

        /// <summary>
        /// 連名名の矩形リスト
        /// </summary>
        public List<Rect> JointNameRectList { get; set; }

        /// <summary>
        /// 郵便番号のフォント名称を取得/設定する
        /// <para>※全角文字変換に対応するためシステム指定のフォントを使用する</para>
        /// </summary>
        public String PostcodeFontName
        {
            get
            {
                // Returns the editor default font whatever was set; the setter only stores its
                // value in _postcodefontName.
                return FontUtil.DefaultFontFamilyNameForEditItem;
            }
            set
            {
                this._postcodefontName = value;
            }
        }

        /// <summary>
        /// 住所１のフォントサイズを取得/設定する
        /// <para>※範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// </summary>
        public Double Address1FontSize
        {
            get { return this._address1FontSize; }
            set { this._address1FontSize = value; }
        }

        /// <summary>
        /// 住所２のフォントサイズを取得/設定する
        /// <para>※範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// </summary>
        public Double Address2FontSize
        {
            get { return this._address2FontSize; }
            set { this._address2FontSize = value; }
        }

        /// <summary>
        /// 会社名のフォントサイズを取得/設定する
        /// <para>※範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// </summary>
        public Double CompanyFontSize
        {
            get { return this._companyFontSize; }
            set { this._companyFontSize = value; }
        }

        /// <summary>
        /// 部署名のフォントサイズを取得/設定する
        /// </summary>
        public Double DepartmentFontSize
        {
            get { return this._departmentFontSize; }
            set { this._departmentFontSize = value; }
        }

        /// <summary>
        /// 電話番号のフォントサイズを取得/設定する
        /// <para>※範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// </summary>
        public Double PhoneFontSize
        {
            get { return this._phoneFontSize; }
            set { this._phoneFontSize = value; }
        }

        /// <summary>
        /// Eメールのフォントサイズを取得/設定する
        /// <para>※範囲内に収めるためフォントサイズは条件を満たすまで縮小される</para>
        /// </summary>
        public Double EmailFontSize
        {
            get { return this._emailFontSize; }
            set { this._emailFontSize = value; }
        }

        /// <summary>
        /// Backing fields for the fitted sizes. Company and department sizes change only through
        /// their setters; InitializeFontSize writes the others.
        /// </summary>
        private string _postcodefontName;
        private Double _address1FontSize;
        private Double _address2FontSize;
        private Double _companyFontSize;
        private Double _departmentFontSize;
        private Double _phoneFontSize;
        private Double _emailFontSize;

        /// <summary>
        /// Rectangles written by InitializeNameSet. They are relative to the nameSet box rather
        /// than the page, since every origin is computed from 0.
        /// </summary>
        private Rect _familyNameRect;
        private Rect _firstNameRect;
        private Rect _honorific;

        private List<String> _jointNameList;
        private List<string> _honorificList;
        #endregion
        #endregion

        #region public
        /// <summary>
        /// 対象の文字列を１文字ずつ計測し、各文字のサイズを返す
        /// </summary>
        /// <param name="text">対象の文字列</param>
        /// <param name="fntSize">フォントサイズ</param>
        /// <param name="layout">表示種別</param>
        /// <returns>各文字のサイズ</returns>
        public Size[] GetTextSizes(String text, Double fntSize, String layout)
        {
            // Null or empty text returns null rather than an empty array, so a caller must check
            // before reading sizes[0].
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }
            // Length and slicing go through StringUtil rather than String.Length and Substring, so
            // the array has one entry per unit that StringUtil counts.
            var strLen = StringUtil.GetLength(text);
            var sizes = new Size[strLen];

            if (layout == "vertical")
            {
                // In vertical layout only the first character is measured. Once that size is known
                // it is reused for every later character, so each cell of a vertical line is the
                // same size. A single space then has its height halved: for "ab c" with a 20 by 20
                // first character, the heights are 20, 20, 10 and 20, totalling 70.
                var specialSize = Size.Empty;
                for (var i = 0; i < strLen; i++)
                {
                    var s = StringUtil.Substring(text, i, 1);
                    if (!specialSize.IsEmpty)
                    {
                        sizes[i] = specialSize;
                    }
                    else
                    {
                        sizes[i] = GetTextSize(s, fntSize, layout);
                        specialSize = sizes[i];
                    }

                    //スペースの場合
                    if (s.Length == 1 && s == " ")
                    {
                        sizes[i].Height /= 2;
                    }
                }
            }
            else
            { 
                // Horizontal text measures every character separately, so proportional widths add
                // up character by character.
                for (var i = 0; i < strLen; i++)
                {
                    var s = StringUtil.Substring(text, i, 1);
                    sizes[i] = GetTextSize(s, fntSize, layout);
                }
            }
            return sizes;
        }

        /// <summary>
        /// 該当文字列のサイズの取得を行います。
        /// </summary>
        /// <param name="s">対象の文字列</param>
        /// <param name="fntSize">フォントサイズ</param>
        /// <param name="layout">表示種別</param>
        /// <returns>該当文字列のサイズ</returns>
        public Size GetTextSize(String s, Double fntSize, String layout)
        {
            Size size;
            if (layout == "vertical")
            {
                // A new control is created and laid out for every character measured, so each step
                // of a fitting loop costs one layout pass per character.
                var tblock = this.CreateBaseTextBlock<TategakiText>(fntSize);
                if (tblock == null)
                {
                    // Size.Empty comes back only when CreateBaseTextBlock returns null.
                    return Size.Empty;
                }
                tblock.Text = s;
                tblock.VerticalAlignment = VerticalAlignment.Top;
                tblock.HorizontalAlignment = HorizontalAlignment.Left;

                // The vertical control is placed in a Grid and laid out, with UpdateLayout, before
                // its ActualWidth and ActualHeight are read. The unbounded int.MaxValue size lets
                // it take its natural size.
                var grid = new Grid
                {
                    Children =
                    {
                        tblock
                    }
                };
                grid.Measure(new Size(int.MaxValue, int.MaxValue));
                grid.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                grid.UpdateLayout();

                size = new Size(tblock.ActualWidth, tblock.ActualHeight);
            }
            else
            {
                var tblock = this.CreateBaseTextBlock<TextBlock>(fntSize);
                if (tblock == null)
                {
                    return Size.Empty;
                }
                tblock.Text = s;
                tblock.VerticalAlignment = VerticalAlignment.Top;
                tblock.HorizontalAlignment = HorizontalAlignment.Left;

                // The plain TextBlock is measured and arranged on its own with the same unbounded
                // size before its actual size is read.
                tblock.Measure(new Size(int.MaxValue, int.MaxValue));
                tblock.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                size = new Size(tblock.ActualWidth, tblock.ActualHeight);
            }
            return size;
        }

        /// <summary>
        /// 指定したタイプの基本的なテキストブロックを作成し返します。
        /// </summary>
        /// <typeparam name="T">TategakiTextまたはTextBlock</typeparam>
        /// <param name="fntSize">フォントサイズ</param>
        /// <returns>指定したタイプの基本的なテキストブロック</returns>
        public T CreateBaseTextBlock<T>(Double fntSize)
        {
            // Only TategakiText and TextBlock are built, both with FontName and the requested
            // size. For any other reference type the result is null, which GetTextSize turns into
            // Size.Empty.
            Object result = null;

            if (typeof(T) == typeof(TategakiText))
            {
                result = new TategakiText
                {
                    FontFamily = new FontFamily(this.FontName),
                    FontSize = fntSize
                };
            }
            else if (typeof(T) == typeof(TextBlock))
            {
                result = new TextBlock
                {
                    FontFamily = new FontFamily(this.FontName),
                    FontSize = fntSize
                };
            }
            return (T)result;
        }

        #endregion
    }
}
