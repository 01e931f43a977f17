/*
 * Settings window that loads its controls from the shared AppConfig instance and from PrintManager
 * when it is built, and writes them back only from OK. The font-size box is normalized each time
 * it loses focus, so its text stays a whole number within the FontUtil limits or goes back to the
 * last accepted size. OK checks a changed printer type before it stores anything and returns early
 * on any failed check. When the owner is the main window showing the edit page, the printer is
 * switched live and a settings recheck is queued on the dispatcher. Cancel writes nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WinForm = System.Windows.Forms;
using System.Globalization;

using EPPlus.Data;
using EPPlus.Util;
using EPPlus.UI;
using EPPlus.Views;

namespace EPPlus.Dialog {
    /// <summary>
    /// SettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingDialog : Window {
        public static string[] AvailableFontSizes => FontUtil.AvailableFontSizes;

        /// <summary>
        /// Last size accepted by the LostFocus handler, seeded from the config. It is put back when
        /// the box holds text that is not an integer, e.g. typing "abc" after 12 shows "12" again.
        /// </summary>
        private int _lastValidFontSize = 0;
        private AppConfig _appConfig = AppConfig.GetInstance();

        /// <summary>
        /// The font-size fallback is seeded and the survey switch is set before their handlers are
        /// attached, so loading a stored true survey setting does not open the confirmation dialog.
        /// </summary>
        public SettingDialog() {
            InitializeComponent();

            AutoPhotoLayoutToggleSwitch.IsChecked = _appConfig.IsAutoPhotoLayout;
            DateDisplayToggleSwitch.IsChecked = _appConfig.IsShowPhotoFrameDateTime;
            DateTimeFormatComboBox.ItemsSource = _appConfig.DateTimeFormats;
            DateTimeFormatComboBox.Text = _appConfig.DateTimeFormat;
			TimeDisplaysCheckBox.IsChecked = _appConfig.TimeDisplays;

            DateTimeColorPicker.SelectedColor = _appConfig.DateTimeColor;
            EdgeToggleButton.IsChecked = _appConfig.IsDateTimeEdge;
            EdgeColorPicker.SelectedColor = _appConfig.DateTimeEdgeColor;
            FontFamilyComboBox.SelectedFontFamilyName = _appConfig.DateTimeFontFamily;
            FontSizeComboBox.Text = _appConfig.DateTimeFontSize.ToString(CultureInfo.InvariantCulture);

            _lastValidFontSize = _appConfig.DateTimeFontSize;
            // FontFamilyComboBox_LostFocus reads and rewrites only FontSizeComboBox.
            FontSizeComboBox.LostFocus += FontFamilyComboBox_LostFocus;

            UseSurveyToggleSwitch.IsChecked = _appConfig.IsUseSurveyValid;
            UseSurveyToggleSwitch.IsCheckedChanged += UseSurveyToggleSwitch_IsCheckedChanged;

            ConfirmsTemplateUpdateSwitch.IsChecked = _appConfig.ConfirmsTemplateUpdateOnLaunch;

            PrintManager printerManager = PrintManager.GetInstance();
            PrinterComboBox.ItemsSource = printerManager.PrinterTypes;
            PrinterComboBox.SelectedValue = printerManager.PrinterTypeValue;
        }

        /// <summary>
        /// Clamps the value to the truncated FontUtil limits and stores the result as the new
        /// fallback; with limits of 6 and 72, "100" becomes "72", "3" becomes "6" and "20" stays.
        /// Text that is not an integer, such as "12.5", is replaced by the fallback, which is left
        /// unchanged.
        /// </summary>
        private void FontFamilyComboBox_LostFocus(object sender, RoutedEventArgs e) {
            int parsedValue;

            if(int.TryParse(FontSizeComboBox.Text, out parsedValue)) {
                if(parsedValue < (int)FontUtil.GetMinFontSize()) {
                    FontSizeComboBox.Text = ((int)FontUtil.GetMinFontSize()).ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = (int)FontUtil.GetMinFontSize();
                } else if(parsedValue > (int)FontUtil.GetMaxFontSize()) {
                    FontSizeComboBox.Text = ((int)FontUtil.GetMaxFontSize()).ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = (int)FontUtil.GetMaxFontSize();
                } else {
                    FontSizeComboBox.Text = parsedValue.ToString(CultureInfo.InvariantCulture);
                    _lastValidFontSize = parsedValue;
                }
            } else {
                FontSizeComboBox.Text = _lastValidFontSize.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// These calls need the native window handle, which exists from this point on. They remove
        /// the icon, the minimize and maximize buttons, and the restore, size, maximize and
        /// minimize system menu entries.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            WindowHelper.RemoveIcon(this);
            WindowHelper.HideMinimizeAndMaximizeButtons(this);
            WindowHelper.DeleteSystemMenu(this, NativeMethod.Constants.SC_RESTORE);
            WindowHelper.DeleteSystemMenu(this, NativeMethod.Constants.SC_SIZE);
            WindowHelper.DeleteSystemMenu(this, NativeMethod.Constants.SC_MAXIMIZE);
            WindowHelper.DeleteSystemMenu(this, NativeMethod.Constants.SC_MINIMIZE);
        }

        /// <summary>
        /// Only switching on asks for confirmation. The dialog opens through BeginInvoke, after the
        /// current change notification completes, and any result other than true switches the
        /// toggle back off. If that raises this event again, the handler returns at once because
        /// the switch is off.
        /// </summary>
        void UseSurveyToggleSwitch_IsCheckedChanged(object sender, EventArgs e) {
            if(UseSurveyToggleSwitch.IsChecked == true) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    var dialog = new UseSurveyConfirmationDialog();
                    dialog.ShowInTaskbar = false;
                    dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    dialog.Owner = this;
                    dialog.ShowDialog();

                    this.UseSurveyToggleSwitch.IsChecked = dialog.DialogResult;
                }));
            }
        }

        private void EdgeToggleButton_Click(object sender, RoutedEventArgs e) {
            if(EdgeToggleButton.IsChecked == true) {
                EdgeColorPicker.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// The checks run in this order: the driver is enabled; then, only for a changed type, it
        /// is not a simple driver, it supports pictures, and, under the main window's edit page,
        /// the live switch succeeds. Any failure shows a message and returns before AppConfig or
        /// the saved printer type is touched.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;

            PrintManager printManager = PrintManager.GetInstance();
            String printerTypeValue = PrinterComboBox.SelectedValue as String;
            if(printManager.IsPrintDriverEnabled(printerTypeValue) == false) {
                MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A12);
                return;
            }

            bool isPrinterTypeChanged = printManager.IsPrinterTypeChanged(printerTypeValue);
            if(isPrinterTypeChanged == true) {
                if(PrintManager.IsSimpleDriver(printerTypeValue)) {
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E07);
                    return;
                }

                if(!PrintManager.IsPicSupportedDriver(printerTypeValue)) {
                    MessageBoxUtil.ShowError(Properties.Resources.IDS_E08);
                    return;
                }

                if(this.Owner is MainWindow) {
                    if(this.Owner.Content is EditContentPage) {
                        bool ret = printManager.ChangePrinterType(printerTypeValue);
                        if(ret == false) {
                            MessageBoxUtil.ShowAlert(Properties.Resources.IDS_A19);
                            return;
                        }
                    }
                }
            }

            _appConfig.IsAutoPhotoLayout = AutoPhotoLayoutToggleSwitch.IsChecked == true;
            _appConfig.IsShowPhotoFrameDateTime = DateDisplayToggleSwitch.IsChecked == true;
            _appConfig.DateTimeFormat = DateTimeFormatComboBox.Text;
			_appConfig.TimeDisplays = (bool)TimeDisplaysCheckBox.IsChecked;
            _appConfig.DateTimeColor = DateTimeColorPicker.SelectedColor;
            _appConfig.IsDateTimeEdge = (bool)EdgeToggleButton.IsChecked;
            _appConfig.DateTimeEdgeColor = EdgeColorPicker.SelectedColor;
            _appConfig.DateTimeFontFamily = FontFamilyComboBox.SelectedFontFamilyName;
            // Invariant culture matches how the constructor and the LostFocus handler write this
            // text.
            _appConfig.DateTimeFontSize = int.Parse(FontSizeComboBox.Text, CultureInfo.InvariantCulture);
            _appConfig.IsUseSurveyValid = UseSurveyToggleSwitch.IsChecked == true;
            _appConfig.ConfirmsTemplateUpdateOnLaunch = ConfirmsTemplateUpdateSwitch.IsChecked == true;

            // The new type goes to PrintManager and to the user settings, which Save persists for
            // later runs.
            if(isPrinterTypeChanged == true) {
                printManager.PrinterTypeValue = printerTypeValue;
                Properties.Settings.Default.PrinterType = printerTypeValue;
                Properties.Settings.Default.Save();

                if(this.Owner is MainWindow) {
                    if(this.Owner.Content is EditContentPage) {
                        // Queued, so the recheck runs after this handler has closed the dialog.
                        this.Dispatcher.BeginInvoke(new Action(() => {
                            printManager.CheckPrinterSettingsASync();
                        }));
                    }
                }
            }

            Close();
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        public Visibility UseSurveyVisibility {
            get { return Visibility.Visible; }
        }

        /// <summary>
        /// Visible only when the current region's two-letter ISO code is JP; collapsed everywhere
        /// else.
        /// </summary>
        public Visibility CheckTemplateUpdateVisibility {
            get {
                return RegionInfo.CurrentRegion.TwoLetterISORegionName == "JP" ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
