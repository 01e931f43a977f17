/*
 * A WPF user control that exposes dependency properties for whether an apf button and a crop
 * button are visible and whether the apf button is enabled, and derives a read-only Title from
 * them. Changing either visibility property runs one shared static callback, which raises
 * PropertyChanged for "Title" so bindings read it again. The enabled flag has no callback and
 * never affects Title.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EPPlus.Properties;

namespace EPPlus.UI
{
    /// <summary>
    /// ImageSettingsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class ImageSettingsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for "Title", from OnPropertyChanged; the dependency properties notify
        /// bindings through WPF's own mechanism.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ImageSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// apf ボタンの Visibility を表すDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty ApfButtonVisibilityProperty = DependencyProperty.Register("ApfButtonVisibility", typeof(Visibility), typeof(ImageSettingsControl), new UIPropertyMetadata(Visibility.Visible, OnPropertyChanged));

        /// <summary>
        /// apf ボタンの Visibility を取得、設定します。
        /// </summary>
        public Visibility ApfButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(ApfButtonVisibilityProperty);
            }
            set
            {
                SetValue(ApfButtonVisibilityProperty, value);
            }
        }

        /// <summary>
        /// 切り抜きボタンの Visibility を表すDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty TrimmingButtonVisibilityProperty = DependencyProperty.Register("TrimmingButtonVisibility", typeof(Visibility), typeof(ImageSettingsControl), new UIPropertyMetadata(Visibility.Visible, OnPropertyChanged));

        /// <summary>
        /// 切り抜きボタンの Visibility を取得、設定します。
        /// </summary>
        public Visibility TrimmingButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(TrimmingButtonVisibilityProperty);
            }
            set
            {
                SetValue(TrimmingButtonVisibilityProperty, value);
            }
        }

        /// <summary>
        /// アプチャーボタンが押せるかどうかを表すプロパティです。
        /// </summary>
        public static readonly DependencyProperty IsApfButtonEnabledProperty = DependencyProperty.Register("IsApfButtonEnabled", typeof(bool), typeof(ImageSettingsControl), new PropertyMetadata(true));

        /// <summary>
        ///アプチャーボタンが押せるかどうかを取得、設定します。
        /// </summary>
        public bool IsApfButtonEnabled
        {
            get
            {
                return (bool)GetValue(IsApfButtonEnabledProperty);
            }
            set
            {
                SetValue(IsApfButtonEnabledProperty, value);
            }
        }

        /// <summary>
        /// The callback ignores which property changed and its old and new values, because Title
        /// depends on both visibilities together.
        /// </summary>
        static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Both visibility properties are registered with this class as owner, so obj is an
            // instance of this control here.
            var c = obj as ImageSettingsControl;

            c.PropertyChanged?.Invoke(c, TitleChangedEventArgs);
        }

        /// <summary>
        /// A single cached args instance is reused for every notification instead of allocating one
        /// per change.
        /// </summary>
        private static PropertyChangedEventArgs TitleChangedEventArgs { get; } = new PropertyChangedEventArgs("Title");

        public string Title
        {
            get
            {
                // The apf button takes priority. With both buttons Visible, which is the default,
                // Title is the color-correction string. Hidden and Collapsed both count as not
                // visible.
                if (ApfButtonVisibility == Visibility.Visible)
                {
                    return Properties.Resources.IDS_COLOR_CORRECTION;
                }
                else if (TrimmingButtonVisibility == Visibility.Visible)
                {
                    return Properties.Resources.IDS_CROP;
                }
                else
                {
                    // Reached only when neither button is Visible, for example when both are
                    // Collapsed.
                    return string.Empty;
                }
            }
        }
    }
}
