/*
 * A WPF panel of edit-type buttons that raises EditTypeSelected with the chosen EditType, and
 * exposes bindable dependency properties for button enabled and visibility state. IsExpanded is
 * loaded from the AppConfig singleton in the constructor. Each later change of IsExpanded is
 * written back to that config by the shared OnPropertyChanged callback, so the expanded state
 * persists. EditTypeButtonsExpanderWidthConverter turns the same expanded flag into one of two
 * fixed AppConfig widths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EPPlus.Util;

namespace EPPlus.UI
{
    /// <summary>
    /// EditTypeButtons.xaml の相互作用ロジック
    /// </summary>
    public partial class EditTypeButtons : UserControl
    {
        #region プロパティ(依存関係)

        /// <summary>
        /// A plain bool flag with default false and no change callback.
        /// </summary>
        public static readonly DependencyProperty IsTemplateLoadedProperty = DependencyProperty.Register(
            "IsTemplateLoaded",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// The default of true is overwritten in the constructor from config. This is the only
        /// property registered with OnPropertyChanged, so only its changes reach AppConfig.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = true, PropertyChangedCallback = OnPropertyChanged });

        /// <summary>
        /// カメラボタンの有効無効プロパティ
        /// </summary>
        public static readonly DependencyProperty CanSetPhotoProperty = DependencyProperty.Register(
            "CanSetPhoto",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// スタンプボタンの有効無効プロパティ
        /// </summary>
        public static readonly DependencyProperty CanSetStampProperty = DependencyProperty.Register(
            "CanSetStamp",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// テキストボタンの有効無効プロパティ
        /// </summary>
        public static readonly DependencyProperty CanSetTextProperty = DependencyProperty.Register(
            "CanSetText",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// 背景ボタンの有効無効プロパティ
        /// </summary>
        public static readonly DependencyProperty CanSetBackgroundColorProperty = DependencyProperty.Register(
            "CanSetBackgroundColor",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// 二次元コードボタンの有効無効プロパティ 
        /// </summary>
        public static readonly DependencyProperty CanSetQrCodeProperty = DependencyProperty.Register(
            "CanSetQrCode",
            typeof(bool),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = false });

        /// <summary>
        /// CDインレイボタンの表示状態プロパティ
        /// </summary>
        public static readonly DependencyProperty DiscVisibilityProperty = DependencyProperty.Register(
            "DiscVisibility",
            typeof(Visibility),
            typeof(EditTypeButtons),
            new FrameworkPropertyMetadata { DefaultValue = Visibility.Collapsed });

        /// <summary>
        /// レイアウトボタンの有効無効
        /// </summary>
        public static readonly DependencyProperty IsLayoutButtonEnabledProperty = DependencyProperty.Register(
            "IsLayoutButtonEnabled",
            typeof(bool),
            typeof(EditTypeButtons),
            new PropertyMetadata(true));

        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue. Bindings and styles set the
        /// dependency property directly and skip the wrapper, so any reaction to a change belongs
        /// in a metadata callback, not in these setters. IsLayoutButtonEnabled defaults to true,
        /// unlike the CanSet flags, which default to false.
        /// </summary>
        public bool IsLayoutButtonEnabled
        {
            get { return (bool)GetValue(IsLayoutButtonEnabledProperty); }
            set { SetValue(IsLayoutButtonEnabledProperty, value); }
        }

        public bool IsTemplateLoaded
        {
            get { return (bool)GetValue(IsTemplateLoadedProperty); }
            set { SetValue(IsTemplateLoadedProperty, value); }
        }

        public bool CanSetPhoto
        {
            get { return (bool)GetValue(CanSetPhotoProperty); }
            set { SetValue(CanSetPhotoProperty, value); }
        }

        public bool CanSetStamp
        {
            get { return (bool)GetValue(CanSetStampProperty); }
            set { SetValue(CanSetStampProperty, value); }
        }

        public bool CanSetText
        {
            get { return (bool)GetValue(CanSetTextProperty); }
            set { SetValue(CanSetTextProperty, value); }
        }

        public bool CanSetBackgroundColor
        {
            get { return (bool)GetValue(CanSetBackgroundColorProperty); }
            set { SetValue(CanSetBackgroundColorProperty, value); }
        }

        public bool CanSetQrCode
        {
            get { return (bool)GetValue(CanSetQrCodeProperty); }
            set { SetValue(CanSetQrCodeProperty, value); }
        }

        /// <summary>
        /// Defaults to Visibility.Collapsed, so the disc button stays hidden until a binding or
        /// caller sets it.
        /// </summary>
        public Visibility DiscVisibility
        {
            get { return (Visibility)GetValue(DiscVisibilityProperty); }
            set { SetValue(DiscVisibilityProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        
        /// <summary>
        /// This static callback is shared through metadata and dispatches on the registered
        /// property name, so each case string must match the name passed to Register exactly. WPF
        /// invokes it only when the effective value actually changes.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var editTypeButtons = obj as EditTypeButtons;
            if (editTypeButtons == null) 
                return;

            switch (e.Property.Name)
            {
                case "IsExpanded":
                    // Writes the new state into the AppConfig singleton. The constructor reads the
                    // same setting with .Value, so it is a nullable bool.
                    AppConfig.GetInstance().IsEditTypeButtonsExpanded = editTypeButtons.IsExpanded;
                    break;
            }
        }
        #endregion

        #region 型定義
        
        /// <summary>
        /// The sender is the EditTypeButtons instance, and the chosen type travels in the event
        /// args.
        /// </summary>
        internal delegate void EditTypeButtonsEventHandler(object sender, EditTypeButtonsEventArgs e);

        /// <summary>
        /// Immutable event args that carry the selected EditType, set once in the constructor.
        /// </summary>
        internal class EditTypeButtonsEventArgs : EventArgs
        {
            private readonly EditType _type;
            public EditTypeButtonsEventArgs(EditType type)
            {
                _type = type;
            }

            public EditType Type
            {
                get { return _type; }
            }
        }

        /// <summary>
        /// 編集種別
        /// </summary>
        public enum EditType
        {
            /// <summary>
            /// 写真ボタン選択
            /// </summary>
            Photo,
            /// <summary>
            /// スタンプボタン選択
            /// </summary>
            Stamp,
            /// <summary>
            /// テキストボタン選択
            /// </summary>
            Text,
            /// <summary>
            /// カラーボタン選択
            /// </summary>
            Color,
            /// <summary>
            /// 二次元コードボタン選択
            /// </summary>
            QrCode,
            /// <summary>
            /// CDインレイボタン選択
            /// </summary>
            Disc,
            /// <summary>
            /// レイアウトボタン選択
            /// </summary>
            Layout,
        }

        #endregion

        #region フィールド(public)

        /// <summary>
        /// 編集種別選択イベント
        /// </summary>
        internal EditTypeButtonsEventHandler EditTypeSelected;

        #endregion

        #region コンストラクタ

        public EditTypeButtons()
        {
            this.InitializeComponent();

            // The handlers are attached in code after InitializeComponent, because the named
            // buttons exist only from that point.
            this.EditTypePhotoButton.Click += EditTypePhotoButton_Click;
            this.EditTypeStampButton.Click += EditTypeStampButton_Click;
            this.EditTypeTextButton.Click += EditTypeTextButton_Click;
            this.EditTypeBackColorButton.Click += EditTypeBackColorButton_Click;
            this.EditTypeDiscButton.Click += EditTypeDiscButton_Click;
            this.EditTypeLayoutButton.Click += EditTypeLayoutButton_Click;
            // .Value throws InvalidOperationException if the config setting is null. If the stored
            // value is false, this differs from the default of true, so OnPropertyChanged fires
            // and writes the same false back to config. If the stored value is true, no change
            // occurs and no callback runs.
            this.IsExpanded = AppConfig.GetInstance().IsEditTypeButtonsExpanded.Value;
        }

        #endregion

        #region イベント
        
        /// <summary>
        /// The single raise point for every button. It skips raising when there is no subscriber
        /// and passes this control as the sender.
        /// </summary>
        private void OnSelected(EditType type)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(this, new EditTypeButtonsEventArgs(type));
            }
        }
        
        /// <summary>
        /// Each handler in this region only maps its button to one EditType and delegates to
        /// OnSelected.
        /// </summary>
        private void EditTypePhotoButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時に写真編集画面を開く
            this.OnSelected(EditType.Photo);
        }
        
        private void EditTypeStampButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時にスタンプ編集画面を開く
            this.OnSelected(EditType.Stamp);
        }
        
        private void EditTypeTextButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時にテキスト編集画面を開く
            this.OnSelected(EditType.Text);
        }
        
        private void EditTypeBackColorButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時にカラー編集画面を開く
            this.OnSelected(EditType.Color);
        }
        
        private void EditTypeQrcodeButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時に二次元コード編集画面を開く
            this.OnSelected(EditType.QrCode);
        }

        private void EditTypeDiscButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時にCDインレイ画面を開く
            this.OnSelected(EditType.Disc);
        }

        private void EditTypeLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            //編集種別選択時にレイアウト画面を開く
            this.OnSelected(EditType.Layout);
        }
        #endregion
    }

    /// <summary>
    /// 編集ボタン拡大ボタンが押下された時のエスパンダーの幅変換を行うコンバータークラスです
    /// </summary>
    class EditTypeButtonsExpanderWidthConverter : IValueConverter
    {
        /// <summary>
        /// Unboxes the value as bool?, so a value of any other type throws InvalidCastException.
        /// Only true gives MaxWidth; false or null gives MinWidth.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var isEditTypeButtonsExpanded = (bool?) value;
            return (isEditTypeButtonsExpanded == true)
                ? AppConfig.EditTypeButtonsExpander_MaxWidth : AppConfig.EditTypeButtonsExpander_MinWidth;
        }

        /// <summary>
        /// The conversion is one-way; a two-way binding that writes back would throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
