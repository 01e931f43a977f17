/*
 * Detects which of six patch code symbols appears on a scanned page and returns its index, or -1
 * when none does. Recognize wraps the bitmap in a reader for its pixel format, and Setting turns
 * its inch-based AreaData into pixel scan areas for that image. For each area, matchPattern scans
 * a band of parallel lines. On each line findSymbolStart and findSymbolEnd locate the first and
 * last solid bar, and the samples in between are compared with Pattern's 256-entry tables. A type
 * is returned once the fraction of lines that agree with it exceeds 0.6. Setting can be stored and
 * loaded as UTF-16 XML.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace JobCore
{
    /// <summary>
    /// Sealed recognizer that owns one Pattern table set and one Setting, which callers can replace
    /// through CurrentSetting before calling Recognize.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class PatchCodeRecognizer
    {
        /// <summary>
        /// Per-line agreement needed in matchPattern: a line counts for a type only when more than
        /// 88% of its samples match that type's table. Setting.PatternThreshold is a separate
        /// value.
        /// </summary>
        private static readonly double patternThreshold = 0.88;

        /// インチ単位のナローバー幅
        private const double narrowBarLength = 0.07;

        /// インチ単位のパッチコードの最大 (getOptimalWindow 用)
        private const double symbolMaximumWidth = 0.85;

        /// パッチの黒ピクセルの比率のしきい値
        private const double densityThreshold = 0.8;

        /// 白黒画像を作る場合の黒になる閾値
        private const int bwThreshold = 120;

        /// <summary>
        /// Scan configuration: the list of areas to search, plus a threshold value, serialized as
        /// XML through its public AreaData and PatternThreshold properties.
        /// </summary>
        [DataContract]
        public class Setting
        {
            // 設定ファイルの読み込み
            public static Setting CreateSettingFromFile(String filename)
            {
                // A missing file is not an error; it yields a default Setting with no areas, so
                // Recognize will find nothing until areas are assigned.
                Setting setting;
                if (File.Exists(filename))
                {
                    // The file is read as UTF-16, which matches the encoding that Save writes.
                    using (StreamReader sr = new StreamReader(filename, UnicodeEncoding.Unicode))
                    {
                        var xs = new XmlSerializer(typeof(Setting));
                        setting = (Setting)xs.Deserialize(sr);
                    }
                }
                else
                {
                    return new Setting();
                }
                return setting;
            }

            /// <summary>
            /// Stays null until it is assigned or deserialized; CreateArea treats null as an empty
            /// list.
            /// </summary>
            [DataMember]
            private Area.AreaData[] areaData;
            [DataMember]
            private double patternThreshold = 0.88;

            /// コンストラクタ
            public Setting()
            {
            }

            public Area.AreaData[] AreaData
            {
                get
                {
                    return areaData;
                }
                set
                {
                    areaData = value;
                }
            }

            internal Area[] CreateArea(IInteralImage image)
            {
                // A null array gives n = 0, so an empty Area array comes back and Recognize loops
                // over nothing and returns -1.
                int n = (areaData != null) ? areaData.Length: 0;
                Area[] area = new Area[n];
                for (int i = 0; i < n; i++)
                {
                    // Each AreaData is converted against the same image, because pixel positions
                    // depend on that image's size and resolution.
                    area[i] = Area.CreateArea(areaData[i], image);
                }
                return area;
            }

            /// パターンをが確認する比率
            public double PatternThreshold
            {
                get { return patternThreshold; }
                set
                {
                    // Values outside (0, 1] are ignored and the previous value stays, including
                    // when they come from a deserialized file; for example 1.5 or 0 leaves 0.88.
                    if (0 < value && value <= 1)
                    {
                        patternThreshold = value;
                    }
                }
            }

            // 設定ファイルの書き込み
            public bool Save(String filename)
            {
                // Overwrites any existing file (append is false). The method returns true on
                // success; an I/O or serialization failure throws instead of returning false.
                using (var sw = new StreamWriter(filename, false, UnicodeEncoding.Unicode))
                {
                    var xs = new XmlSerializer(typeof(Setting));
                    xs.Serialize(sw, this);
                    return true;
                }
            }
        } // class

        /// <summary>
        /// A scan region in pixels: a start point, a scan direction, a length along that direction,
        /// and a width across it that matchPattern spreads parallel scan lines over.
        /// </summary>
        public class Area
        {
            private DcPoint start;
            private int width;
            private int length;
            private DirectionType direction;

            internal static Area CreateArea(Area.AreaData areaData, IInteralImage image)
            {
                // Convenience overload that unpacks the stored inch values.
                return Area.CreateArea(areaData.origin, areaData.offsetInch, areaData.widthInch, areaData.lengthInch, image);
            }

            /// <summary>
            /// Converts an inch-based description into pixels using the image's resolution, which
            /// is the smaller of its two DPI values.
            /// </summary>
            internal static Area CreateArea(Area.Origin origin, DcPointF offsetInch, double widthInch, double lengthInch, IInteralImage image)
            {
                // 走査開始位置
                var start = new DcPoint(0, 0);
                // Each corner or edge origin fixes the start point on the image border; for
                // example, BottomCenter on a 1700x2200 image starts at (850, 2199).
                if (origin == Origin.LeftCenter || origin == Origin.RightCenter) start.Y = image.Height / 2;
                // Height - 1 is the last valid row; Math.Max keeps it at 0 for an empty image.
                if (origin == Origin.LeftBottom || origin == Origin.RightBottom || origin == Origin.BottomLeft || origin == Origin.BottomCenter || origin == Origin.BottomRight) start.Y = Math.Max(image.Height - 1, 0);
                if (origin == Origin.TopCenter || origin == Origin.BottomCenter) start.X = image.Width / 2;
                if (origin == Origin.TopRight || origin == Origin.BottomRight) start.X = Math.Max(image.Width - 1, 0);
                if (origin == Origin.RightTop || origin == Origin.RightCenter || origin == Origin.RightBottom) start.X = Math.Max(image.Width - 1, 0);

                // 方向
                DirectionType direction = DirectionType.Top2Bottom;
                // The first word of the origin name picks the scan direction: Top* scans down,
                // Left* right, Right* left, Bottom* up. TopLeft and LeftTop share the start (0,0)
                // but scan in different directions.
                if (origin == Origin.TopLeft || origin == Origin.TopCenter || origin == Origin.TopRight)
                    direction = DirectionType.Top2Bottom;
                if (origin == Origin.LeftTop || origin == Origin.LeftCenter || origin == Origin.LeftBottom)
                    direction = DirectionType.Left2Right;
                if (origin == Origin.RightTop || origin == Origin.RightCenter || origin == Origin.RightBottom)
                    direction = DirectionType.Right2Left;
                if (origin == Origin.BottomLeft || origin == Origin.BottomCenter || origin == Origin.BottomRight)
                    direction = DirectionType.Bottom2Top;
                // offset
                var resolution = image.Resolution;
                // The offset is added in pixels and truncated; at 200 dpi an offset of 0.25 inch
                // moves the start 50 pixels.
                start.X += (int)(offsetInch.X * resolution);
                start.Y += (int)(offsetInch.Y * resolution);

                // At 200 dpi the defaults of 0.1 inch width and 1.0 inch length give 20 by 200
                // pixels.
                return new Area(start, (int)(widthInch * resolution), (int)(lengthInch * resolution), direction);
            }

            /// <summary>
            /// The default is a 1x1 area at (0,0) scanning top to bottom.
            /// </summary>
            public Area()
            {
                start = new DcPoint();
                width = 1;
                length = 1;
                direction = DirectionType.Top2Bottom;
            }

            /// <summary>
            /// Inch-based description of one area, with public fields so XmlSerializer can store
            /// them.
            /// </summary>
            public class AreaData
            {
                public Origin origin;
                public DcPointF offsetInch;
                /// <summary>
                /// Default band is 0.1 inch wide across the scan direction and 1 inch long along
                /// it.
                /// </summary>
                public double widthInch = 0.1;
                public double lengthInch = 1.0;

                public AreaData()
                {
                }

                public AreaData(Origin origin, DcPointF offsetInch, double widthInch, double lengthInch)
                {
                    this.origin = origin;
                    this.offsetInch = offsetInch;
                    this.widthInch = widthInch;
                    this.lengthInch = lengthInch;
                } 
            }

            public Area(DcPoint start, int width, int length, DirectionType direction)
            {
                this.start = start;
                this.width = width;
                this.length = length;
                this.direction = direction;
            }

            public DirectionType Direction
            {
                get
                {
                    return direction;
                }
            }

            /// <summary>
            /// Unit step along the scan direction; the image is indexed with X to the right and Y
            /// downward.
            /// </summary>
            public DcPoint Delta
            {
                get
                {
                    switch (Direction)
                    {
                        case DirectionType.Top2Bottom:
                            return new DcPoint(0, 1);
                        case DirectionType.Left2Right:
                            return new DcPoint(1, 0);
                        case DirectionType.Bottom2Top:
                            // Negative steps walk backward from the bottom or right start point
                            // toward the page interior.
                            return new DcPoint(0, -1);// はみ出してしまうのでマイナスアクセスをかけてしまう
                        case DirectionType.Right2Left:
                            return new DcPoint(-1, 0);// はみ出してしまうのでマイナスアクセスをかけてしまう
                    }
                    return new DcPoint(0, 0);
                }
            }

            /// <summary>
            /// Rotates Delta by a quarter turn, giving the step across the scan direction:
            /// Top2Bottom (0,1) becomes (1,0), and Left2Right (1,0) becomes (0,-1).
            /// </summary>
            public DcPoint RotDelta
            {
                get
                {
                    var d = Delta;
                    return new DcPoint(d.Y, -d.X);
                }
            }

            /// <summary>
            /// The opposite perpendicular step, which matchPattern uses to move half the width back
            /// before it steps forward line by line.
            /// </summary>
            public DcPoint ReverseRotDelta
            {
                get
                {
                    var rd = RotDelta;
                    return new DcPoint(-rd.X, -rd.Y);
                }
            }

            public DcPoint Start
            {
                get
                {
                    return start;
                }
            }

            public int Width
            {
                get
                {
                    return width;
                }
            }

            public int Length
            {
                get
                {
                    return length;
                }
            }


            /// <summary>
            /// Where the scan starts: the first word names the page edge, and the second names the
            /// position on that edge.
            /// </summary>
            public enum Origin
            {
                TopLeft,
                TopCenter,
                TopRight,
                LeftTop,
                LeftCenter,
                LeftBottom,
                BottomLeft,
                BottomCenter,
                BottomRight,
                RightTop,
                RightCenter,
                RightBottom
            }

            // 走査方向
            public enum DirectionType
            {
                Top2Bottom,
                Left2Right,
                Bottom2Top,
                Right2Left
            }
        }

        /// <summary>
        /// Built once per recognizer and read by matchPattern; ResultToString builds its own copy
        /// only to list the type names.
        /// </summary>
        private Pattern pattern; // パターンの集合

        private Setting setting = new Setting();
        public Setting CurrentSetting
        {
            get { return setting;  }
            set { setting = value; }
        }
        
        public PatchCodeRecognizer()
        {
            this.pattern = new Pattern();
        }
        /// <summary>
        /// The debug flag is not read; this builds the same Pattern as the parameterless
        /// constructor.
        /// </summary>
        public PatchCodeRecognizer(bool debug = false)
        {
            this.pattern = new Pattern();
        }
        
        /// <summary>
        /// Returns pos moved length steps of delta. A negative length moves backward, which
        /// findSymbolEnd relies on.
        /// </summary>
        private DcPoint scale(DcPoint pos, DcPoint delta, int length)
        {
            return new DcPoint(pos.X + delta.X * length, pos.Y + delta.Y * length);
        }
        
        /// <summary>
        /// Pixel count of one narrow bar: 0.07 inch times resolution, truncated; at 200 dpi this is
        /// 14. The area is not used.
        /// </summary>
        private int getNarrowBarPixel(IInteralImage image, Area area)
        {
            // 関係する長さを解像度からインチ単位に変換
            return (int)(image.Resolution * narrowBarLength);
        }
        
        // 最初のシンボルを探し出す
        private DcPoint findSymbolStart(IInteralImage image, Area area, DcPoint offset)
        {
            // The perpendicular offset shifts this line sideways within the area's band.
            var start = area.Start;
            start.X += offset.X; start.Y += offset.Y;

            // パッチコードを見つけ出す範囲
            var pos = start;
            var end = pos;
            // The search covers the area's full length along Delta; when either end lies off the
            // image, the line is skipped by returning its start unchanged.
            var delta_max = new DcPoint(area.Delta.X * area.Length, area.Delta.Y * area.Length);
            end.X += delta_max.X; end.Y += delta_max.Y;
            if (!image.IsIn(pos) || !image.IsIn(end)) return start;

            // ナローバーの長さ
            var narrowBarPixel = getNarrowBarPixel(image, area);

            // Stops at the first black pixel that begins a run dense enough to be a bar, so
            // isolated specks are passed over.
            for (int i = 0; i < area.Length && pos != end; ++i)
            {
                if (image.IsBlack(pos.X, pos.Y))
                {
                    // pos から narrowBarPixel 個だけ
                    // 一番端の点
                    var candP = pos;
                    // Checks the narrowBarPixel pixels ahead of the candidate. If that window runs
                    // off the image, blackCount stays 0 and the candidate is rejected.
                    var candEnd = scale(candP, area.Delta, narrowBarPixel);
                    int blackCount = 0;
                    if (image.IsIn(candP) && image.IsIn(candEnd))
                        for (int j = 0; j < area.Length && candP != candEnd; ++j)
                        {
                            // 黒いドットかどうか
                            if (image.IsBlack(candP.X, candP.Y)) ++blackCount;

                            // dp ずつずらす
                            candP.X += area.Delta.X;
                            candP.Y += area.Delta.Y;
                        }
                    // At least 80% black is required; with 14 pixels, 11 black gives 0.79 and is
                    // rejected, while 12 gives 0.86 and is accepted.
                    if ((double)blackCount / (double)narrowBarPixel >= densityThreshold)
                        return pos;
                }
                // dp ずつずらす
                pos.X += area.Delta.X;
                // Moves to the next pixel along the scan direction.
                pos.Y += area.Delta.Y;
            }
            // 見つからなかった
            return start;
        }

        // 終わりを探す
        private DcPoint findSymbolEnd(IInteralImage image, Area area, DcPoint start)
        {
            // シンボルは最大でもこの程度の長さ
            var symbolPixelSize = (int)(image.Resolution * symbolMaximumWidth);

            // 一番最大の開始点と終わりの点
            DcPoint end = scale(start, area.Delta, symbolPixelSize);
            // The symbol is assumed to span at most 0.85 inch (170 pixels at 200 dpi) from its
            // start. If that far point is off the image, start is returned, which makes the line
            // empty in matchPattern.
            if (!image.IsIn(start) || !image.IsIn(end)) return start;

            // ナローバーの長さ
            var narrowBarPixel = getNarrowBarPixel(image, area);

            // Walks backward from the farthest point toward start and stops at the first black
            // pixel whose trailing narrowBarPixel window is at least 80% black, which is the far
            // edge of the last bar.
            for (int i = 0; i < area.Length && start != end; ++i)
            {
                if (image.IsBlack(end.X, end.Y))
                {
                    // pos から narrowBarPixel 個だけ
                    // 一番端の点
                    var candP = end;
                    // The window extends backward, toward start, so it covers the inside of the
                    // last bar.
                    var candEnd = scale(end, area.Delta, -narrowBarPixel);
                    int blackCount = 0;
                    if (image.IsIn(candP) && image.IsIn(candEnd))
                        for (int j = 0; j < area.Length && candP != candEnd; ++j)
                        {
                            // 黒いドットかどうか
                            if (image.IsBlack(candP.X, candP.Y)) ++blackCount;

                            // dp ずつずらす
                            candP.X -= area.Delta.X;
                            candP.Y -= area.Delta.Y;
                        }
                    // Same 80% density rule as findSymbolStart, applied to the backward window.
                    if ((double)blackCount / (double)narrowBarPixel >= densityThreshold)
                        return end;
                }
                // dp ずつずらす
                end.X -= area.Delta.X;
                // Steps one pixel back toward the symbol start.
                end.Y -= area.Delta.Y;
            }
            // 見つからなかった
            return start;
        }

        /// <summary>
        /// Returns how far current lies from start as a fraction of the start-to-end distance; for
        /// example, 50 pixels into a 200-pixel span gives 0.25. A zero-length span returns 0.
        /// </summary>
        private double getRatio(DcPoint start, DcPoint end, DcPoint current)
        {
            int w0 = current.X - start.X;
            int w1 = current.Y - start.Y;

            int ft = end.X - start.X;
            int fb = end.Y - start.Y;

            var a = Math.Sqrt(Math.Pow(w0, 2) + Math.Pow(w1, 2));
            var b = Math.Sqrt(Math.Pow(ft, 2) + Math.Pow(fb, 2));
            if (b != 0)
                return a / b;
            else
                return 0;   
        }
        /// <summary>
        /// Returns, for each type, the fraction of the area's scan lines on which that type's table
        /// matched more than patternThreshold of the samples.
        /// </summary>
        private double[] matchPattern(IInteralImage image, Area area)

        {

            // パターンは面倒なので配列に入れておく
            var types = pattern.GetTypes();
            // Enum values are the row indices of the pattern table and of the result array.
            var segment_pattern = types.Cast<int>();

            byte[][] p = pattern.GetPatterns();
            // 返り値は
            // 各パターンの比率（何割ぐらいの行が一致したか)
            double[] ret = new double[types.Length];  
            
            var dp = area.Delta;
            double num = 0;
            for ( int j = 0; j < area.Width; ++j)
            {
                // Line j is offset across the scan by -Width/2 + j steps (integer division). With
                // Width 7 and a downward scan the X offsets run -3 to 3, centred on the area
                // start.
                var reverseRotXDelta = area.ReverseRotDelta.X * area.Width / 2 + area.RotDelta.X * j;
                var reverseRotYDelta = area.ReverseRotDelta.Y * area.Width / 2 + area.RotDelta.Y * j;
                var startPosition = new DcPoint(reverseRotXDelta, reverseRotYDelta);

                // The span between the two found edges is normalized, so the tables compare
                // relative positions and do not depend on the symbol's printed size.
                var firstPosition = findSymbolStart(image, area, startPosition);
                var lastPosition = findSymbolEnd(image, area, firstPosition);

                var sp = firstPosition;
                double countP = 0;
                var c = new double[types.Length];
                // When no symbol is found, lastPosition equals firstPosition and no samples are
                // taken. The line still counts toward num, which lowers every type's score.
                for (int i = 0; i < area.Length && sp != lastPosition; ++i)
                {
                    // Maps the sample's relative position to a table index 0 to 255. Because
                    // sampling stops before lastPosition, the ratio stays below 1, and the check
                    // below only guards the upper bound.
                    var ratio = (int)(255 * getRatio(firstPosition, lastPosition, sp));
                    if (ratio < 256)
                    {
                        // Black is encoded as 0 and white as 1, so table entries set to 1 match
                        // white samples here.
                        byte isBlack = (byte)(image.IsBlack(sp.X, sp.Y) ? 0 : 1);
                        foreach (var t in segment_pattern)
                        {
                            if (p[t][ratio] == isBlack)
                            {
                                ++c[t];
                            }
                        }
                        ++countP;
                    }
                    sp.X += dp.X;
                    sp.Y += dp.Y;
                }
                // A line votes for a type when more than 88% of its samples match; with 150
                // samples that means at least 133.
                if (countP > 0)
                {
                    foreach (var i in segment_pattern)
                    {
                        if (c[i] / countP > patternThreshold) ++ret[i];
                    }
                }
                ++num;
            }
            if (num > 0)
            {
                foreach (var i in segment_pattern)
                {
                    // Dividing by the number of lines turns vote counts into fractions from 0 to
                    // 1; for example, 5 of 7 lines gives 0.71.
                    ret[i] /= num;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the enum index of the first type, in declaration order, that scores above 0.6 in
        /// the first area where any type does, or -1 otherwise.
        /// </summary>
        public int Recognize(IBitmapImage bitmap)
        {
            try
            {
                // The image reader is disposed after the scan; for GrayImage this also disposes
                // the bitmap that was passed in.
                using (var image = create(bitmap))
                {
                    if (image != null)
                    {
                        var areas = setting.CreateArea(image);
                        foreach (var area in areas)
                        {
                            var result = matchPattern(image, area);
                            foreach (Pattern.Type type in pattern.GetTypes())
                            {
                                if (result[(int)type] > 0.6)
                                {
                                    // Earlier areas and earlier types win; later areas are not
                                    // examined once a type passes.
                                    return (int)type;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            // Any exception, from pixel copying, bad area coordinates or anything else, is
            // swallowed and reported as -1, the same as finding no symbol.
            return -1;
        }

        public bool FindPatchCode(IBitmapImage bitmap)
        {
            // True when any of the six types is recognized.
            return (Recognize(bitmap) == -1) ? false : true;
        }

        /// <summary>
        /// Picks a reader matching the bitmap's format. Every format other than black-white and
        /// 8-bit gray is copied as 24-bit BGR.
        /// </summary>
        private IInteralImage create(IBitmapImage bmp)
        {
            switch (bmp.PixelFormat)
            {
                case DcPixelFormats.BlackWhite:
                    return new BWImage(bmp);

                case DcPixelFormats.Gray8:
                    return new GrayImage(bmp);

                default:
                    return new ColorImage(bmp);
            }
        }


        // mode の結果を表すストリング
        public string ResultToString(int id)
        {
            // Maps an index back to its type name; -1 or any unknown index gives "None".
            var patern = new Pattern();
            foreach (Pattern.Type t in patern.GetTypes())
            {
                if ((int)t == id)
                {
                    return t.ToString();
                }
            }
            return "None";
        }
        
        // モードのピクセルの集合
        private sealed class Pattern
        {
            // シンボルの種類
            public enum Type
            {
                Patch1,
                Patch2,
                Patch3,
                Patch4,
                PatchT,
                Patch6,
            }

            /// <summary>
            /// Enum.GetValues returns the types in value order, 0 through 5.
            /// </summary>
            public Array GetTypes()
            {
                return Enum.GetValues(typeof(Type));
            }

            public byte[][] GetPatterns()
            {
                return this.patterns;
            }
            // シンボルの範囲を[0,1]で表し、 density でその空間を何個に分割するかを表す。
            // その分割した個別の空間で黒ならtrue
            // byte[type][density]
            private byte[][] patterns;

            public Pattern()
            {
                initialize();
            }

            /// <summary>
            /// Builds one 256-entry table per type. Each listed range marks the indices for that
            /// fraction of the symbol with 1, and every other index is 0.
            /// </summary>
            private void initialize()
            {
                // symbolBlock[c] = {(x0,y0), (x1,y1), ...}
                var symbolBlock = new Dictionary<Type, Tuple<double, double>[]>();

                symbolBlock[Type.Patch1] = new Tuple<double, double>[]{ 
                        new Tuple<double, double>(0.20, 0.28), 
                        new Tuple<double, double>(0.48, 0.56), 
                        new Tuple<double, double>(0.64, 0.72)
                    };

                symbolBlock[Type.Patch2] = new Tuple<double, double>[]{ 
                        new Tuple<double, double>(0.20, 0.28), 
                        new Tuple<double, double>(0.36, 0.44), 
                        new Tuple<double, double>(0.52, 0.60)
                    };

                symbolBlock[Type.Patch3] = new Tuple<double, double>[]{ 
                        new Tuple<double, double>(0.20, 0.28), 
                        new Tuple<double, double>(0.36, 0.44), 
                        new Tuple<double, double>(0.64, 0.72)
                    };

                symbolBlock[Type.Patch4] = new Tuple<double, double>[]{
                        new Tuple<double, double>(0.08, 0.16),
                        new Tuple<double, double>(0.36, 0.44),
                        new Tuple<double, double>(0.64, 0.72)
                    };


                symbolBlock[Type.PatchT] = new Tuple<double, double>[]{ 
                        new Tuple<double, double>(0.08, 0.16), 
                        new Tuple<double, double>(0.36, 0.44), 
                        new Tuple<double, double>(0.52, 0.60)
                    };

                symbolBlock[Type.Patch6] = new Tuple<double, double>[]{
                        new Tuple<double, double>(0.08, 0.16),
                        new Tuple<double, double>(0.24, 0.32),
                        new Tuple<double, double>(0.52, 0.60)
                    };

                var symbolTypes = this.GetTypes();
                this.patterns = new byte[symbolTypes.Length][];

                foreach (Type type in symbolTypes)
                {
                    this.patterns[(int)type] = new byte[256];
                    var currentType = symbolBlock[type];
                    foreach (var range in currentType)
                    {
                        // Range ends are divided by densityThreshold (0.8) before they are scaled
                        // to 255; for example, (0.20, 0.28) becomes indices round(63.75) = 64
                        // through round(89.25) = 89.
                        for (int i = (int)Math.Round(255 * range.Item1/densityThreshold); i <= Math.Round(255 * range.Item2 / densityThreshold); ++i)
                        {
                           this.patterns[(int)type][i] = 1;
                        }
                    }
                }
            }
            // シンボルの最大幅（走査開始から終わりまで )
            public double PatternLength
            {
                get { return symbolMaximumWidth; }
            }
        }

        // 検査に使う画像の基本クラス
        internal interface IInteralImage : IDisposable
        {
            /// <summary>
            /// x and y must lie inside the image; callers check with IsIn first.
            /// </summary>
            bool IsBlack(int x, int y);
            int Height { get; }
            int Width { get; }
            /// <summary>
            /// Resolution is the smaller of the two DPI values, so inch lengths convert the same
            /// way in both scan directions.
            /// </summary>
            float Resolution { get; }
            bool IsIn(DcPoint p);
        }

        // 以下は出来る限りビットマップ解析を軽量し
        // また
        // 白黒、グレースケール、フルカラーの違いを吸収する為に用意した
        // インナーのクラス

        // 白黒のビットマップ
        internal sealed class BWImage : IInteralImage
        {
            IBitmapImage _bmp;
            byte[] _buf;

            /// <summary>
            /// Copies all pixels into a local buffer once, so IsBlack reads from that buffer.
            /// </summary>
            public BWImage(IBitmapImage bmp)
            {
                this._bmp = bmp;
                this._buf = new byte[bmp.BackBufferStride * bmp.PixelHeight];
                _bmp.CopyPixels(new DcRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight), _buf, bmp.BackBufferStride, 0, DcPixelFormats.BlackWhite);
            }
            public bool IsBlack(int x, int y)
            {
                // Pixels are packed eight to a byte with the leftmost pixel in the high bit; x =
                // 10 reads byte 1 of the row and shifts right by 5.
                int offset = x / 8 + _bmp.BackBufferStride * y;
                // A 0 bit is treated as black.
                return 0 == ((_buf[offset] >> (7 - (int)x % 8)) & 1);
            }
            /// <summary>
            /// Does not dispose the bitmap, which remains owned by the caller.
            /// </summary>
            public void Dispose()
            {
            }
            public int Height
            {
                get { return _bmp.PixelHeight; }
            }
            public int Width
            {
                get { return _bmp.PixelWidth; }
            }
            public float Resolution
            {
                get { return Math.Min(_bmp.VerticalResolution, _bmp.HorizontalResolution); }
            }

            public bool IsIn(DcPoint p)
            {
                return (0 <= p.X && p.X < this.Width && 0 <= p.Y && p.Y < this.Height);
            }
        }
        // フルカラーのビットマップ
        internal sealed class ColorImage : IInteralImage
        {
            IBitmapImage _bmp;
            byte[] _buf;

            /// <summary>
            /// The pixels are converted to 24-bit BGR while they are copied, so IsBlack can assume
            /// three bytes per pixel whatever the source format was.
            /// </summary>
            public ColorImage(IBitmapImage bmp)
            {
                this._bmp = bmp;
                this._buf = new byte[bmp.BackBufferStride * bmp.PixelHeight];
                _bmp.CopyPixels(new DcRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight), _buf, bmp.BackBufferStride, 0, DcPixelFormats.Bgr24);
            }
            public bool IsBlack(int x, int y)
            {
                int offset = x * 3 + _bmp.BackBufferStride * y;
                // Averages the three channels with integer division; (100, 110, 130) averages 113,
                // which is below 120 and so counts as black.
                return (_buf[offset] + _buf[offset + 1] + _buf[offset + 2]) / 3 < bwThreshold;
            }
            public void Dispose()
            {
            }
            public int Height
            {
                get { return _bmp.PixelHeight; }
            }
            public int Width
            {
                get { return _bmp.PixelWidth; }
            }
            public float Resolution
            {
                get { return Math.Min(_bmp.VerticalResolution, _bmp.HorizontalResolution); }
            }
            public bool IsIn(DcPoint p)
            {
                return (0 <= p.X && p.X < this.Width && 0 <= p.Y && p.Y < this.Height);
            }
        }
        // グレースケールのビットマップ
        internal sealed class GrayImage : IInteralImage
        {
            IBitmapImage _bmp;
            byte[] _buf;

            /// <summary>
            /// Copies the pixels as 8-bit gray, one byte per pixel.
            /// </summary>
            public GrayImage(IBitmapImage bmp)
            {
                this._bmp = bmp;
                this._buf = new byte[bmp.BackBufferStride * bmp.PixelHeight];
                _bmp.CopyPixels(new DcRectangle(0, 0, bmp.PixelWidth, bmp.PixelHeight), _buf, bmp.BackBufferStride, 0, DcPixelFormats.Gray8);
            }
            public bool IsBlack(int x, int y)
            {
                int offset = x + _bmp.BackBufferStride * y;
                // Gray values below 120 count as black; 120 and above count as white.
                return _buf[offset] < bwThreshold;
            }
            /// <summary>
            /// Disposes the wrapped bitmap, unlike the other two readers, and swallows any
            /// exception from that, including a failed cast when the bitmap is not IDisposable.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    if (_bmp != null)
                    {
                        ((IDisposable)_bmp).Dispose();
                    }
                }
                catch { }
            }
            public int Height
            {
                get { return _bmp.PixelHeight; }
            }
            public int Width
            {
                get { return _bmp.PixelWidth; }
            }
            public float Resolution
            {
                get { return Math.Min(_bmp.VerticalResolution, _bmp.HorizontalResolution); }
            }
            public bool IsIn(DcPoint p)
            {
                return (0 <= p.X && p.X < this.Width && 0 <= p.Y && p.Y < this.Height);
            }
        }
    }
}
