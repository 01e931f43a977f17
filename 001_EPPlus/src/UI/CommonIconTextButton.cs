/*
 * Adds three dependency properties to a Button: a text, an icon geometry and an icon fill,
 * defaulting to null, an empty geometry and black.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EPPlus.UI
{
    /// <summary>
    /// カスタムボタン
    /// </summary>
    public class CommonIconTextButton : Button
    {
        /// <summary>
        /// Does no setup; all defaults come from the property metadata.
        /// </summary>
        public CommonIconTextButton()
        {
        }

        /// <summary>
        /// テキスト（Textをそのままつかうと、スタイル上の問題でテキストが表示されないため、別名としている）
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// テキスト（Textをそのままつかうと、スタイル上の問題でテキストが表示されないため、別名としている）
        /// </summary>
        public string Text
        {
            // Reads through the property system, so a value supplied by a binding or style is
            // returned as well.
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// アイコンPathData
        /// </summary>
        public static readonly DependencyProperty IconPathDataProperty =
            DependencyProperty.Register("IconPathData", typeof(Geometry), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(Geometry.Empty));
        /// <summary>
        /// アイコンPathData
        /// </summary>
        public Geometry IconPathData
        {
            // Defaults to Geometry.Empty, a geometry with no figures.
            get { return (Geometry)GetValue(IconPathDataProperty); }
            set { SetValue(IconPathDataProperty, value); }
        }

        /// <summary>
        /// アイコンのFill
        /// </summary>
        public static readonly DependencyProperty IconFillProperty =
            DependencyProperty.Register("IconFill", typeof(Brush), typeof(CommonIconTextButton), new FrameworkPropertyMetadata(Brushes.Black));
        /// <summary>
        /// アイコンのFill
        /// </summary>
        public Brush IconFill
        {
            // Defaults to Brushes.Black, a shared frozen brush; to change the fill, assign a new
            // brush rather than modifying this one.
            get { return (Brush)GetValue(IconFillProperty); }
            set { SetValue(IconFillProperty, value); }
        }

    }
}
