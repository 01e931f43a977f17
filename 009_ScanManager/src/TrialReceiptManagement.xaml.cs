/*
 * Drives the trial and license choice screen for receipt reading, and hands navigation back to its
 * host through the GoNext and GoBack events. Its buttons start a trial through a confirmation
 * dialog, open the activation dialog, or open the learn-more and purchase pages in the browser.
 * The button caption and enabled state are worked out from the LicenseManager singleton and from
 * which window hosts the control. While the control is loaded, it listens to the license manager
 * and re-raises change notifications so that those bindings refresh.
 */
using ScanManager.View;
using ScanManager.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ScanManager
{
    /// <summary>
    /// TrialReceiptManagement.xaml の相互作用ロジック
    /// </summary>
    public partial class TrialReceiptManagement : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only for TrialButtonDescription and IsEnableTrialButton, whose values depend on
        /// license state.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public TrialReceiptManagement()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void LicenseManagerInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to ReceiptLicenseStatus refreshes the two computed properties; other
            // license property changes are ignored here.
            if (e.PropertyName == "ReceiptLicenseStatus")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrialButtonDescription)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnableTrialButton)));
            }
        }

        /// <summary>
        /// Both events are raised with this control as sender and null arguments, so handlers must
        /// not rely on the event args.
        /// </summary>
        public event EventHandler GoNext;
        public event EventHandler GoBack;

        // ［戻る］ボタン押下
        private void Back_Button_Click(object sender, RoutedEventArgs e)
        {
            GoBack?.Invoke(sender, e);
        }

        // トライアルハイライト
        // 「See more details」押下
        void SeeMoreDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(GoMivolixURLBuilder.GetURLForLearnMore());
            }
            catch
            { }
        }

        // Trial モードを開始する
        // 試用期間中は次の画面へ
        // 試用期限を迎えていたら control をとじる
        void StartTrialButton_Click(object sender, RoutedEventArgs e)
        {
            // trial が開始可能？
            if (LicenseManager.Instance.CanReceiptTrialStart)
            {
                // The confirmation dialog is shown modally on the UI dispatcher and owned by the
                // hosting window. The control moves on only when the dialog returns true; false or
                // null keeps it on this screen.
                App.Current.Dispatcher.Invoke((Action)(() => 
                {
                    var appMessage = new ReceiptTrialStartCheck() { Owner = Window.GetWindow(this) };
                    bool? ret = appMessage.ShowDialog();
                    if (ret == true)
                    {
                        this.GoNext?.Invoke(this, null);
                    }
                    return;
                }));
            }
            else
            {
                // When a trial can no longer be started, for example because one is already
                // running or has reached its limit, the control moves on without any dialog.
                this.GoNext?.Invoke(this, null);
                return;
            }
        }

        // シリアルキーを利用して、製品版を設定する
        void EnterLicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            App.Current.Dispatcher.Invoke((Action)(() =>
            {
                // Moves on only when the activation dialog reports success; a cancelled or failed
                // activation keeps this screen showing.
                if (LicenseManager.Instance.ShowActivationDialog(Window.GetWindow(this)))
                {
                    this.GoNext?.Invoke(this, null);
                }
                return;
            }));
        }

        // ライセンス購入ページを起動する
        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AnalyticsLicenseInfo analLicenseinfo = new AnalyticsLicenseInfo()
                {
                    Model = App.GA_LabelScanner,
                    ActionType = GALabel.LICENSE_PURCHASE
                };
                // The purchase event is sent to analytics before the purchase page is opened.
                GoogleAnalytics4Manager.GetInstance().SendLicense(analLicenseinfo, true);

                Process.Start(GoMivolixURLBuilder.GetURLForPurchase());
            }
            catch
            { }
        }
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationUtility.HideToolBarOverflowGrip(sender);
        }

        // MainWindow ではどれも有効
        // 情報ウィンドウでは、trial しか有効にしてはいけない
        public LicenseManager LicenseManagerInstance => LicenseManager.Instance;

        /// <summary>
        /// The cases are checked in a fixed order: a startable trial gives the start caption, a
        /// running trial gives the continue caption, and a limited trial gives the read-only
        /// caption only inside MainWindow. Every other case gives an empty string.
        /// </summary>
        public string TrialButtonDescription
        {
            get
            {
                if (LicenseManagerInstance.CanReceiptTrialStart)
                {
                    return Properties.Resources.START_TRIAL;
                }
                else if (LicenseManagerInstance.IsReceiptInTrial)
                {
                    return Properties.Resources.TRY_RECEIPT_CONTINUE;
                }
                else if (LicenseManagerInstance.IsReceiptTrialLimited)
                {
                    // If the control is not hosted in any window, GetWindow returns null and this
                    // test is false.
                    if (Window.GetWindow(this) is MainWindow)
                    {
                        return Properties.Resources.OPEN_RECEIPT_READ_ONLY;
                    }
                    else
                    {
                        return "";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// Inside MainWindow the button is always enabled; in any other host it is disabled only
        /// when the receipt trial has reached its limit.
        /// </summary>
        public bool IsEnableTrialButton
        {
            get
            {
                // MainWindow からトライアル管理ウィンドウへ
                if (Window.GetWindow(this) is MainWindow)
                {
                    return true;
                }

                // 帳票記憶が限界に達していたらトライアル管理ウィンドウから開始はできない
                if (LicenseManagerInstance.IsReceiptTrialLimited)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Each time the control becomes visible while a trial can still be started, one show-trial
        /// analytics event is sent; hiding the control sends nothing.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 表示状態の変更
            if ((bool)e.NewValue)
            {
                if (LicenseManagerInstance.CanReceiptTrialStart)
                {
                    AnalyticsLicenseInfo analLicenseinfo = new AnalyticsLicenseInfo()
                    {
                        Model = App.GA_LabelScanner,
                        ActionType = GALabel.LICENSE_SHOW_TRIAL
                    };
                    GoogleAnalytics4Manager.GetInstance().SendLicense(analLicenseinfo, true);
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing on Loaded and removing the handler on Unloaded keeps an unloaded control
            // from receiving license notifications from the singleton.
            LicenseManagerInstance.PropertyChanged += LicenseManagerInstance_PropertyChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            LicenseManagerInstance.PropertyChanged -= LicenseManagerInstance_PropertyChanged;
        }
    }
}
