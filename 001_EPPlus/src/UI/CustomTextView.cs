/*
 * Renders a message's text as geometry, optionally outlined, and keeps the message and its
 * dependency properties in step both ways. Assigning TemplateMessage loads its fields into the
 * properties with write-back suppressed. After that, each property change goes through
 * OnTextPropertyChanged, which writes the matching fields back into the message and raises
 * PropertyChanged. MeasureOverride and OnRender both start from NaturalSize, computed in unscaled
 * text units, and apply ScaleX and ScaleY. OnRender builds one GeometryGroup for the chosen layout
 * (horizontal, vertical columns or glyphs rotated about a centre), then draws the outline pen
 * beneath the fill.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EPPlus.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// Draws the text of a TemplateMessage: horizontal or vertical lines, aligned, in a font,
    /// colour and weight, with an optional edge; or, as arc text, the characters spread along the
    /// outer edge of a circle from StartAngle clockwise to EndAngle (degrees, 0 at the top). Every
    /// property writes through to TemplateMessage and raises PropertyChanged with its name, which
    /// the editor's text panel and the text dialog bind to. ScaleX and ScaleY scale the drawing.
    /// </summary>
    public class CustomTextView : FrameworkElement, INotifyPropertyChanged
    {
        /// <summary>
        /// The arc a new arc text spans: from 300 degrees over the top to 60 degrees.
        /// </summary>
        public const int DefaultStartAngle = 300;
        public const int DefaultEndAngle = 60;
        public const int DefaultCenterAngle = 0;

        /// <summary>
        /// Radius of the arc, in text units, before ScaleX and ScaleY.
        /// </summary>
        public const double DefaultArcRadius = 200;

        /// <summary>
        /// Every property is registered through Register, so any change remeasures, rerenders, and
        /// passes through the shared change callback.
        /// </summary>
        public static readonly DependencyProperty TextProperty = Register("Text", typeof(string), string.Empty);
        public static readonly DependencyProperty FontFamilyProperty = Register("FontFamily", typeof(string), FontUtil.DefaultFontFamilyNameForEditItem);
        /// <summary>
        /// FontSize is held as a string. FontSizeValue turns it into a number and falls back to the
        /// default size when it does not parse.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = Register("FontSize", typeof(string), FontUtil.DefaultFontSize);
        public static readonly DependencyProperty FontWeightProperty = Register("FontWeight", typeof(FontWeight), FontWeights.Normal);
        public static readonly DependencyProperty SelectedColorProperty = Register("SelectedColor", typeof(Color), Colors.Black);
        public static readonly DependencyProperty IsEdgeProperty = Register("IsEdge", typeof(bool), false);
        public static readonly DependencyProperty StrokeProperty = Register("Stroke", typeof(Color), Colors.White);
        public static readonly DependencyProperty StrokeThicknessProperty = Register("StrokeThickness", typeof(double), 2.0);
        public static readonly DependencyProperty LayoutProperty = Register("Layout", typeof(TextLayout), TextLayout.Horizontal);
        public static readonly DependencyProperty AlignmentProperty = Register("Alignment", typeof(TextViewAlignment), TextViewAlignment.Left);
        public static readonly DependencyProperty IsArcTextProperty = Register("IsArcText", typeof(bool), false);
        public static readonly DependencyProperty ScaleXProperty = Register("ScaleX", typeof(double), 1.0);
        public static readonly DependencyProperty ScaleYProperty = Register("ScaleY", typeof(double), 1.0);

        private static DependencyProperty Register(string name, Type type, object defaultValue)
        {
            // AffectsMeasure and AffectsRender make any value change rerun MeasureOverride and
            // OnRender. One callback handles every property.
            return DependencyProperty.Register(name, type, typeof(CustomTextView),
                new FrameworkPropertyMetadata(defaultValue,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    OnTextPropertyChanged));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string FontFamily { get { return (string)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public string FontSize { get { return (string)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public Color SelectedColor { get { return (Color)GetValue(SelectedColorProperty); } set { SetValue(SelectedColorProperty, value); } }
        public bool IsEdge { get { return (bool)GetValue(IsEdgeProperty); } set { SetValue(IsEdgeProperty, value); } }
        public Color Stroke { get { return (Color)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public TextLayout Layout { get { return (TextLayout)GetValue(LayoutProperty); } set { SetValue(LayoutProperty, value); } }
        public TextViewAlignment Alignment { get { return (TextViewAlignment)GetValue(AlignmentProperty); } set { SetValue(AlignmentProperty, value); } }
        public bool IsArcText { get { return (bool)GetValue(IsArcTextProperty); } set { SetValue(IsArcTextProperty, value); } }
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }

        /// <summary>
        /// Radius of the arc for arc text, in text units.
        /// </summary>
        public double ArcRadius { get; set; } = DefaultArcRadius;

        public bool IsWordart
        {
            // Reads the type field of the current message; this class never sets it.
            get { return TemplateMessage.type == TemplateMessage.Type.wordart; }
        }

        /// <summary>
        /// Canvas units per text unit, as drawn: ScaleX times the scale of the Viewbox the view
        /// sits in, if any.
        /// </summary>
        public double ContentScale
        {
            get
            {
                var viewbox = VisualUtil.FindVisualParent<Viewbox>(this);
                // For example, a view 400 wide inside a Viewbox 200 wide with ScaleX 1.5 gives 0.5
                // × 1.5 = 0.75. Before layout, when ActualWidth is 0, the fit is 1.
                double fit = (viewbox != null && ActualWidth > 0) ? viewbox.ActualWidth / ActualWidth : 1.0;
                return fit * ScaleX;
            }
        }

        private TemplateMessage _templateMessage = new TemplateMessage();
        /// <summary>
        /// True while a message is being loaded, so the property changes that loading makes are
        /// neither written back nor reported.
        /// </summary>
        private bool _isLoadingMessage;

        /// <summary>
        /// The message drawn. Setting it takes its text and style into the properties.
        /// </summary>
        public TemplateMessage TemplateMessage
        {
            get { return _templateMessage; }
            set
            {
                // Null is replaced with an empty message, so _templateMessage is never null.
                _templateMessage = value ?? new TemplateMessage();
                _isLoadingMessage = true;
                Text = _templateMessage.content ?? string.Empty;
                // Without font info, the font family, size and colour keep their current values
                // rather than being reset to defaults.
                if (_templateMessage.fontInfo != null)
                {
                    FontFamily = _templateMessage.fontInfo.fontName ?? FontUtil.DefaultFontFamilyNameForEditItem;
                    // A size of 0 or less gives the default size string. Otherwise the number is
                    // written with invariant culture.
                    FontSize = _templateMessage.fontInfo.size > 0
                        ? _templateMessage.fontInfo.size.ToString(CultureInfo.InvariantCulture) : FontUtil.DefaultFontSize;
                    SelectedColor = _templateMessage.fontInfo.Color;
                }
                FontWeight = _templateMessage.bold ? FontWeights.Bold : FontWeights.Normal;
                Layout = _templateMessage.vertical ? TextLayout.Vertical : TextLayout.Horizontal;
                // The stored int is cast straight to TextViewAlignment, so its numbering must
                // match the enum.
                Alignment = (TextViewAlignment)_templateMessage.alignment;
                IsEdge = _templateMessage.edgeColor != null;
                if (_templateMessage.edgeColor != null)
                {
                    Stroke = TemplateFontInfo.ToColor(_templateMessage.edgeColor);
                }
                // IsArcText only records whether arcInfo exists. The angles are read from the
                // message each time it is drawn.
                IsArcText = _templateMessage.arcInfo != null;
                _isLoadingMessage = false;
                // Explicit invalidation covers a new message whose arc angles differ while every
                // property value stays the same, since then no property change triggers a redraw.
                InvalidateMeasure();
                InvalidateVisual();
            }
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (CustomTextView)d;
            // Skipping changes during loading keeps the loader from rewriting the message it is
            // reading from.
            if (!view._isLoadingMessage)
            {
                view.WriteMessage(e.Property);
                view.PropertyChanged?.Invoke(view, new PropertyChangedEventArgs(e.Property.Name));
            }
        }

        /// <summary>
        /// Writes the changed property into the message.
        /// </summary>
        private void WriteMessage(DependencyProperty property)
        {
            // Edits go into the message object held by this view, so anyone holding the same
            // TemplateMessage sees them at once.
            TemplateMessage message = _templateMessage;
            if (property == TextProperty)
            {
                message.content = Text;
            }
            else if (property == FontFamilyProperty || property == FontSizeProperty || property == SelectedColorProperty)
            {
                // A change to any one of the three font properties rewrites all three fields,
                // creating the font info when the message has none.
                if (message.fontInfo == null)
                {
                    message.fontInfo = new TemplateFontInfo();
                }
                message.fontInfo.fontName = FontFamily;
                // This uses FontSizeValue, so text that does not parse is stored as the default
                // size.
                message.fontInfo.size = (float)FontSizeValue;
                message.fontInfo.Color = SelectedColor;
            }
            else if (property == FontWeightProperty)
            {
                message.bold = FontWeight == FontWeights.Bold;
            }
            else if (property == LayoutProperty)
            {
                message.vertical = Layout == TextLayout.Vertical;
            }
            else if (property == AlignmentProperty)
            {
                message.alignment = (int)Alignment;
            }
            else if (property == IsEdgeProperty || property == StrokeProperty)
            {
                // Turning the edge off clears edgeColor. While the edge is off, Stroke changes
                // leave it null.
                message.edgeColor = IsEdge ? TemplateFontInfo.FromColor(Stroke) : null;
            }
            else if (property == IsArcTextProperty)
            {
                // Switching arc text on keeps any existing angles, or starts a new arc from 300 to
                // 60 degrees.
                message.arcInfo = IsArcText
                    ? (message.arcInfo ?? new TemplateArcInfo { startAngle = DefaultStartAngle, endAngle = DefaultEndAngle })
                    : null;
            }
        }

        /// <summary>
        /// FontSize as a number; text that is no number gives the default size.
        /// </summary>
        public double FontSizeValue
        {
            get
            {
                double size;
                // For example, "12.5" parses to 12.5 under a culture that uses a dot for decimals.
                // "abc", "0" and "-3" all give the default.
                if (!double.TryParse(FontSize, NumberStyles.Float, CultureInfo.CurrentCulture, out size) || size <= 0)
                {
                    size = FontUtil.DefaultFontSizeValue;
                }
                return size;
            }
        }

        /// <summary>
        /// Height of one line of text (or one column's width), in text units, edge included.
        /// </summary>
        public double LineHeight
        {
            // Measured from one sample character, so line height depends on font, size and weight
            // but not on the text itself.
            get { return CreateText("あ").Height + EdgeThickness; }
        }

        private double EdgeThickness
        {
            get { return IsEdge ? StrokeThickness : 0; }
        }

        private FormattedText CreateText(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(new FontFamily(FontFamily ?? FontUtil.DefaultFontFamilyNameForEditItem), FontStyles.Normal, FontWeight, FontStretches.Normal),
                FontSizeValue, new SolidColorBrush(SelectedColor));
        }

        /// <summary>
        /// Shown in place of empty text on screen.
        /// </summary>
        private string ShownText
        {
            // Only measuring and drawing use the placeholder. Text and the message stay empty, and
            // OnRender paints the placeholder light gray.
            get { return string.IsNullOrEmpty(Text) ? "Text" : Text; }
        }

        private string[] Lines
        {
            // Carriage returns are dropped from CRLF first, so Windows line breaks leave no stray
            // character at the end of each line.
            get { return ShownText.Replace("\r\n", "\n").Split('\n'); }
        }

        /// <summary>
        /// Size of the drawing in text units.
        /// </summary>
        private Size NaturalSize
        {
            get
            {
                if (IsArcText)
                {
                    // Arc text always takes a square of twice the radius, whatever the length of
                    // the text.
                    return new Size(ArcRadius * 2, ArcRadius * 2);
                }
                if (Layout == TextLayout.Vertical)
                {
                    string[] lines = Lines;
                    // The height is that of the tallest line with its characters stacked. The
                    // width is one LineHeight per line.
                    double columnHeight = lines.Max(line => VerticalCharacters(line).Sum(c => CreateText(c).Height));
                    return new Size(LineHeight * lines.Length, columnHeight + EdgeThickness);
                }
                FormattedText text = CreateText(ShownText);
                // Trailing spaces count toward the width. The edge thickness is added once, split
                // half on each side by the drawing offset.
                return new Size(text.WidthIncludingTrailingWhitespace + EdgeThickness, text.Height + EdgeThickness);
            }
        }

        private static string[] VerticalCharacters(string line)
        {
            var characters = new System.Collections.Generic.List<string>();
            // Text elements keep surrogate pairs and combining marks together, so each one is
            // placed as a single character.
            TextElementEnumerator elements = StringInfo.GetTextElementEnumerator(line);
            while (elements.MoveNext())
            {
                characters.Add(elements.GetTextElement());
            }
            return characters.ToArray();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = NaturalSize;
            // The available size is ignored. For example, a natural size of 120 by 40 with ScaleX
            // 2 and ScaleY 0.5 measures as 240 by 20.
            return new Size(size.Width * ScaleX, size.Height * ScaleY);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var geometry = new GeometryGroup { FillRule = FillRule.Nonzero };
            Size size = NaturalSize;
            if (IsArcText)
            {
                AddArcText(geometry);
            }
            else if (Layout == TextLayout.Vertical)
            {
                AddVerticalText(geometry, size);
            }
            else
            {
                FormattedText text = CreateText(ShownText);
                // Lines wrap and align within the measured width less the edge, which is kept at
                // least 1.
                text.MaxTextWidth = Math.Max(size.Width - EdgeThickness, 1);
                text.TextAlignment = Alignment == TextViewAlignment.Center ? TextAlignment.Center
                    : (Alignment == TextViewAlignment.Right ? TextAlignment.Right : TextAlignment.Left);
                // The half-edge offset keeps the outline inside the measured box.
                geometry.Children.Add(text.BuildGeometry(new Point(EdgeThickness / 2, EdgeThickness / 2)));
            }

            // The geometry is built in text units and scaled once here, the same way
            // MeasureOverride scales the size.
            drawingContext.PushTransform(new ScaleTransform(ScaleX, ScaleY));
            // Empty Text draws the placeholder in light gray.
            Brush fill = new SolidColorBrush(string.IsNullOrEmpty(Text) ? Colors.LightGray : SelectedColor);
            // The outline is drawn first and the fill over it, so only the outer half of the pen
            // shows. With StrokeThickness 2, that is one unit of edge around each glyph.
            if (IsEdge && StrokeThickness > 0)
            {
                drawingContext.DrawGeometry(null, new Pen(new SolidColorBrush(Stroke), StrokeThickness) { LineJoin = PenLineJoin.Round }, geometry);
            }
            drawingContext.DrawGeometry(fill, null, geometry);
            drawingContext.Pop();
        }

        /// <summary>
        /// Columns run from right to left, characters from top to bottom; Left, Center and Right
        /// put a short column at the top, middle or bottom.
        /// </summary>
        private void AddVerticalText(GeometryGroup geometry, Size size)
        {
            string[] lines = Lines;
            double columnWidth = LineHeight;
            // Every column shares the height of the tallest one, and alignment offsets the shorter
            // columns within it.
            double columnHeight = size.Height - EdgeThickness;
            for (int i = 0; i < lines.Length; i++)
            {
                string[] characters = VerticalCharacters(lines[i]);
                double height = characters.Sum(c => CreateText(c).Height);
                double y = EdgeThickness / 2;
                if (Alignment == TextViewAlignment.Center)
                {
                    y += (columnHeight - height) / 2;
                }
                else if (Alignment == TextViewAlignment.Right)
                {
                    y += columnHeight - height;
                }
                // Line i starts i+1 column widths from the right edge, so the first line is the
                // rightmost column.
                double columnLeft = size.Width - columnWidth * (i + 1);
                foreach (string character in characters)
                {
                    FormattedText text = CreateText(character);
                    // Each character is centred horizontally in its column.
                    double x = columnLeft + (columnWidth - text.WidthIncludingTrailingWhitespace) / 2;
                    geometry.Children.Add(text.BuildGeometry(new Point(x, y)));
                    y += text.Height;
                }
            }
        }

        /// <summary>
        /// The characters are spread evenly over the arc, upright towards the outside, their tops
        /// on the circle of ArcRadius.
        /// </summary>
        private void AddArcText(GeometryGroup geometry)
        {
            // Line breaks become spaces, so the arc carries a single run of characters.
            string[] characters = VerticalCharacters(ShownText.Replace("\r", "").Replace("\n", " "));
            TemplateArcInfo arcInfo = _templateMessage.arcInfo;
            double startAngle = arcInfo != null ? arcInfo.startAngle : DefaultStartAngle;
            double endAngle = arcInfo != null ? arcInfo.endAngle : DefaultEndAngle;
            // For example, 300 and 60 give 360 - 240 = 120 degrees, so the text runs from 300
            // through 0 to 60.
            double sweep = 360.0 - Math.Abs(startAngle - endAngle);
            var center = new Point(ArcRadius, ArcRadius);
            for (int i = 0; i < characters.Length; i++)
            {
                FormattedText text = CreateText(characters[i]);
                // Each character takes the middle of an equal share of the sweep. Four characters
                // over 120 degrees sit at 315, 345, 15 and 45.
                double angle = startAngle + sweep * (i + 0.5) / characters.Length;
                // Each glyph is laid out upright and centred at the top of the circle. The
                // rotation about the centre then turns it clockwise to its angle.
                Geometry glyph = text.BuildGeometry(new Point(center.X - text.WidthIncludingTrailingWhitespace / 2, center.Y - ArcRadius + EdgeThickness / 2));
                glyph.Transform = new RotateTransform(angle, center.X, center.Y);
                geometry.Children.Add(glyph);
            }
        }
    }
}
