/*
 * A ComboBox subclass that adds four dependency properties for a caption: an icon brush, icon path
 * geometry, caption text and a flag for the drop-down arrow. It only stores these values, and
 * templates or bindings read them from the control. The brush, geometry and text default to null,
 * and ArrowVisible defaults to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// キャプション付コンボボックスコントロール
    /// </summary>
    public sealed class CaptionedComboBox : ComboBox
    {
        public CaptionedComboBox()
            : base()
        {
        }

        public static readonly DependencyProperty CaptionIconBrushProperty =
            DependencyProperty.Register(
                "CaptionIconBrush",
                typeof(SolidColorBrush),
                typeof(CaptionedComboBox),
                new UIPropertyMetadata(null));
        /// <summary>
        /// The getter uses as, so it returns null when nothing is set.
        /// </summary>
        public SolidColorBrush CaptionIconBrush
        {
            get
            {
                return this.GetValue(CaptionIconBrushProperty) as SolidColorBrush;
            }
            set
            {
                this.SetValue(CaptionIconBrushProperty, value);
            }
        }

        public static readonly DependencyProperty CaptionIconPathDataProperty =
            DependencyProperty.Register(
                "CaptionIconPathData",
                typeof(Geometry),
                typeof(CaptionedComboBox),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Holds the geometry for the caption icon. The getter returns null when nothing is set.
        /// </summary>
        public Geometry CaptionIconPathData
        {
            get
            {
                return this.GetValue(CaptionIconPathDataProperty) as Geometry;
            }
            set
            {
                this.SetValue(CaptionIconPathDataProperty, value);
            }
        }

        public static readonly DependencyProperty CaptionTextProperty =
            DependencyProperty.Register(
                "CaptionText",
                typeof(string),
                typeof(CaptionedComboBox),
                new UIPropertyMetadata(null));
        /// <summary>
        /// Caption text, null unless set.
        /// </summary>
        public string CaptionText
        {
            get
            {
                return (this.GetValue(CaptionTextProperty) as string);
            }
            set
            {
                this.SetValue(CaptionTextProperty, value);
            }
        }

        /// <summary>
        /// The default of true means the arrow flag is on until a caller sets it to false.
        /// </summary>
        public static readonly DependencyProperty ArrowVisibleProperty =
            DependencyProperty.Register(
                "ArrowVisible",
                typeof(bool),
                typeof(CaptionedComboBox),
                new UIPropertyMetadata(true));
        public bool ArrowVisible
        {
            get
            {
                return (bool)this.GetValue(ArrowVisibleProperty);
            }
            set
            {
                this.SetValue(ArrowVisibleProperty, value);
            }
        }
    }
}
