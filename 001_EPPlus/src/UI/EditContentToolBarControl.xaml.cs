/*
 * A WPF toolbar control that turns the capabilities of the item being edited into enabled or
 * disabled buttons, and reports each executed edit command as an EditType value. Assigning
 * TargetItem re-runs InitControl, and so does the constructor. When the target is not an
 * EditViewItemBase, including null, every button is disabled. The click handlers take
 * ExecutedRoutedEventArgs, which fits routed-command Executed handlers rather than plain Click
 * events. Each handler forwards its own enum value through the single EditTypeSelected delegate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EPPlus.UI
{
    /// <summary>
    /// EditContentToolBarControl.xaml の相互作用ロジック
    /// </summary>
    public partial class EditContentToolBarControl : UserControl
    {
        #region フィールド(メンバ／private)

        /// <summary>
        /// 編集ターゲットアイテム
        /// </summary>
        private object _targetItem;

        #endregion

        #region フィールド(static)

        /// <summary>
        /// 編集モード
        /// </summary>
        public enum EditType
        {
            ScaleUp,   //拡大
            ScaleDown, //縮小
            ZIndexUp,  //最前面へ
            ZIndexDown, //最背面へ
            RotateLeft, //左回転
            RotateRight, //右回転
            ColorCorrection,
            Crop,       //クロッピング
            Remove,     //削除
        }
        
        /// <summary>
        /// This is a public delegate field rather than an event, so any code in the assembly can
        /// invoke it or replace its whole invocation list. Handlers receive the boxed EditType as
        /// the sender argument and the original ExecutedRoutedEventArgs unchanged, so subscribers
        /// must read the chosen operation from sender.
        /// </summary>
        internal EventHandler<RoutedEventArgs> EditTypeSelected;

        /// <summary>
        /// 拡大ショートカットキー
        /// </summary>
        public static RoutedCommand ScaleUpCommand = new RoutedCommand();

        /// <summary>
        /// 縮小ショートカットキー
        /// </summary>
        public static RoutedCommand ScaleDownCommand = new RoutedCommand();

        /// <summary>
        /// 前面へ
        /// </summary>
        public static RoutedCommand ZIndexUpCommand = new RoutedCommand();

        /// <summary>
        /// 背面へ
        /// </summary>
        public static RoutedCommand ZIndexDownCommand = new RoutedCommand();

        /// <summary>
        /// 反時計回りに回転
        /// </summary>
        public static RoutedCommand RotateLeftCommand = new RoutedCommand();

        /// <summary>
        /// 時計回りに回転
        /// </summary>
        public static RoutedCommand RotateRightCommand = new RoutedCommand();

        /// <summary>
        /// 色補正
        /// </summary>
        public static RoutedCommand ColorCorrectionCommand = new RoutedCommand();

        /// <summary>
        /// クロッピング
        /// </summary>
        public static RoutedCommand CropCommand = new RoutedCommand();

        #endregion

        #region プロパティ

        /// <summary>
        /// 編集ターゲットアイテムを取得または設定
        /// </summary>
        public object TargetItem 
        {
            get { return _targetItem; }
            set
            {
                _targetItem = value;
                // Button states are refreshed on every assignment with no comparison to the old
                // value. Assigning the same item again re-reads its capability flags, and
                // assigning null disables every button.
                this.InitControl();
            }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// 編集内容を変更するエディタコントロールクラスのインスタンスを初期化します。
        /// </summary>
        public EditContentToolBarControl()
        {
            this.InitializeComponent();
            // This call must come after InitializeComponent because InitControl uses the named
            // buttons that XAML creates. _targetItem is still null at this point, so the toolbar
            // starts with all buttons disabled.
            this.InitControl();
        }

        #endregion

        #region イベント

        /// <summary>
        /// 縮小ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScaleDownButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            //メインイベント送信
            if (EditTypeSelected != null)
            {
                // The null check skips raising when nobody has subscribed. The same pattern
                // repeats in every handler below, each one differing only in the EditType it
                // sends.
                EditTypeSelected(EditType.ScaleDown, e);
            }
        }

        /// <summary>
        /// 拡大ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScaleUpButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            //メインイベント送信
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.ScaleUp, e);
            }
        }

        /// <summary>
        /// 背面へボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZIndexDownButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.ZIndexDown, e);
            }
        }

        /// <summary>
        /// 前面へボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZIndexUpButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.ZIndexUp, e);
            }
        }

        /// <summary>
        /// 反時計回りに回転ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RotateLeftButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.RotateLeft, e);
            }
        }

        /// <summary>
        /// 時計回りに回転ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RotateRightButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.RotateRight, e);
            }
        }

        /// <summary>
        /// 削除ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.Remove, e);
            }
        }

        /// <summary>
        /// クロッピングボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CropButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.Crop, e);
            }
        }

        /// <summary>
        /// 色補正ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ColorCorrectionButton_Click(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditTypeSelected != null)
            {
                EditTypeSelected(EditType.ColorCorrection, e);
            }
        }

        #endregion

        #region 処理
        
        /// <summary>
        /// Copies the capability flags of the current target onto the IsEnabled of each of the nine
        /// buttons. Remove is the only button driven by two flags; it is enabled when either
        /// IsRemovable or CanUniqueRemove is true.
        /// </summary>
        private void InitControl()
        {
            if (this.TargetItem is EditViewItemBase)
            {
                // The 'is' check above guarantees that this cast is not null.
                var item = this.TargetItem as EditViewItemBase;

                this.ScaleDownButton.IsEnabled = item.CanScaleDown;
                this.ScaleUpButton.IsEnabled = item.CanScaleUp;
                this.ZIndexDownButton.IsEnabled = item.CanZIndexDown;
                this.ZIndexUpButton.IsEnabled = item.CanZIndexUp;
                // Both rotation directions share the single CanRotate flag, so one cannot be
                // enabled without the other.
                this.RotateLeftButton.IsEnabled = item.CanRotate;
                this.RotateRightButton.IsEnabled = item.CanRotate;
                //取消及び単一追加項目は削除可能。
                this.RemoveButton.IsEnabled = item.IsRemovable || item.CanUniqueRemove;
                this.ColorCorrectionButton.IsEnabled = item.CanColorCorrection;
                this.CropButton.IsEnabled = item.CanCropping;
            }
            else
            {
                // This fallback covers null and any non-EditViewItemBase target, and it disables
                // the same nine buttons that the branch above sets.
                this.ScaleDownButton.IsEnabled = false;
                this.ScaleUpButton.IsEnabled = false;
                this.ZIndexDownButton.IsEnabled = false;
                this.ZIndexUpButton.IsEnabled = false;
                this.RotateLeftButton.IsEnabled = false;
                this.RotateRightButton.IsEnabled = false;
                this.ColorCorrectionButton.IsEnabled = false;
                this.RemoveButton.IsEnabled = false;
                this.CropButton.IsEnabled = false;
            }
        }

        #endregion
    }
}
