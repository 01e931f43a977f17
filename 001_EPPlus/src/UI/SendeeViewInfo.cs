/*
 * Turns one sendee entry of a layout into the values a view needs to draw it: postcode characters,
 * box rectangles, converted strings, a font family, a colour and fitted font sizes. The
 * constructor wraps a TemplateSendee, and the simple properties read from it on every access.
 * InitializeNameSet and InitializeFontSize compute rectangles and font sizes and cache them in
 * fields. Both read ScaleX and ScaleY, so set the scales first, and run the two methods again
 * after the layout or the scales change. Fitting measures text with real WPF elements through
 * CreateBaseTextBlock, GetTextSize and GetTextSizes, and lowers the font size one unit at a time
 * until the scaled text fits its box.
 */
using System;
using EPPlus.Util;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using Tategaki;
using EPPlus.Data;

namespace EPPlus.UI
{
    public class SendeeViewInfo
    {
        /// <summary>
        /// The layout entry that every property and fitting step reads from. The constructor sets
        /// it, and CurLayout can replace it.
        /// </summary>
        private TemplateSendee _sendeeInfo;
        /// <summary>
        /// Horizontal factor applied to measured widths and to the final font sizes. It is zero
        /// until it is set, so it must be assigned before the Initialize methods run.
        /// </summary>
        private double _scaleX;
        /// <summary>
        /// Vertical factor applied to measured heights during fitting. It is zero until it is set.
        /// </summary>
        private double _scaleY;
        /// <summary>
        /// Box of the family name, in the name block's coordinates. InitializeNameSet computes it,
        /// and the setter can override it.
        /// </summary>
        private Rect _familyNameRect;
        /// <summary>
        /// Box of the first name. In vertical layout it sits below the family name, and in
        /// horizontal layout it sits to the right of it.
        /// </summary>
        private Rect _firstNameRect;
        /// <summary>
        /// Box of the main honorific. It is placed after the family and first name boxes, along the
        /// text direction.
        /// </summary>
        private Rect _honorific;
        /// <summary>
        /// Joint names that have non-empty text, after the nameSet conversion flags are applied. It
        /// stays null until InitializeNameSet runs.
        /// </summary>
        private List<string> _jointNameList;
        /// <summary>
        /// Honorifics of the joint names kept in _jointNameList, in the same order and as stored,
        /// without conversion. It stays null until InitializeNameSet runs.
        /// </summary>
        private List<string> _honorificList;
        /// <summary>
        /// Font size for the first address line. InitializeFontSize loads it from the template,
        /// shrinks it to fit, then scales and truncates it.
        /// </summary>
        private double _address1FontSize;
        /// <summary>
        /// Font size for the second address line. After InitializeFontSize it always equals
        /// _address1FontSize.
        /// </summary>
        private double _address2FontSize;
        private double _companyFontSize;
        private double _departmentFontSize;
        private double _titleFontSize;

        /// <summary>
        /// First character of the postcode. It is null when the postcode is missing or empty.
        /// </summary>
        public string PostCode1
        {
            get
            {
                // The outer test rejects a missing postcode, and the inner test makes sure index 0
                // exists before Substring reads it.
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 0)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(0, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Second character of the postcode, or null when there is no character at index 1. For
        /// "1234567" it returns "2".
        /// </summary>
        public string PostCode2
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 1)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(1, 1);
                    }
                }
                return null;

            }
        }
        /// <summary>
        /// Third character of the postcode. It returns null for codes shorter than three
        /// characters, so a short code leaves the later slots empty instead of throwing.
        /// </summary>
        public string PostCode3
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 2)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(2, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Fourth character of the postcode, or null when the code has fewer than four characters.
        /// </summary>
        public string PostCode4
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 3)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(3, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Fifth character of the postcode, or null when the code has fewer than five characters.
        /// </summary>
        public string PostCode5
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 4)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(4, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Sixth character of the postcode, or null when the code has fewer than six characters.
        /// </summary>
        public string PostCode6
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 5)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(5, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Seventh character of the postcode, or null when the code has fewer than seven
        /// characters. For "123456" it returns null.
        /// </summary>
        public string PostCode7
        {
            get
            {
                if (_sendeeInfo?.postcodeGroup?.postCode != null)
                {
                    if (_sendeeInfo?.postcodeGroup?.postCode?.Length > 6)
                    {
                        return _sendeeInfo.postcodeGroup.postCode.Substring(6, 1);
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Box of the first address line, in template units. The position comes from
        /// relativeCoordinates[0] and [1], and the width and height come from size[0] and size[1].
        /// WPF's Rect throws on a negative width or height, so the template sizes must not be
        /// negative.
        /// </summary>
        public Rect Address1Rect
        {
            get
            {
                return new Rect(
                                _sendeeInfo.addressGroup.address1.relativeCoordinates[0],
                                _sendeeInfo.addressGroup.address1.relativeCoordinates[1],
                                _sendeeInfo.addressGroup.address1.size[0],
                                _sendeeInfo.addressGroup.address1.size[1]
                                );
            }
        }
        /// <summary>
        /// Box of the second address line, built in the same way from address2's coordinates and
        /// size.
        /// </summary>
        public Rect Address2Rect
        {
            get
            {
                return new Rect(
                                _sendeeInfo.addressGroup.address2.relativeCoordinates[0],
                                _sendeeInfo.addressGroup.address2.relativeCoordinates[1],
                                _sendeeInfo.addressGroup.address2.size[0],
                                _sendeeInfo.addressGroup.address2.size[1]
                                );
            }
        }
        /// <summary>
        /// Box of the company text, taken from the company entry's coordinates and size.
        /// </summary>
        public Rect CompanyRect
        {
            get
            {
                return new Rect(
                                _sendeeInfo.addressGroup.company.relativeCoordinates[0],
                                _sendeeInfo.addressGroup.company.relativeCoordinates[1],
                                _sendeeInfo.addressGroup.company.size[0],
                                _sendeeInfo.addressGroup.company.size[1]
                                );
            }
        }
        /// <summary>
        /// Box of the department text, taken from the department entry's coordinates and size.
        /// </summary>
        public Rect DepartmentRect
        {
            get
            {
                return new Rect(
                                _sendeeInfo.addressGroup.department.relativeCoordinates[0],
                                _sendeeInfo.addressGroup.department.relativeCoordinates[1],
                                _sendeeInfo.addressGroup.department.size[0],
                                _sendeeInfo.addressGroup.department.size[1]
                                );
            }
        }
        /// <summary>
        /// Box of the title text, taken from the title entry's coordinates and size.
        /// </summary>
        public Rect TitleRect
        {
            get
            {
                return new Rect(
                                _sendeeInfo.addressGroup.title.relativeCoordinates[0],
                                _sendeeInfo.addressGroup.title.relativeCoordinates[1],
                                _sendeeInfo.addressGroup.title.size[0],
                                _sendeeInfo.addressGroup.title.size[1]
                                );
            }
        }
        /// <summary>
        /// Chooses between two name boxes. If any of the company, department or title strings is
        /// non-blank, the nameSetCompany box is used; otherwise the nameSet box is used.
        /// InitializeNameSet uses the same test to pick the box it fits names into.
        /// </summary>
        public Rect NameRect
        {
            get
            {
                if ((!string.IsNullOrWhiteSpace(CompanyName)) || (!string.IsNullOrWhiteSpace(DepartmentName))
                     || (!string.IsNullOrWhiteSpace(PositionName)))
                {
                    return new Rect(
                            _sendeeInfo.addressGroup.nameSetCompany.relativeCoordinates[0],
                            _sendeeInfo.addressGroup.nameSetCompany.relativeCoordinates[1],
                            _sendeeInfo.addressGroup.nameSetCompany.size[0],
                            _sendeeInfo.addressGroup.nameSetCompany.size[1]
                            );
                }
                else
                {
                    return new Rect(
                           _sendeeInfo.addressGroup.nameSet.relativeCoordinates[0],
                           _sendeeInfo.addressGroup.nameSet.relativeCoordinates[1],
                           _sendeeInfo.addressGroup.nameSet.size[0],
                           _sendeeInfo.addressGroup.nameSet.size[1]
                           );
                }
            }
        }

        /// <summary>
        /// Colour for the sendee text, taken from the company entry's font info. It falls back to
        /// black when any link of that chain is missing.
        /// </summary>
        public Color FontColor
        {
            get
            {
                if (_sendeeInfo?.addressGroup?.company?.fontInfo?.Color == null)
                {
                    return Colors.Black;
                }
                return _sendeeInfo.addressGroup.company.fontInfo.Color;
            }
        }

        /// <summary>
        /// Font size of the first postcode entry multiplied by ScaleX. It requires at least one
        /// entry in postcodes.
        /// </summary>
        public double PostcodeFontSize
        {
            get
            {
                return _sendeeInfo.postcodeGroup.postcodes[0].fontInfo.size * ScaleX;
            }
        }

        /// <summary>
        /// First address line passed through FontUtil.ConvertString with that entry's full-width
        /// and numeral flags. The content read is null-conditional, but the flags are read
        /// directly, so address1 must exist.
        /// </summary>
        public string Address1
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.address1?.content, _sendeeInfo.addressGroup.address1.convertFullWidth, _sendeeInfo.addressGroup.address1.convertChineseNumeral);
            }
        }

        public string Address2
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.address2?.content, _sendeeInfo.addressGroup.address2.convertFullWidth, _sendeeInfo.addressGroup.address2.convertChineseNumeral);
            }
        }

        /// <summary>
        /// Company text after conversion. NameRect and InitializeNameSet treat any non-blank value
        /// here as a reason to use the nameSetCompany box.
        /// </summary>
        public string CompanyName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.company?.content, _sendeeInfo.addressGroup.company.convertFullWidth, _sendeeInfo.addressGroup.company.convertChineseNumeral);
            }
        }

        public string DepartmentName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.department?.content, _sendeeInfo.addressGroup.department.convertFullWidth, _sendeeInfo.addressGroup.department.convertChineseNumeral);
            }
        }

        /// <summary>
        /// Converted title text, read from the title entry of the address group.
        /// </summary>
        public string PositionName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.addressGroup?.title?.content, _sendeeInfo.addressGroup.title.convertFullWidth, _sendeeInfo.addressGroup.title.convertChineseNumeral);
            }
        }

        /// <summary>
        /// Family name converted with the nameSet flags. The same flags also apply to the first
        /// name and the joint names.
        /// </summary>
        public string FamilyName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.familyName, _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
            }
        }
        public string FirstName
        {
            get
            {
                return FontUtil.ConvertString(_sendeeInfo?.firstName, _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral);
            }
        }

        /// <summary>
        /// Returns an empty string when the honorific is null, or when both the family and first
        /// names are blank. Because &amp;&amp; binds tighter than ||, the test reads as null
        /// honorific OR (both names blank). Otherwise it returns the honorific as stored, without
        /// conversion.
        /// </summary>
        public string Honorific
        {
            get
            {
                if ((_sendeeInfo.honorific == null) || ((string.IsNullOrWhiteSpace(FamilyName))) && (string.IsNullOrWhiteSpace(FirstName)))
                {
                    return "";
                }
                return _sendeeInfo.honorific;
            }
        }

        /// <summary>
        /// Direct access to the wrapped layout entry. After assigning a new one, run
        /// InitializeNameSet and InitializeFontSize again, because the cached rectangles and sizes
        /// still describe the old entry.
        /// </summary>
        public TemplateSendee CurLayout
        {
            get { return _sendeeInfo; }
            set { _sendeeInfo = value; }
        }
        public double ScaleX
        {
            get { return _scaleX; }
            set { _scaleX = value; }
        }
        public double ScaleY
        {
            get { return _scaleY; }
            set { _scaleY = value; }
        }
        /// <summary>
        /// Name font size chosen by InitializeNameSet, before scaling.
        /// </summary>
        public double SendeeFontSize { get; set; }
        /// <summary>
        /// Name font size after multiplying by ScaleX. For example, 24 with ScaleX 0.5 gives 12.
        /// </summary>
        public double ScaledSendeeFontSize
        {
            get
            {
                return SendeeFontSize * ScaleX;
            }
        }
        public Rect FamilyNameRect
        {
            get { return _familyNameRect; }
            set { _familyNameRect = value; }
        }
        public Rect FirstNameRect
        {
            get { return _firstNameRect; }
            set { _firstNameRect = value; }
        }
        /// <summary>
        /// Boxes for the joint-name honorifics, in the same order as JointNameList.
        /// InitializeNameSet assigns this only when there is at least one joint name.
        /// </summary>
        public List<Rect> HonorificRectList { get; set; }
        public Rect HonorificRect
        {
            get { return _honorific; }
            set { _honorific = value; }
        }
        public List<string> JointNameList
        {
            get { return _jointNameList; }
        }
        public List<string> HonorificList
        {
            get { return _honorificList; }
        }
        /// <summary>
        /// Boxes for the joint names, in the same order as JointNameList. InitializeNameSet assigns
        /// this only when there is at least one joint name.
        /// </summary>
        public List<Rect> JointNameRectList { get; set; }

        /// <summary>
        /// Font family of the name block, or FontUtil.DefaultFontFamilyNameForEditItem when it is
        /// blank. CreateBaseTextBlock uses it for every measurement, including address, company,
        /// department and title text.
        /// </summary>
        public string FontName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_sendeeInfo?.addressGroup?.nameSet?.fontInfo?.fontName))
                {
                    return FontUtil.DefaultFontFamilyNameForEditItem;
                }
                return _sendeeInfo.addressGroup.nameSet.fontInfo.fontName;
            }
        }
        public double Address1FontSize
        {
            get { return _address1FontSize; }
            set { _address1FontSize = value; }
        }

        public double Address2FontSize
        {
            get { return _address2FontSize; }
            set { _address2FontSize = value; }
        }
        public double CompanyFontSize
        {
            get { return _companyFontSize; }
            set { _companyFontSize = value; }
        }
        public double DepartmentFontSize
        {
            get { return _departmentFontSize; }
            set { _departmentFontSize = value; }
        }
        public double TitleFontSize
        {
            get { return _titleFontSize; }
            set { _titleFontSize = value; }
        }

        /// <summary>
        /// Picks the string in name that takes the most room when drawn at fontSize. Candidates are
        /// the entries whose character count is at least that of name[0], and name[0] is always one
        /// of them. Each candidate's measured sizes are summed as widths for "horizontal" and as
        /// heights for any other layout value, and the largest sum wins. Ties go to the later
        /// candidate because the comparison uses &lt;=. For ["AB","A","ABC"], "A" is dropped and
        /// the longer of "AB" and "ABC" is returned.
        /// </summary>
        public string GetLongestString(List<string> name, float fontSize, string layout)
        {
            // An empty list yields an empty string, which GetTextSizes later treats as having no
            // size.
            if (!name.Any())
            {
                return "";
            }
            List<string> str = new List<string>();
            string longestString = name[0];
            foreach (string s in name)
            {
                if (longestString.Length <= s.Length)
                {
                    str.Add(s);
                }
            }
            // The running maximum starts at zero, and the comparison is <=, so the first candidate
            // always replaces name[0] even when it measures nothing.
            double length = 0;
            foreach (string item in str)
            {
                double height = 0;
                double width = 0;
                // GetTextSizes decides between vertical and horizontal text from the name block's
                // layout; the layout argument here only decides which dimension is summed.
                Size[] sizes = GetTextSizes(item, fontSize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        if (layout == "horizontal")
                        {
                            width += size.Width;
                        }
                        else
                        {
                            height += size.Height;
                        }
                    }
                }
                if (layout == "horizontal")
                {
                    if (length <= width)
                    {
                        length = width;
                        longestString = item;
                    }
                }
                else
                {
                    if (length <= height)
                    {
                        length = height;
                        longestString = item;
                    }
                }
            }
            return longestString;
        }

        /// <summary>
        /// Fits the family name, first name, honorific and joint names into the name box, and
        /// stores the resulting font size and rectangles. In vertical layout each given name gets
        /// its own column; in horizontal layout each gets its own row. The family name and the main
        /// honorific go only with the first name. The font starts at the template size and drops by
        /// one until the longest combined text fits the box after scaling.
        /// </summary>
        public void InitializeNameSet()
        {
            // SendeeFontSize holds the unshrunk template size until the minimum-size check near
            // the end of this branch.
            SendeeFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.size;
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                // str collects the given names to measure, and hnnkList collects the honorifics
                // that go with them. The other two lists become JointNameList and HonorificList.
                List<string> str = new List<string>();
                List<string> jointName = new List<string>();
                List<string> hnnkList = new List<string>();
                List<string> jointHonorificList = new List<string>();
                if (FirstName != null)
                {
                    str.Add(FirstName);
                    hnnkList.Add(Honorific);
                }
                // Empty joint names are skipped, and their honorifics with them. jointHonorifics
                // is read by the same index, so it needs an entry for every non-empty joint name.
                // Joint names enter str as stored, while JointNameList receives their converted
                // form.
                if (_sendeeInfo.jointNames != null)
                {
                    for (int i = 0; i < _sendeeInfo.jointNames.Count; i++)
                    {
                        if (_sendeeInfo.jointNames[i].Length > 0)
                        {
                            str.Add(_sendeeInfo.jointNames[i]);
                            jointName.Add(FontUtil.ConvertString(_sendeeInfo.jointNames[i], _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral));
                            hnnkList.Add(_sendeeInfo.jointHonorifics[i]);
                            jointHonorificList.Add(_sendeeInfo.jointHonorifics[i]);
                        }
                    }
                }
                _jointNameList = jointName;
                _honorificList = jointHonorificList;
                double width = _sendeeInfo.addressGroup.nameSet.size[0];
                double height = _sendeeInfo.addressGroup.nameSet.size[1];
                // Same company, department and title test as NameRect, so the fitted box matches
                // the box the view draws.
                if ((!string.IsNullOrWhiteSpace(CompanyName)) || (!string.IsNullOrWhiteSpace(DepartmentName))
                     || (!string.IsNullOrWhiteSpace(PositionName)))
                {
                    width = _sendeeInfo.addressGroup.nameSetCompany.size[0];
                    height = _sendeeInfo.addressGroup.nameSetCompany.size[1];
                }
                // Splits the width into equal columns, one per given name. For example, a width of
                // 90 with a first name and two joint names gives columns 30 wide.
                if (str.Count > 0)
                {
                    width = width / str.Count;
                }
                // Heights are summed per part (family, longest given name, longest honorific) and
                // scaled by ScaleY. The width is one character of the family name scaled by
                // ScaleX, which is enough because vertical text is one character wide.
                double totalTextHeightForFamily = 0.0;
                double totalTextHeightForFirst = 0.0;
                double totalTextHeightForHonorific = 0.0;
                double totalTextWidth = 0.0;
                double totalTextHeight = 0.0;

                float tempFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.size;
                string longestFirst = GetLongestString(str, _sendeeInfo.addressGroup.nameSet.fontInfo.size, _sendeeInfo.addressGroup.nameSet.layout);
                string longestHonorific = GetLongestString(hnnkList, _sendeeInfo.addressGroup.nameSet.fontInfo.size, _sendeeInfo.addressGroup.nameSet.layout);
                Size[] sizeFam = GetTextSizes(FamilyName, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                // GetTextSizes returns null for an empty family name, and the totals then stay at
                // zero.
                if (sizeFam != null)
                {
                    foreach (Size size in sizeFam)
                    {
                        totalTextHeightForFamily += size.Height;
                    }
                    totalTextHeightForFamily *= ScaleY;
                    totalTextWidth = (sizeFam[0].Width) * ScaleX;
                }
                Size[] sizeFirst = GetTextSizes(longestFirst, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                if (sizeFirst != null)
                {
                    foreach (Size size in sizeFirst)
                    {
                        totalTextHeightForFirst += size.Height;
                    }
                    totalTextHeightForFirst *= ScaleY;
                }
                Size[] sizeHonorific = GetTextSizes(longestHonorific, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                if (sizeHonorific != null)
                {
                    foreach (Size size in sizeHonorific)
                    {
                        totalTextHeightForHonorific += size.Height;
                    }
                    totalTextHeightForHonorific *= ScaleY;
                }

                // The stacked column height is family plus given name plus honorific. Fitting
                // stops only when both this height and the character width are strictly smaller
                // than the box.
                totalTextHeight = totalTextHeightForFamily + totalTextHeightForFirst + totalTextHeightForHonorific;
                if (height <= totalTextHeight || width <= totalTextWidth)
                {
                    // Each pass lowers the size by one and measures the three parts joined as one
                    // string. In vertical layout every character reuses the first character's
                    // size, so five characters 20 high with ScaleY 0.5 give a height of 50.
                    while (height <= totalTextHeight || width <= totalTextWidth)
                    {
                        totalTextHeight = 0;
                        tempFontSize -= 1;
                        sizeFam = GetTextSizes(FamilyName + longestFirst + longestHonorific, tempFontSize);
                        if (sizeFam != null)
                        {
                            foreach (Size size in sizeFam)
                            {
                                totalTextHeight += size.Height;
                            }
                            totalTextHeight *= ScaleY;
                            totalTextWidth = sizeFam[0].Width * ScaleX;
                        }
                    }
                    // After fitting, each part is measured again at the final size, because the
                    // later split of the box needs the separate heights.
                    totalTextHeightForFamily = 0;
                    totalTextWidth = 0;

                    sizeFam = GetTextSizes(FamilyName, tempFontSize);
                    if (sizeFam != null)
                    {
                        foreach (Size size in sizeFam)
                        {
                            totalTextHeightForFamily += size.Height;
                        }
                        totalTextHeightForFamily *= ScaleY;
                        totalTextWidth = sizeFam[0].Width * ScaleX;
                    }
                    totalTextHeightForFirst = 0;
                    sizeFirst = GetTextSizes(longestFirst, tempFontSize);
                    if (sizeFirst != null)
                    {
                        foreach (Size size in sizeFirst)
                        {
                            totalTextHeightForFirst += size.Height;
                        }
                        totalTextHeightForFirst *= ScaleY;
                    }
                    totalTextHeightForHonorific = 0;
                    sizeHonorific = GetTextSizes(longestHonorific, tempFontSize);
                    if (sizeHonorific != null)
                    {
                        foreach (Size size in sizeHonorific)
                        {
                            totalTextHeightForHonorific += size.Height;
                        }
                        totalTextHeightForHonorific *= ScaleY;
                    }
                }

                // This test compares SendeeFontSize, which still holds the template size, with
                // minSize. When the template size is below minSize, minSize is used; otherwise the
                // fitted tempFontSize becomes the result.
                if (SendeeFontSize < _sendeeInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    SendeeFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    SendeeFontSize = tempFontSize;
                }
                // The honorific keeps its measured height, and the rest of the column is split
                // between the family name and the given name. For example, a height of 200 with an
                // honorific of 40 leaves 160, so family 50 and first 60 both fit in 80 and each
                // gets 80.
                height = height - totalTextHeightForHonorific;
                if ((height / 2 >= totalTextHeightForFamily) && (height / 2 >= totalTextHeightForFirst))
                {
                    totalTextHeightForFamily = height / 2;
                    totalTextHeightForFirst = height / 2;
                }
                else
                {
                    // When one part does not fit in half, the larger part keeps its measured
                    // height and the other gets the rest. With 160 left, a family name of 100
                    // leaves 60 for the first name.
                    if (height / 2 <= totalTextHeightForFamily)
                    {
                        totalTextHeightForFirst = height - totalTextHeightForFamily;
                    }
                    else
                    {
                        totalTextHeightForFamily = height - totalTextHeightForFirst;
                    }
                }
                if (JointNameList != null)
                {
                    // Columns run right to left, and the main name takes the rightmost one. With
                    // columns 30 wide and two joint names, the main name sits at x 60.
                    _familyNameRect = new Rect(width * JointNameList.Count, 0, width, totalTextHeightForFamily);
                    _firstNameRect = new Rect(width * JointNameList.Count, totalTextHeightForFamily, width, totalTextHeightForFirst);
                    _honorific = new Rect(width * JointNameList.Count, totalTextHeightForFamily + totalTextHeightForFirst, width, totalTextHeightForHonorific);
                    if (JointNameList.Count > 0)
                    {
                        List<Rect> jointNnRectList = new List<Rect>();
                        List<Rect> harnorificList = new List<Rect>();
                        // Joint name i goes in the column at width × (count − i), so the first
                        // joint name is just left of the main name and the last is at x 0. Joint
                        // names share the first name's vertical band and have no family-name box
                        // of their own.
                        for (int i = 1; i <= JointNameList.Count; i++)
                        {
                            jointNnRectList.Add(new Rect(width * (JointNameList.Count - i), totalTextHeightForFamily, width, totalTextHeightForFirst));
                            harnorificList.Add(new Rect(width * (JointNameList.Count - i), totalTextHeightForFamily + totalTextHeightForFirst, width, totalTextHeightForHonorific));
                        }
                        JointNameRectList = jointNnRectList;
                        HonorificRectList = harnorificList;
                    }
                }
                else
                {
                    _familyNameRect = new Rect(0, 0, width, totalTextHeightForFamily);
                    _firstNameRect = new Rect(0, totalTextHeightForFamily, width, totalTextHeightForFirst);
                    _honorific = new Rect(0, totalTextHeightForFamily + totalTextHeightForFirst, width, totalTextHeightForHonorific);
                }
            }
            else
            {
                // The horizontal branch mirrors the vertical one with the axes swapped. Each given
                // name gets its own row, widths are summed per part, and the row height is one
                // character high.
                List<string> str = new List<string>();
                List<string> jointName = new List<string>();
                List<string> hnnkList = new List<string>();
                List<string> jointHonorificList = new List<string>();
                if (FirstName != null)
                {
                    str.Add(FirstName);
                    hnnkList.Add(Honorific);
                }
                if (_sendeeInfo.jointNames != null)
                {
                    for (int i = 0; i < _sendeeInfo.jointNames.Count; i++)
                    {
                        if (_sendeeInfo.jointNames[i].Length > 0)
                        {
                            str.Add(_sendeeInfo.jointNames[i]);
                            jointName.Add(FontUtil.ConvertString(_sendeeInfo.jointNames[i], _sendeeInfo.addressGroup.nameSet.convertFullWidth, _sendeeInfo.addressGroup.nameSet.convertChineseNumeral));
                            hnnkList.Add(_sendeeInfo.jointHonorifics[i]);
                            jointHonorificList.Add(_sendeeInfo.jointHonorifics[i]);
                        }
                    }
                }
                _jointNameList = jointName;
                _honorificList = jointHonorificList;


                double width = _sendeeInfo.addressGroup.nameSet.size[0];
                double height = _sendeeInfo.addressGroup.nameSet.size[1];
                if ((!string.IsNullOrWhiteSpace(CompanyName)) || (!string.IsNullOrWhiteSpace(DepartmentName)) 
                    || (!string.IsNullOrWhiteSpace(PositionName)))
                {
                    width = _sendeeInfo.addressGroup.nameSetCompany.size[0];
                    height = _sendeeInfo.addressGroup.nameSetCompany.size[1];
                }
                // Splits the box height into equal rows, one per given name. For example, a height
                // of 60 with three given names gives rows 20 high.
                if (str.Count > 0)
                {
                    height = height / str.Count;
                }
                // The five totals are reset by the branch below when the font shrinks, so each one
                // always describes the current tempFontSize.
                double totalTextWidthFamily = 0.0;
                double totalTextWidthFirst = 0.0;
                double totalTextWidthHonorific = 0.0;
                double totalTextHeight = 0.0;
                double totalTextWidth = 0.0;
                float tempFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.size;
                string longestFirst = GetLongestString(str, _sendeeInfo.addressGroup.nameSet.fontInfo.size, _sendeeInfo.addressGroup.nameSet.layout);
                string longestHonorific = GetLongestString(hnnkList, _sendeeInfo.addressGroup.nameSet.fontInfo.size, _sendeeInfo.addressGroup.nameSet.layout);
                // The family name's widths are summed and scaled by ScaleX. The row height is
                // taken from its first character and scaled by ScaleY.
                Size[] sizeFam = GetTextSizes(FamilyName, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                if (sizeFam != null)
                {
                    foreach (Size size in sizeFam)
                    {
                        totalTextWidthFamily += size.Width;
                    }
                    totalTextHeight = (sizeFam[0].Height) * ScaleY;
                    totalTextWidthFamily *= ScaleX;
                }
                Size[] sizeFirst = GetTextSizes(longestFirst, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                if (sizeFirst != null)
                {
                    foreach (Size size in sizeFirst)
                    {
                        totalTextWidthFirst += size.Width;
                    }
                    totalTextWidthFirst *= ScaleX;
                }
                Size[] sizeHonorific = GetTextSizes(longestHonorific, _sendeeInfo.addressGroup.nameSet.fontInfo.size);
                if (sizeHonorific != null)
                {
                    foreach (Size size in sizeHonorific)
                    {
                        totalTextWidthHonorific += size.Width;
                    }
                    totalTextWidthHonorific *= ScaleX;
                }
                // The line length is family plus longest given name plus longest honorific. It
                // must be strictly less than the row width, and the character height strictly less
                // than the row height.
                totalTextWidth = totalTextWidthFamily + totalTextWidthFirst + totalTextWidthHonorific;
                if (width <= totalTextWidth || height <= totalTextHeight)
                {
                    // Shrinks one unit per pass and measures the three parts as one joined string,
                    // resetting the width sum each time so totals do not accumulate across passes.
                    while (width <= totalTextWidth || height <= totalTextHeight)
                    {
                        totalTextWidth = 0;
                        tempFontSize -= 1;
                        sizeFam = GetTextSizes(FamilyName + longestFirst + longestHonorific, tempFontSize);
                        if (sizeFam != null)
                        {
                            foreach (Size size in sizeFam)
                            {
                                totalTextWidth += size.Width;
                            }
                            totalTextHeight = sizeFam[0].Height * ScaleY;
                            totalTextWidth *= ScaleX;
                        }
                    }
                    // At the final size each part is measured again on its own, because the split
                    // of the row below needs the separate widths.
                    totalTextHeight = 0;
                    totalTextWidthFamily = 0;
                    sizeFam = GetTextSizes(FamilyName, tempFontSize);
                    if (sizeFam != null)
                    {
                        foreach (Size size in sizeFam)
                        {
                            totalTextWidthFamily += size.Width;
                        }
                        totalTextHeight = sizeFam[0].Height * ScaleY;
                        totalTextWidthFamily *= ScaleX;
                    }
                    totalTextWidthFirst = 0;
                    sizeFirst = GetTextSizes(longestFirst, tempFontSize);
                    if (sizeFirst != null)
                    {
                        foreach (Size size in sizeFirst)
                        {
                            totalTextWidthFirst += size.Width;
                        }
                        totalTextWidthFirst *= ScaleX;
                    }
                    totalTextWidthHonorific = 0;
                    sizeHonorific = GetTextSizes(longestHonorific, tempFontSize);
                    if (sizeHonorific != null)
                    {
                        foreach (Size size in sizeHonorific)
                        {
                            totalTextWidthHonorific += size.Width;
                        }
                        totalTextWidthHonorific *= ScaleX;
                    }
                }

                // As in the vertical branch, the minimum is tested against the template size still
                // held in SendeeFontSize before the fitted size is taken.
                if (SendeeFontSize < _sendeeInfo.addressGroup.nameSet.fontInfo.minSize)
                {
                    SendeeFontSize = _sendeeInfo.addressGroup.nameSet.fontInfo.minSize;
                }
                else
                {
                    SendeeFontSize = tempFontSize;
                }
                // The honorific keeps its width at the end of the row, and the remainder is shared
                // between the family name and the first name. Both get half when each fits, as in
                // the vertical case.
                width -= totalTextWidthHonorific;
                if ((width / 2 >= totalTextWidthFamily) && (width / 2 >= totalTextWidthFirst))
                {
                    totalTextWidthFamily = width / 2;
                    totalTextWidthFirst = width / 2;
                }
                else
                {
                    if (width / 2 <= totalTextWidthFamily)
                    {
                        totalTextWidthFirst = width - totalTextWidthFamily;
                    }
                    else
                    {
                        totalTextWidthFamily = width - totalTextWidthFirst;
                    }
                }
                if (JointNameList != null)
                {
                    // The main name occupies row 0: family name at x 0, first name after it,
                    // honorific after that.
                    _familyNameRect = new Rect(0, 0, totalTextWidthFamily, height);
                    _firstNameRect = new Rect(totalTextWidthFamily, 0, totalTextWidthFirst, height);
                    _honorific = new Rect(totalTextWidthFamily + totalTextWidthFirst, 0, totalTextWidthHonorific, height);
                    if (JointNameList.Count > 0)
                    {
                        List<Rect> jointNnRectList = new List<Rect>();
                        List<Rect> harnorificList = new List<Rect>();
                        // Joint name i sits on row i, at y = height × i, and is aligned under the
                        // first name column with its honorific after it. With rows 20 high and two
                        // joint names, they land at y 20 and y 40.
                        for (int i = 1; i <= JointNameList.Count; i++)
                        {
                            jointNnRectList.Add(new Rect(totalTextWidthFamily, height * i, totalTextWidthFirst, height));
                            harnorificList.Add(new Rect(totalTextWidthFamily + totalTextWidthFirst, height * i, totalTextWidthHonorific, height));
                        }
                        JointNameRectList = jointNnRectList;
                        HonorificRectList = harnorificList;
                    }
                }
                else
                {
                    _familyNameRect = new Rect(0, 0, width, totalTextWidthFamily);
                    _firstNameRect = new Rect(totalTextWidthFamily, 0, width, totalTextWidthFirst);
                    _honorific = new Rect(totalTextWidthFamily + totalTextWidthFirst, 0, width, totalTextWidthHonorific);
                }
            }
        }

        /// <summary>
        /// Lowers fontsize one unit at a time until text, measured and scaled, is strictly smaller
        /// than sizeList[0] in width and sizeList[1] in height, then returns that size. For
        /// "vertical" the heights are summed and the width comes from the first character;
        /// otherwise the widths are summed and the height comes from the first character. Empty
        /// text measures zero, so with a positive box the size comes back unchanged. sizeList must
        /// have at least two entries.
        /// </summary>
        public double GetFontSize(string layout, string text, double fontsize, List<int> sizeList)
        {
            double totalTextHeight = 0.0;
            double totalTextWidth = 0.0;

            if (layout == "vertical")
            {
                Size[] sizes = GetTextSizes(text, fontsize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextHeight += size.Height;
                    }
                    totalTextHeight *= ScaleY;
                    totalTextWidth = (sizes[0].Width) * ScaleX;
                }
                while (sizeList[0] <= totalTextWidth || sizeList[1] <= totalTextHeight)
                {
                    // The summed axis is reset each pass so the new measurement does not add to
                    // the old one; the other axis is overwritten directly.
                    totalTextHeight = 0;
                    fontsize -= 1;
                    sizes = GetTextSizes(text, fontsize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextHeight += size.Height;
                        }
                        totalTextHeight *= ScaleY;
                        totalTextWidth = (sizes[0].Width) * ScaleX;
                    }
                }
            }
            else
            {
                Size[] sizes = GetTextSizes(text, fontsize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextWidth += size.Width;
                    }
                    totalTextHeight = sizes[0].Height * ScaleY;
                    totalTextWidth *= ScaleX;
                }
                // Horizontal case: width is the sum of character widths, and height is the first
                // character's height.
                while (sizeList[0] <= totalTextWidth || sizeList[1] <= totalTextHeight)
                {
                    totalTextWidth = 0;
                    fontsize -= 1;
                    sizes = GetTextSizes(text, fontsize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextWidth += size.Width;
                        }
                        totalTextHeight = (sizes[0].Height) * ScaleY;
                        totalTextWidth *= ScaleX;
                    }
                }
            }

            return fontsize;
        }

        /// <summary>
        /// Loads the template font sizes for the two address lines, company, department and title,
        /// and shrinks each until its text fits its own box. It then scales the results by ScaleX
        /// and truncates them to whole numbers. Both address lines end up with the same size, the
        /// smaller of the two fitted values. Run it after ScaleX and ScaleY are set.
        /// </summary>
        public void InitializeFontSize()
        {
            _address1FontSize = _sendeeInfo.addressGroup.address1.fontInfo.size;
            _address2FontSize = _sendeeInfo.addressGroup.address2.fontInfo.size;
            _companyFontSize = _sendeeInfo.addressGroup.company.fontInfo.size;
            _departmentFontSize = _sendeeInfo.addressGroup.department.fontInfo.size;
            _titleFontSize = _sendeeInfo.addressGroup.title.fontInfo.size;
            double totalTextHeight = 0.0;
            double totalTextWidth = 0.0;
            // Address 2 has its own totals so that values left over from address 1 do not feed its
            // first comparison.
            double totalTextHeight2 = 0.0;
            double totalTextWidth2 = 0.0;
            if (_sendeeInfo.addressGroup.address1.layout == "vertical")
            {
                Size[] sizes = GetTextSizes(Address1, Address1FontSize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextHeight += size.Height;
                    }
                    totalTextHeight *= ScaleY;
                    totalTextWidth = (sizes[0].Width) * ScaleX;
                }
                // Shrinks the address 1 size through the backing field. Each pass remeasures
                // Address1 at the new size, so the loop ends once the stacked height and character
                // width are strictly smaller than address1's size.
                while (_sendeeInfo.addressGroup.address1.size[0] <= totalTextWidth || _sendeeInfo.addressGroup.address1.size[1] <= totalTextHeight)
                {
                    totalTextHeight = 0;
                    _address1FontSize = Address1FontSize - 1;
                    sizes = GetTextSizes(Address1, Address1FontSize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextHeight += size.Height;
                        }
                        totalTextHeight *= ScaleY;
                        totalTextWidth = (sizes[0].Width) * ScaleX;
                    }
                }
            }
            else
            {
                Size[] sizes = GetTextSizes(Address1, Address1FontSize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextWidth += size.Width;
                    }
                    totalTextHeight = sizes[0].Height * ScaleY;
                    totalTextWidth *= ScaleX;
                }
                // Horizontal address 1: summed widths and the first character's height are
                // compared with the box.
                while (_sendeeInfo.addressGroup.address1.size[0] <= totalTextWidth || _sendeeInfo.addressGroup.address1.size[1] <= totalTextHeight)
                {
                    totalTextWidth = 0;
                    _address1FontSize = Address1FontSize - 1;
                    sizes = GetTextSizes(Address1, Address1FontSize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextWidth += size.Width;
                        }
                        totalTextHeight = (sizes[0].Height) * ScaleY;
                        totalTextWidth *= ScaleX;
                    }
                }
            }

            if (_sendeeInfo.addressGroup.address2.layout == "vertical")
            {
                Size[] sizes = GetTextSizes(Address2, Address2FontSize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextHeight2 += size.Height;
                    }
                    totalTextHeight2 *= ScaleY;
                    totalTextWidth2 = (sizes[0].Width) * ScaleX;
                }
                // Address 2 is fitted exactly like address 1, against address2's own box and
                // layout.
                while (_sendeeInfo.addressGroup.address2.size[0] <= totalTextWidth2 || _sendeeInfo.addressGroup.address2.size[1] <= totalTextHeight2)
                {
                    totalTextHeight2 = 0;
                    _address2FontSize = Address2FontSize - 1;
                    sizes = GetTextSizes(Address2, Address2FontSize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextHeight2 += size.Height;
                        }
                        totalTextHeight2 *= ScaleY;
                        totalTextWidth2 = (sizes[0].Width) * ScaleX;
                    }
                }
            }
            else
            {
                Size[] sizes = GetTextSizes(Address2, Address2FontSize);
                if (sizes != null)
                {
                    foreach (Size size in sizes)
                    {
                        totalTextWidth2 += size.Width;
                    }
                    totalTextHeight2 = sizes[0].Height * ScaleY;
                    totalTextWidth2 *= ScaleX;
                }
                while (_sendeeInfo.addressGroup.address2.size[0] <= totalTextWidth2 || _sendeeInfo.addressGroup.address2.size[1] <= totalTextHeight2)
                {
                    totalTextWidth2 = 0;
                    _address2FontSize = Address2FontSize - 1;
                    sizes = GetTextSizes(Address2, Address2FontSize);
                    if (sizes != null)
                    {
                        foreach (Size size in sizes)
                        {
                            totalTextWidth2 += size.Width;
                        }
                        totalTextHeight2 = (sizes[0].Height) * ScaleY;
                        totalTextWidth2 *= ScaleX;
                    }
                }
            }

            // Company, department and title use the shared fitting routine, each with its own
            // layout and box.
            _companyFontSize = GetFontSize(_sendeeInfo.addressGroup.company.layout, CompanyName, CompanyFontSize, _sendeeInfo.addressGroup.company.size);
            _departmentFontSize = GetFontSize(_sendeeInfo.addressGroup.department.layout, DepartmentName, DepartmentFontSize, _sendeeInfo.addressGroup.department.size);
            _titleFontSize = GetFontSize(_sendeeInfo.addressGroup.title.layout, PositionName, TitleFontSize, _sendeeInfo.addressGroup.title.size);

            // The smaller fitted address size is scaled and given to both lines. For example,
            // fitted sizes 14 and 12 with ScaleX 1.5 give 12 × 1.5 = 18 for both, and 11 × 1.5 =
            // 16.5 truncates to 16.
            if (Address1FontSize > Address2FontSize)
            {
                _address1FontSize = Math.Truncate(_address2FontSize * ScaleX);
                _address2FontSize = _address1FontSize;
                _companyFontSize = Math.Truncate(_companyFontSize * ScaleX);
                _departmentFontSize = Math.Truncate(_departmentFontSize * ScaleX);
                _titleFontSize = Math.Truncate(_titleFontSize * ScaleX);
            }
            else
            {
                _address1FontSize = Math.Truncate(_address1FontSize * ScaleX);
                _address2FontSize = _address1FontSize;
                _companyFontSize = Math.Truncate(_companyFontSize * ScaleX);
                _departmentFontSize = Math.Truncate(_departmentFontSize * ScaleX);
                _titleFontSize = Math.Truncate(_titleFontSize * ScaleX);
            }
        }
        /// <summary>
        /// Measures text one unit at a time and returns one Size per unit. The count comes from
        /// StringUtil.GetLength and each piece from StringUtil.Substring. It returns null for null
        /// or empty text, and every caller then treats the text as zero-sized.
        /// </summary>
        public Size[] GetTextSizes(string text, double fntSize)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            int count = StringUtil.GetLength(text);
            Size[] sizes =
            new Size[count];
            // For vertical name layout only the first piece is measured, and every later piece
            // reuses that size, on the basis that vertical characters share one cell. If that
            // measurement comes back as Size.Empty, the next piece is measured instead.
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                Size empty = Size.Empty;
                for (int i = 0; i < count; i++)
                {
                    string str2 =
                    StringUtil.Substring(text, i, 1);
                    if (empty.IsEmpty)
                    {
                        sizes[i] = GetTextSize(str2, fntSize);
                        empty = sizes[i];
                    }
                    else
                    {
                        sizes[i] = empty;
                    }
                    // Only an ASCII space is halved in height. The halving changes the array
                    // element, which is a struct copy, so the cached size used for later
                    // characters keeps its full height.
                    if ((str2.Length == 1) && (str2 == " "))
                    {
                        sizes[i].Height /= 2.0;
                    }
                }
            }
            else
            {
                // Horizontal layout measures every piece separately, since character widths can
                // differ.
                for (int i = 0; i < count; i++)
                {
                    string str2 =
                    StringUtil.Substring(text, i, 1);
                    sizes[i] = GetTextSize(str2, fntSize);
                }
            }
            return sizes;
        }

        /// <summary>
        /// Measures one string at fntSize by laying out a real WPF element with an unbounded
        /// constraint and reading its ActualWidth and ActualHeight. Vertical name layout uses
        /// TategakiText inside a Grid, and other layouts use TextBlock. Creating these elements
        /// requires a thread that can host WPF elements, usually the UI thread.
        /// </summary>
        public Size GetTextSize(string s, double fntSize)
        {
            Size size;
            if (_sendeeInfo.addressGroup.nameSet.layout == "vertical")
            {
                TategakiText text = CreateBaseTextBlock<TategakiText>(fntSize);
                if (text == null)
                {
                    return Size.Empty;
                }
                text.Text = s;
                text.VerticalAlignment = VerticalAlignment.Top;
                text.HorizontalAlignment = HorizontalAlignment.Left;
                // The vertical element is given a Grid parent, and the Grid is measured, arranged
                // and updated before ActualWidth and ActualHeight are read.
                Grid grid = new Grid
                {
                    Children = { text }
                };
                // int.MaxValue bounds let the text take its natural size instead of being limited
                // by the constraint.
                grid.Measure(new Size(int.MaxValue, int.MaxValue));
                grid.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                grid.UpdateLayout();
                size = new Size(text.ActualWidth, text.ActualHeight);
            }
            else
            {
                TextBlock text = CreateBaseTextBlock<TextBlock>(fntSize);
                if (text == null)
                {
                    return Size.Empty;
                }
                text.Text = s;
                text.VerticalAlignment = VerticalAlignment.Top;
                text.HorizontalAlignment = HorizontalAlignment.Left;
                // A TextBlock is measured and arranged on its own, and the Arrange call fills in
                // ActualWidth and ActualHeight.
                text.Measure(new Size(int.MaxValue, int.MaxValue));
                text.Arrange(new Rect(0, 0, int.MaxValue, int.MaxValue));
                size = new Size(text.ActualWidth, text.ActualHeight);
            }
            return size;
        }

        /// <summary>
        /// Builds a TategakiText or a TextBlock set to the FontName family and fntSize. For any
        /// other reference type T, tb stays null and the result is null.
        /// </summary>
        public T CreateBaseTextBlock<T>(double fntSize)
        {
            object tb = null;
            if (typeof(T) == typeof(TategakiText))
            {
                tb = new TategakiText
                {
                    FontFamily = new FontFamily(FontName),
                    FontSize = fntSize
                };
            }
            else if (typeof(T) == typeof(TextBlock))
            {
                tb = new TextBlock
                {
                    FontSize = fntSize,
                    FontFamily = new FontFamily(FontName)
                };
            }
            return (T)tb;
        }

        /// <summary>
        /// Wraps a TemplateSendee built from the given one through its constructor. ScaleX, ScaleY
        /// and the font-size fields stay zero, and the cached lists stay null, until they are set
        /// or the Initialize methods run.
        /// </summary>
        public SendeeViewInfo(TemplateSendee templateSendee)
        {
            _sendeeInfo = new TemplateSendee(templateSendee);
        }
    }
}
